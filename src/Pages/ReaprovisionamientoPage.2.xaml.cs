using AlvoTia.Pages;
using AlvoTia.Utilities;
using CommunityToolkit.Mvvm.Messaging;
namespace AlvoTia.Pages;

public partial class ReaprovisionamientoPage : ContentPage
{
	public ReaprovisionamientoPage(ReaprovisionamientoPageViewModel viewModel)
	{
		InitializeComponent();
        // Assigned after InitializeComponent so the XAML bindings resolve against this view model.
        BindingContext = viewModel;
    }
    /// <summary>
    /// Runs the scan lookup whenever the item field loses focus, so an unchanged code re-runs the
    /// same lookup on each focus change.
    /// </summary>
    private void BarCodeEntry_Unfocused(object sender, FocusEventArgs e)
    {
        ((ReaprovisionamientoPageViewModel)BindingContext).QueryableBarCodeResultCommand.Execute(BarCodeEntry.Text);
    }
}
