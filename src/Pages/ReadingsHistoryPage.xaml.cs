/*
 * Builds the page's XAML controls and binds them to the view model it receives.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using AlvoTia.Models;

namespace AlvoTia.Pages;

public partial class ReadingsHistoryPage : ContentPage
{
	public ReadingsHistoryPage(CabeceraLecturasHistorialViewModel vm)
	{
        InitializeComponent();
        // Set after InitializeComponent, so bindings attach to already-created controls.
        BindingContext = vm;
    }
}
