
namespace AlvoTia.Pages
{
    public partial class ConfigPage : ContentPage
    {
        /// <summary>
        /// View model is supplied by the caller, not created here.
        /// </summary>
        public ConfigPage(ConfigPageViewModel vm)
        {
            // Context is set before layout loads, so bindings resolve immediately.
            this.BindingContext = vm;
            InitializeComponent();
        }
    }
}
