/*
 * Drives a restocking screen fed by a Honeywell scanner: the user scans a start location, then
 * article barcodes, then an end location, and finally posts the picked rows to the server.
 * MBarcodeReader_BarcodeDataReady routes each scan by state. Article scans pass through
 * ProcesarSerial and Add into db.CabeceraAprovisiones, and ShowInCollection mirrors that list into
 * the bound collection. A handler on the object's own PropertyChanged ties button visibility to
 * busy flags and applies deletions that arrive through navigation. SubirAprovisionamiento maps the
 * stored rows into the shared dto and resets the screen only after a successful post.
 */
using AlvoTia.DataAccess;
using AlvoTia.DTOs;
using AlvoTia.DTOs.DTOBaseModels;
using AlvoTia.Interfaces;
using AlvoTia.Models;
using AlvoTia.Pages.Popups;
using AlvoTia.Services;
using AlvoTia.Utils;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Honeywell.AIDC.CrossPlatform;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System.Collections.ObjectModel;
using Syncfusion.Maui.DataSource.Extensions;

namespace AlvoTia.Pages
{
    public partial class HoneyReaprovisionamientoPageViewModel : ObservableObject, IQueryAttributable
    {

        private readonly INavigationService _navigationService;      // Interfaces del dependency service inyectado por App.xaml.cs
        private readonly IToastAlertService _toastAlertService;
        /// <summary>
        /// db is the local store: the master lists are only read here, while CabeceraAprovisiones
        /// and Aprovisiones are written, and set to null to wipe them.
        /// </summary>
        private readonly LocalDb db;
        private Entry SerialEntry;
        private Entry quantityEntry;
        /// <summary>
        /// Serial length bounds, set in CargandoModuloApro only when locations exist; while both
        /// are 0 the minimum check always passes and no maximum is applied.
        /// </summary>
        private int largoMinimoDisponible;
        private int largoMaximoDisponible;

        // Popups
        private HoneyAgregarAprovisionManualPopup agregarAprovisionManualPopup;
        private SubirAprovisionamientoPopup subirAprovisionamientoPopup;


        [ObservableProperty]
        private CabeceraAprovisionesModel aprovisionSeleccionada;
        #region Propiedades de la clase
        /// <summary>
        /// Feedback colours for the scanned locations: white is neutral, and the scan handler sets
        /// red while the position is still empty or green once it is accepted.
        /// </summary>
        [ObservableProperty]
        private Color pInicialStateColor = new Color(255, 255, 255);

        [ObservableProperty]
        private Color pFinalStateColor = new Color(255, 255, 255);

        [ObservableProperty]
        //Collection que se presentara en la lista de la izquierda
        private ObservableCollection<CabeceraAprovisionesModel> aprovisionamientoCollection = new();

        [ObservableProperty]
        private string posicionInicial;

        [ObservableProperty]
        private string posicionFinal;

        [ObservableProperty]
        private string serial;

        [ObservableProperty]
        private bool pesoVisible;

        [ObservableProperty]
        private bool posicionFinalVisible;

        [ObservableProperty]
        private bool pickeoArticulosVisible;


        /// <summary>
        /// Set from navigation by ApplyQueryAttributes; the PropertyChanged handler subtracts these
        /// items from the stored rows and then clears the list in place.
        /// </summary>
        [ObservableProperty]
        private List<AprovisionModel> aprovisionesEliminadas;

        [ObservableProperty]
        private bool cargandoModulo;

        [ObservableProperty]
        private string estadoDescarga;

        [ObservableProperty]
        private bool isVisibleQuantityButton;

        [ObservableProperty]
        private bool isBusyQuantity;

        /// <summary>
        /// Quantity applied to the next article scan; the PropertyChanged handler puts it back to 1
        /// whenever it is set to 0.
        /// </summary>
        [ObservableProperty]
        private int cantidad;

        [ObservableProperty]
        private bool esVisibleCantidadManualPopup;

        [ObservableProperty]
        private bool isBusyManual;

        [ObservableProperty]
        private bool isVisibleManualButtons;

        /// <summary>
        /// CodigoManual, CantidadManual and PesoManual are the manual-add popup inputs, reset to
        /// "", 0 and "0" after an add or a close.
        /// </summary>
        [ObservableProperty]
        private string codigoManual;
        [ObservableProperty]
        private int cantidadManual;

        [ObservableProperty]
        private string pesoManual;

        /// <summary>
        /// Free text from the upload popup, copied into dto.aprovision.articulos.observ by
        /// MapAprovisionamiento and cleared when that popup is closed.
        /// </summary>
        [ObservableProperty]
        private string observ;

        [ObservableProperty]
        private bool subirAprovisionesVisible;

        [ObservableProperty]
        private bool isVisibleSubirAprovisionesBotones;

        [ObservableProperty]
        private bool isBusySubidaAprovisiones;
        
        [ObservableProperty]
        private string siguientePaso = "Siguiente paso";

        [ObservableProperty]
        private bool isEnabledSiguientePaso;

        [ObservableProperty]
        private bool isEnabledCancelar;

        [ObservableProperty]
        private bool aprovisionamientoExistenteVisible;

        [ObservableProperty]
        private bool isBusyAprovisionamientoExistente;

        [ObservableProperty]
        private bool isVisibleAprovisionamientoExistenteButtons;
        /// <summary>
        /// Reused for every upload: the constructor creates aprovision and articulos once, and
        /// MapAprovisionamiento overwrites their fields on each attempt.
        /// </summary>
        public SubirAprovisionamientoRequestDTO dto = new();
        #endregion
        #region Propiedades varias
        /// <summary>
        /// espack and Data are stashed by ProcesarSerial when a scanned serial is already stored
        /// and repeats are allowed; AgregarAprovisionamientoExistente passes them to Add once the
        /// user confirms.
        /// </summary>
        private bool espack;

        private List<string> Data;

        #endregion
        #region Constructor
        public HoneyReaprovisionamientoPageViewModel(INavigationService navigationService,
                                               IToastAlertService toastAlertService,
                                               LocalDb localDb)
        {
            db = localDb;
            _navigationService = navigationService;
            _toastAlertService = toastAlertService;
            PosicionInicial = string.Empty;
            PosicionFinal = string.Empty;
            Serial = string.Empty;
            dto.aprovision = new() { articulos = new() };
            IsVisibleQuantityButton = true;
            IsBusyQuantity = false;
            IsVisibleManualButtons = true;
            EstadoDescarga = "";
            IsVisibleSubirAprovisionesBotones = true;
            AprovisionamientoExistenteVisible = false;
            IsBusyAprovisionamientoExistente = false;
            IsVisibleAprovisionamientoExistenteButtons = true;
            Cantidad = 1;
            // The weight field is shown when at least one barcode configuration is weighable; this
            // is read once, at construction.
            PesoVisible = db.ConfiguracionesCodigosBarra.Any(x => x.pesable == 1);
            // Listening to its own PropertyChanged lets derived flags and deletion handling react
            // to plain property sets anywhere in the class.
            PropertyChanged += HoneyReaprovisionamientoPageViewModel_PropertyChanged;
        }

        private async void HoneyReaprovisionamientoPageViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IsBusyAprovisionamientoExistente))
            {
                IsVisibleAprovisionamientoExistenteButtons = !IsBusyAprovisionamientoExistente;
            }

            // Setting Cantidad back to 1 raises this event again, but that pass finds 1 and does
            // nothing more.
            if (e.PropertyName == nameof(Cantidad) && Cantidad == 0)
            {
                await _toastAlertService.ShowToast("La cantidad no puede ser 0.", ToastDuration.Short);
                Cantidad = 1;
            }

            if (e.PropertyName == nameof(IsBusySubidaAprovisiones))
            {
                IsVisibleSubirAprovisionesBotones = !IsBusySubidaAprovisiones;
            }

            if (e.PropertyName == nameof(IsBusyQuantity))
            {
                IsVisibleQuantityButton = !IsBusyQuantity;
            }

            if (e.PropertyName == nameof(IsBusyManual))
            {
                IsVisibleManualButtons = !IsBusyManual;
            }

            // Each deleted item is matched to a stored row by ProductId and by whether SerialId is
            // the manual marker, which keeps scanned and manual rows of one product apart.
            // Example: a scanned row with Quantity 5 and a deleted item of Quantity 2 becomes 3; a
            // row with Quantity 1 is removed whatever amount was deleted.
            if (e.PropertyName == nameof(AprovisionesEliminadas) && AprovisionesEliminadas != null && AprovisionesEliminadas.Count > 0)
            {
                foreach (AprovisionModel deleted in AprovisionesEliminadas)
                {
                    if (deleted.SerialId != "Cargado manualmente")
                    {
                        CabeceraAprovisionesModel dbProducto = db.CabeceraAprovisiones.FirstOrDefault(x => x.ProductId == deleted.ProductId && x.SerialId != "Cargado manualmente");

                        if (dbProducto.Quantity == 1)
                        {
                            db.CabeceraAprovisiones.Remove(dbProducto);
                            // Assigning the list to itself runs the property setter again after
                            // the in-place change.
                            db.CabeceraAprovisiones = db.CabeceraAprovisiones;
                        }
                        else
                        {
                            dbProducto.Quantity -= deleted.Quantity;
                            dbProducto.Weight -= deleted.Weight;
                            if (dbProducto.Quantity == 0)
                                db.CabeceraAprovisiones.Remove(dbProducto);
                            db.CabeceraAprovisiones = db.CabeceraAprovisiones;
                        }
                    }
                    else
                    {
                        CabeceraAprovisionesModel dbProducto = db.CabeceraAprovisiones.FirstOrDefault(x => x.ProductId == deleted.ProductId && x.SerialId == "Cargado manualmente");

                        if (dbProducto.Quantity == 1)
                        {
                            db.CabeceraAprovisiones.Remove(dbProducto);
                            db.CabeceraAprovisiones = db.CabeceraAprovisiones;
                        }
                        else if (deleted.Quantity == dbProducto.Quantity)
                        {
                            db.CabeceraAprovisiones.Remove(dbProducto);
                            db.CabeceraAprovisiones = db.CabeceraAprovisiones;
                        }
                        else
                        {
                            dbProducto.Quantity -= deleted.Quantity;
                            dbProducto.Weight -= deleted.Weight;
                            db.CabeceraAprovisiones = db.CabeceraAprovisiones;
                        }
                    }

                }

                // The bound collection is rebuilt before the list is emptied; Clear works on the
                // same instance, so it raises no new change event for AprovisionesEliminadas.
                ShowInCollection();


                AprovisionesEliminadas?.Clear();
            }
        }
        #endregion
        #region Metodos

        /// <summary>
        /// Runs on a worker thread from OnAppearing. The length bounds are loaded only when at
        /// least one location exists; with none they keep their previous values, 0 on a new
        /// instance.
        /// </summary>
        private void CargandoModuloApro()
        {
            if (db.UbicacionesArticulos.Count != 0)
            {
                AprovisionamientoCollection?.Clear();

                int catidadRegistrosMaestroProducto = db.MaestroProductos.Count;
                int catidadRegistrosMaestroConfigBarCode = db.ConfiguracionesCodigosBarra.Count;

                largoMinimoDisponible = DatabaseService.ObtenerLargoMinimo(db);
                largoMaximoDisponible = DatabaseService.ObtenerLargoMaximo(db);

               
            }
        }
        #endregion
        #region Eventos

        //Se llama uando carga el control /pagina por primera vez
        public async void OnAppearing(object sender, EventArgs e)
        {
            try
            {
                CargandoModulo = true;
                EstadoDescarga = "Cargando módulo de aprovisionamiento...";
                // Task.Run moves the bounds lookups off the calling thread while the loading
                // message is shown.
                await Task.Run(() => { CargandoModuloApro(); });

                // Only the first missing master is reported, in this order: products, barcode
                // configurations, locations; loading continues either way.
                if (db.MaestroProductos.Count == 0)
                {
                    await _toastAlertService.ShowToast("Debe descargar el maestro de productos!", ToastDuration.Long);
                }
                else if (db.ConfiguracionesCodigosBarra.Count == 0)
                {
                    await _toastAlertService.ShowToast("Debe descargar la configuracion de codigos de barra!", ToastDuration.Long);
                }
                else if (db.UbicacionesArticulos.Count == 0)
                {
                    await _toastAlertService.ShowToast("No hay ubicaciones de articulos en la base de datos.", ToastDuration.Long);
                }

                // Restores the step the screen was left in: without a start position a location
                // must be scanned first; with one, article picking is shown.
                if (string.IsNullOrEmpty(PosicionInicial))
                {
                    PosicionFinalVisible = false;
                    PickeoArticulosVisible = false;
                    IsEnabledCancelar = false;
                    IsEnabledSiguientePaso = false;
                }
                else
                {
                    PickeoArticulosVisible = true;
                    PosicionFinalVisible = false;
                    IsEnabledCancelar = true;
                }

                // Si el usuario abandono el modulo con posible picking --> recuperar stock
                if (string.IsNullOrEmpty(PosicionInicial) == false && string.IsNullOrEmpty(PosicionFinal) == false &&
                    db.CabeceraAprovisiones.Count > 0)
                {
                    // With both positions set and rows stored, the screen resumes at the
                    // end-location step with Siguiente enabled, so stock picked on an earlier
                    // visit can still be uploaded.
                    PosicionFinalVisible = true;
                    PickeoArticulosVisible = false;
                    IsEnabledCancelar = true;
                    IsEnabledSiguientePaso = true;
                }

                SubirAprovisionesVisible = false;

                ShowInCollection();
            }
            catch (Exception ex)
            {
                MyLogger.logger.Error(ex, MyLogger.BuildMessage("Se produjo una excepcion al intentar inicializar el vm de reaprovisionamiento." + ex.Message + "-" + ex.InnerException?.Message));
            }

            // Reached after success or after a logged exception, so the loading indicator is
            // cleared in both cases.
            CargandoModulo = false;



        }

        /// <summary>
        /// Keeps only digit characters, e.g. "AB-12 3" gives "123"; input with no digits gives an
        /// empty string, and a null argument throws.
        /// </summary>
        public static string CleanSerial(string Serial)
        {
            return new string(Serial.Where(char.IsDigit).ToArray());
        }

        // Eventos y comandos
        public void ApplyQueryAttributes(IDictionary<string, object> query)
        {
            // The cast throws if the value is not a List<AprovisionModel>. Setting the property
            // raises PropertyChanged, and the handler then applies the deletions.
            if (query.TryGetValue("AprovisionesEliminadas", out object value))
            {
                AprovisionesEliminadas = (List<AprovisionModel>)value;
            }
        }
        #endregion
        #region Commands
        [RelayCommand]
        private async Task EliminarAprovisiones()
        {
            try
            {
                // Si el sqlite tiene registros
                if (db.CabeceraAprovisiones.Count > 0)
                {
                    // A confirmed deletion sets both stored lists to null and resets the
                    // end-location step, but PosicionInicial is kept, so picking can restart from
                    // the same start location.
                    bool answer = await Shell.Current.DisplayAlert("ADVERTENCIA", "Esta seguro que desea eliminar todas las aprovisiones?", "Si", "No");

                    if (answer)
                    {
                        db.CabeceraAprovisiones = null;
                        db.Aprovisiones = null;
                        AprovisionamientoCollection?.Clear();
                        PosicionFinal = "";
                        PosicionFinalVisible = false;
                        IsEnabledSiguientePaso = false;
                        PFinalStateColor = new(255, 255, 255);
                        await _toastAlertService.ShowToast("Se eliminaron todas las aprovisiones.", ToastDuration.Long);
                    }
                }
                else
                {
                    await _toastAlertService.ShowToast("No hay aprovisiones para eliminar.", ToastDuration.Short);
                }
            }
            catch (Exception ex)
            {
                MyLogger.logger.Error(ex, "Error al intentar eliminar todas las aprovisiones." + ex.Message);
            }
        }
        [RelayCommand]
        private async Task AbrirAgregarAprovisionesManualmentePopup()
        {
            // Si la base de datos tienen al menos 1 registro
            if (db.MaestroProductos != null && db.MaestroProductos.Count > 0)
            {
                // PosicionInicial is compared with "" rather than null; the constructor and the
                // resets in this class set it to an empty string.
                if (PosicionInicial != "")
                {
                    // A new popup is made on each open and kept in the field, so
                    // AgregarAprovisionManual and CloseAprovisionesPopup close that same instance.
                    agregarAprovisionManualPopup = new(this);

                    await _navigationService.OpenPopupAsync(agregarAprovisionManualPopup);
                }
                else
                {
                    await _toastAlertService.ShowToast("Primero seleccione una posicion inicial.", ToastDuration.Short);
                }

            }
            else
            {
                await _toastAlertService.ShowToast("Primero descargue el maestro de productos!", ToastDuration.Long);
            }
        }

        #endregion
        #region Metodos

        // Este evento se ejecuta cada vez que se lee un codigo de accesorio
        public async Task MBarcodeReader_BarcodeDataReady(object sender, Honeywell.AIDC.CrossPlatform.BarcodeDataArgs e)
        {


            // Each scan is routed by screen state: no start position yet means a location code, a
            // visible end-position step means the end location, anything else is an article
            // barcode.
            if (string.IsNullOrEmpty(PosicionInicial))
            {
                // La posicion inicial es obligatoria
                if (db.UbicacionesArticulos.Any(x => x.Codigo == e.Data.ToString()))
                {
                    PosicionInicial = e.Data.ToString();
                    PickeoArticulosVisible = true;
                    IsEnabledCancelar = true;
                }
                else
                {
                    await _toastAlertService.ShowToast("La posicion ingresada no existe!.", ToastDuration.Long);
                    MyLogger.logger.Error($"La posicion inical '{e.Data}' no existe!.");
                }


                // Red marks a rejected start scan and green an accepted one; the colour is set on
                // every scan in this state.
                PInicialStateColor = PosicionInicial == "" ? new(255, 0, 0) : new(0, 255, 0);

            }
            else if (PosicionFinalVisible)
            {
                if (db.UbicacionesArticulos.Any(x => x.Codigo == e.Data.ToString()))
                {
                    PosicionFinal = e.Data.ToString();

                    // The end location is stored before this check, so a valid scan is kept even
                    // when there is nothing to upload; the upload popup opens only if
                    // db.Aprovisiones has entries.
                    if (db.Aprovisiones.Count > 0)
                    {
                        if (string.IsNullOrEmpty(PosicionInicial) == false)
                        {
                            if (string.IsNullOrEmpty(PosicionFinal))
                            {
                                PosicionFinalVisible = true;
                            }
                            else
                            {
                                SubirAprovisionesVisible = true;
                            }

                        }

                    }
                    else
                    {
                        await _toastAlertService.ShowToast("No hay aprovisiones para subir.", ToastDuration.Short);
                    }
                }
                else
                {
                    await _toastAlertService.ShowToast("La posicion ingresada no existe!.", ToastDuration.Long);
                    MyLogger.logger.Error($"La posicion final '{e.Data}' no existe en el maestro de ubicaciones!.");
                }

                PFinalStateColor = PosicionFinal == "" ? new(255, 0, 0) : new(0, 255, 0);

            }
            else
            {

                Serial = e.Data;

                // Si la caja de texto Serial tiene algun valor
                if (Serial.Length != 0)
                {
                    //Si existen  registros en el maestro de productos y configuraciones de codigos de barra
                    if (db.MaestroProductos != null && db.MaestroProductos.Count > 0 && db.ConfiguracionesCodigosBarra != null && db.ConfiguracionesCodigosBarra.Count > 0)
                    {
                        // Validar el largo minimo
                        if (Serial.Length >= largoMinimoDisponible)
                        {
                            // Limitar el largo maximo
                            if (largoMaximoDisponible > 0 && Serial.Length > largoMaximoDisponible)
                            {
                                // Over-long scans are cut to the maximum, e.g. with a maximum of
                                // 13 an 18-character scan keeps its first 13 characters.
                                Serial = Serial.Substring(0, largoMaximoDisponible);


                            }

                            // When no configuration matches, neither branch runs and Serial keeps
                            // the scanned value.
                            BarCodeConfigModel config = await DatabaseService.ObtenerConfiguracionCompatible(Serial, db);

                            if (config != null)
                            {
                                if (config.repite == 1 && config.pesable == 0 && config.espack == 0)
                                {
                                    // Repeatable, non-weighable, non-pack codes ask for a quantity
                                    // first; the serial is kept so AgregarCantidadManual can
                                    // process it with the chosen Cantidad.
                                    EsVisibleCantidadManualPopup = true;
                                }
                                else
                                {
                                    await ProcesarSerial(Cantidad);
                                    // A repeat waiting for confirmation keeps its serial until AgregarAprovisionamientoExistente adds it.
                                    if (!AprovisionamientoExistenteVisible)
                                        Serial = "";
                                    // Set after ProcesarSerial returns, whether or not it stored a
                                    // row.
                                    IsEnabledSiguientePaso = true;
                                }
                            }
                        }
                        else
                        {
                            Serial = "";
                            await _toastAlertService.ShowToast("El largo de la serial es menor al minimo permitido.", ToastDuration.Short);
                        }

                    }
                    else
                    {
                        await _toastAlertService.ShowToast("Primero descargue el maestro de productos y la configuracion de codigos de barra!", ToastDuration.Long);
                    }
                }
            }
        }

        // Este metodo muestra las lecturas en el collection view de la izquierda
        internal void ShowInCollection(string productid = "")
        {
            try
            {


                // The old instance is cleared, then replaced by a new collection copied from
                // db.CabeceraAprovisiones; assigning the property raises the change event the view
                // binds to.
                AprovisionamientoCollection?.Clear();

                ObservableCollection<CabeceraAprovisionesModel> aprov = new ObservableCollection<CabeceraAprovisionesModel>();

                foreach (var item in db.CabeceraAprovisiones)
                {
                    aprov.Add(item);
                }

                AprovisionamientoCollection = aprov;


                // With a product id, the first row for it is moved from its index to 0, so the
                // product just added or updated shows at the top, e.g. rows A, B, C with "C"
                // become C, A, B.
                if (!string.IsNullOrEmpty(productid))
                {
                    if (AprovisionamientoCollection.Any(x => x.ProductId == productid))
                    {
                        CabeceraAprovisionesModel itemToMove = AprovisionamientoCollection.FirstOrDefault(x => x.ProductId == productid);
                        int itemToMoveIndex = AprovisionamientoCollection.IndexOf(itemToMove);
                        AprovisionamientoCollection.MoveTo(itemToMoveIndex, 0);
                    }
                }
            }
            catch (Exception ex)
            {
                MyLogger.logger.Error("Error al intentar mostrar las lecturas en la coleccion." + ex.Message);
            }

        }
        /// <summary>
        /// Looks the configuration up again from Serial, picks the parser by its flags (pack, else
        /// weighable, else plain), checks the result and then either adds it or asks the user about
        /// a repeat. For non-pack codes the last element of the parsed list is the product code.
        /// </summary>
        private async Task ProcesarSerial(int cant = 1)
        {
            List<string> data = null;
            BarCodeConfigModel config = await DatabaseService.ObtenerConfiguracionCompatible(Serial, db);

            if (config == null)
            {
                await Shell.Current.DisplayAlert("ERROR", "No existe ninguna configuracion de codigos de barra disponible para esa serial", "Ok");
                return;
            }

            if (config.espack == 0)
            {
                if (config.pesable == 1)
                {
                    data = DatabaseService.ObtenerPesable(db, Serial, config);
                }
                else
                {
                    data = DatabaseService.ObtenerNoPesable(db, Serial, config);
                }
            }
            else
            {
                data = DatabaseService.ObtenerPack(db, Serial, config);
            }


            // A null parse result stops processing after an alert and a log entry.
            if (data == null)
            {
                await Shell.Current.DisplayAlert("ADVERTENCIA", "No se pudo encontrar el codigo de barra, asegurese de haber descargado el maestro de productos.", "Ok");
                MyLogger.logger.Error("No se pudo procesar el codigo de barra '" + Serial + "', asegurese de haber descargado el maestro de productos.");
                return;
            }

            // Only non-pack codes are checked against MaestroProductos here; pack codes are
            // resolved by pack number inside Add.
            if (config.espack == 0)
            {
                if (!(db.MaestroProductos.Count > 0 && db.MaestroProductos.Any(x => x.codigo == data.Last())))
                {
                    await Shell.Current.DisplayAlert("ERROR", "El articulo pickeado no se encuentra en el maestro de productos.", "Ok");
                    MyLogger.logger.Error("El articulo pickeado '" + data.Last() + "' no se encuentra en el maestro de productos.");
                    return;
                }
            }


            // A serial already in db.Aprovisiones is refused when the configuration forbids
            // repeats; otherwise the parsed data and pack flag are stashed and the confirmation
            // popup is shown instead of adding right away.
            if (db.Aprovisiones.Any(x => x.SerialId == Serial) == true)
            {

                if (config.repite == 0)
                {
                    await Shell.Current.DisplayAlert("ERROR", "No se permiten duplicados con ese tipo de serial", "Ok");
                    MyLogger.logger.Error("Esta intentando agregar un producto que ya fue cargado y no se permite repetir.");
                    return;
                }

                espack = config.espack == 1;
                Data = data;

                AprovisionamientoExistenteVisible = true;
            }
            else
            {
                // A local espack is used here; the field of the same name is set only on the
                // repeat path.
                bool espack = config.espack == 1;

                Add(data, espack, cant);
            }
        }
        /// <summary>
        /// Builds one CabeceraAprovisionesModel from parsed data and hands it to
        /// DatabaseService.AgregarOActualizarAprovisionamiento, whose returned string is passed to
        /// ShowInCollection to bring that row to the top. SerialId is read from the Serial
        /// property, so callers must not clear it before calling. Any exception is logged and
        /// nothing is added.
        /// </summary>
        internal void Add(List<string> data, bool espack = false, int cant = 1)
        {
            try
            {
                MaestroProductoModel modelProduct = null;
                int quantity = 0;

                if (espack == false)
                {
                    modelProduct = db.MaestroProductos.FirstOrDefault(x => x.codigo == data.Last());
                }
                else
                {
                    // For packs, data[1] names the pack level and data[2] the pack number matched
                    // against nropack1, nropack2 or nropack3; any other level leaves modelProduct
                    // null, so building the record throws into the catch.
                    switch (data[1])
                    {
                        case "P1":
                            modelProduct = db.MaestroProductos.FirstOrDefault(x => x.nropack1 == data[2]);
                            break;
                        case "P2":
                            modelProduct = db.MaestroProductos.FirstOrDefault(x => x.nropack2 == data[2]);
                            break;
                        case "P3":
                            modelProduct = db.MaestroProductos.FirstOrDefault(x => x.nropack3 == data[2]);
                            break;
                    }
                }

                // Pack quantity comes from data[0], falling back to 1 when it does not parse;
                // other codes use cant, with 0 turned into 1. Example: pack data "12", "P2", "777"
                // gives Quantity 12, cantxpack 12 and nropack "777".
                if (data.Count > 1 && espack)
                {
                    quantity = int.TryParse(data.First(), out int q) ? q : 1;
                }
                else
                {
                    quantity = cant == 0 ? 1 : cant;
                }

                CabeceraAprovisionesModel aprov = new()
                {
                    ProductId = modelProduct.codigo ?? modelProduct.codabr,
                    SerialId = Serial,
                    Quantity = quantity,
                    Descri = modelProduct.descri,
                    CODABR = modelProduct.codabr,
                    CODBAR = modelProduct.codbar,
                    nropack = espack ? data[2] : "",
                    cantxpack = espack ? int.TryParse(data[0], out int r) ? r : 0 : 0
                };

                // Non-pack data with more than one element carries the weight first, e.g. "2"
                // followed by the product code gives Weight 2; Convert.ToDecimal uses the current
                // culture and throws on text it cannot read, which the catch logs.
                if (data.Count > 1 && !espack)
                {
                    decimal weight = Convert.ToDecimal(data.First());

                    aprov.Weight = weight;
                }
                else
                {
                    aprov.Weight = 0;
                }


                string nombre = DatabaseService.AgregarOActualizarAprovisionamiento(db, aprov, espack);
                ShowInCollection(nombre); // Agrega los datos al collectionView
            }
            catch (Exception ex)
            {
                MyLogger.logger.Error(ex, "Error al intentar agregar la aprovision." + ex.Message);
            }
        }
        #endregion

        #region Popup "Agregar aprovision manualmente"
        [RelayCommand]
        private async Task AgregarCantidadManual()
        {
            try
            {

                // Setting IsBusyQuantity also hides the quantity buttons through the
                // PropertyChanged handler.
                IsBusyQuantity = true;
                IsVisibleQuantityButton = false;
                await ProcesarSerial(Cantidad);
                IsVisibleQuantityButton = true;
                EsVisibleCantidadManualPopup = false;
                IsEnabledSiguientePaso = true;

            }
            catch (Exception ex)
            {
                MyLogger.logger.Error("Error al intentar agregar la cantidad" + ex.Message);
            }

            // Runs after success or a logged exception. Serial is kept while a repeat confirmation
            // is pending because Add copies Serial into SerialId when that confirmation is
            // accepted.
            IsBusyQuantity = false;
            if (!AprovisionamientoExistenteVisible)
                Serial = "";
        }

        [RelayCommand]
        private void Close()
        {
            // Dismisses the quantity popup and drops the pending serial, so nothing is added.
            EsVisibleCantidadManualPopup = false;
            Serial = "";
        }

        [RelayCommand]
        private async Task AgregarAprovisionManual()
        {
            try
            {
                IsBusyManual = true;

                // The code must match codigo exactly; when it does not, a toast is shown and the
                // popup stays open with the entered values.
                MaestroProductoModel articulo = db.MaestroProductos.FirstOrDefault(x => x.codigo == CodigoManual);

                if (articulo != null)
                {
                    decimal parsedPeso = 0;

                    // Commas become dots and the text is parsed with the invariant culture, so
                    // "1,5" gives 1.5; text that still fails, such as "1.234,5" turned into
                    // "1.234.5", gives 0. An empty value or "0" skips parsing and keeps 0.
                    if (!string.IsNullOrEmpty(PesoManual) && PesoManual != "0")
                    {
                        PesoManual = PesoManual.Replace(",", ".");

                        parsedPeso = decimal.TryParse(PesoManual, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out decimal p) ? p : decimal.Zero;
                    }
                    // Crear un objeto CabeceraAprovisionesModel con los datos ingresados
                    CabeceraAprovisionesModel aprovisionManual = new()
                    {
                        ProductId = CodigoManual,
                        SerialId = "Cargado manualmente",
                        Quantity = CantidadManual,
                        Weight = parsedPeso,
                        Descri = articulo.descri,
                        CODABR = articulo.codabr,
                        CODBAR = articulo.codbar
                    };

                    // Manual rows carry the fixed SerialId "Cargado manualmente", which the
                    // deletion handling uses to tell them apart from scanned rows.
                    string nombre = DatabaseService.AgregarOActualizarAprovisionamiento(db, aprovisionManual);
                    ShowInCollection(nombre);

                    CodigoManual = "";
                    CantidadManual = 0;
                    PesoManual = "0";

                    // The popup is closed before Siguiente is enabled; IsBusyManual is cleared
                    // afterwards on every path.
                    await _navigationService.ClosePopupAsync(agregarAprovisionManualPopup);
                    IsEnabledSiguientePaso = true;
                }
                else
                {
                    await _toastAlertService.ShowToast("El codigo ingresado no existe en el maestro de productos.", ToastDuration.Long);
                }
            }
            catch (Exception ex)
            {
                MyLogger.logger.Error("Error al intentar agregar la aprovision manual." + ex.Message);
            }


            IsBusyManual = false;
        }

        [RelayCommand]
        private async Task CloseAprovisionesPopup()
        {
            CodigoManual = "";
            CantidadManual = 0;
            PesoManual = "0";
            await _navigationService.ClosePopupAsync(agregarAprovisionManualPopup);
        }

        [RelayCommand]
        private void Siguiente()
        {
            // Needs stored rows and a start position. The first press opens the end-location step;
            // once an end location is set, the same command opens the upload popup.
            if (db.CabeceraAprovisiones.Count > 0 && !string.IsNullOrEmpty(PosicionInicial))
            {
                if (string.IsNullOrEmpty(PosicionFinal))
                {
                    PosicionFinalVisible = true;
                }
                else
                {
                    SubirAprovisionesVisible = true;
                }
            }
        }


        [RelayCommand]
        private async Task SubirAprovisionamiento()
        {
            bool subido = false;
            try
            {
                // Both positions are trimmed in place before the check, so whitespace-only values
                // count as missing.
                PosicionInicial = PosicionInicial.Trim();
                PosicionFinal = PosicionFinal.Trim();

                if (!string.IsNullOrEmpty(PosicionInicial) && !string.IsNullOrEmpty(PosicionFinal))
                {
                    IsBusySubidaAprovisiones = true;

                    // When CheckSessionState returns true the user is sent to InitialPage and
                    // nothing is uploaded; with no stored rows no message is shown.
                    if (!await SharedTools.CheckSessionState(db))
                    {
                        if (db.CabeceraAprovisiones.Count > 0)
                        {
                            // Enviar al servidor el aprovisionamiento
                            if (!MapAprovisionamiento(db.CabeceraAprovisiones))
                            {
                                // A false result from MapAprovisionamiento means one of the two
                                // location codes is not in UbicacionesArticulos.
                                await _toastAlertService.ShowToast("La posicion ingresada no existe!.", ToastDuration.Long);
                            }
                            else if(await AprovisionamientoService.AprovisionarStock(dto, db.UtilData.FirstOrDefault()))
                            {
                                // Si la request a la nube fue exitosa respondemos
                                db.Aprovisiones = null;
                                // Stored rows are wiped only after AprovisionarStock returns true,
                                // and subido then triggers the full screen reset below.
                                db.CabeceraAprovisiones = null;
                                AprovisionamientoCollection?.Clear();
                                subido = true;

                                MyLogger.logger.Information("Se subieron las aprovisiones pickeadas al servidor por el usuario {user}.", MyLogger.UsuarioActivo);
                                await _toastAlertService.ShowToast("Se subieron todas las aprovisiones.", ToastDuration.Long);
                            }
                            else
                            {
                                await _toastAlertService.ShowToast("No hay aprovisiones para subir.", ToastDuration.Long);
                            }
                            
                        }
                    }
                    else
                    {
                        await _navigationService.GoToAsync("InitialPage", true);
                    }

                   

                }
                else
                {
                    await _toastAlertService.ShowToast("Debe seleccionar una posicion inicial y final para subir las aprovisiones.", ToastDuration.Short);
                }
            }
            catch (Exception ex)
            {
                MyLogger.logger.Error(ex, "Se produjo una excepcion al intentar subir las lecturas pickeada en modulo de relevamiento de stock:" + ex.Message + "," + ex.InnerException?.Message);
            }
            // The busy flag and the upload popup are reset on every outcome, including a logged
            // exception.
            IsBusySubidaAprovisiones = false;
            SubirAprovisionesVisible = false;
            // The items and locations are kept unless the post succeeded.
            if (!subido)
                return;
            PosicionInicial = "";
            PosicionFinal = "";
            PosicionFinalVisible = false;
            PickeoArticulosVisible = false;
            PInicialStateColor = new(255, 255, 255);
            PFinalStateColor = new(255, 255, 255);
            db.Aprovisiones = null;
            db.CabeceraAprovisiones = null;
            AprovisionamientoCollection?.Clear();
            IsEnabledSiguientePaso = false;
            IsEnabledCancelar = false;
        }


        [RelayCommand]
        private void CloseSubirAprovisionamientoPopup()
        {
            // Closing the upload popup also clears Observ, so a later upload starts without the
            // note.
            Observ = "";
            SubirAprovisionesVisible = false;
        }

        [RelayCommand]
        private void CancelarAprovision()
        {
            // Same reset as after a successful upload: positions, colours and steps go back to the
            // start, and both stored lists are set to null.
            PosicionInicial = "";
            PosicionFinal = "";
            PosicionFinalVisible = false;
            PickeoArticulosVisible = false;
            PInicialStateColor = new(255, 255, 255);
            PFinalStateColor = new(255, 255, 255);
            db.Aprovisiones = null;
            db.CabeceraAprovisiones = null;
            AprovisionamientoCollection?.Clear();
            IsEnabledSiguientePaso = false;
            IsEnabledCancelar = false;
        }

        [RelayCommand]
        private void AgregarAprovisionamientoExistente()
        {
            try
            {
                // Uses the Data and espack stashed by ProcesarSerial and the current Cantidad;
                // Serial still holds the repeated serial, so the new row keeps it. Cantidad then
                // returns to 1 for the next scan.
                IsBusyAprovisionamientoExistente = true;

                Add(Data, espack, Cantidad);
                Serial = "";
                Cantidad = 1;
            }
            catch (Exception ex)
            {

                MyLogger.logger.Error("Error al intentar agregar la lectura existente." + ex.Message);
            }

            IsBusyAprovisionamientoExistente = false;
            AprovisionamientoExistenteVisible = false;
        }

        [RelayCommand]
        private void CloseAprovisionamientoExistente()
        {

            // Declining the repeat drops the serial; the stashed Data stays until the next repeat
            // replaces it.
            AprovisionamientoExistenteVisible = false;
            IsBusyAprovisionamientoExistente = false;
            Serial = "";
        }
        /// <summary>
        /// Fills the shared dto from the stored rows. Both positions are looked up by trimmed code
        /// and replaced by their Numero; if either is missing it returns false with the dto only
        /// partly filled. Each stored row becomes one AprovisionModelDTO with the same values.
        /// </summary>
        private bool MapAprovisionamiento(List<CabeceraAprovisionesModel> aprovisiones)
        {
            try
            {
                UbicacionArticuloModel? ubicacioInicial = db.UbicacionesArticulos.FirstOrDefault(x => x.Codigo == PosicionInicial.Trim());
                 
                if (ubicacioInicial != null)
                {
                    dto.aprovision.ubicacionInicial = ubicacioInicial.Numero;
                }
                else
                {
                    return false;
                }

                UbicacionArticuloModel? ubicacionFinal = db.UbicacionesArticulos.FirstOrDefault(x => x.Codigo == PosicionFinal.Trim());
                if (ubicacionFinal != null)
                {
                    dto.aprovision.ubicacionFinal = ubicacionFinal.Numero;
                }
                else
                {
                    return false;
                }

                List<AprovisionModelDTO> aprovisionModelsDTO = new();

                foreach (var aprov in aprovisiones)
                {
                    AprovisionModelDTO aprovisionModelDTO = new()
                    {
                        SerialId = aprov.SerialId,
                        Descri = aprov.Descri,
                        CODABR = aprov.CODABR,
                        CODBAR = aprov.CODBAR,
                        ProductId = aprov.ProductId,
                        Quantity = aprov.Quantity,
                        Weight = aprov.Weight,
                        nropack = aprov.nropack,
                        cantxpack = aprov.cantxpack
                    };
                    aprovisionModelsDTO.Add(aprovisionModelDTO);
                }
                dto.aprovision.articulos.DetalleAprovisiones = aprovisionModelsDTO;
                
                // The remaining header fields get fixed values, the note comes from Observ and the
                // date is the device's local time.
                dto.aprovision.articulos.compro = "-";
                dto.aprovision.articulos.deposi = 1;
                dto.aprovision.articulos.intdep = 1;
                dto.aprovision.articulos.nrocom = "-";
                dto.aprovision.articulos.nrocon = 1;
                dto.aprovision.articulos.nrodep = 1;
                dto.aprovision.articulos.nroint = 1;
                dto.aprovision.articulos.respon = 1;
                 
                dto.aprovision.articulos.observ= Observ;
                dto.aprovision.articulos.fecha= DateTime.Now;
                return true;
            }
            catch (Exception)
            {
                // Exceptions are rethrown unchanged, so SubirAprovisionamiento's catch logs them.
                throw;
            }
        }
        #endregion
    }
}
