namespace AlvoTia.Resources.Styles {
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    [global::Microsoft.Maui.Controls.Xaml.XamlCompilationAttribute(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
    public partial class Styles: global::Microsoft.Maui.Controls.ResourceDictionary {
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Maui.Controls.SourceGen","1.0.0.0")]
        public Styles() {
            // Loads the colours and styles from Styles.xaml at construction; without this call the
            // dictionary stays empty for every screen.
            this.InitializeComponent();
        }
    }
}
