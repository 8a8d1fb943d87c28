/*
 * Wires the page to its view model, installs the popup footer template and routes barcode-reader
 * events to the view model.
 */
namespace AlvoTia.Pages;

using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;

public partial class HoneyReaprovisionamientoPage : Microsoft.Maui.Controls.ContentPage
{
    public HoneyReaprovisionamientoPage(HoneyReaprovisionamientoPageViewModel vm)
    {
        // Must run first: it creates the named elements, such as the popup and the picker, that
        // are used below.
        InitializeComponent();
        BindingContext = vm;
        Appearing += vm.OnAppearing;
        // The existing-item popup's footer (Agregar / Cancelar) is built in HoneyReaprovisionamientoPage.AprovisionamientoExistenteTemplate.cs.
        AprovisionamientoExistentePopup.FooterTemplate = new DataTemplate(new AprovisionamientoExistenteTemplate().LoadDataTemplate);
        // The lambda awaits the view model's handler for each barcode event.
        AlvoTia.Utils.LectorHoneywell.Conectar(this, async (s, e) => await vm.MBarcodeReader_BarcodeDataReady(s, e));
    }

    protected override async void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);

        // Focus moves to the reader picker after every navigation to this page.
        mReaderPicker.Focus();
    }
}
