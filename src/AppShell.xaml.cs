/*
 * Builds the app's navigation. It registers named routes so pages can be pushed by class name. It
 * then adds one tab bar whose tabs each create their page lazily from a DataTemplate. The Stock
 * and replenishment tabs pick their page type from the device manufacturer string read when the
 * shell is created. Some tabs are hidden but still hold a page. Any failure during setup is
 * logged, and the shell keeps whatever it had built by then.
 */
using AlvoTia.Interfaces;
using AlvoTia.Pages;
using AlvoTia.Pages.CentroAyuda;
using Microsoft.Maui.Devices;
using AlvoTia.Utils;
namespace AlvoTia;

public partial class AppShell : Shell
{
    /// <summary>
    /// Read once per shell instance as a field initializer, before the constructor body runs, so
    /// both template choices below see the same value.
    /// </summary>
    string device = DeviceInfo.Manufacturer;

    public AppShell()
    {
        try
        {
            InitializeComponent();
            // nameof keeps each route string identical to the page class name, so navigation by
            // name finds the registered type; renaming a class changes its route.
            Routing.RegisterRoute(nameof(InitialPage), typeof(InitialPage));
            Routing.RegisterRoute(nameof(AppShell), typeof(AppShell));

            Routing.RegisterRoute(nameof(ReadingDetailPage), typeof(ReadingDetailPage));
            Routing.RegisterRoute(nameof(PickStockPage), typeof(PickStockPage));
            Routing.RegisterRoute(nameof(HoneyPickStockPage), typeof(HoneyPickStockPage));
            Routing.RegisterRoute(nameof(ReadingsHistoryPage), typeof(ReadingsHistoryPage));
            Routing.RegisterRoute(nameof(HistoryDetailPage), typeof(HistoryDetailPage));
            Routing.RegisterRoute(nameof(HeaderHistorialPage), typeof(HeaderHistorialPage));
            Routing.RegisterRoute(nameof(PickPedidosPage), typeof(PickPedidosPage));
            Routing.RegisterRoute(nameof(PedidoDetailPage), typeof(PedidoDetailPage));
            Routing.RegisterRoute(nameof(CargarArticuloPedidoPage), typeof(CargarArticuloPedidoPage));
            Routing.RegisterRoute(nameof(HelpCenterPage), typeof(HelpCenterPage));
            Routing.RegisterRoute(nameof(HoneyCargarArticuloPedidoPage), typeof(HoneyCargarArticuloPedidoPage));

            // Cambiamos el Data Template de la Stock Page, si se detecta un Honeywell
            DataTemplate stockTemplate = new DataTemplate(typeof(PickStockPage));
            // String.Contains is ordinal and case-sensitive here, so a manufacturer reported with
            // different casing keeps the default Stock page.
            if (device.Contains("Honeywell"))
            {
                stockTemplate = new DataTemplate(typeof(HoneyPickStockPage));
            }

            // Same manufacturer rule as the Stock tab, applied to the replenishment page; the two
            // checks must stay in step to give one device a consistent pair of pages.
            DataTemplate reaprovisionamientoTemplate = new DataTemplate(typeof(ReaprovisionamientoPage));
            if (device.Contains("Honeywell"))
            {
                reaprovisionamientoTemplate = new DataTemplate(typeof(HoneyReaprovisionamientoPage));
            }

            // Tabs appear in the order listed; those with IsVisible false are left out of the bar
            // but remain part of the shell's items.
            this.Items.Add(new TabBar
            {
                Items =
                    {
                        new Tab
                        {
                            Title = "Menú",
                            Icon = "menubar.svg",
                            Items =
                            {
                                new ShellContent
                                {
                                    // A ShellContent with a ContentTemplate builds its page only
                                    // when the tab is first shown, so page constructors do not run
                                    // at startup.
                                    ContentTemplate = new DataTemplate(typeof(MainPage)),
                                }
                            }
                        },
                        new Tab
                        {
                            Title = "Configuración",
                            Icon = "settings.svg",
                            Items =
                            {
                                new ShellContent
                                {
                                    ContentTemplate = new DataTemplate(typeof(ConfigPage)),
                                }
                            }
                        },
                        new Tab
                        {
                            Title = "Stock",
                            Icon = "stock.svg",
                            Items =
                            {
                                new ShellContent
                                {
                                    // The explicit route gives this tab a fixed name for absolute
                                    // navigation, whichever of the two page types the template
                                    // holds.
                                    ContentTemplate = stockTemplate,
                                    Route = "StockTab",
                                }
                            }
                        },
                       
                        new Tab
                        {
                            Title = "Pedidos",
                            Icon = "orders.svg",
                            IsVisible = true,
                            Items =
                            {
                                new ShellContent
                                {
                                    // No route is set, so Shell assigns this content a generated
                                    // one.
                                    ContentTemplate = new DataTemplate(typeof(PickPedidosPage))
                                }
                            }
                        },
                        new Tab
                        {
                            Title = "Cargamento",
                            Icon = "pickcargo.svg",
                            IsVisible = false,
                            Items =
                            {
                                new ShellContent
                                {
                                    
                                }
                            }
                        },
                        new Tab
                        {
                            Title = "Reaprovicionamiento",
                            Icon = "reaprovicionamiento.svg",
                            IsVisible = true,
                            Items =
                            {
                                new ShellContent
                                {
                                    // Holds whichever replenishment page type was chosen above.
                                    ContentTemplate = reaprovisionamientoTemplate,
                                }
                            }
                        },

                        new Tab
                        {
                            Title = "",

                            IsVisible = false,

                            Items =
                            {

                                new ShellContent
                                {
                                    // Hidden tab that still hosts InitialPage, so the page lives
                                    // in the shell even though the bar never shows it.
                                    ContentTemplate = new DataTemplate(typeof(InitialPage)),
                                }
                            }
                        }
                    }

            });
        }
        catch (Exception)
        {
            // Registration and tab building share this one handler, so a failure anywhere above
            // stops the remaining steps.
            MyLogger.logger.Error("Error al intentar registrar las rutas disponibles para navegar en AppShell.");
        }

    }
}
