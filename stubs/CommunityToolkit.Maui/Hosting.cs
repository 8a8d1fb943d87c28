// Stand-in for CommunityToolkit.Maui's UseMauiCommunityToolkit and for namespaces the app only
// names in usings (the real library is not served here).
namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        /// <summary>Nothing to register: the stand-in needs no handlers or services.</summary>
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
    }
}

namespace CommunityToolkit.Maui.Converters
{
    /// <summary>Makes the namespace exist: src/Utils/MyLogger.cs has `using CommunityToolkit.Maui.Converters;`
    /// but uses no converter.</summary>
    public static class NamespaceAnchor { }
}

namespace CommunityToolkit.Maui.Core.Extensions
{
    /// <summary>Makes the namespace exist: src/Pages/HoneyPickStockPage.Footers.cs has
    /// `using CommunityToolkit.Maui.Core.Extensions;` but uses nothing from it.</summary>
    public static class NamespaceAnchor { }
}
