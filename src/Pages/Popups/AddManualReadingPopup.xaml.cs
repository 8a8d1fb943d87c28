/*
 * Binds a popup to a PickStockViewModel and sets the current thread's culture to use "." as its
 * decimal separator. It moves focus from product code to quantity to weight as each entry is
 * completed.
 */
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.Input;

namespace AlvoTia.Pages.Popups
{
    public partial class AddManualReadingPopup : Popup
    {

        public AddManualReadingPopup(PickStockViewModel vm)
        {
            InitializeComponent();
            this.BindingContext = vm;
            // A clone is edited because the current culture may be read-only. The change stays on
            // the thread after the popup closes, so "2.5" then parses as two and a half.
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
