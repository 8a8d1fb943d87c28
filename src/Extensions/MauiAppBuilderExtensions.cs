/*
 * Registers the app's services, pages, view models and popups in the MAUI dependency container.
 * Singletons give one shared instance for the app's lifetime. Transients give a new instance on
 * each resolve, so pages, view models and popups start fresh each time. It must run before
 * builder.Build(), because the container is built from whatever is registered at that point. An
 * exception during registration is logged and swallowed, and the registrations made before it stay
 * in place.
 */
using AlvoTia.DataAccess;
using AlvoTia.Interfaces;
using AlvoTia.Pages;
using AlvoTia.Pages.Popups;
using AlvoTia.Services;
using AlvoTia.Utils;
using CommunityToolkit.Maui;
using Syncfusion.Maui.Core.Hosting;
using System;

namespace AlvoTia.Extensions
{
    public static class MauiAppBuilderExtensions
    {
        public static void ConfigureAlvoTia(this MauiAppBuilder builder)
        {
            try
            {
                // Registers the existing Connectivity.Current object itself, so consumers get that
                // instance rather than one built by the container.
                builder.Services.AddSingleton(Microsoft.Maui.Networking.Connectivity.Current);
                builder.Services.AddSingleton<LocalDb>();
                // This interface registration and the concrete ToastAlertService registration
                // below are separate. Resolving each gives a different singleton instance, so
                // state held in one is not seen through the other.
                builder.Services.AddSingleton<IToastAlertService, ToastAlertService>();
                builder.Services.AddSingleton<INavigationService, NavigationService>();
                builder.Services.AddSingleton<ToastAlertService>();
                builder.Services.AddSingleton<UrlService>();
                builder.Services.AddSingleton<MaestroSerialesService>();
                builder.Services.AddTransient<MainPage>();
                builder.Services.AddTransient<MainPageViewModel>();

                builder.Services.AddTransient<InitialPage>();
                builder.Services.AddTransient<LoginViewModel>();
                builder.Services.AddSingleton<LoginService>();

                builder.Services.AddTransient<ConfigPage>();
                builder.Services.AddTransient<ConfigPageViewModel>();
                // Transient, unlike the other services, so each consumer gets its own
                // MaestroProductosService instance.
                builder.Services.AddTransient<MaestroProductosService>();

                builder.Services.AddSingleton<ConfigCodigosBarraService>();

                builder.Services.AddTransient<PickPedidosPage>();
                builder.Services.AddTransient<PedidosViewModel>();
                builder.Services.AddSingleton<PedidosService>();

                builder.Services.AddTransient<PedidoDetailPage>();
                builder.Services.AddTransient<DetallePedidoViewModel>();
                builder.Services.AddSingleton<DetallePedidoService>();

                builder.Services.AddTransient<CargarArticuloPedidoPage>();
                builder.Services.AddTransient<CargarArticuloPedidoViewModel>();

                builder.Services.AddTransient<PickStockPage>();
                builder.Services.AddTransient<PickStockViewModel>();
                builder.Services.AddSingleton<LecturasService>();

                builder.Services.AddTransient<HoneyPickStockPage>();
                builder.Services.AddTransient<HoneyPickStockViewModel>();

                builder.Services.AddTransient<ReadingDetailPage>();
                builder.Services.AddTransient<ReadingDetailViewModel>();

                builder.Services.AddTransient<HeaderHistorialPage>();
                builder.Services.AddTransient<CabeceraHistorialViewModel>();


                builder.Services.AddTransient<ReadingsHistoryPage>();
                builder.Services.AddTransient<CabeceraLecturasHistorialViewModel>();

                builder.Services.AddTransient<ReaprovisionamientoPage>();
                builder.Services.AddTransient<ReaprovisionamientoPageViewModel>();

                builder.Services.AddTransient<HoneyReaprovisionamientoPage>();
                builder.Services.AddTransient<HoneyReaprovisionamientoPageViewModel>();

                builder.Services.AddTransient<HoneyCargarArticuloPedidoPage>();
                builder.Services.AddTransient<HoneyCargarArticuloPedidoViewModel>();

                //Popups
                builder.Services.AddTransient<AddUrlPopup>();
                builder.Services.AddTransient<AddManualReadingPopup>();
                builder.Services.AddTransient<UploadReadingsPopup>();
                builder.Services.AddTransient<AgregarAprovisionManualPopup>();
                builder.Services.AddTransient<HoneyAgregarAprovisionManualPopup>();
                builder.Services.AddTransient<SubirAprovisionamientoPopup>();
            }
            catch (Exception ex)
            {
                // Logs through MyLogger and carries on, so the app still starts; a missing
                // registration only shows up later, when something fails to resolve.
                MyLogger.logger.Error(ex, "Error en MauiAppBuilderExtensions.ConfigureAlvoTia");

            }

        }
    }
}
