using AlvoTia.ViewModels.ReaprovisionamientoViewModels;

namespace AlvoTia.Pages;

public partial class ReaprovisionamientoPage : ContentPage
{
	public ReaprovisionamientoPage(ReaprovisionamientoPageViewModel viewModel)
	{
		InitializeComponent();

		ViewModel = viewModel;

		// Set after InitializeComponent so the layout's bindings resolve against this view model.
		BindingContext = ViewModel;

		// Starts with all busy indicators cleared and existing-entry buttons hidden until the view
		// model shows them.
		ViewModel.IsBusy = false;
        ViewModel.IsBusyAprovisionamientoExistente = false;
		ViewModel.IsVisibleAprovisionamientoExistenteButtons = false;
    }

	private ReaprovisionamientoPageViewModel ViewModel {  get;}
}
