
/*
 * A picking page that passes its entry focus events and its Appearing event on to the
 * PickStockViewModel it is given, logging errors from setup and the unfocus handlers instead of
 * throwing them.
 */
namespace AlvoTia.Pages;

public partial class PickStockPage : ContentPage
{
    public PickStockPage(PickStockViewModel vm)
    {
        try
        {
            InitializeComponent();
            BindingContext = vm;
            // Appearing fires each time the page comes into view, so the view model's load handler
            // can run more than once per page.
            Appearing += vm.PickStockPage_Loaded;
        }
        catch (Exception ex)
        {
            Utils.MyLogger.logger.Error("Se produjo un error al intentar inicializar la pagina de pickeo." + ex.Message);
        }
    }

    private void BarCodeEntry_Unfocused(object sender, FocusEventArgs e)
    {
        try
        {
            // The as cast yields null if the binding context is not a PickStockViewModel, and the
            // call is then skipped.
            var viewModel = this.BindingContext as PickStockViewModel;
            if (viewModel != null)
            {
                viewModel.BarCodeEntry_Unfocused(sender, e);
            }
        }
        catch (Exception ex)
        {
            Utils.MyLogger.logger.Error("Se produjo un error al intentar pickear un articulo." + ex.Message);
        }
    }

    private void QuantityEntry_Focused(object sender, FocusEventArgs e)
    {
        if(sender is Entry entry)
        {
            // The quantity field is emptied before the view model sees the focus, so typing starts
            // blank.
            entry.Text = "";
            var viewModel = this.BindingContext as PickStockViewModel;
            if (viewModel != null)
            {
                viewModel.QuantityEntry_Focused(sender, e);
            }
        }
    }

    private void QuantityEntry_Unfocused(object sender, FocusEventArgs e)
    {
        try
        {
            var viewModel = this.BindingContext as PickStockViewModel;
            if (viewModel != null)
            {
                viewModel.QuantityEntry_Unfocused(sender, e);
            }
        }
        catch (Exception ex)
        {
            Utils.MyLogger.logger.Error(ex, "Se produjo un error al quitar foco del popup de agregar cantidad manual." + ex.Message);
        }
    }
}
