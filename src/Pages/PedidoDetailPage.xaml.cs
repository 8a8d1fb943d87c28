/*
 * Binds a page to the injected view model, runs its handler whenever the page appears, and blocks
 * the hardware back button.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace AlvoTia.Pages
{
    public partial class PedidoDetailPage : ContentPage
    {
        public PedidoDetailPage(DetallePedidoViewModel vm)
        {
            InitializeComponent();
            BindingContext = vm;
            Appearing += vm.PedidoDetailPage_Appearing;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the page is not popped.
            return true;
        }
    }
}
