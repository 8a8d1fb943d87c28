/*
 * Builds the page around an injected ReaprovisionamientoPageViewModel: it becomes the binding
 * context, its existing-record busy and button flags start false, its OnAppearing runs on every
 * Appearing event, and the entry's unfocus event is forwarded to it.
 */
using CommunityToolkit.Mvvm.Messaging;

namespace AlvoTia.Pages;

public partial class ReaprovisionamientoPage : ContentPage
{
	public ReaprovisionamientoPage(ReaprovisionamientoPageViewModel viewModel)
	{
		InitializeComponent();

		ViewModel = viewModel;

		BindingContext = ViewModel;

        ViewModel.IsBusyAprovisionamientoExistente = false;
		ViewModel.IsVisibleAprovisionamientoExistenteButtons = false;
		Appearing += ViewModel.OnAppearing;
    }

	private ReaprovisionamientoPageViewModel ViewModel {  get;}

    private void BarCodeEntry_Unfocused(object sender, FocusEventArgs e)
    {
        ((ReaprovisionamientoPageViewModel)BindingContext).BarCodeEntry_Unfocused(sender, e);
    }
}
