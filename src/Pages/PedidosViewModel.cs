/*
 * Backs the pending-orders page. Each time the page appears, OnAppearing starts Refresh, which
 * runs Init: Init checks the session, downloads the orders into the LocalDb and exposes them as
 * Pedidos, while the DescargandoPedidos, CanReload, NoData and EstadoDescarga flags drive the
 * view. Choosing an order fires the class's own PropertyChanged handler, which asks for
 * confirmation and navigates to the order detail page with its numint. A connectivity subscription
 * set up in the constructor warns the user whenever internet access is lost.
 */
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AlvoTia.DataAccess;
using AlvoTia.Interfaces;
using AlvoTia.Models;
using AlvoTia.Services;
using AlvoTia.Utils;
using System.Collections.ObjectModel;
using Microsoft.Maui.Networking;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace AlvoTia.Pages
{
    public partial class PedidosViewModel : ObservableObject, IQueryAttributable, INotifyPropertyChanged
    {
        // Inyección por constructor
        private readonly IConnectivity _connectivity;
        private readonly PedidosService _pedidosService;
        private readonly INavigationService _navigationService;
        private readonly IToastAlertService _toastAlertService;
        private readonly LocalDb db;

        // Propiedades observables
        [ObservableProperty]
        ObservableCollection<PedidoModel> pedidos;
        
        [ObservableProperty]
        PedidoModel selectedPedido;
        
        [ObservableProperty]
        bool noData;

        [ObservableProperty]
        bool descargandoPedidos;

        [ObservableProperty]
        bool canReload;

        [ObservableProperty]
        int pedidoIDToDelete;

        [ObservableProperty]
        string estadoDescarga;
        // Constructor con parámetros inyectados por DI
        public PedidosViewModel(
            IConnectivity connectivity,
            PedidosService pedidosService,
            IToastAlertService toastAlertService,
            INavigationService navigationService,
            LocalDb localDb)
        {
            // Failures during wiring are only logged, so the view model can still be built with
            // fields or subscriptions left unset.
            try
            {
                db = localDb;
                _navigationService = navigationService;
                _toastAlertService = toastAlertService;
                _connectivity = connectivity;
                _pedidosService = pedidosService;

                _connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
                EstadoDescarga = "";
                // The view model listens to its own property changes so that selecting an order in
                // the view triggers navigation without a separate command.
                PropertyChanged += PedidosViewModel_PropertyChanged;
            }
            catch (Exception ex)
            {
                MyLogger.logger.Error($"Se produjo una excepcion en el constructor de PedidosViewModel: {ex.Message}");
            }

        }
        
        // Métodos
        internal async Task Init()
        {
            try
            {
                // Flags are set before any await so the view shows the busy state and blocks
                // reloading while the download runs.
                DescargandoPedidos = true;
                CanReload          = false;
                NoData             = false;
                EstadoDescarga     = "Comprobando estado de la sesión...";

                // Orders are only downloaded when CheckSessionState returns false; otherwise the
                // user is sent to InitialPage and nothing is downloaded.
                if (!await SharedTools.CheckSessionState(db))
                {
                    await Task.Run(() =>
                    {
                        var cantidadRegistros = db.MaestroProductos.Count;
                    });

                    if (db.MaestroProductos.Count == 0)
                    {
                        await _toastAlertService.ShowToast("Debe descargar el maestro de productos!", ToastDuration.Long);
                    }

                    // Clears the bound list first, so the page is empty while the new download is
                    // in progress.
                    Pedidos?.Clear();

                    EstadoDescarga = "Descargando pedidos pendientes...";

                    // Passes the first UtilData record, or null when that table is empty, to the
                    // static download call.
                    var resultObtenerCabeceraPedidos = await PedidosService.DescargarPedidosAsync(
                    db.UtilData.FirstOrDefault());


                    if (resultObtenerCabeceraPedidos.pedidos != null && resultObtenerCabeceraPedidos.pedidos.Count > 0)
                    {
                        if (db.Pedidos.Count > 0)
                        {
                            db.Pedidos = null;
                        }

                        db.Pedidos = resultObtenerCabeceraPedidos.pedidos;

                        // Replaces the whole bound collection with a new one rather than adding
                        // items, so the view rebinds once instead of once per order.
                        Pedidos = new ObservableCollection<PedidoModel>(db.Pedidos.ToList());

                        NoData = false;
                    }
                    else
                    {
                        NoData = true;
                    }
                }
                else
                {
                    await _navigationService.GoToAsync("InitialPage", true);
                }

                // Runs after either branch, so an empty stored list marks NoData even after
                // redirecting to InitialPage.
                if (db.Pedidos.Count == 0)
                {
                    NoData = true;
                }
            }
            catch (Exception ex)
            {
                MyLogger.logger.Error(ex, MyLogger.BuildMessage("Se produjo una excepcion al intentar descargar los pedidos pendientes" + ex.Message + ". " + ex.InnerException?.Message));
            }
            // Placed after the try/catch, so the busy state is lifted and reloading re-enabled
            // even when the download threw.
            CanReload = true;
            DescargandoPedidos = false;

        }

        private async void PedidosViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // The null check stops the reset to null further down from being handled as a new
            // selection.
            if (e.PropertyName == nameof(SelectedPedido) && SelectedPedido != null)
            {
                // Asegurarse de que el maestro de productos está cargado
                if (db.MaestroProductos != null && db.MaestroProductos.Count > 0)
                {
                    //mostrar mensaje con boton de aceptar y cancelar
                    var result = await Shell.Current.DisplayAlert("Atencion", "Desea tomar el pedido?", "Tomar pedido", "Cancelar");

                    if (result)
                    {
                        Dictionary<string, object> parametros = new()
                        {
                            { "PedidoID", SelectedPedido.numint },
                            { "fromCargaArticulo", false }
                        };

                        await _navigationService.GoToAsync("PedidoDetailPage", parametros);
                    }
                }
                else
                {
                    await _toastAlertService.ShowToast("Primero debe descargar el maestro de productos!", ToastDuration.Long);
                }

                // Clearing the selection means picking the same order again changes the property
                // and reopens the prompt.
                SelectedPedido = null;
            }
        }

        private async void Connectivity_ConnectivityChanged(object? sender, ConnectivityChangedEventArgs e)
        {
            // Any access level other than full internet (for example none or local only) shows the
            // alert.
            if (e.NetworkAccess != NetworkAccess.Internet)
            {
                await Shell.Current.DisplayAlert("Error", "No hay conexión a internet", "Ok");
            }
        }

        public void ApplyQueryAttributes(IDictionary<string, object> query)
        {
            if (query.TryGetValue("PedidoID", out object pedidoId))
            {
                // The value goes through its text form, so a boxed int or a numeric string both
                // work; text that is not an integer makes Convert.ToInt32 throw.
                PedidoIDToDelete = Convert.ToInt32(pedidoId.ToString());
            }
        }

        [RelayCommand]
        public async Task Refresh()
        {
            try
            {
                await Init();
            }
            catch (Exception ex)
            {
                MyLogger.logger.Error(ex, MyLogger.BuildMessage("Se produjo una excepcion al intentar refrescar los pedidos pendientes" + ex.Message + ". " + ex.InnerException?.Message));
            }

        }

        /// <summary>
        /// Evento que se dispara cuando se muestra la página
        /// </summary>
        public void OnAppearing(object? sender, EventArgs e)
        {
            try
            {
                Pedidos?.Clear();
                // Refresh is started without being awaited, so OnAppearing returns while the
                // download continues; Init logs its own exceptions.
                Refresh();
            }
            catch (Exception ex)
            {

                MyLogger.logger.Error(MyLogger.BuildMessage("Se produjo una excepcion al intentar refrescar los pedidos pendientes" + ex.Message + ". " + ex.InnerException?.Message));
            }
        }

    }
}
