/*
 * Binds a popup to a HoneyPickStockViewModel, sets "." as the thread's decimal separator, and
 * chains entry focus from product code through quantity to weight.
 */
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.Input;
using System;

namespace AlvoTia.Pages.Popups
{
    public partial class HoneyAddManualReadingPopup : Popup
    {

        public HoneyAddManualReadingPopup(HoneyPickStockViewModel vm)
        {
            InitializeComponent();
            this.BindingContext = vm;
            // This replaces the thread's culture and is not restored when the popup closes. Number
            // parsing elsewhere on the thread then expects ".", so "1,5" no longer reads as one
            // and a half.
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
            // The sender check limits the focus move to completions raised by the quantity entry.
            if (sender == QuantityEntry)
            {
                WeightEntry.Focus();
            }
        }
    }
}
