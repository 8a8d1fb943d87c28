/*
 * Builds the footer rows for two of the page's dialogs in code instead of markup. One is returned
 * as a DataTemplate that builds a new grid each time it is used, and the other as a single
 * ready-made grid. Both place a centered busy spinner and an "Agregar"/"Cancelar" button pair in a
 * two-column grid at row 2, spanning two columns. Visibility and commands are bound by property
 * name to HoneyPickStockViewModel, so they only resolve once that view model is the inherited
 * binding context. The second grid also registers its children in a name scope.
 */
using CommunityToolkit.Maui.Core.Extensions;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls.Internals;

namespace AlvoTia.Pages;

public partial class HoneyPickStockPage : ContentPage
{
    /// <summary>
    /// The lambda runs on every inflation of the template, so each consumer gets its own grid and
    /// controls rather than sharing one instance.
    /// </summary>
    private static DataTemplate CreateQuantityActionsTemplate()
    {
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
            // These attached values only matter once the grid is placed inside a parent Grid,
            // where they put it in the third row across two columns.
            Grid.SetRow(grid, 2);
            Grid.SetColumnSpan(grid, 2);

            var actIndicator = new ActivityIndicator
            {
                StyleId = "actIndicator",
                Color = Colors.DarkViolet,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            // The spinner runs and shows from the same flag, so it is hidden whenever the quantity
            // work is idle.
            actIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(HoneyPickStockViewModel.IsBusyQuantity));
            actIndicator.SetBinding(VisualElement.IsVisibleProperty, nameof(HoneyPickStockViewModel.IsBusyQuantity));
            // No row or column is set on any child, so all three sit in row 0, column 0; spanning
            // both columns centers the spinner over the full width, on top of the buttons' cells.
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
            // Both buttons share a visibility flag that is separate from the busy flag, so the
            // view model decides whether the buttons show alongside the spinner.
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
            // Spanning both columns with End alignment pushes Cancelar to the right edge, while
            // Agregar stays Start-aligned in column 0.
            Grid.SetColumnSpan(btnNo, 2);
            grid.Children.Add(btnNo);

            return grid;
        });
    }

    /// <summary>
    /// Mirrors the template above but builds the controls once and returns them directly, with the
    /// lecture-related flags and commands bound instead.
    /// </summary>
    private static Grid LoadLecturaExistenteTemplate()
    {
        var actIndicator = new ActivityIndicator
        {
            StyleId = "actIndicator",
            Color = Colors.DarkViolet,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center
        };
        actIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(HoneyPickStockViewModel.IsBusyLecturaExistente));
        actIndicator.SetBinding(VisualElement.IsVisibleProperty, nameof(HoneyPickStockViewModel.IsBusyLecturaExistente));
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
        btnYes.SetBinding(VisualElement.IsVisibleProperty, nameof(HoneyPickStockViewModel.IsVisibleLecturaExistenteButtons));
        btnYes.SetBinding(Button.CommandProperty, nameof(HoneyPickStockViewModel.AgregarLecturaExistenteCommand));
        Grid.SetColumnSpan(btnYes, 1);

        var btnNo = new Button
        {
            StyleId = "btnNo",
            VerticalOptions = LayoutOptions.Center,
            Text = "Cancelar",
            HorizontalOptions = LayoutOptions.End,
            FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Button)),
            FontFamily = "lato"
        };
        btnNo.SetBinding(VisualElement.IsVisibleProperty, nameof(HoneyPickStockViewModel.IsVisibleLecturaExistenteButtons));
        btnNo.SetBinding(Button.CommandProperty, nameof(HoneyPickStockViewModel.CloseLecturaExistenteCommand));
        // The same layout rule applies here: the full span plus End alignment keeps Cancelar at
        // the right edge opposite Agregar.
        Grid.SetColumnSpan(btnNo, 2);

        var layout = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star)
            },
            BackgroundColor = Colors.Transparent,
            Margin = new Thickness(10),
            Children =
            {
                actIndicator,
                btnYes,
                btnNo
            }
        };
        Grid.SetRow(layout, 2);
        Grid.SetColumnSpan(layout, 2);

        // Attaching a name scope to the grid and registering the three children under their
        // StyleId strings makes them findable by those names within this grid.
        var nameScope = new NameScope();
        NameScope.SetNameScope(layout, nameScope);
        ((INameScope)nameScope).RegisterName("actIndicator", actIndicator);
        ((INameScope)nameScope).RegisterName("btnYes", btnYes);
        ((INameScope)nameScope).RegisterName("btnNo", btnNo);

        return layout;
    }
}
