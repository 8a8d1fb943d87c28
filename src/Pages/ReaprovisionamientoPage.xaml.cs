using AlvoTia.Classes;
using AlvoTia.Models;
using CommunityToolkit.Maui.Core.Extensions;
using Syncfusion.Maui.DataSource.Extensions;

namespace AlvoTia.Pages;

public partial class HoneyReaprovisionamientoPage : ContentPage
{
    protected override async void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);

        // Runs on every navigation to this page, not only the first, so the hidden mReaderPicker
        // takes focus again each time.
        mReaderPicker.Focus();
    }
}
