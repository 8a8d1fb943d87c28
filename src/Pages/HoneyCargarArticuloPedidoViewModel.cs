/*
 * Drives a picking screen for one order line on a Honeywell scanner. The user scans a location,
 * then the article, and then either confirms a quantity or scans each serial number; the result is
 * saved to LocalDb and sent to a service. Navigation supplies the line through
 * ApplyQueryAttributes, and assigning SelectedDetallePedido runs SetDefaultValues through the
 * PropertyChanged handler. That handler also derives visibility flags, the serial counter label
 * and serial acceptance. Static Constants carry shared state between screens, such as the current
 * line, current location, last order and order id, and EnviarLineaPreparada finishes the line and
 * navigates back.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AlvoTia.Interfaces;
using System.ComponentModel;
using AlvoTia.Models;
using System.Collections.ObjectModel;
using AlvoTia.Utils;
using AlvoTia.DataAccess;
using AlvoTia.Services;
using System.Text.Json;
using AlvoTia.DTOs.DTOBaseModels;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using static AlvoTia.Services.DetallePedidoService;
using Honeywell.AIDC.CrossPlatform;

namespace AlvoTia.Pages
{
    public partial class HoneyCargarArticuloPedidoViewModel : ObservableObject, IQueryAttributable

    {
        #region Declaraciones

        private readonly INavigationService _navigationService;
        private readonly IToastAlertService _toastAlertService;

        /// <summary>
        /// Underscore-prefixed fields generate properties without the underscore (UbiArt, Art,
        /// Quantity). The toolkit raises PropertyChanged only when the new value differs from the
        /// old one, and the handler below relies on that.
        /// </summary>
        [ObservableProperty] private string _UbiArt;
        [ObservableProperty] private string _Art;
        [ObservableProperty] private bool artVisible;
        [ObservableProperty] private string _Quantity;
        [ObservableProperty] private bool quantityVisible;
        [ObservableProperty] private bool isRegularProduct;
        [ObservableProperty] private Color ubiStateColor;
        [ObservableProperty] private Color artStateColor;
        [ObservableProperty] private bool ubiIsReadOnly;
        [ObservableProperty] private string lblSelectedArt;
        [ObservableProperty] private DetallePedidoModel selectedDetallePedido;
        [ObservableProperty] private bool isBusy;
        [ObservableProperty] private bool isButtonsVisible;
        [ObservableProperty] private bool isScrollViewVisible;
        /// <summary>
        /// Serials picked so far for a serialized line. Its Count is compared with cantPedida to
        /// cap picking, and it becomes cantPreparada when the line is loaded.
        /// </summary>
        [ObservableProperty] private ObservableCollection<ProductoSerializado> pedidosSerializados;
        [ObservableProperty] private string serialPickeada;
        [ObservableProperty] private bool serializadosVisible;
        [ObservableProperty] private string lblCantSerializados;
        /// <summary>
        /// Serials still to pick. It is nullable, and each change rewrites LblCantSerializados in
        /// the handler.
        /// </summary>
        [ObservableProperty] private int? cantASerializar;
        [ObservableProperty] private string hintCantPropuesta;
        [ObservableProperty] private bool cargarArticuloEnabled;
        private readonly LocalDb db;
        #endregion

        #region Constructor
        public HoneyCargarArticuloPedidoViewModel(INavigationService navigationService, IToastAlertService toastAlertService, LocalDb localDb)
        {
            _navigationService = navigationService;
            _toastAlertService = toastAlertService;
            db = localDb;
            Init();

            // Subscribing after Init means the defaults Init assigns do not run SetDefaultValues
            // or the serial lookup. Those defaults include an empty DetallePedidoModel and an
            // empty SerialPickeada.
            this.PropertyChanged += HoneyCargarArticuloPedidoViewModel_PropertyChanged;
        }

        /// <summary>
        /// Keeps derived state in sync with property changes instead of using setters. It is async
        /// void so it can await toasts; only the serial branch has its own try and logs its
        /// exceptions.
        /// </summary>
        private async void HoneyCargarArticuloPedidoViewModel_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(this.SelectedDetallePedido))
            {
                // Only a non-null line loads defaults; assigning null leaves the screen as it was.
                if(this.SelectedDetallePedido != null)
                {
                    SetDefaultValues();
                }
                
            }
            if (e.PropertyName == nameof(this.IsBusy))
            {
                // Buttons are hidden while a send is in progress. EnviarLineaPreparada sets IsBusy
                // true, and the commands set it back to false.
                this.IsButtonsVisible = !this.IsBusy;
            }
            if (e.PropertyName == nameof(this.IsRegularProduct))
            {
                // The serial list area is shown only for serialized products.
                this.IsScrollViewVisible = !this.IsRegularProduct;
            }
            if (e.PropertyName == nameof(this.CantASerializar))
            {
                if (CantASerializar != null)
                {
                    
                    // Example: cantPedida 3 gives "3 seriales a pickear". After three picks the
                    // count reaches 0, the label says picking is finished and the serial input is
                    // hidden. Negative values match no case and leave the label unchanged.
                    switch (CantASerializar)
                    {
                        case 0:
                            this.LblCantSerializados = "Ya termino de pickear las seriales";
                            this.SerializadosVisible = false;
                            break;
                        case 1:
                            this.LblCantSerializados = this.CantASerializar.ToString() + " serial a pickear";
                            break;
                        case > 1:
                            this.LblCantSerializados = this.CantASerializar.ToString() + " seriales a pickear";
                            break;
                    }
                }

            }
            // Runs when the barcode handler stores a scanned serial. The serial must belong to the
            // selected line's article, must not already be in the list, and the list must hold
            // fewer than cantPedida entries.
            if (e.PropertyName == nameof(this.SerialPickeada))
            {
                try
                {
                    if (!string.IsNullOrEmpty(UbiArt))
                    {
                        // Unlike the check in the barcode handler, this lookup also requires the
                        // serial's article code to match the line. A serial from another article
                        // is therefore dropped without a message.
                        var productoSerializado = db.MaestroSeriales.FirstOrDefault(x => x.codart == this.SelectedDetallePedido.codigo && x.serial == this.SerialPickeada);
                        if (productoSerializado != null)
                        {
                            if (this.PedidosSerializados.Count < this.SelectedDetallePedido.cantPedida)
                            {
                                if (!this.PedidosSerializados.Any(x => x.serial == this.SerialPickeada))
                                {
                                    this.PedidosSerializados.Add(new ProductoSerializado() { serial = productoSerializado.serial, numser = productoSerializado.nroser});
                                    // Clearing the field raises PropertyChanged again and
                                    // re-enters this handler with an empty serial. It also lets
                                    // the same serial be scanned again later, since assigning an
                                    // unchanged value raises no event.
                                    this.SerialPickeada = "";
                                    // Decrementing updates the label through the CantASerializar
                                    // branch above.
                                    this.CantASerializar = this.CantASerializar - 1;
                                }
                                else
                                {
                                    await _toastAlertService.ShowToast("El serial ya fue ingresado!", ToastDuration.Short);
                                }
                            }
                            else
                            {
                                await _toastAlertService.ShowToast("Alcanzo el maximo de productos pedidos!", ToastDuration.Short);
                            }
                        }
                    }
                    else
                    {
                        await _toastAlertService.ShowToast("Debe ingresar primero la ubicación!.", ToastDuration.Short);
                    }
                }
                catch (Exception ex)
                {
                    MyLogger.logger.Error("Error al intentar cargar el serial en CargarArticuloPedidoViewModel_PropertyChanged.", ex.Message + ex.InnerException?.Message);
                }
            }

        }

        /// <summary>
        /// Resets the screen to its empty state. UbiArt is set to "" just before the checks and
        /// IsRegularProduct to true, so Init leaves ArtVisible, QuantityVisible and
        /// CargarArticuloEnabled false and skips the serialized branch.
        /// </summary>
        internal void Init()
        {
            this.IsBusy = false;
            this.IsButtonsVisible = true;
            this.IsScrollViewVisible = false;
            this.IsRegularProduct = true;
            this.SerialPickeada = "";
            this.UbiArt = "";
            this.LblCantSerializados = "Articulos con Seriales a pickear";
            this.CantASerializar = 0;
            this.PedidosSerializados = new ObservableCollection<ProductoSerializado>();
            this.SelectedDetallePedido = new DetallePedidoModel();
            if (string.IsNullOrEmpty(UbiArt))
            {
                this.ArtVisible = false;
            }
            else
            {
                this.ArtVisible = true;
            }
            if (!string.IsNullOrEmpty(UbiArt) && !string.IsNullOrEmpty(Art) && this.IsRegularProduct)
            {
                this.QuantityVisible = true;
                this.CargarArticuloEnabled = true;
            }
            else
            {
                this.QuantityVisible = false;
                this.CargarArticuloEnabled = false;
            }
            if (IsRegularProduct == false)
            {
                this.QuantityVisible = false;
                if (this.PedidosSerializados.Count > 0)
                {
                    this.CargarArticuloEnabled = true;
                }
                else
                {
                    this.CargarArticuloEnabled = false;
                }
                if (!string.IsNullOrEmpty(Art))
                {
                    this.SerializadosVisible = false;
                }
                else
                {
                    this.SerializadosVisible = true;
                }
            }
        }

        /// <summary>
        /// Shell calls this with the navigation query. The "DetallePedido" entry is cast to
        /// DetallePedidoModel, which throws if it holds another type; assigning a different
        /// instance raises PropertyChanged and so runs SetDefaultValues.
        /// </summary>
        public void ApplyQueryAttributes(IDictionary<string, object> query)
        {
            if (query.TryGetValue("DetallePedido", out var param))
            {
                this.SelectedDetallePedido = (DetallePedidoModel)param;
            }
        }
        /// <summary>
        /// Prepares the screen for the selected line and publishes the line to Constants. It runs
        /// from the PropertyChanged handler, so exceptions are caught and logged here rather than
        /// propagated.
        /// </summary>
        internal async void SetDefaultValues()
        {
            // If the line sits at the last confirmed location, the location step is skipped
            // further down. For example, CurrentUbi "A1 " and codigoUbi "A1" compare equal after
            // Trim.
            if(this.SelectedDetallePedido.codigoUbi == Constants.CurrentUbi.Trim())
            {
                Constants.isSameUbi = true;
            }
            else
            {
                Constants.isSameUbi = false;
            }
            try
            {
                    PedidoModel pedido;
                    MaestroProductoModel maestroProducto;
                    // pedido.Value throws when the line has no order id. The catch below then logs
                    // it, and the remaining defaults are not applied.
                    Constants.PID = SelectedDetallePedido.pedido.Value;
                    Constants.CurrentSelectedDetalle = this.SelectedDetallePedido;
                    // Both fields start white; scans later turn them green (0,255,0) or red
                    // (255,0,0).
                    this.UbiStateColor = new Color(255, 255, 255);
                    this.ArtStateColor = new Color(255, 255, 255);

                    this.Art = "";
                    this.Quantity = "";

                    pedido = this.db.Pedidos.FirstOrDefault(p => p.numint == Constants.PID);
                    // Falls back to the cached Constants.ultimoPedido when the order is missing
                    // from the local table but the cache has the same numint, so the header label
                    // can still be built.
                    if (pedido != null || (Constants.ultimoPedido != null && Constants.ultimoPedido.numint == Constants.PID))
                    {   
                        if(pedido != null)
                        {
                            // Caches the found order so that a later line of the same order can
                            // still use it if the table lookup fails.
                            Constants.ultimoPedido = pedido;
                            this.LblSelectedArt = $"Pedido: {pedido.compro} - {pedido.nrocom} \nArticulo: {Constants.CurrentSelectedDetalle.descri}";
                        }
                        else
                        {
                            this.LblSelectedArt = $"Pedido: {Constants.ultimoPedido.compro} - {Constants.ultimoPedido.nrocom} \nArticulo: {Constants.CurrentSelectedDetalle.descri}";
                        }
                        
                        // Pre-fills and locks the location and shows the article step, so the
                        // first scan is handled as an article.
                        if(Constants.isSameUbi == true)
                        {
                            this.UbiArt = Constants.CurrentUbi;
                            this.UbiIsReadOnly = true;
                            this.UbiStateColor = new Color(0, 255, 0);
                            this.ArtVisible = true;
                        }
                        // Quantity is prefilled with the ordered amount. For example, cantPedida 1
                        // gives "1", which lets an article scan send the line at once.
                        this.Quantity = Constants.CurrentSelectedDetalle.cantPedida.ToString();
                        this.HintCantPropuesta = "Cantidad a pickear " + Constants.CurrentSelectedDetalle.cantPedida.ToString();
                    }
                    else
                    {
                        await _toastAlertService.ShowToast("No se encontro el pedido en la base de datos.", ToastDuration.Short);
                    }
                    maestroProducto = this.db.MaestroProductos.FirstOrDefault(x => x.codigo == this.SelectedDetallePedido.codigo);

                    if (maestroProducto != null)
                    {
                        // Serialized products (conser) switch to serial picking. The counter
                        // starts at cantPedida, and setting IsRegularProduct false shows the
                        // scroll view through the handler.
                        if (maestroProducto.conser == true)
                        {
                            this.CantASerializar = Constants.CurrentSelectedDetalle.cantPedida;
                            this.IsRegularProduct = false;

                        }
                        else
                        {
                            this.IsRegularProduct = true;
                        }
                    }
                    else
                    {
                        await _toastAlertService.ShowToast("No se encontro el articulo en el maestro de productos.", ToastDuration.Short);
                    }
                    // Clears serials left from an earlier line; the counter set above is not
                    // changed by this.
                    this.PedidosSerializados?.Clear();
            }
            catch (Exception ex)
            {
                MyLogger.logger.Error(ex, "Error al intentar cargar el articulo en CargarArticuloPedidoViewModel.");
            }
        }
        #endregion
        #region RelayCommands
        /// <summary>
        /// Validates the quantity and sends the line; IsBusy is reset afterwards whether or not the
        /// send ran. For serialized products, Quantity still holds the prefilled cantPedida, so the
        /// check passes and the sent count comes from the serial list.
        /// </summary>
        [RelayCommand]
        public async Task CargarArticulo()
        {
            try
            {
                if (await VerificarCantidad())
                {
                    await EnviarLineaPreparada();
                }
                this.IsBusy = false; 
            }
            catch (Exception ex)
            {
                MyLogger.logger.Error(ex, "Error al intentar cargar el articulo en CargarArticuloPopup.");
            }
        }
        /// <summary>
        /// After confirmation, sends the line as skipped. EnviarLineaPreparada then records
        /// cantPreparada equal to cantPedida with the skipped icon.
        /// </summary>
        [RelayCommand]
        public async Task SkipArticulo()
        {
            if (await Shell.Current.DisplayAlert("ATENCION!","Desea saltear este articulo y prepararlo despues?", "Saltear", "Cancelar"))
            {
                await EnviarLineaPreparada(isSkip:true);
                this.IsBusy = false;
            }
        }
        /// <summary>
        /// After confirmation, sends the line as out of stock, which records cantPreparada 0 and
        /// the nostock icon.
        /// </summary>
        [RelayCommand]
        public async Task SinStock()
        {
            if (await Shell.Current.DisplayAlert("ATENCION!","Desea marcar este articulo como sin stock?", "Aceptar", "Cancelar"))
            {
                await EnviarLineaPreparada(isStockOut: true);
                this.IsBusy = false;
            }
        }
        /// <summary>
        /// Removes a picked serial and gives one pick back to the counter. For example, 0 becomes 1
        /// and the label reads "1 serial a pickear".
        /// </summary>
        public void EliminarSerializado(ProductoSerializado toDelete)
        {
            this.PedidosSerializados.Remove(toDelete);
            this.CantASerializar = this.CantASerializar + 1;
            _toastAlertService.ShowToast("Serial eliminado con exito!", ToastDuration.Short);
        }
        /// <summary>
        /// Leaves the screen without sending anything. It clears the fields and passes
        /// fromCargaArticulo true, the same steps a successful send takes.
        /// </summary>
        [RelayCommand]
        public async Task CancelarPreparacion()
        {
            try
            {
                ArtVisible = false;
                QuantityVisible = false;
                Art = "";
                UbiArt = "";
                UbiStateColor = new Color(255, 255, 255);
                ArtStateColor = new Color(255, 255, 255);
                var parametrosNavegacion = new Dictionary<string, object> { { "fromCargaArticulo", true } };
                await _navigationService.GoToAsync("..", true, parametrosNavegacion);
            }
            catch (Exception ex)
            {
                MyLogger.logger.Error(ex,"Error al intentar cancelar la preparacion en CargarArticuloPedidoViewModel.", ex.Message);
            }
        }
        #endregion
        #region Events

        /// <summary>
        /// Scanner callback that works as a three-step state machine. With no location yet the scan
        /// is a location, with no article yet it is an article, and after that it is a serial for
        /// serialized products. For a regular product whose article is already accepted, further
        /// scans are ignored.
        /// </summary>
        public async void MBarcodeReader_BarcodeDataReady(object sender, BarcodeDataArgs e)
        {
            string valor = e.Data.ToString();
            if (string.IsNullOrEmpty(this.UbiArt))
            {
                if (string.IsNullOrEmpty(valor))
                {
                    await _toastAlertService.ShowToast("Debe ingresar una ubicación!", ToastDuration.Short);
                }
                else
                {
                   
                    
                    // The location must exist in UbicacionesArticulos and also equal the line's
                    // codigoUbi. A known but different location turns the field red without being
                    // stored, so the next scan is again treated as a location.
                    if (db.UbicacionesArticulos.Any( x=> x.Codigo == valor))
                    {
                        if(valor != Constants.CurrentSelectedDetalle.codigoUbi)
                        {
                            await _toastAlertService.ShowToast("La ubicación ingresada no es la correcta!",ToastDuration.Short);
                            this.UbiStateColor = new Color(255, 0, 0);
                        }
                        else
                        {
                            this.UbiStateColor = new Color(0, 255, 0);
                            // Storing the location in Constants lets the next line at the same
                            // location skip this step in SetDefaultValues.
                            Constants.CurrentUbi = valor;
                            this.UbiArt = valor;
                            this.ArtVisible = true;

                        }                        
                    }
                    else
                    {
                        await _toastAlertService.ShowToast("La ubicación ingresada no existe!", ToastDuration.Short);
                        this.UbiStateColor = new Color(255, 0, 0);
                    }
                }
            }
            else
            {
                if (string.IsNullOrEmpty(this.Art))
                {
                    if (await VerificarArticulo(valor))
                    {
                        if (!IsRegularProduct)
                        {
                            this.SerializadosVisible = true;
                        }
                        else
                        {
                            // Single-unit lines are loaded right after the article scan, without
                            // the user pressing the load button.
                            if (this.Quantity.Trim() == "1")
                            {
                                await this.CargarArticulo();
                            }
                        }
                    }
                }
                else
                {
                    if (!IsRegularProduct)
                    {
                        // This cap check runs before parsing; the SerialPickeada handler checks
                        // the cap again.
                        if (this.PedidosSerializados.Count < this.SelectedDetallePedido.cantPedida)
                        {
                            DatosCodigoGS1 valorProcesado;
                            // Line breaks are removed before the code is parsed as GS1. A null
                            // result is ignored without a message.
                            valorProcesado = SharedTools.AnalizarCodigoQrGS1(valor.Replace("\n", ""));
                            if (valorProcesado != null)
                            {
                                // Accepts any known serial here. Matching it to the line's article
                                // happens in the SerialPickeada handler, which runs when the
                                // property is set on the next line.
                                if (db.MaestroSeriales.Any(x => x.serial == valorProcesado.CodigoFormatoGS1))
                                {
                                    this.SerialPickeada = valorProcesado.CodigoFormatoGS1;
                                }
                                else
                                {
                                    await _toastAlertService.ShowToast("El serial ingresado no es el correcto!", ToastDuration.Short);
                                }
                            }

                        }
                        else
                        {
                            await _toastAlertService.ShowToast("Alcanzo el maximo de productos pedidos!", ToastDuration.Short);
                        }
                    }


                }
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Computes the prepared quantity and status icon, writes the line back to LocalDb, sends
        /// it to the service and navigates back on success. When both flags are true, isSkip takes
        /// precedence over isStockOut.
        /// </summary>
        internal async Task EnviarLineaPreparada(bool isSkip = false, bool isStockOut = false)
        {
            try
            {
                if (this.IsRegularProduct == false)
                {
                    if (isSkip == false && isStockOut == false)
                    {
                        Constants.CurrentSelectedDetalle.cantPreparada = this.PedidosSerializados.Count;
                    }
                    else if (isSkip == true)
                    {
                        Constants.CurrentSelectedDetalle.cantPreparada = Constants.CurrentSelectedDetalle.cantPedida;
                    }
                    else if (isStockOut)
                    {
                        Constants.CurrentSelectedDetalle.cantPreparada = 0;
                    }
                }
                else
                {
                    if (isSkip == false && isStockOut == false)
                    {
                        // int.Parse throws on non-numeric text, and the catch below logs it. On
                        // the load path, VerificarCantidad has already required a positive
                        // integer.
                        Constants.CurrentSelectedDetalle.cantPreparada = int.Parse(this.Quantity);
                    }
                    else if (isSkip == true)
                    {
                        Constants.CurrentSelectedDetalle.cantPreparada = Constants.CurrentSelectedDetalle.cantPedida;
                    }
                    else if (isStockOut)
                    {
                        Constants.CurrentSelectedDetalle.cantPreparada = 0;
                    }
                }
                // Example with cantPedida 5: loading 5 gives completed, skipping gives skipped (5
                // of 5), stock-out gives nostock (0) and loading 3 gives incompleted. Loading a
                // serialized line with no serials picked gives notstarted.
                if (Constants.CurrentSelectedDetalle.cantPreparada == Constants.CurrentSelectedDetalle.cantPedida)
                {
                    if (isSkip == false)
                    {
                        Constants.CurrentSelectedDetalle.estadoPreparacion = "completed.png";
                    }
                    else
                    {
                        Constants.CurrentSelectedDetalle.estadoPreparacion = "skipped.png";
                    }
                }
                else if (Constants.CurrentSelectedDetalle.cantPreparada == 0)
                {
                    if (!isStockOut)
                    {
                        Constants.CurrentSelectedDetalle.estadoPreparacion = "notstarted.png";
                    }
                    else
                    {
                        Constants.CurrentSelectedDetalle.estadoPreparacion = "nostock.png";
                    }
                    

                }
                else
                {
                    Constants.CurrentSelectedDetalle.estadoPreparacion = "incompleted.png";
                }
                // The same object is removed and added back so the collection holds the updated
                // line, and then the property is assigned to itself. All of this happens before
                // the service call.
                db.DetallesPedidos.Remove(Constants.CurrentSelectedDetalle);
                db.DetallesPedidos.Add(Constants.CurrentSelectedDetalle);
                db.DetallesPedidos = db.DetallesPedidos;

                // Hides the buttons while the request is in flight; the callers set IsBusy back to
                // false.
                this.IsBusy = true;

                // The DTO copies the line's fields. productosSerializados carries the numser of
                // each picked serial and is empty when none were picked.
                ResponseModelDTO response = await DetallePedidoService.CambiarEstadoLineaPreparadaAsync(new DetallePedidoDTO()
                {
                    numint = Constants.CurrentSelectedDetalle.numint,
                    serial = Constants.CurrentSelectedDetalle.serial,
                    cantPedida = Constants.CurrentSelectedDetalle.cantPedida,
                    cantPreparada = Constants.CurrentSelectedDetalle.cantPreparada,
                    codigo = Constants.CurrentSelectedDetalle.codigo,
                    descri = Constants.CurrentSelectedDetalle.descri,
                    ubiProducto = Constants.CurrentSelectedDetalle.ubiProducto,
                    pedido = Constants.CurrentSelectedDetalle.pedido,
                    estado = Constants.CurrentSelectedDetalle.estado,
                    codigoUbi = Constants.CurrentSelectedDetalle.codigoUbi,
                    productosSerializados = this.PedidosSerializados.Select(x => x.numser).ToList()
                }, this.db.UtilData.FirstOrDefault(), isSkip, isStockOut);
                // On success, the line is marked prepared and the fields are cleared before going
                // back. On failure, only the error code and detail are logged; the screen stays
                // and the local update above remains.
                if (response.success == true)
                {
                    Constants.CurrentSelectedDetalle.fuePreparado = true;
                    ArtVisible = false;
                    QuantityVisible = false;
                    Art = "";
                    UbiArt = "";
                    UbiStateColor = new Color(255, 255, 255);
                    ArtStateColor = new Color(255, 255, 255);
                    if (isSkip == false && isStockOut == false)
                    {
                        await _toastAlertService.ShowToast("El articulo se preparo exitosamente!", ToastDuration.Short);
                    }
                    else if (isSkip == true)
                    {
                        await _toastAlertService.ShowToast("El articulo se salteo exitosamente!", ToastDuration.Short);
                    }
                    else if (isStockOut == true)
                    {
                        await _toastAlertService.ShowToast("El articulo se marco como sin stock exitosamente!", ToastDuration.Short);
                    }
                    var parametrosNavegacion = new Dictionary<string, object> { { "fromCargaArticulo", true } };
                    // Goes back with fromCargaArticulo true, the same parameter
                    // CancelarPreparacion passes.
                    await _navigationService.GoToAsync("..", true, parametrosNavegacion);
                }
                else
                {
                    MyLogger.logger.Error("Error al intentar enviar la linea preparada en CargarArticuloPedidoViewModel." + response.errors.code + response.errors.detail);
                }
            }
            catch (Exception ex)
            {
                MyLogger.logger.Error(ex, "Error al intentar enviar la linea preparada en CargarArticuloPedidoViewModel.", ex.Message);
            }
        }
        /// <summary>
        /// Accepts an article scan only if it belongs to the current line and resolves to a product
        /// with usable data. Each rejection turns the field red and returns false, leaving Art
        /// empty so the next scan is again handled as an article.
        /// </summary>
        private async Task<bool> VerificarArticulo(string valor)
        {
            if (string.IsNullOrEmpty(valor))
            {
                await Shell.Current.DisplayAlert("Atencion!", "Debe ingresar un articulo!", "Aceptar");
                this.ArtStateColor = new Color(255, 0, 0);
                return false;
            }
            else
            {
                // The scan must equal the line's serial field or match one of the three pack
                // codes of the line's product. Anything else is rejected before the product lookup.
                if (valor.Trim() != Constants.CurrentSelectedDetalle.serial && !this.db.MaestroProductos.Any(x=> x.codigo == Constants.CurrentSelectedDetalle.codigo && (x.nropack1 == valor.Trim() || x.nropack2 == valor.Trim() || x.nropack3 == valor.Trim()))) 
                {
                    await _toastAlertService.ShowToast("El articulo ingresado no es el correcto!", ToastDuration.Short);
                    this.ArtStateColor = new Color(255, 0, 0);
                    return false;

                }

                // Resolves the product first by its main barcode, then by any pack code. Both
                // lookups search all products, not only the line's article.
                var seleccionado = db.MaestroProductos.FirstOrDefault(x => x.codbar == valor.Trim());
                if (seleccionado == null)
                {
                    seleccionado = db.MaestroProductos.FirstOrDefault(x => x.nropack1 == valor.Trim() || x.nropack2 == valor.Trim() || x.nropack3 == valor.Trim());
                }
                
                
                if (seleccionado != null)
                {
                    // Serialized products need at least one serial row in MaestroSeriales; regular
                    // products need a barcode configuration instead.
                    if (seleccionado.conser == true)
                    {
                        var serializado = db.MaestroSeriales.FirstOrDefault(x => x.codart == seleccionado.codigo);
                        if (serializado == null)
                        {
                            await _toastAlertService.ShowToast("El articulo no tiene seriales asignados!", ToastDuration.Short);
                            this.ArtStateColor = new Color(255, 0, 0);
                            return false;
                        }
                    }
                    else
                    {
                        // For regular products the scan must match a barcode configuration.
                        // Depending on espack and pesable, one of ObtenerPesable, ObtenerNoPesable
                        // or ObtenerPack then reads the code, and a null result rejects the scan.
                        BarCodeConfigModel barCodeConfig = await DatabaseService.ObtenerConfiguracionCompatible(valor.Trim(), db);
                        if (barCodeConfig == null)
                        {
                            await _toastAlertService.ShowToast("No existe una configuracion de codigos de barra para el articulo!", ToastDuration.Short);
                            ArtStateColor = new Color(255, 0, 0);
                            return false;
                        }
                        List<string> registroBarras = null;
                        if (barCodeConfig.espack == 0)
                        {
                            if (barCodeConfig.pesable == 1)
                            {
                                registroBarras = DatabaseService.ObtenerPesable(db, valor.Trim(), barCodeConfig);
                            }
                            else
                            {
                                registroBarras = DatabaseService.ObtenerNoPesable(db, valor.Trim(), barCodeConfig);
                            }
                        }
                        else
                        {
                            registroBarras = DatabaseService.ObtenerPack(db, valor.Trim(), barCodeConfig);
                        }

                        if (registroBarras == null)
                        {
                            await _toastAlertService.ShowToast("No se encontro el articulo en el maestro de productos.", ToastDuration.Short);
                            ArtStateColor = new Color(255, 0, 0);
                            return false;
                        }
                    }

                }
                else
                {
                    await _toastAlertService.ShowToast("El articulo ingresado no es el correcto!", ToastDuration.Short);
                    ArtStateColor = new Color(255, 0, 0);
                    return false;
                }

                // On success the field turns green and Art is stored, so later scans go to the
                // serial step. The quantity entry and the load button are enabled.
                ArtStateColor = new Color(0, 255, 0);
                this.Art = valor;
                this.QuantityVisible = true;
                this.CargarArticuloEnabled = true;
                return true;
            }
        }
        /// <summary>
        /// Non-numeric text counts as 0. Example with cantPedida 5: "abc" or "0" is rejected as not
        /// positive, "7" as above the order, and "5" or "3" passes.
        /// </summary>
        private async Task<bool> VerificarCantidad()
        {
            int cantProductosIngresados = int.TryParse(this.Quantity, out int cant) ? cant : 0;
            if (cantProductosIngresados <= 0)
            {
                await _toastAlertService.ShowToast("la cantidad no puede ser menor o igual a 0!", ToastDuration.Short);
                return false;
            }
            else if (cantProductosIngresados > Constants.CurrentSelectedDetalle.cantPedida)
            {
                await _toastAlertService.ShowToast("La cantidad ingresada es mayor a la cantidad pedida!", ToastDuration.Short);
                return false;
            }
            return true;
        }
        #endregion
    }
}
