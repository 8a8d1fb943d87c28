/*
 * Page shell whose only logic is running the XAML setup, then binding its controls to the injected
 * view model.
 */
using AlvoTia.Models;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Controls;

namespace AlvoTia.Pages;

public partial class HeaderHistorialPage : ContentPage
{
    public HeaderHistorialPage(CabeceraHistorialViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
