/*
 * Drives the page that confirms the picking of one order line: location, article code, and either
 * a quantity or a list of scanned serials. Navigation hands in the line through
 * ApplyQueryAttributes, and the PropertyChanged handler reacts by loading defaults from the local
 * database into the bound fields. CargarArticulo runs the three input checks and, if all pass,
 * EnviarLineaPreparada computes the prepared amount and status, updates the local line, sends it
 * to the server and navigates back. Static Constants members carry state between lines, most
 * visibly the last validated location, which lets the next line at the same spot skip retyping it.
 */
using AlvoTia.DataAccess;
using AlvoTia.Interfaces;
using AlvoTia.Models;
using AlvoTia.Services;
using AlvoTia.Utils;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.EntityFrameworkCore;
using Microsoft.Maui.Controls.Shapes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace AlvoTia.Pages
{
    public partial class CargarArticuloPedidoViewModel : ObservableObject, IQueryAttributable
    {
        #region BINDABLE PROPERTIES

        /// <summary>
        /// Location entered for the line, compared trimmed against the line's codigoUbi during
        /// validation and also required before any serial can be picked.
        /// </summary>
        [ObservableProperty]
        private string _UbiArt;

        /// <summary>
        /// Scanned or typed article code, checked against the line's serial, the product's pack
        /// codes and the barcode configuration.
        /// </summary>
        [ObservableProperty]
        private string _Art;

        /// <summary>
        /// Quantity kept as text for the entry. VerificarCantidad parses it and
        /// EnviarLineaPreparada uses it only for non-serialized products.
        /// </summary>
        [ObservableProperty]
        private string _Quantity;

        [ObservableProperty]
        private bool ubiHasError;

        [ObservableProperty]
        private bool artHasError;

        [ObservableProperty]
        private bool quantityHasError;

        /// <summary>
        /// Border colors of the three entries: red while the input has an error, otherwise built
        /// from the color field near the end of the class.
        /// </summary>
        [ObservableProperty]
        private Microsoft.Maui.Graphics.Color ubiStrokeColor;

        [ObservableProperty]
        private Microsoft.Maui.Graphics.Color artStrokeColor;

        [ObservableProperty]
        private Microsoft.Maui.Graphics.Color quantityStrokeColor;

        [ObservableProperty]
        private string ubiErrorText;

        [ObservableProperty]
        private string artErrorText;

        [ObservableProperty]
        private string quantityErrorText;

        [ObservableProperty]
        private bool ubiIsReadOnly;

        [ObservableProperty]
        private string lblSelectedArt;

        [ObservableProperty]
        private DetallePedidoModel selectedDetallePedido;

        [ObservableProperty]
        private bool isBusy;

        [ObservableProperty]
        private bool isButtonsVisible;

        [ObservableProperty]
        private bool isRegularProduct;

        [ObservableProperty]
        private bool isScrollViewVisible;

        /// <summary>
        /// Serials already picked for a serialized line. Its Count becomes cantPreparada and its
        /// numser values go to the server.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<ProductoSerializado> pedidosSerializados;

        /// <summary>
        /// Each new value triggers a lookup in the PropertyChanged handler, so assigning a scanned
        /// serial here is what adds it to the list.
        /// </summary>
        [ObservableProperty]
        private string serialPickeada;

        [ObservableProperty]
        private string lblCantSerializados;
        /// <summary>
        /// Serials still to pick. Only 0, 1 and values above 1 produce a label, so null or negative
        /// values leave the previous label text in place.
        /// </summary>
        [ObservableProperty]
        private int? cantASerializar;

        [ObservableProperty]
        private string hintCantPropuesta;


        #endregion

        private readonly INavigationService _navigationService;
        private readonly IToastAlertService _toastAlertService;

        /// <summary>
        /// Local store queried with LINQ; every lookup in this class runs synchronously against it.
        /// </summary>
        private readonly LocalDb db;

        public CargarArticuloPedidoViewModel(
            INavigationService                navigationService,
            IToastAlertService                toastAlertService,
            LocalDb                           localDb
            )
        {
            _navigationService = navigationService;
            _toastAlertService = toastAlertService;
            db = localDb;
            // Init runs before the handler is subscribed, so its assignments (including the empty
            // SelectedDetallePedido) do not trigger SetDefaultValues or the serial lookup.
            Init();
            this.PropertyChanged += CargarArticuloPedidoViewModel_PropertyChanged;



        }

        /// <summary>
        /// Central reaction point for property changes. It loads defaults for a new line, keeps the
        /// visibility flags in step with IsBusy and IsRegularProduct, keeps the serial label in
        /// step with the remaining count, and processes each picked serial.
        /// </summary>
        private async void CargarArticuloPedidoViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The null check skips a cleared selection. ApplyQueryAttributes is the usual source
            // of a new line.
            if (e.PropertyName == nameof(SelectedDetallePedido) && SelectedDetallePedido != null)
            {
                SetDefaultValues();
            }
            if(e.PropertyName == nameof(IsBusy))
            {
                // Buttons are hidden while a send is in progress, so the user cannot send the line
                // twice.
                IsButtonsVisible = !IsBusy;
            }
            if(e.PropertyName == nameof(IsRegularProduct))
            {
                IsScrollViewVisible = !IsRegularProduct;
            }
            if (e.PropertyName == nameof(CantASerializar))
            {
                // Example: a line with cantPedida 3 starts at "3 seriales a pickear", reads "1
                // serial a pickear" after two scans, and reads the finished message after the
                // third.
                switch (CantASerializar)
                {
                    case 0:
                        LblCantSerializados = "Ya termino de pickear las seriales";
                        break;
                    case 1:
                        LblCantSerializados = CantASerializar + " serial a pickear";
                        break;
                    case > 1:
                        LblCantSerializados = CantASerializar + " seriales a pickear";
                        break;
                }

            }

            if (e.PropertyName == nameof(SerialPickeada))
            {
                try
                {
                    // Serials are accepted only after a location has been entered; otherwise the
                    // scan is rejected with a toast.
                    if(!string.IsNullOrEmpty(UbiArt))
                    {
                        // The serial must exist in the serial master for this line's product code.
                        // An unknown serial is ignored without any toast.
                        var serial = db.MaestroSeriales.FirstOrDefault(x => x.codart == SelectedDetallePedido.codigo && x.serial == SerialPickeada);

                        if (serial != null)
                        {
                            // Caps the list at the requested quantity. Example: cantPedida 2 with
                            // two serials already listed makes a third scan show the
                            // maximum-reached toast.
                            if (PedidosSerializados.Count < SelectedDetallePedido.cantPedida && SelectedDetallePedido.cantPedida != null)
                            {
                                // Rejects a serial that is already in the list.
                                if (!PedidosSerializados.Any(x => x.serial == SerialPickeada))
                                {

                                    PedidosSerializados.Add(new ProductoSerializado
                                    {
                                        serial = serial.serial,
                                        numser = serial.nroser
                                    });

                                    // Clearing the scan field raises another change, so the
                                    // handler runs again with an empty serial.
                                    SerialPickeada = "";
                                    // Decrementing raises a change for CantASerializar, which
                                    // refreshes the label above.
                                    CantASerializar--;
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
                catch (Exception ee)
                {
                    MyLogger.logger.Error("Error al intentar cargar el serial en CargarArticuloPedidoViewModel_PropertyChanged.", ee.Message + ee.InnerException?.Message);
                }



            }


        }

        /// <summary>
        /// Prepares the page for the newly selected line. It updates the shared Constants, resets
        /// all three inputs, builds the header from the order record and preloads the quantity. It
        /// then checks the product master to decide whether the line uses serials or a quantity.
        /// </summary>
        internal async void SetDefaultValues()
        {
            try
            {
                // CurrentUbi holds the last location that passed validation. When this line lives
                // at the same location, the location is filled in and locked below.
                if(SelectedDetallePedido.codigoUbi == Constants.CurrentUbi.Trim())
                {
                    Constants.isSameUbi = true;
                }
                else
                {
                    Constants.isSameUbi = false;
                }
                // PID and CurrentSelectedDetalle are the shared copies that validation and sending
                // read, not SelectedDetallePedido.
                Constants.PID = (int) SelectedDetallePedido.pedido;
                Constants.CurrentSelectedDetalle = SelectedDetallePedido;
                UbiStrokeColor = new Microsoft.Maui.Graphics.Color(color.R, color.G, color.B);
                ArtStrokeColor = new Microsoft.Maui.Graphics.Color(color.R, color.G, color.B);
                QuantityStrokeColor = new Microsoft.Maui.Graphics.Color(color.R, color.G, color.B);
                Art = "";
                Quantity = "";
                UbiHasError = false;
                ArtHasError = false;
                QuantityHasError = false;
                UbiErrorText = "";
                ArtErrorText = "";
                QuantityErrorText = "";
                var pedido = db.Pedidos.FirstOrDefault(p => p.numint == Constants.PID);
                // Uses the order from the database, or falls back to the cached ultimoPedido when
                // the database has no match but the cached order has the same number.
                if (pedido != null || (Constants.ultimoPedido != null && Constants.ultimoPedido.numint == Constants.PID))
                {
                    if (pedido != null)
                    {
                        // Caches the order found so that later lines of the same order can still
                        // build the header.
                        Constants.ultimoPedido = pedido;
                        LblSelectedArt = $"Pedido: {pedido.compro} - {pedido.nrocom} \nArticulo: {Constants.CurrentSelectedDetalle.descri}";
                    }
                    else
                    {
                        LblSelectedArt = $"Pedido: {Constants.ultimoPedido.compro} - {Constants.ultimoPedido.nrocom} \nArticulo: {Constants.CurrentSelectedDetalle.descri}";
                    }
                    if (Constants.isSameUbi)
                    {
                        // Only ever fills in and locks the location here; it is not unlocked when
                        // the location differs.
                        UbiArt = Constants.CurrentUbi;
                        UbiIsReadOnly = true;
                    }
                    // The quantity starts at the full requested amount, so a user who picks
                    // everything can confirm without typing.
                    Quantity = Constants.CurrentSelectedDetalle.cantPedida.ToString();
                    HintCantPropuesta = "Cantidad a pickear " + Constants.CurrentSelectedDetalle.cantPedida.ToString();
                }
                else
                {
                    await _toastAlertService.ShowToast("No se encontro el pedido en la base de datos.", ToastDuration.Short);
                }



                var maestroProducto = db.MaestroProductos.FirstOrDefault(x => x.codigo == SelectedDetallePedido.codigo);
                if(maestroProducto != null)
                {
                    // conser marks a serialized product. It starts the remaining-serial counter at
                    // the requested amount, and the IsRegularProduct change shows the serial list
                    // through the handler.
                    if (maestroProducto.conser == true)
                    {
                        CantASerializar = Constants.CurrentSelectedDetalle.cantPedida;
                        IsRegularProduct = false;
                    }
                    else
                    {
                        IsRegularProduct = true;
                    }
                    // Picked serials from a previous line are discarded. This only happens when
                    // the product is found in the master.
                    PedidosSerializados?.Clear();
                }
                else
                {
                    await _toastAlertService.ShowToast("No se encontro el articulo en el maestro de productos.", ToastDuration.Short);
                }
            }
            catch (Exception ex)
            {
                MyLogger.logger.Error(ex, "Error al intentar cargar el articulo en CargarArticuloPedidoViewModel.");
            }
        }

        /// <summary>
        /// Gives the bound properties their starting values and creates the serial list and a blank
        /// line placeholder.
        /// </summary>
        internal void Init()
        {

            IsBusy = false;
            IsButtonsVisible = true;
            IsScrollViewVisible = false;
            IsRegularProduct = true;

            SerialPickeada = "";
            UbiArt = "";
            LblCantSerializados = "Articulos con Seriales a pickear";
            CantASerializar = 0;
            PedidosSerializados = new ObservableCollection<ProductoSerializado>();
            SelectedDetallePedido = new DetallePedidoModel();
            


        }

        /// <summary>
        /// Receives the "DetallePedido" navigation parameter. Assigning it fires the
        /// PropertyChanged handler, which calls SetDefaultValues.
        /// </summary>
        public void ApplyQueryAttributes(IDictionary<string, object> query)
        {
            if (query.TryGetValue("DetallePedido", out object pedidoModel))
            {
                SelectedDetallePedido = (DetallePedidoModel)pedidoModel;
            }
        }
        /// <summary>
        /// Confirm command for the line.
        /// </summary>
        [RelayCommand]
        public async Task CargarArticulo()
        {
            try
            {
                // All three checks run before the combined test, so every invalid input shows its
                // own error at the same time.
                var isValidUbi = VerificarUbicacion();
                var isValidArt = await VerificarArticulo();
                var isValidQty = VerificarCantidad();

                if (isValidUbi && isValidArt && isValidQty)
                {
                    await EnviarLineaPreparada();
                }

                // Resets IsBusy after the send, which sets it to true. The handler then shows the
                // buttons again.
                IsBusy = false;
            }
            catch (Exception ex)
            {
                MyLogger.logger.Error(ex, "Error al intentar cargar el articulo en CargarArticuloPopup.");
            }
        }

        [RelayCommand]
        private void UbicacionTextChanged()
        {
            UbiHasError = false;
            UbiErrorText = "";
            UbiStrokeColor = new Microsoft.Maui.Graphics.Color(color.R, color.G, color.B);
        }
        [RelayCommand]
        private void ArticuloTextChanged()
        {

            ArtHasError = false;
            ArtErrorText = "";
            ArtStrokeColor = new Microsoft.Maui.Graphics.Color(color.R, color.G, color.B);
        }

        [RelayCommand]
        public void CantidadTextChanged()
        {
            QuantityHasError = false;
            QuantityErrorText = "";
            QuantityStrokeColor = new Microsoft.Maui.Graphics.Color(color.R, color.G, color.B);
        }

        [RelayCommand]
        public async Task CancelarPreparacion()
        {
            try
            {
                var navigationParams = new Dictionary<string, object>
                {
                    {"fromCargaArticulo", true}
                };
                await _navigationService.GoToAsync("..", true, navigationParams);

            }
            catch (Exception ex)
            {
                MyLogger.logger.Error(ex, "Error al intentar cancelar la preparacion en CargarArticuloPedidoViewModel.", ex.Message);
            }

        }

        /// <summary>
        /// Computes the prepared amount and status, updates the local line and sends the line to
        /// the server. Navigation back happens only when the server reports success.
        /// </summary>
        internal async Task EnviarLineaPreparada()
        {
            try
            {
                // Regular lines use the typed quantity. int.Parse throws on text that is not a
                // number, and the catch below logs it. Serialized lines count the scanned serials
                // instead.
                if (IsRegularProduct)
                {
                    Constants.CurrentSelectedDetalle.cantPreparada = int.Parse(Quantity);
                }
                else
                {
                    Constants.CurrentSelectedDetalle.cantPreparada = PedidosSerializados.Count;
                }

                // Example: cantPedida 5 with 5 prepared gives completed.png, 3 gives
                // incompleted.png, and 0 gives notstarted.png.
                if (Constants.CurrentSelectedDetalle.cantPreparada == Constants.CurrentSelectedDetalle.cantPedida)
                {
                    Constants.CurrentSelectedDetalle.estadoPreparacion = "completed.png";
                }
                else
                {
                    if (Constants.CurrentSelectedDetalle.cantPreparada == 0)
                    {
                        Constants.CurrentSelectedDetalle.estadoPreparacion = "notstarted.png";
                    }
                    else
                    {
                        Constants.CurrentSelectedDetalle.estadoPreparacion = "incompleted.png";
                    }
                }
                // The local line is updated before the server call, so it keeps the new amount and
                // status even when the send fails.
                db.DetallesPedidos.Remove(Constants.CurrentSelectedDetalle);
                db.DetallesPedidos.Add(Constants.CurrentSelectedDetalle);
                db.DetallesPedidos = db.DetallesPedidos;


                // The DTO copies the line field by field. The serial list sends each serial's
                // numser from the serial master, not the scanned text.
                var detalleDTO = new DTOs.DTOBaseModels.DetallePedidoDTO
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
                    productosSerializados = PedidosSerializados.Select(x => x.numser).ToList()

                };
                // Marks the page busy, which hides the buttons through the handler. CargarArticulo
                // clears the flag afterwards.
                IsBusy = true;
                // Sends the DTO together with the first UtilData row.
                var response = await DetallePedidoService.CambiarEstadoLineaPreparadaAsync(detalleDTO, db.UtilData.FirstOrDefault(), false, false);
                if (response.success)
                {
                    // fuePreparado is set only after the server accepts the line.
                    Constants.CurrentSelectedDetalle.fuePreparado = true;
                    await _toastAlertService.ShowToast("El articulo se preparo exitosamente!", ToastDuration.Short);
                    var navigationParams = new Dictionary<string, object>
                    {
                        {"fromCargaArticulo", true}
                    };
                    await _navigationService.GoToAsync("..", true, navigationParams);
                }
                else
                {
                    // A rejected send is only logged. The user stays on the page with no toast.
                    MyLogger.logger.Error("Error al intentar enviar la linea preparada en CargarArticuloPedidoViewModel." + response.errors.code + response.errors.detail);
                }
                

            }
            catch (Exception ex)
            {
                MyLogger.logger.Error("Error al intentar enviar la linea preparada en CargarArticuloPedidoViewModel.", ex.Message);
            }
        }

        /// <summary>
        /// Requires a location equal to the line's codigoUbi after trimming the input. On success
        /// it records that location in CurrentUbi, which SetDefaultValues uses to prefill the next
        /// line.
        /// </summary>
        private bool VerificarUbicacion()
        {
            if (string.IsNullOrEmpty(UbiArt.Trim()))
            {
                ShowInputError(true, "Debe ingresar una ubicacion.", EntryCollection.UbiInput);
                return false;
            }
            else
            {
                if (UbiArt.Trim() != Constants.CurrentSelectedDetalle.codigoUbi)
                {
                    ShowInputError(true, "La ubicacion ingresada no corresponde a la ubicacion del articulo seleccionado.", EntryCollection.UbiInput);
                    return false;
                }
                else
                {
                    ShowInputError(false, "", EntryCollection.UbiInput);
                    Constants.CurrentUbi = UbiArt.Trim();
                    return true;
                }
            }
        }

        /// <summary>
        /// Checks the scanned article. It is accepted when it equals the line's serial or a pack
        /// code of the line's product, and then it must resolve to a product whose barcode or serial data
        /// exists.
        /// </summary>
        private async Task<bool> VerificarArticulo()
        {
            if (string.IsNullOrEmpty(Art))
            {
                ShowInputError(true, "Debe ingresar un articulo.", EntryCollection.ArtInput);
                return false;
            }
            else
            {
                // Accepts the article when it equals the line's serial or matches a pack code of a
                // product with the line's code. Anything else is reported as the wrong article.
                if (Art.Trim() != Constants.CurrentSelectedDetalle.serial && !db.MaestroProductos.Any(x => x.codigo == Constants.CurrentSelectedDetalle.codigo && (x.nropack1 == Art.Trim() || x.nropack2 == Art.Trim() || x.nropack3 == Art.Trim())))
                {
                    ShowInputError(true, "El articulo ingresado no corresponde al articulo seleccionado.", EntryCollection.ArtInput);
                    return false;
                }
                else
                {
                    // Resolves the product by main barcode first, then by any pack code. This
                    // second lookup is not limited to the line's product code.
                    var seleccionado = db.MaestroProductos.FirstOrDefault(x => x.codbar == Art.Trim());
                    if (seleccionado == null)
                    {
                        seleccionado = db.MaestroProductos.FirstOrDefault(x => x.nropack1 == Art.Trim() || x.nropack2 == Art.Trim() || x.nropack3 == Art.Trim());
                    }

                    if (seleccionado != null)
                    {
                        if (seleccionado.conser == true)
                        {
                            // For serialized products, only checks that at least one serial is
                            // registered for that product.
                            var seriales = db.MaestroSeriales.FirstOrDefault(x => x.codart == seleccionado.codigo);
                            if(seriales == null)
                            {
                                ShowInputError(true, "La serial ingresada no corresponde a ningun articulo.", EntryCollection.ArtInput);
                                return false;
                            }
                        }
                        else
                        {
                            // Non-serialized products need a barcode configuration compatible with
                            // the code. espack and pesable then select the pack, weighed or
                            // unweighed parser.
                            var barcodeConfig = await DatabaseService.ObtenerConfiguracionCompatible(Art.Trim(), db);
                            if (barcodeConfig == null)
                            {
                                ShowInputError(true, "No se encontro una configuracion de codigos de barra para ese producto", EntryCollection.ArtInput);
                                return false;
                            }
                            else
                            {
                                List<string> articulosCodbar = null;
                                if (barcodeConfig.espack == 0)
                                {
                                    if (barcodeConfig.pesable == 1)
                                    {
                                        articulosCodbar = DatabaseService.ObtenerPesable(db, Art.Trim(), barcodeConfig);

                                    }
                                    else
                                    {
                                        articulosCodbar = DatabaseService.ObtenerNoPesable(db, Art.Trim(), barcodeConfig);

                                    }

                                }
                                else
                                {
                                    articulosCodbar = DatabaseService.ObtenerPack(db, Art.Trim(), barcodeConfig);

                                }
                                // A null result is shown as a modal alert instead of an inline
                                // error, and the article entry keeps its previous error state.
                                if (articulosCodbar == null)
                                {
                                    await Shell.Current.DisplayAlert("Atencion!", "No se encontro el articulo en el maestro de productos.", "Aceptar");
                                    MyLogger.logger.Error("Error, No se encontro el articulo en el maestro de productos");
                                    return false;
                                }

                            }
                        }
                    }
                    else
                    {
                        ShowInputError(true, "No se encontro el articulo en el maestro de productos.", EntryCollection.ArtInput);
                        return false;
                    }
                }
            }

            // Reached only when no failure path has returned, so the article entry's error is
            // cleared only on success.
            ShowInputError(false, "", EntryCollection.ArtInput);
            return true;
        }

        /// <summary>
        /// Accepts an integer from 1 to cantPedida. Example: cantPedida 4 rejects "5", "0" and
        /// "abc", and accepts "4". If cantPedida is null, the lifted comparison is false, so any
        /// positive number passes.
        /// </summary>
        private bool VerificarCantidad()
        {
            int quantity = 0;
            if (int.TryParse(Quantity, out int aux))
            {
                quantity = aux;
            }

            if (quantity <= 0)
            {
                ShowInputError(true, "Debe ingresar una cantidad valida.", EntryCollection.QuantityInput);
                return false;
            }
            else
            {
                if (quantity > Constants.CurrentSelectedDetalle.cantPedida)
                {
                    ShowInputError(true, "La cantidad ingresada no puede ser mayor a la cantidad pedida.", EntryCollection.QuantityInput);
                    return false;
                }
                else
                {
                    ShowInputError(false, "", EntryCollection.QuantityInput);
                    return true;
                }

            }
        }

        /// <summary>
        /// Central place for one entry's error state. Passing true shows the message and paints the
        /// border red; passing false clears the message and restores the neutral color.
        /// </summary>
        private void ShowInputError(bool show, string message, EntryCollection entry)
        {
            if (show)
            {
                switch (entry)
                {
                    case EntryCollection.UbiInput:
                        UbiHasError = show;
                        UbiStrokeColor = new Microsoft.Maui.Graphics.Color(255, 0, 0);
                        UbiErrorText = message;
                        break;

                    case EntryCollection.ArtInput:
                        ArtHasError = show;
                        ArtStrokeColor = new Microsoft.Maui.Graphics.Color(255, 0, 0);
                        ArtErrorText = message;
                        break;

                    case EntryCollection.QuantityInput:
                        QuantityHasError = show;
                        QuantityStrokeColor = new Microsoft.Maui.Graphics.Color(255, 0, 0);
                        QuantityErrorText = message;
                        break;

                }
            }
            else
            {
                switch (entry)
                {
                    case EntryCollection.UbiInput:
                        UbiHasError = show;
                        UbiErrorText = message;
                        UbiStrokeColor = new Microsoft.Maui.Graphics.Color(color.R, color.G, color.B);
                        break;

                    case EntryCollection.ArtInput:
                        ArtHasError = show;
                        ArtErrorText = message;
                        ArtStrokeColor = new Microsoft.Maui.Graphics.Color(color.R, color.G, color.B);
                        break;

                    case EntryCollection.QuantityInput:
                        QuantityHasError = show;
                        QuantityErrorText = message;
                        QuantityStrokeColor = new Microsoft.Maui.Graphics.Color(color.R, color.G, color.B);
                        break;

                }

            }

        }

        /// <summary>
        /// Identifies which of the three inputs ShowInputError updates.
        /// </summary>
        private enum EntryCollection
        {
            UbiInput,
            ArtInput,
            QuantityInput,

        }


        #region TEST

        /// <summary>
        /// Source of the neutral border color for all three entries, used by the resets in
        /// SetDefaultValues, ShowInputError and the TextChanged commands.
        /// </summary>
        private readonly System.Drawing.Color color = System.Drawing.Color.Violet;

        #endregion

        #region TEST
        /// <summary>
        /// Removes a picked serial and adds one back to the remaining count, which refreshes the
        /// label through the handler. The toast is started without being awaited.
        /// </summary>
        public void EliminarSerializado(ProductoSerializado toDelete)
        {
            PedidosSerializados.Remove(toDelete);
            CantASerializar++;
            _toastAlertService.ShowToast("Serial eliminado con exito!", ToastDuration.Short);
        }
        #endregion

    }






}
