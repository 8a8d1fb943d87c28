using CommunityToolkit.Maui.Core.Extensions;
using CommunityToolkit.Maui.Views;

namespace AlvoTia.Pages;

public partial class HoneyPickStockPage : ContentPage
{
    private static DataTemplate CreateQuantityActionsTemplate()
    {
        // The factory runs for each instantiation, and the bindings resolve against the inherited
        // BindingContext, expected to be HoneyPickStockViewModel.
        return new DataTemplate(() =>
        {
            var grid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Star)
                },
                BackgroundColor = Colors.Transparent,
                Margin = new Thickness(10)
            };
            // These attached values only take effect when the template is hosted in a Grid with at
            // least three rows.
            Grid.SetRow(grid, 2);
            Grid.SetColumnSpan(grid, 2);

            var actIndicator = new ActivityIndicator
            {
                StyleId = "actIndicator",
                Color = Colors.DarkViolet,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            actIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(HoneyPickStockViewModel.IsBusyQuantity));
            // Running and visibility follow the same flag, so the spinner is hidden whenever
            // IsBusyQuantity is false.
            actIndicator.SetBinding(VisualElement.IsVisibleProperty, nameof(HoneyPickStockViewModel.IsBusyQuantity));
            // The indicator spans both columns so it centres across the whole row, sharing the
            // cell with both buttons.
            Grid.SetColumnSpan(actIndicator, 2);
            grid.Children.Add(actIndicator);

            var btnYes = new Button
            {
                StyleId = "btnYes",
                Text = "Agregar",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                FontFamily = "lato",
                BackgroundColor = Colors.DarkViolet
            };
            btnYes.FontSize = Device.GetNamedSize(NamedSize.Body, btnYes.GetType());
            // Both buttons share one visibility flag, so they appear and hide together.
            btnYes.SetBinding(VisualElement.IsVisibleProperty, nameof(HoneyPickStockViewModel.IsVisibleQuantityButton));
            btnYes.SetBinding(Button.CommandProperty, nameof(HoneyPickStockViewModel.AddManualQuantityCommand));
            Grid.SetColumnSpan(btnYes, 1);
            grid.Children.Add(btnYes);

            var btnNo = new Button
            {
                StyleId = "btnNo",
                VerticalOptions = LayoutOptions.Center,
                Text = "Cancelar",
                HorizontalOptions = LayoutOptions.End
            };
            btnNo.SetBinding(VisualElement.IsVisibleProperty, nameof(HoneyPickStockViewModel.IsVisibleQuantityButton));
            btnNo.FontSize = Device.GetNamedSize(NamedSize.Body, btnNo.GetType());
            btnNo.SetBinding(Button.CommandProperty, nameof(HoneyPickStockViewModel.CloseCommand));
            btnNo.FontFamily = "lato";
            // Spanning both columns with End alignment puts Cancelar at the right edge of the full
            // row, while Agregar stays left in column 0.
            Grid.SetColumnSpan(btnNo, 2);
            grid.Children.Add(btnNo);

            return grid;
        });
    }
}
