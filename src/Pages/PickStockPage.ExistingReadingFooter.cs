/*
 * Builds, in code, a two-column footer holding a busy spinner and two buttons, each bound by
 * property name to PickStockViewModel members. The bindings set no source, so they resolve against
 * whatever BindingContext the returned grid inherits once it is placed in the page. Each call
 * creates a new grid and new controls with no shared state, and the grid's own name scope lets its
 * children be looked up by name.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Graphics;

namespace AlvoTia.Pages;

public partial class PickStockPage : ContentPage
{
    private static Grid LoadLecturaExistenteTemplate()
    {
        var actIndicator = new ActivityIndicator
        {
            Color = Colors.DarkViolet,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center
        };
        var btnYes = new Button
        {
            Text = "Agregar",
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Start,
            FontFamily = "lato",
            FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Button)),
            BackgroundColor = Colors.DarkViolet
        };
        var btnNo = new Button
        {
            VerticalOptions = LayoutOptions.Center,
            Text = "Cancelar",
            HorizontalOptions = LayoutOptions.End,
            FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Button)),
            FontFamily = "lato"
        };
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

        // A separate name scope per grid keeps these names local, so several copies of this footer
        // do not clash; StyleId is filled in only when still unset.
        var nameScope = new NameScope();
        NameScope.SetNameScope(grid, nameScope);
        ((INameScope)nameScope).RegisterName("actIndicator", actIndicator);
        if (actIndicator.StyleId == null)
            actIndicator.StyleId = "actIndicator";
        ((INameScope)nameScope).RegisterName("btnYes", btnYes);
        if (btnYes.StyleId == null)
            btnYes.StyleId = "btnYes";
        ((INameScope)nameScope).RegisterName("btnNo", btnNo);
        if (btnNo.StyleId == null)
            btnNo.StyleId = "btnNo";

        // These attached values take effect only once the grid is added to a parent Grid, where it
        // sits in the third row across both columns.
        Grid.SetRow(grid, 2);
        Grid.SetColumnSpan(grid, 2);

        // Running state and visibility follow the same flag, so the spinner is hidden whenever it
        // is not spinning.
        actIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(PickStockViewModel.IsBusyLecturaExistente));
        actIndicator.SetBinding(VisualElement.IsVisibleProperty, nameof(PickStockViewModel.IsBusyLecturaExistente));
        Grid.SetColumnSpan(actIndicator, 2);
        grid.Children.Add(actIndicator);

        btnYes.SetBinding(VisualElement.IsVisibleProperty, nameof(PickStockViewModel.IsVisibleLecturaExistenteButtons));
        btnYes.SetBinding(Button.CommandProperty, nameof(PickStockViewModel.AgregarLecturaExistenteCommand));
        Grid.SetColumnSpan(btnYes, 1);
        grid.Children.Add(btnYes);

        btnNo.SetBinding(VisualElement.IsVisibleProperty, nameof(PickStockViewModel.IsVisibleLecturaExistenteButtons));
        btnNo.SetBinding(Button.CommandProperty, nameof(PickStockViewModel.CloseLecturaExistenteCommand));
        // Neither button sets a column, so both start in column 0; spanning both columns with End
        // alignment puts this button at the right edge.
        Grid.SetColumnSpan(btnNo, 2);
        grid.Children.Add(btnNo);

        return grid;
    }
}
