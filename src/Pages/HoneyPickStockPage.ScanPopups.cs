/*
 * Builds and shows the scan-related Syncfusion popups for the picking page, and passes hardware
 * barcode scans to the view model. The constructor subscribes OnBarReaderHandler to the shared
 * BarcodeService scan event. Each scan then writes the code into the view model and runs its
 * ScanCommand. The three popup methods follow one pattern: on first use they build an SfPopup on
 * the main thread, store it in a page field and show it. Later calls reuse the stored popup and
 * only set IsOpen. Popup texts and button commands are bound to view-model members, so the view
 * model decides the wording and what each button does.
 */
using AlvoTia.Controls;
using Syncfusion.Maui.Popup;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Handlers;
using CommunityToolkit.Maui.Behaviors;
using Microsoft.Maui.Controls.Internals;

using AlvoTia.DataContext;
using AlvoTia.Model;
using AlvoTia.Constants;
using AlvoTia.DataContext.LocalTables;
namespace AlvoTia.Pages;
public partial class HoneyPickStockPage : ContentPage
{
    /// <summary>
    /// Same instance that the constructor assigns as BindingContext; OnBarReaderHandler writes each
    /// scanned code into it and runs its scan command.
    /// </summary>
    HoneyPickStockViewModel viewModel;
    /// <summary>
    /// Created empty by the constructor, so it is not null once the page exists.
    /// </summary>
    List<HoneyReadItem> Lecturas { get; set; }
    public HoneyPickStockPage(HoneyPickStockViewModel viewModel)
	{
		InitializeComponent();

        // Subscribes to the singleton scanner service's event. Every page instance that is
        // constructed adds its own handler, so each scan reaches OnBarReaderHandler on every
        // subscribed instance.
        BarcodeService.Instance.OnDataWedgeScannedEvent += OnBarReaderHandler;

        // The field and the BindingContext are the same object, so the typed
        // HoneyPickStockViewModel bindings in the popups and the scan handler work on one view
        // model.
        BindingContext = this.viewModel = viewModel;
        Lecturas = new List<HoneyReadItem>();
    }

    /// <summary>
    /// Shows the popup for a scanned barcode that is not linked to any product. codigoBarras only
    /// feeds the literal texts captured when the popup is first built; once the bindings apply, the
    /// view model supplies the displayed wording.
    /// </summary>
    private async void ShowProductLinkErrorPopup(string codigoBarras)
    {

        // The popup is built once and cached in PopupErrorLinea. The field is assigned only inside
        // the queued main-thread action, so a second call made before that action runs also sees
        // null and queues another build.
        if (PopupErrorLinea == null)
        {
            // Prevenir el bloqueo agregando la instanciación a una sección del hilo principal del UI.
            MainThread.BeginInvokeOnMainThread(async () =>
            {

                // StaysOpen true means a tap outside does not dismiss this popup, so it has to be
                // closed from within it. With ShowHeader false, the HeaderTemplate below is not
                // displayed until ShowHeader is turned on.
                PopupErrorLinea = new SfPopup
                {
                    AccentColor = AppColors.PickColor,
                    HeaderTitle = $"El codigo {codigoBarras} no pudo ser vinculado",
                    Message = $"Se ha detectado que el producto con codigo de barras {codigoBarras} no esta vinculado a un producto, Contactar a un líder Honey",
                    HeightRequest = 250,
                    StaysOpen = true,
                    AnimationMode = AnimationMode.None,
                    ShowCloseButton = false,
                    ShowHeader = false,
                    ShowFooter = false,
                    IsFullScreen = false,
                    ShowOverlay = false,
                    OverlayMode = BackgroundOverlayMode.Transparent,
                    BackgroundColor = AppColors.LightGrayColor,

                    HeaderTemplate = new DataTemplate(() =>
                    {
                        // If anything throws while the header is built, the factory returns null,
                        // so the popup gets no header content and does not crash.
                        try
                        {
                            var title = new Label
                            {
                                Text = $"El codigo {codigoBarras} no pudo ser vinculado",
                                TextColor = AppColors.WhiteColor,
                                VerticalOptions = LayoutOptions.Center,
                                Margin = new Thickness(10, 0, 0, 0)
                            };

                            var layout = new StackLayout
                            {
                                HeightRequest = 40,
                                BackgroundColor = Colors.Gray,
                                Orientation = StackOrientation.Horizontal,
                                Margin = new Thickness(15, 0, 0, 0),
                                Children =
                                {
                                    title
                                }
                            };

                            // When the binding applies, ErrorVinculacionTitle from the view model
                            // replaces the literal Text set above.
                            title.SetBinding(Label.TextProperty, static (HoneyPickStockViewModel viewModel) => viewModel.ErrorVinculacionTitle);

                            return layout;
                        }
                        catch (Exception ex) { }
                        return null;
                    }),

                    ContentTemplate = new DataTemplate(() =>
                    {
                        try
                        {
                            var body = new Label
                            {
                                Text = $"Se ha detectado que el producto con codigo de barras {codigoBarras} no esta vinculado a un producto, Contactar a un líder Honey",
                                TextColor = AppColors.DarkColor,
                                FontSize = 17,
                                Margin = new Thickness(10, 10, 10, 10)
                            };

                            // Bound the same way as the title: the body follows
                            // ErrorVinculacionMessage, and the barcode text above only serves as
                            // the initial value.
                            body.SetBinding(Label.TextProperty, static (HoneyPickStockViewModel viewModel) => viewModel.ErrorVinculacionMessage);

                            var noButton = new Button
                            {
                                Text = "Entendido",
                                HorizontalOptions = LayoutOptions.Center,
                                WidthRequest = 272,
                                Margin = new Thickness(0, 0, 0, 5),
                                Padding = new Thickness(0, 0, 0, 5),
                                BackgroundColor = AppColors.PickColor,
                            };

                            // The only button runs the view model's SetNewBarcodeCommand. Whatever
                            // happens next, including closing this popup, depends on that command.
                            noButton.SetBinding(Button.CommandProperty, static (HoneyPickStockViewModel viewModel) => viewModel.SetNewBarcodeCommand);

                            var layout = new StackLayout
                            {
                                Children =
                                {
                                    body,
                                    noButton,
                                }
                            };

                            return layout;
                        }
                        catch (Exception ex) { }
                        return null;
                    })
                };

                // Awaited inside the queued action, so the calling method has already returned
                // before the popup is built or shown.
                await PopupErrorLinea.ShowAsync();

            });

        }
        else
        {
            // Reuse path: this only reopens the cached popup and does not rebuild the templates,
            // so new wording must come through the bound view-model properties.
            PopupErrorLinea.IsOpen = true;
        }

    }
    /// <summary>
    /// Warns that a scanned product is already in the list and offers accept or cancel through
    /// view-model commands. product.Nombre is read only when the popup is first built, so product
    /// must be non-null on that call; later calls do not use the argument.
    /// </summary>
    private async void ShowProductExistPopup(HoneyReadItem product)
    {

        // Same build-once pattern as the link-error popup, with the popup cached in
        // PopupProductoExiste.
        if (PopupProductoExiste == null)
        {
            // Prevenir el bloqueo agregando la instanciación a una sección del hilo principal del UI.
            MainThread.BeginInvokeOnMainThread(async () =>
            {

                PopupProductoExiste = new SfPopup
                {
                    AccentColor = AppColors.PickColor,
                    HeaderTitle = $"El producto ya existe en la Lista",
                    Message = $"El producto {product.Nombre} ya ha sido ingresado anteriormente",
                    HeightRequest = 250,
                    StaysOpen = true,
                    AnimationMode = AnimationMode.None,
                    ShowCloseButton = false,
                    ShowHeader = false,
                    ShowFooter = false,
                    IsFullScreen = false,
                    ShowOverlay = false,
                    OverlayMode = BackgroundOverlayMode.Transparent,
                    BackgroundColor = AppColors.LightGrayColor,

                    HeaderTemplate = new DataTemplate(() =>
                    {
                        try
                        {
                            var title = new Label
                            {
                                Text = $"Producto ya existe en la Lista",
                                TextColor = AppColors.WhiteColor,
                                VerticalOptions = LayoutOptions.Center,
                                Margin = new Thickness(10, 0, 0, 0)
                            };

                            var layout = new StackLayout
                            {
                                HeightRequest = 40,
                                BackgroundColor = Colors.Gray,
                                Orientation = StackOrientation.Horizontal,
                                Margin = new Thickness(15, 0, 0, 0),
                                Children =
                                {
                                    title
                                }
                            };

                            // The header title follows the view model's ProductoExitente property
                            // once the binding applies.
                            title.SetBinding(Label.TextProperty, static (HoneyPickStockViewModel viewModel) => viewModel.ProductoExitente);

                            return layout;
                        }
                        catch (Exception ex) { }
                        return null;
                    }),

                    ContentTemplate = new DataTemplate(() =>
                    {
                        try
                        {
                            // This template captures the product from the first build. Each time
                            // the template is instantiated, it starts from that product's name
                            // until the binding below supplies ProductoExitenteMessage.
                            var body = new Label
                            {
                                Text = $"El producto {product.Nombre} ya ha sido ingresado anteriormente",
                                TextColor = AppColors.DarkColor,
                                FontSize = 17,
                                Margin = new Thickness(10, 10, 10, 10)
                            };

                            body.SetBinding(Label.TextProperty, static (HoneyPickStockViewModel viewModel) => viewModel.ProductoExitenteMessage);

                            var yesButton = new Button
                            {
                                Text = "Aceptar",
                                HorizontalOptions = LayoutOptions.Center,
                                WidthRequest = 272,
                                Margin = new Thickness(0, 0, 0, 5),
                                Padding = new Thickness(0, 0, 0, 5),
                                BackgroundColor = AppColors.PickColor,
                            };

                            var cancelarButton = new Button
                            {
                                Text = "Cancelar",
                                HorizontalOptions = LayoutOptions.Center,
                                WidthRequest = 272,
                                Margin = new Thickness(0, 0, 0, 5),
                                Padding = new Thickness(0, 0, 0, 5),
                                BackgroundColor = AppColors.PickColor,
                            };

                            // Accept and cancel run two separate view-model commands, so the
                            // decision about the repeated product is handled in the view model and
                            // this page only wires the buttons.
                            yesButton.SetBinding(Button.CommandProperty, static (HoneyPickStockViewModel viewModel) => viewModel.AceptarProductoExistenteCommand);
                            cancelarButton.SetBinding(Button.CommandProperty, static (HoneyPickStockViewModel viewModel) => viewModel.CancelarProductoExistenteCommand);

                            var layout = new StackLayout
                            {
                                Children =
                                {
                                    body,
                                    yesButton,
                                    cancelarButton
                                }
                            };

                            return layout;
                        }
                        catch (Exception ex) { }
                        return null;
                    })
                };

                // As with the link-error popup, the show happens inside the queued main-thread
                // action, after the field has been assigned.
                await PopupProductoExiste.ShowAsync();

            });

        }
        else
        {
            // Reopens the cached duplicate-product popup; the product passed on this call is not
            // shown unless the bound properties have changed.
            PopupProductoExiste.IsOpen = true;
        }

    }
    /// <summary>
    /// Asks the user to approve a scan whose weight exceeds the tolerance limit. It takes no
    /// arguments because the displayed texts and both actions all come from the view model.
    /// </summary>
    private async void ShowScanApprovalPopup()
    {

        // Same build-once pattern, with the popup cached in PopupAproboarEscaneo.
        if (PopupAproboarEscaneo == null)
        {
            // Prevenir el bloqueo agregando la instanciación a una sección del hilo principal del UI.
            MainThread.BeginInvokeOnMainThread(async () =>
            {

                // Unlike the other two popups, StaysOpen is false, so a tap outside closes it
                // without running either command. No AccentColor or BackgroundColor is set here,
                // so the popup's defaults apply.
                PopupAproboarEscaneo = new SfPopup
                {
                    HeaderTitle = "Peso excede el Limite de tolerancia",
                    Message = $"Se ha detectado que se exedio el limite de peso",
                    HeightRequest = 250,
                    StaysOpen = false,
                    AnimationMode = AnimationMode.None,
                    ShowCloseButton = false,
                    ShowHeader = false,
                    ShowFooter = false,
                    IsFullScreen = false,
                    ShowOverlay = false,
                    OverlayMode = BackgroundOverlayMode.Transparent,

                    HeaderTemplate = new DataTemplate(() =>
                    {
                        try
                        {
                            var title = new Label
                            {
                                Text = $"Peso excede el Limite de tolerancia",
                                TextColor = AppColors.WhiteColor,
                                VerticalOptions = LayoutOptions.Center,
                                Margin = new Thickness(10, 0, 0, 0)
                            };

                            var layout = new StackLayout
                            {
                                HeightRequest = 40,
                                BackgroundColor = Colors.Gray,
                                Orientation = StackOrientation.Horizontal,
                                Margin = new Thickness(15, 0, 0, 0),
                                Children =
                                {
                                    title
                                }
                            };

                            // The title follows LimitePesoTitle from the view model once the
                            // binding applies.
                            title.SetBinding(Label.TextProperty, static (HoneyPickStockViewModel viewModel) => viewModel.LimitePesoTitle);

                            return layout;
                        }
                        catch (Exception ex) { }
                        return null;
                    }),

                    ContentTemplate = new DataTemplate(() =>
                    {
                        try
                        {
                            var body = new Label
                            {
                                Text = $"Se ha detectado que se exedio el limite de peso",
                                TextColor = AppColors.DarkColor,
                                FontSize = 17,
                                Margin = new Thickness(10, 10, 10, 10)
                            };

                            // The body text follows LimitePesoMessage; the literal weight message
                            // is only the initial value.
                            body.SetBinding(Label.TextProperty, static (HoneyPickStockViewModel viewModel) => viewModel.LimitePesoMessage);

                            var yesButton = new Button
                            {
                                Text = "Aceptar",
                                HorizontalOptions = LayoutOptions.Center,
                                WidthRequest = 272,
                                Margin = new Thickness(0, 0, 0, 5),
                                Padding = new Thickness(0, 0, 0, 5),
                                BackgroundColor = AppColors.PickColor,
                            };

                            var cancelarButton = new Button
                            {
                                Text = "Cancelar",
                                HorizontalOptions = LayoutOptions.Center,
                                WidthRequest = 272,
                                Margin = new Thickness(0, 0, 0, 5),
                                Padding = new Thickness(0, 0, 0, 5),
                                BackgroundColor = AppColors.PickColor,
                            };

                            // These commands differ from the duplicate-product ones, so accepting
                            // or cancelling an overweight scan leads to its own view-model
                            // handling.
                            yesButton.SetBinding(Button.CommandProperty, static (HoneyPickStockViewModel viewModel) => viewModel.AceptarProductoCommand);
                            cancelarButton.SetBinding(Button.CommandProperty, static (HoneyPickStockViewModel viewModel) => viewModel.CancelarProductoCommand);

                            var layout = new StackLayout
                            {
                                Children =
                                {
                                    body,
                                    yesButton,
                                    cancelarButton
                                }
                            };

                            return layout;
                        }
                        catch (Exception ex) { }
                        return null;
                    })
                };

                await PopupAproboarEscaneo.ShowAsync();

            });

        }
        else
        {
            // Reopens the cached overweight popup; any wording for this scan must already be set
            // on the bound view-model properties.
            PopupAproboarEscaneo.IsOpen = true;
        }

    }
    /// <summary>
    /// Runs whenever the page receives a new size. The base call keeps the normal page layout, and
    /// the overlay surface is then asked to repaint for the new dimensions.
    /// </summary>
    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
        weightImageOverlay.InvalidateSurface();
    }

    /// <summary>
    /// Runs once for each scan raised by BarcodeService. Example: a scan of 750100 sets
    /// viewModel.codigoBarras to "750100" and then executes ScanCommand.
    /// </summary>
    private async void OnBarReaderHandler(string barCode)
    {
        // Set before the command starts, so the command finds this scan's code on the view model
        // and not the previous one.
        viewModel.codigoBarras = barCode;
        // No command parameter is passed, so the barcode reaches the command only through
        // codigoBarras. Awaiting lets this handler wait for the command to finish.
        await viewModel.ScanCommand.ExecuteAsync(null);
    }

    /// <summary>
    /// Runs AcceptOverlayCanvas first and then requests a repaint, so the overlay is redrawn after
    /// that step.
    /// </summary>
    public void CleanOverlay()
    {
        AcceptOverlayCanvas();
        weightImageOverlay.InvalidateSurface();
    }

    public void AcceptOverlayCanvas()
    {
    }
    /// <summary>
    /// Holds the item from the last invoked swipe action; it is null until one is invoked.
    /// </summary>
    HoneyReadItem SelectedItem { get; set; }
    /// <summary>
    /// Takes the item from the SwipeItem's CommandParameter. The casts throw if the sender is not a
    /// SwipeItem or the parameter is another type; a null parameter sets SelectedItem to null.
    /// </summary>
    private void SwipeItem_Invoked(object sender, EventArgs e)
    {
        SwipeItem swipeItem = (SwipeItem)sender;
        SelectedItem = (HoneyReadItem)swipeItem.CommandParameter;
    }

    /// <summary>
    /// Only right swipes are cancelled, so swipe items can be revealed from the other direction
    /// only.
    /// </summary>
    private void itemListView_Swiping(object sender, Syncfusion.Maui.ListView.SwipingEventArgs e)
    {
        // Cancel the Swiping operation.
        if (e.Direction == Syncfusion.Maui.ListView.SwipeDirection.Right)
            e.Cancel = true;
    }
}
