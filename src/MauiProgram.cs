/*
 * Builds the MAUI host. It registers App, the Community Toolkit and fonts by file and alias, then
 * applies the ConfigureAlvoTia extension and Syncfusion core before building.
 */
using AlvoTia.Interfaces;
using Microsoft.Extensions.Logging;
using CommunityToolkit.Maui;
using Syncfusion.Maui.Core.Hosting;
using AlvoTia.Extensions;

namespace AlvoTia;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .UseMauiCommunityToolkit()
            .ConfigureFonts(fonts =>
            {
                fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
                fonts.AddFont("Lato-Bold.ttf", "Lato");
                // The same file is registered under two aliases differing only in case, so XAML
                // can use either spelling.
                fonts.AddFont("Lato-Bold.ttf", "lato");
            });

        builder.ConfigureAlvoTia();
        builder.ConfigureSyncfusionCore();

        return builder.Build();
    }



}
