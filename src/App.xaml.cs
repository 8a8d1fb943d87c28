/*
 * Starts the application: registers the Syncfusion license, loads the XAML resources, sets the
 * shell as main page, then logs any unhandled exception. Failures in these steps are logged and
 * construction still finishes.
 */
using AlvoTia.Utils;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.ApplicationModel;
using Syncfusion.Licensing;
using static AlvoTia.Utils.MyLogger;

namespace AlvoTia
{
    public partial class App : Application
    {

        public App()
        {
            try {

                SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");
                InitializeComponent();
                MainPage = new AppShell();
                // Hooked last, so an exception thrown in the earlier steps reaches the catch below
                // rather than this handler.
                AppDomain.CurrentDomain.UnhandledException += (s, e) =>
                {
                    MyLogger.logger.Error("Error no controlado en App." + e.ExceptionObject.ToString());
                };
            } catch (Exception ex) {
                MyLogger.logger.Error(ex, "Error al intentar inicializar la aplicación en App.", ex.Message);
            }   
        }
    }
}
