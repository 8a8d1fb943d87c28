/*
 * Builds the footer for the existing-item popup in code: a two-column grid holding a busy spinner
 * and two buttons, all in the same row. The spinner's visibility and the buttons' visibility come
 * from separate view-model flags, so the view model decides whether the spinner, the buttons, or
 * both are shown.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace AlvoTia.Pages;

public partial class HoneyReaprovisionamientoPage
{
    private sealed partial class AprovisionamientoExistenteTemplate
    {
        /// <summary>
        /// Passed to DataTemplate as its factory method, so a new grid with fresh bindings is
        /// created each time the template is loaded. No BindingContext is set here; the property
        /// paths resolve against whatever context the grid inherits.
        /// </summary>
        internal object LoadDataTemplate()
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
            // These attached row and span values only take effect if the host places the grid
            // inside a parent Grid.
            Grid.SetRow(grid, 2);
            Grid.SetColumnSpan(grid, 2);

            var actIndicator = new ActivityIndicator
            {
                StyleId = "actIndicator",
                Color = Colors.DarkViolet,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            // The same flag drives both the spinning and the visibility, so the indicator is
            // hidden whenever it is not running.
            actIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(HoneyReaprovisionamientoPageViewModel.IsBusyAprovisionamientoExistente));
            actIndicator.SetBinding(VisualElement.IsVisibleProperty, nameof(HoneyReaprovisionamientoPageViewModel.IsBusyAprovisionamientoExistente));
            Grid.SetColumnSpan(actIndicator, 2);
            grid.Add(actIndicator);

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
            btnYes.SetBinding(VisualElement.IsVisibleProperty, nameof(HoneyReaprovisionamientoPageViewModel.IsVisibleAprovisionamientoExistenteButtons));
            btnYes.SetBinding(Button.CommandProperty, nameof(HoneyReaprovisionamientoPageViewModel.AgregarAprovisionamientoExistenteCommand));
            // With no column set, this button stays in column 0 and aligns left within that half.
            Grid.SetColumnSpan(btnYes, 1);
            grid.Add(btnYes);

            var btnNo = new Button
            {
                StyleId = "btnNo",
                VerticalOptions = LayoutOptions.Center,
                Text = "Cancelar",
                HorizontalOptions = LayoutOptions.End
            };
            btnNo.SetBinding(VisualElement.IsVisibleProperty, nameof(HoneyReaprovisionamientoPageViewModel.IsVisibleAprovisionamientoExistenteButtons));
            btnNo.FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Button));
            btnNo.SetBinding(Button.CommandProperty, nameof(HoneyReaprovisionamientoPageViewModel.CloseAprovisionamientoExistenteCommand));
            btnNo.FontFamily = "lato";
            // Spanning both columns with End alignment puts the button at the right edge of the
            // full grid width.
            Grid.SetColumnSpan(btnNo, 2);
            grid.Add(btnNo);

            return grid;
        }
    }
}
