/*
 * Holds the state and commands of one order's detail screen. Setting PedidoID, normally from the
 * navigation query, raises the view model's own PropertyChanged, and that starts Init. Init
 * downloads the order lines and serials into LocalDb and copies the lines into DetallePedido.
 * Picking a line opens the article-loading page, and returning from it refreshes the list from
 * LocalDb and decides whether the order can be finished. The finish and cancel commands send the
 * order's outcome to the server and go back.
 */
using AlvoTia.DataAccess;
using AlvoTia.DTOs.DTOBaseModels;
using AlvoTia.Interfaces;
using AlvoTia.Models;
using AlvoTia.Services;
using AlvoTia.Utils;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Networking;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Timers;

namespace AlvoTia.Pages;

public class ProductoSerializado
{
    public string serial { get; set; }
    public int numser { get; set; }
}

public partial class DetallePedidoViewModel : ObservableObject, IQueryAttributable
{
	private readonly IConnectivity _connectivity;
	private readonly DetallePedidoService _detallePedidoService;
	private readonly MaestroSerialesService _maestroSerialesService;
	private readonly INavigationService _navigationService;
	private readonly IToastAlertService _toastAlertService;

	private readonly LocalDb db;

	[ObservableProperty]
	private bool puedeFinalizarPedido = false;

	[ObservableProperty]
	private bool isBusy;

	[ObservableProperty]
	private bool isSelected;

	[ObservableProperty]
	private bool descargandoDetalle;

	[ObservableProperty]
	private string estadoDescarga;

	[ObservableProperty]
	private bool detalleVisible;

	[ObservableProperty]
	private int pedidoID;

	[ObservableProperty]
	private bool fromCargaArticulo;

	[ObservableProperty]
	private DetallePedidoModel preparado;

	[ObservableProperty]
	private DetallePedidoModel selectedDetallePedido;

	[ObservableProperty]
	private ObservableCollection<DetallePedidoModel> detallePedido;

	public DetallePedidoViewModel(
		LocalDb localDb, 
		IConnectivity connectivity,
		DetallePedidoService detallePedidoService,
		MaestroSerialesService maestroSerialesService,
		INavigationService navigationService,
		IToastAlertService toastAlertService)
	{
        try { 
			db = localDb;
			_navigationService = navigationService;
			_toastAlertService = toastAlertService;
			_connectivity = connectivity;
			_detallePedidoService = detallePedidoService;
			_maestroSerialesService = maestroSerialesService;
			
			EstadoDescarga = "";
			IsSelected = false;

			// The handler is what turns query-driven property changes into downloads and
			// navigation. Without this subscription, setting PedidoID would download nothing.
			PropertyChanged += DetallePedidoViewModel_PropertyChanged;

			IsBusy = false;
		}
		catch (Exception ex) 
		{ 
			MyLogger.logger.Error(ex, $"Se produjo una excepcion en el constructor de {nameof(DetallePedidoViewModel)}: " + ex.Message);
		}		
	}

	/// <summary>
	/// The handler is async void, so the property setter returns before Init or the navigation
	/// completes. Init logs its own exceptions, and the selection branch has its own try/catch.
	/// </summary>
	private async void DetallePedidoViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		if (e.PropertyName == nameof(PedidoID))
		{
			await Init();

        }

		if (e.PropertyName == nameof(SelectedDetallePedido))
		{
			try
			{
				if (SelectedDetallePedido != null)
				{
					IsSelected = true;

					var nav = new Dictionary<string, object>
					{
						{ "DetallePedido", SelectedDetallePedido }
					};

					// Honeywell devices open a separate page for loading the article. Every other
					// manufacturer gets CargarArticuloPedidoPage, with the same "DetallePedido"
					// parameter.
					if (DeviceInfo.Manufacturer == "Honeywell")
					{
						await _navigationService.GoToAsync(nameof(HoneyCargarArticuloPedidoPage), true, nav);
					}
					else
					{
						await _navigationService.GoToAsync(nameof(CargarArticuloPedidoPage), true, nav);
					}

					// Clearing the selection lets the same line be picked again later. It
					// re-enters this handler, which does nothing while the value is null.
					SelectedDetallePedido = null;
				}
			}
			catch (Exception ex)
			{
				MyLogger.logger.Error(ex, "Se produjo una excepcion al intentar cargar la pagina de carga de articulo del pedido. Exception: " + ex.Message);
			}
			// This runs after the navigation call has been awaited, and also when it threw.
			IsSelected = false;

        }
	}

	public void ApplyQueryAttributes(IDictionary<string, object> query)
	{
		// Both keys must be present, or the indexer throws. PedidoID is assigned first, so Init
		// begins before FromCargaArticulo holds the new value. Because of the generated setters,
		// the same PedidoID assigned twice raises no change and downloads nothing.
		PedidoID = Convert.ToInt32(query["PedidoID"]);
		FromCargaArticulo = Convert.ToBoolean(query["fromCargaArticulo"]);
    }

	private async Task Init()
	{
		try
		{
            PuedeFinalizarPedido = false;
            DescargandoDetalle = true;
			DetalleVisible = false;
			EstadoDescarga = "Descargando detalle del pedido...";
			
			// Without Internet nothing is downloaded; an expired session sends the user to InitialPage.
			if (_connectivity.NetworkAccess == NetworkAccess.Internet)
			{
				// The first UtilData entry, or null if there is none, is passed unchanged to both
				// download services.
				var data = db.UtilData.FirstOrDefault();

				if (!(await SharedTools.CheckSessionState(db)))
				{
					// The previous order's lines and serials are dropped first, so a failed or empty
					// download shows none of them under this order.
					if (db.DetallesPedidos.Count > 0)
					{
						db.DetallesPedidos = null;
						DetallePedido?.Clear();
					}

					if (db.MaestroSeriales.Count > 0)
					{
						db.MaestroSeriales = null;
					}

					//Descarga detalles de pedido
					var detallesPedidos_response = await DetallePedidoService.DescargarDetallePedidoAsync(PedidoID, data);

					var maestroSeriales = await MaestroSerialesService.ObtenerMaestroSerialesAsync(PedidoID, data);

					// A null or empty response leaves the local lines empty after the clearing
					// above, so the list shows no lines.
					if (detallesPedidos_response != null)
					{
						if (detallesPedidos_response.detallePedido.Count > 0)
						{
							List<DetallePedidoModel> FDetallesPedidos = [];

							foreach (var item in detallesPedidos_response.detallePedido)
							{
								FDetallesPedidos.Add(
									new DetallePedidoModel
									{
										numint = item.numint,
										serial = item.serial,
										cantPedida = item.cantPedida,
										cantPreparada = item.cantPreparada,
										codigo = item.codigo,
										descri = item.descri,
										ubiProducto = item.ubiProducto,
										pedido = item.pedido,
										estado = item.estado,
										codigoUbi = item.codigoUbi,
										estadoPreparacion = "notstarted.png"
									});
							}

							db.DetallesPedidos = FDetallesPedidos;
						}
					}

					// Serials are stored only when at least one arrives. Otherwise the store stays
					// cleared.
					if (maestroSeriales != null)
					{
						if (maestroSeriales.seriales.Count > 0)
						{
							db.MaestroSeriales = maestroSeriales.seriales;
						}
					}

					// A new collection replaces the bound one, so the view rebinds once instead of
					// updating per item.
					ObservableCollection<DetallePedidoModel> Temp = [];

					foreach (DetallePedidoModel item in db.DetallesPedidos)
					{
						Temp.Add(item);
					}

					DetallePedido = Temp;
				}
				else
				{
					await _navigationService.GoToAsync(nameof(InitialPage), true);
				}
			}
			else
			{
				MyLogger.logger.Error("Error al intentar descargar los detalles del pedido. No hay conexion a internet.");
			}
		}
		catch (Exception ex)
		{
			MyLogger.logger.Error(ex, $"Se produjo una excepcion al intentar descargar los detalles del pedido {PedidoID} en {nameof(DetallePedidoViewModel)}. Exception: {ex.Message}. {ex.InnerException?.Message}");
		}
		// These run after success, exceptions and the no-Internet case alike, so the page never
		// stays in its loading state.
		DescargandoDetalle = false;
		DetalleVisible = true;
	}

	[RelayCommand]
    private async Task Finalizarpedido()
	{
        try
		{
			// An order with no lines is refused before the preparation check. On an empty list,
			// the preparation check alone would pass.
			if (db.DetallesPedidos.Count == 0)
			{
                await _toastAlertService.ShowToast("No se puede finalizar el pedido. No hay lineas.", ToastDuration.Long);
                IsBusy = false;
                return;
            }

            // A line counts as prepared whenever cantPreparada is not null, zero included. For
            // example, three lines with one null quantity show the "lineas sin preparar" toast.
            if (!db.DetallesPedidos.Any(x => x.cantPreparada is null))
			{
                IsBusy = true;
                var respuesta = await PedidosService.EnviarPedidoFinalizado(db.UtilData.FirstOrDefault(), PedidoID);
                // A null response counts as failure, just like success == false.
                if (respuesta is null || !respuesta.success)
                {
                    await _toastAlertService.ShowToast("No se pudo finalizar el pedido.", ToastDuration.Long);
                    IsBusy = false;
                    return;
                }
                await _toastAlertService.ShowToast("Pedido finalizado con exito!", ToastDuration.Long);

				DetallePedido?.Clear();

				// Local lines and orders are dropped only after the finished order has been sent;
				// if sending fails, they stay.
				db.DetallesPedidos = null;
				db.Pedidos = null;

				// Clears the shared current location before going back.
				Constants.CurrentUbi = "";

				await _navigationService.GoToAsync("..", true);
			}
			else
			{
                await _toastAlertService.ShowToast("No se puede finalizar el pedido. Hay lineas sin preparar.", ToastDuration.Long);
            }
        }
		catch (Exception ex)
		{
			MyLogger.logger.Error($"Se produjo una excepcion al intentar finalizar el pedido {PedidoID} en {nameof(DetallePedidoViewModel)}. Exception: {ex.Message}");
		}
		IsBusy = false;
    }

	[RelayCommand]
	private async Task CancelarPedido()
	{
		try
		{
			// The visible list is emptied before the request is sent. db.DetallesPedidos is not
			// cleared here, and it supplies the lines being sent.
			DetallePedido?.Clear();

			IsBusy = true;

			var Lineas_Temp = new List<DetallePedidoDTO>();

			foreach (var item in db.DetallesPedidos)
			{
				// Each local line is copied field by field into a DTO for the cancel request.
				// estadoPreparacion is left out.
				Lineas_Temp.Add(
				new DetallePedidoDTO
				{
					numint = item.numint,
					serial = item.serial,
					cantPedida = item.cantPedida,
					cantPreparada = item.cantPreparada,
					codigo = item.codigo,
					descri = item.descri,
					ubiProducto = item.ubiProducto,
					pedido = item.pedido,
					estado = item.estado,
					codigoUbi = item.codigoUbi
				});
			}


			await DetallePedidoService.CancelarLineasTomadasAsync(Lineas_Temp, db.UtilData.FirstOrDefault());

			Constants.CurrentUbi = "";

			var navparams = new Dictionary<string, object>
			{
				{ "PedidoID", PedidoID }
			};
			// The order id is passed back to the previous page as a navigation parameter.
			await _navigationService.GoToAsync("..", true, navparams);
		}
		catch (Exception ex)
		{
			MyLogger.logger.Error(ex, $"Se produjo una excepcion al intentar finalizar el pedido {PedidoID} en {nameof(DetallePedidoViewModel)}. Exception: {ex.Message}");

		}
        // Reached after success or a logged exception, so the busy flag never stays set.
        IsBusy = false;
    }

	public void PedidoDetailPage_Appearing(object sender, EventArgs e)
	{
		try
		{
			// The list is rebuilt from LocalDb only when the page was reached from article
			// loading, which is what updates those lines. Other appearances keep the list Init
			// produced.
			if (db.DetallesPedidos.Count > 0 && FromCargaArticulo)
			{
				ObservableCollection<DetallePedidoModel> Temp = [];

				foreach (DetallePedidoModel item in db.DetallesPedidos)
				{
					Temp.Add(item);
				}

				DetallePedido = Temp;
			}

			// This uses the same rule as Finalizarpedido. With no lines, Any is false and
			// finishing is enabled, but Finalizarpedido's count check then refuses the request.
			if (!db.DetallesPedidos.Any(x => x.cantPreparada is null))
			{
				PuedeFinalizarPedido = true;
			}
			else
			{
				PuedeFinalizarPedido = false;
			}
		}
		catch (Exception ex)
		{
			MyLogger.logger.Error(ex, "Se produjo una excepcion al intentar cargar la pagina de detalles del pedido. Exception: " + ex.Message);
		}
	}
}
