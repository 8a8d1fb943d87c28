// Stand-in for Syncfusion.Maui.Core's ConfigureSyncfusionCore and Syncfusion.Licensing's
// SyncfusionLicenseProvider (the real libraries are not served here).
namespace Syncfusion.Maui.Core.Hosting
{
    public static class AppHostBuilderExtensions
    {
        /// <summary>Nothing to register: the stand-in controls need no handlers.</summary>
        public static MauiAppBuilder ConfigureSyncfusionCore(this MauiAppBuilder builder) => builder;
    }
}

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        /// <summary>Accepts no key: the argument is ignored, nothing is licensed and nothing checks it.</summary>
        public static void RegisterLicense(string licenseKey)
        {
        }
    }
}
