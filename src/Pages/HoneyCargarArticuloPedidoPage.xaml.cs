/*
 * Binds the page to its view model and, through LectorHoneywell, sends each scan made while the
 * page is shown to the view model's handler. A delete tap on a row removes that row's serialized
 * product.
 */
namespace AlvoTia.Pages;

public partial class HoneyCargarArticuloPedidoPage : ContentPage
{
    readonly HoneyCargarArticuloPedidoViewModel vm;

    public HoneyCargarArticuloPedidoPage(HoneyCargarArticuloPedidoViewModel vm)
    {
        InitializeComponent();
        BindingContext = this.vm = vm;
        Utils.LectorHoneywell.Conectar(this, vm.MBarcodeReader_BarcodeDataReady);
    }

    void OnEliminarSerializadoClicked(object sender, EventArgs e) => vm.EliminarSerializado((ProductoSerializado)((BindableObject)sender).BindingContext);
}
