/*
 * Builds the footer of a manual-quantity prompt: a busy spinner plus "Agregar" and "Cancelar"
 * buttons in a two-column grid. Visibility and commands come from bindings to view-model
 * properties, resolved against whatever BindingContext the returned grid inherits. The controls
 * are also registered in a name scope on the grid so they can be found by name.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Graphics;

namespace AlvoTia.Pages;

public partial class PickStockPage : ContentPage {
    /// <summary>
    /// Only builds and returns the grid; the caller must attach it to the page.
    /// </summary>
    private Grid LoadManualQuantityTemplate() {
        var actIndicator = new ActivityIndicator
        {
            Color = Colors.DarkViolet,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            StyleId = "actIndicator"
        };
        // IsBusyQuantity drives both spinning and visibility, so the idle spinner takes no space.
        actIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(PickStockViewModel.IsBusyQuantity));
        actIndicator.SetBinding(VisualElement.IsVisibleProperty, nameof(PickStockViewModel.IsBusyQuantity));
        // All three children stay in row 0 and overlap; spanning both columns centres the spinner
        // across the footer.
        Grid.SetColumnSpan(actIndicator, 2);

        var btnYes = new Button {
            Text = "Agregar",
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Start,
            FontFamily = "lato",
            FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Button)),
            BackgroundColor = Colors.DarkViolet,
            StyleId = "btnYes"
        };
        // Both buttons bind to the same flag, so they show and hide together.
        btnYes.SetBinding(VisualElement.IsVisibleProperty, nameof(PickStockViewModel.IsVisibleQuantityButton));
        btnYes.SetBinding(Button.CommandProperty, nameof(PickStockViewModel.AddManualQuantityCommand));
        Grid.SetColumnSpan(btnYes, 1);

        var btnNo = new Button {
            VerticalOptions = LayoutOptions.Center,
            Text = "Cancelar",
            HorizontalOptions = LayoutOptions.End,
            FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Button)),
            FontFamily = "lato",
            StyleId = "btnNo"
        };
        btnNo.SetBinding(VisualElement.IsVisibleProperty, nameof(PickStockViewModel.IsVisibleQuantityButton));
        btnNo.SetBinding(Button.CommandProperty, nameof(PickStockViewModel.CloseCommand));
        // btnNo stays in column 0 but spans both columns, so End alignment puts it at the right
        // edge while btnYes sits at the left.
        Grid.SetColumnSpan(btnNo, 2);

        var grid = new Grid {
            Margin = 10,
            BackgroundColor = Colors.Transparent,
            ColumnDefinitions = {
                new ColumnDefinition { Width = GridLength.Star },
                new ColumnDefinition { Width = GridLength.Star }
            },
            Children =
            {
                actIndicator,
                btnYes,
                btnNo
            }
        };
        // Row 2 and the two-column span apply only if the parent is a Grid.
        Grid.SetRow(grid, 2);
        Grid.SetColumnSpan(grid, 2);

        // The registered names match each control's StyleId, so FindByName on this grid returns
        // these controls.
        var nameScope = new NameScope();
        NameScope.SetNameScope(grid, nameScope);
        ((INameScope)nameScope).RegisterName("actIndicator", actIndicator);
        ((INameScope)nameScope).RegisterName("btnYes", btnYes);
        ((INameScope)nameScope).RegisterName("btnNo", btnNo);

        return grid;
    }
}
