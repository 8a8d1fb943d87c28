/*
 * Page bound to the passed-in view model, which also handles the page's appearing events.
 */
namespace AlvoTia.Pages{
public partial class PickPedidosPage : ContentPage
{
   
    public PickPedidosPage(PedidosViewModel vm)
    {
        InitializeComponent();
        BindingContext=vm;
        // The view model's handler runs each time the page appears, not only on first display.
        this.Appearing+= vm.OnAppearing;
    }


}
}
