/*
 * Builds the main page with its view model as binding context and appearing handler, then sets the
 * default culture for new threads; any failure is logged on the main thread with the Android app
 * version.
 */
using AlvoTia.Utils;
using System.Globalization;

namespace AlvoTia.Pages;

public partial class MainPage : ContentPage
{
    public MainPage(MainPageViewModel vm)
    {
        try
        {
            InitializeComponent();
            BindingContext = vm;
            Appearing += vm.OnAppearing;

            CultureInfo customCulture = new CultureInfo("es-ES");
            // Keeps Spanish formatting but uses a dot decimal separator, so 3.5 formats as "3.5"
            // rather than "3,5".
            customCulture.NumberFormat.NumberDecimalSeparator = ".";
            CultureInfo.DefaultThreadCurrentCulture = customCulture;
            CultureInfo.DefaultThreadCurrentUICulture = customCulture;
        }
        catch (Exception ex)
        {
            // The log line adds the installed version name, upper-cased, before the exception
            // messages.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                var context = Android.App.Application.Context;
                var version = context.PackageManager.GetPackageInfo(context.PackageName, 0);
                MyLogger.logger.Error("Se produjo una excepcion al intentar inicializar la pagina mainpage. VersionApp: "
                    + version.VersionName.ToUpper() + " - " + ex.Message + (ex.InnerException != null ? ex.InnerException.Message : string.Empty));
            });
        }
    }
}
