/*
 * Backs a MAUI resource dictionary whose paired XAML is compiled at build time.
 */
namespace AlvoTia.Resources.Styles {
    [global::Microsoft.Maui.Controls.Xaml.XamlCompilationAttribute(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
    public partial class Styles: global::Microsoft.Maui.Controls.ResourceDictionary {
        public Styles() {
            // Loads the entries declared in that XAML into this dictionary.
            this.InitializeComponent();
        }
    }
}
