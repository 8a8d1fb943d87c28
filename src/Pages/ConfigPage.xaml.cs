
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
            // The product-master popup shows the three status rows of the download
            // (ConfigPage.ProductMasterContent.cs) and, in its footer beside "Cancelar", the
            // "Descargar" button (ConfigPage.ProductMasterFooter.cs).
            ProductMasterPopup.ContentTemplate = new DataTemplate(new ProductMasterContentTemplate().LoadDataTemplate);
            var pie = ProductMasterPopup.FooterTemplate;
            ProductMasterPopup.FooterTemplate = new DataTemplate(() =>
            {
                var grid = (Grid)pie.CreateContent();
                grid.Add((View)LoadDataTemplate(), 0, 0);
                return grid;
            });
        }
    }
}
