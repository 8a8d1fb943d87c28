/*
 * Builds the view for product-master downloads as a three-row grid. Each row shows status for one
 * download: a busy spinner, an error icon and a completed icon share the left cell, and a message
 * label fills the right cell. One local helper fills a row, and its properties are bound by path
 * to the inherited binding context.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using Syncfusion.Maui.Core;

namespace AlvoTia.Pages;

public partial class ConfigPage : ContentPage
{
	private sealed partial class ProductMasterContentTemplate
	{
		/// <summary>
		/// Returns a new grid on each call, so each templated item gets its own controls.
		/// </summary>
		internal object LoadDataTemplate()
		{
			var grid = new Grid
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Margin = new Thickness(10.0),
				RowSpacing = 10.0,
				MinimumHeightRequest = 100.0,
				RowDefinitions = new RowDefinitionCollection(
					new RowDefinition(GridLength.Auto),
					new RowDefinition(GridLength.Auto),
					new RowDefinition(GridLength.Auto)),
				ColumnDefinitions = new ColumnDefinitionCollection(
					new ColumnDefinition(GridLength.Auto),
					new ColumnDefinition(new GridLength(0.9, GridUnitType.Star))),
				ColumnSpacing = 5.0
			};

			// Captures the enclosing grid and adds four children to the given row.
			void AddStatusRow(int row, string busyPath, string errorPath, string completedPath, string messagePath)
			{
				var busyIndicator = new SfBusyIndicator
				{
					BackgroundColor = Colors.Transparent,
					IndicatorColor = Colors.DarkViolet,
					VerticalOptions = LayoutOptions.CenterAndExpand,
					HorizontalOptions = LayoutOptions.Start,
					MinimumHeightRequest = 50.0,
					MinimumWidthRequest = 50.0,
					Scale = 0.6,
					AnimationType = AnimationType.CircularMaterial
				};
				Grid.SetRow(busyIndicator, row);
				Grid.SetColumn(busyIndicator, 0);
				busyIndicator.SetBinding(SfBusyIndicator.IsRunningProperty, busyPath);
				// Binding visibility to the same flag as IsRunning hides the spinner when it is
				// idle. That lets the error or completed icon show in the same cell.
				busyIndicator.SetBinding(VisualElement.IsVisibleProperty, busyPath);
				grid.Children.Add(busyIndicator);

				var errorImage = new Image
				{
					Source = ImageSource.FromFile("error.svg"),
					HeightRequest = 25.0
				};
				// Error and completed icons sit in the same cell as the spinner. Which icon shows
				// depends only on its own bound flag.
				Grid.SetRow(errorImage, row);
				Grid.SetColumn(errorImage, 0);
				errorImage.SetBinding(VisualElement.IsVisibleProperty, errorPath);
				grid.Children.Add(errorImage);

				var completedImage = new Image
				{
					Source = ImageSource.FromFile("completed.svg"),
					HeightRequest = 25.0
				};
				Grid.SetRow(completedImage, row);
				Grid.SetColumn(completedImage, 0);
				completedImage.SetBinding(VisualElement.IsVisibleProperty, completedPath);
				grid.Children.Add(completedImage);

				var messageLabel = new Label
				{
					FontFamily = "lato",
					VerticalOptions = LayoutOptions.CenterAndExpand,
					HorizontalOptions = LayoutOptions.StartAndExpand,
					VerticalTextAlignment = TextAlignment.Center,
					TextColor = Colors.White
				};
				messageLabel.SetBinding(Label.TextProperty, messagePath);
				Grid.SetRow(messageLabel, row);
				Grid.SetColumn(messageLabel, 1);
				messageLabel.FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label));
				grid.Children.Add(messageLabel);
			}

			// Rows 0–2 match the three row definitions. A fourth call would also need another
			// RowDefinition.
			AddStatusRow(0, "IsBusyMaestroProductos", "MaestroDownloadErrorStatus", "MaestroDownloadStatus", "MaestroProductosStatusMessage");
			AddStatusRow(1, "IsBusyMaestroConfigs", "ConfigsDownloadErrorStatus", "ConfigsDownloadStatus", "MaestroConfigsStatusMessage");
			AddStatusRow(2, "IsBusyMaestroUbicaciones", "UbicacionesDownloadErrorStatus", "UbicacionesDownloadStatus", "MaestroUbicacionesStatusMessage");

			return grid;
		}
	}
}
