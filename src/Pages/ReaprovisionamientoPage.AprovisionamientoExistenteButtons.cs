/*
 * Builds, in code, a transparent two-column grid for row 2 of a parent grid, holding a busy
 * spinner and an add and a cancel button. Every binding gives only a property path, so it resolves
 * against the BindingContext the grid inherits, expected to be a ReaprovisionamientoPageViewModel.
 */
#nullable disable
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Graphics;

namespace AlvoTia.Pages;

public partial class ReaprovisionamientoPage : ContentPage
{
	internal static object LoadAprovisionamientoExistenteButtons()
	{
		var actIndicator = new ActivityIndicator
		{
			StyleId = "actIndicator",
			Color = Colors.DarkViolet,
			VerticalOptions = LayoutOptions.Center,
			HorizontalOptions = LayoutOptions.Center
		};
		// One busy flag drives both spinning and visibility, so the idle spinner drops out of
		// layout.
		actIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(ReaprovisionamientoPageViewModel.IsBusyAprovisionamientoExistente));
		actIndicator.SetBinding(VisualElement.IsVisibleProperty, nameof(ReaprovisionamientoPageViewModel.IsBusyAprovisionamientoExistente));
		// Spanning both columns with centered options puts the spinner in the middle, over the
		// buttons.
		Grid.SetColumnSpan(actIndicator, 2);

		var btnYes = new Button
		{
			StyleId = "btnYes",
			Text = "Agregar",
			VerticalOptions = LayoutOptions.Center,
			HorizontalOptions = LayoutOptions.Start,
			FontFamily = "lato",
			FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Button)),
			BackgroundColor = Colors.DarkViolet
		};
		btnYes.SetBinding(VisualElement.IsVisibleProperty, nameof(ReaprovisionamientoPageViewModel.IsVisibleAprovisionamientoExistenteButtons));
		btnYes.SetBinding(Button.CommandProperty, nameof(ReaprovisionamientoPageViewModel.AgregarAprovisionamientoExistenteCommand));
		// With no column set, btnYes stays in column 0 at its left edge.
		Grid.SetColumnSpan(btnYes, 1);

		var btnNo = new Button
		{
			StyleId = "btnNo",
			Text = "Cancelar",
			VerticalOptions = LayoutOptions.Center,
			HorizontalOptions = LayoutOptions.End,
			FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Button)),
			FontFamily = "lato"
		};
		btnNo.SetBinding(VisualElement.IsVisibleProperty, nameof(ReaprovisionamientoPageViewModel.IsVisibleAprovisionamientoExistenteButtons));
		btnNo.SetBinding(Button.CommandProperty, nameof(ReaprovisionamientoPageViewModel.CloseAprovisionamientoExistenteCommand));
		// btnNo starts in column 0 but spans both columns with End alignment, so it lands at the
		// grid's right edge.
		Grid.SetColumnSpan(btnNo, 2);

		var grid = new Grid
		{
			ColumnDefinitions =
			{
				new ColumnDefinition(GridLength.Star),
				new ColumnDefinition(GridLength.Star)
			},
			BackgroundColor = Colors.Transparent,
			Margin = new Thickness(10d)
		};
		Grid.SetRow(grid, 2);
		Grid.SetColumnSpan(grid, 2);

		var scope = new NameScope();
		// A separate name scope registers the three controls by name within this grid.
		NameScope.SetNameScope(grid, scope);
		((INameScope)scope).RegisterName("actIndicator", actIndicator);
		((INameScope)scope).RegisterName("btnYes", btnYes);
		((INameScope)scope).RegisterName("btnNo", btnNo);

		grid.Children.Add(actIndicator);
		grid.Children.Add(btnYes);
		grid.Children.Add(btnNo);
		return grid;
	}
}
