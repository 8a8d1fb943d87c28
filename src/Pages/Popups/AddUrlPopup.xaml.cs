/*
 * Binds a popup to a LoginViewModel and, once it has a parent, caps the urlpopup element's width
 * on large displays.
 */
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Devices;

namespace AlvoTia.Pages.Popups
{
    public partial class AddUrlPopup : Popup
    {
        public AddUrlPopup(LoginViewModel vm)
        {
            InitializeComponent();
            this.BindingContext = vm;
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            // MainDisplayInfo sizes are in pixels, so a 1080 by 1920 screen gets the 500 cap and
            // any smaller screen keeps the default width.
            if(DeviceDisplay.MainDisplayInfo.Height >= 1920 && DeviceDisplay.MainDisplayInfo.Width >= 1080)
            {
                urlpopup.MaximumWidthRequest = 500;
               
            }
        }
    } 
}
