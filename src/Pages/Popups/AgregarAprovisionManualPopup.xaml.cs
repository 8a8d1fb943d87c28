/*
 * Binds a popup to a ReaprovisionamientoPageViewModel and makes "." the thread's decimal
 * separator. Completing the product code entry moves focus to quantity, and completing quantity
 * moves it to weight.
 */
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.Input;

namespace AlvoTia.Pages.Popups
{
    public partial class AgregarAprovisionManualPopup : Popup
    {
        public AgregarAprovisionManualPopup(ReaprovisionamientoPageViewModel vm)
        {
            InitializeComponent();
            this.BindingContext = vm;
            // The culture is cloned before its separator is changed and is then set for the whole
            // thread, so later parsing on this thread also reads "3.75" as three point seven five.
            System.Globalization.CultureInfo customCulture = (System.Globalization.CultureInfo)System.Threading.Thread.CurrentThread.CurrentCulture.Clone();
            customCulture.NumberFormat.NumberDecimalSeparator = ".";
            System.Threading.Thread.CurrentThread.CurrentCulture = customCulture;
        }

        private void ProductCodeEntry_Completed(object sender, EventArgs e)
        {
            if (sender == ProductCodeEntry)
            {
                QuantityEntry.Focus();
            }
        }

        private void QuantityEntry_Completed(object sender, EventArgs e)
        {
            if (sender == QuantityEntry)
            {
                WeightEntry.Focus();
            }
        }
    }
}
