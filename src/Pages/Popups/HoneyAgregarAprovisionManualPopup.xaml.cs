/*
 * Manual entry popup bound to the passed view model; pressing Enter moves focus from product code
 * to quantity, then to weight.
 */
using CommunityToolkit.Maui.Views;

namespace AlvoTia.Pages.Popups;

public partial class HoneyAgregarAprovisionManualPopup : Popup //Agregar aprovisionamiento manual Honeywell
{
	public HoneyAgregarAprovisionManualPopup(HoneyReaprovisionamientoPageViewModel vm)
	{
		InitializeComponent();
		BindingContext = vm;
		// Culture objects may be read-only, so a copy is changed instead.
		var customCulture = (System.Globalization.CultureInfo)System.Threading.Thread.CurrentThread.CurrentCulture.Clone();
		customCulture.NumberFormat.NumberDecimalSeparator = ".";
		// Set thread-wide, so later number parsing on this thread also uses '.'.
		System.Threading.Thread.CurrentThread.CurrentCulture = customCulture;
	}	

    private void ProductCodeEntry_Completed(object sender, EventArgs e)
    {
		if(sender == ProductCodeEntry)
		{
			QuantityEntry.Focus();
		}
    }

    private void QuantityEntry_Completed(object sender, EventArgs e)
    {
		if(sender == QuantityEntry)
		{
			WeightEntry.Focus();
		}
    }
}
