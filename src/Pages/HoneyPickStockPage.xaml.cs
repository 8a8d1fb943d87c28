namespace AlvoTia.Pages;
public partial class HoneyPickStockPage : ContentPage
{
	/// <summary>
	/// The view model arrives by constructor injection and serves as the binding context for every
	/// binding in the page's XAML.
	/// </summary>
	public HoneyPickStockPage(HoneyPickStockViewModel model)
	{
		InitializeComponent();
		// Set after InitializeComponent so the compiled bindings resolve against the created
		// controls.
		BindingContext = model;
		// The quantity and existing-reading popups take their buttons from the footers built in
		// HoneyPickStockPage.Footers.cs.
		popupAddQuantity.FooterTemplate = CreateQuantityActionsTemplate();
		popupExisteLectura.FooterTemplate = new DataTemplate(LoadLecturaExistenteTemplate);
		Appearing += model.PickStockPage_Loaded;
		AlvoTia.Utils.LectorHoneywell.Conectar(this, model.MBarcodeReader_BarcodeDataReady);
	}
}
