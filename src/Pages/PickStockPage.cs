using AlvoTia.Pages.PickeoStock;

namespace AlvoTia.Pages;

public partial class PickStockPage : ContentPage
{
    /// <summary>
    /// View model arrives by constructor injection, so the page must be resolved from the
    /// container.
    /// </summary>
    public PickStockPage(PickStockViewModel viewModel)
    {
        InitializeComponent();
        // Assigned after InitializeComponent so XAML bindings resolve against this view model.
        BindingContext = viewModel;
    }
}
