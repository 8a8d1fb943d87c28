/*
 * Wires the page's close-menu click and the reading-upload buttons to commands and properties of
 * its HoneyPickStockViewModel binding context.
 */
using System;
using AlvoTia.ViewModels;
using AlvoTia.ViewModels.PickeoStock;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.Shapes;

namespace AlvoTia.Pages
{
    public partial class HoneyPickStockPage : ContentPage
    {
        /// <summary>
        /// As an async void handler it has no caller to receive an exception, so every failure is
        /// caught here and shown as an alert.
        /// </summary>
        private async void OnShowCloseMenuClick(object? sender, EventArgs e)
        {
            try
            {
                var vm = this.BindingContext as HoneyPickStockViewModel;
                // Comparing to true skips the call when the view model or command is missing or
                // CanExecute returns false.
                if (vm?.ShowCloseMenuCommand?.CanExecute(null) == true)
                    await vm.ShowCloseMenuCommand.ExecuteAsync(null);
            }
            catch (Exception ex)
            {
                // Failures while showing the alert itself are swallowed.
                try { await DisplayAlert("Error", ex.Message, "OK"); } catch { }
            }
        }

        private static void ApplySubidaLecturasBindings(Button subirLecturasButton, VisualElement botonesSubidaLectura, Button closeSubidaLecturasButton)
        {
            subirLecturasButton.SetBinding(Button.CommandProperty,
                new Binding(nameof(HoneyPickStockViewModel.SubirLecturasCommand)));

            // TwoWay lets visibility changes made on the element flow back into the view model.
            botonesSubidaLectura.SetBinding(VisualElement.IsVisibleProperty,
                new Binding(nameof(HoneyPickStockViewModel.IsVisibleBotonesSubidaLectura), BindingMode.TwoWay));

            closeSubidaLecturasButton.SetBinding(Button.CommandProperty,
                new Binding(nameof(HoneyPickStockViewModel.CloseSubidaLecturasCommand)));
        }
    }
}
