/*
 * Runs a restocking screen where barcode scans typed into Serial are cleaned, matched to a barcode
 * configuration and stored as readings in db.CabeceraAprovisiones. The class listens to its own
 * PropertyChanged, so setting Serial, Cantidad, AprovisionesEliminadas or a busy flag starts the
 * matching logic. ProcesarSerial parses a scan into a string list, and Add turns that list into a
 * reading. A repeat serial is held in Data and espack until a confirmation popup adds it.
 * ShowInCollection copies the stored rows into the bound collection. OnAppearing must run first,
 * since it sets the length limits the scan handler reads.
 */
using AlvoTia.DataAccess;
using AlvoTia.Interfaces;
using AlvoTia.Pages.Popups;
using AlvoTia.Services;
using AlvoTia.Utils;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System;
using System.Linq;
using AlvoTia.Models;
using Microsoft.Maui.Controls;
using System.Threading.Tasks;
using System.ComponentModel;
using AlvoTia.DTOs;
using AlvoTia.DTOs.DTOBaseModels;
using Syncfusion.Maui.DataSource.Extensions;

namespace AlvoTia.Pages;
public partial class ReaprovisionamientoPageViewModel : ObservableObject, IQueryAttributable, INotifyPropertyChanged
{
    /// <summary>
    /// Bound list shown on the page. ShowInCollection rebuilds it from db.CabeceraAprovisiones and
    /// assigns a new instance each time, so nothing else should hold on to the old collection.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<CabeceraAprovisionesModel> aprovisionamientoCollection = new ObservableCollection<CabeceraAprovisionesModel>();
    [ObservableProperty]
    private CabeceraAprovisionesModel aprovisionSeleccionada;
    [ObservableProperty]
    private string posicionInicial;
    [ObservableProperty]
    private string posicionFinal;
    [ObservableProperty]
    private string serial;
    [ObservableProperty]
    private bool pesoVisible;
    /// <summary>
    /// Filled by ApplyQueryAttributes. Setting it starts the handler branch that subtracts the
    /// listed rows, which then empties the list in place.
    /// </summary>
    [ObservableProperty]
    private List<AprovisionModel> aprovisionesEliminadas;
    #region Agregar cantidad manual variables
    [ObservableProperty]
    private bool isVisibleQuantityButton;
    [ObservableProperty]
    private bool isBusyQuantity;
    /// <summary>
    /// Quantity applied to the next scan. The handler replaces 0 with 1, and
    /// AgregarAprovisionamientoExistente resets it to 1 after use.
    /// </summary>
    [ObservableProperty]
    private int cantidad;
    /// <summary>
    /// Shown for codes that repeat and are neither weighted nor packs. Serial keeps the scan until
    /// AgregarCantidadManual or Close runs.
    /// </summary>
    [ObservableProperty]
    private bool esVisibleCantidadManualPopup;
    #endregion
    #region Aprovision manual propiedades
    [ObservableProperty]
    private bool isBusyManual;
    [ObservableProperty]
    private bool isVisibleManualButtons;
    [ObservableProperty]
    private string codigoManual;
    [ObservableProperty]
    private int cantidadManual;
    [ObservableProperty]
    private string pesoManual;
    #endregion
    #region Subir aprovision popup propiedades
    [ObservableProperty]
    private string observ;
    [ObservableProperty]
    private bool isBusyUpload;
    [ObservableProperty]
    private bool isVisibleUploadButton;
    #endregion
    #region Aprovisionamiento existente
    [ObservableProperty]
    private bool aprovisionamientoExistenteVisible;
    [ObservableProperty]
    private bool isBusyAprovisionamientoExistente;
    [ObservableProperty]
    private bool isVisibleAprovisionamientoExistenteButtons;

    #endregion
    private readonly INavigationService _navigationService;
    private readonly IToastAlertService _toastAlertService;
    private readonly LocalDb db;
    private Entry SerialEntry;
    /// <summary>
    /// Remembered from the quantity entry's focus events, so BarCodeEntry_Unfocused can move focus
    /// to it.
    /// </summary>
    private Entry quantityEntry;
    /// <summary>
    /// Both limits are read from DatabaseService in OnAppearing and stay 0 until then. With a
    /// minimum of 0, every non-empty serial is processed, and a maximum of 0 means serials are
    /// never cut.
    /// </summary>
    private int largoMinimoDisponible;
    private int largoMaximoDisponible;
    /// <summary>
    /// Pack flag of a held repeat scan. AgregarAprovisionamientoExistente reads it together with
    /// Data.
    /// </summary>
    private bool espack;

    public ReaprovisionamientoPageViewModel(INavigationService navigationService, IToastAlertService toastAlertService, LocalDb localDb)
    {
        db = localDb;
        _navigationService = navigationService;
        _toastAlertService = toastAlertService;
        PosicionInicial = string.Empty;
        PosicionFinal = string.Empty;
        Serial = string.Empty;
        // The dto field initializer runs before this body, so dto already exists. Creating
        // articulos here gives MapAprovisionamiento an object to write the header and details
        // into.
        dto.aprovision = new AprovisionDTO()
        {
            articulos = new CabeceraAprovisionModelDTO()
        };
        IsVisibleQuantityButton = true;
        IsBusyQuantity = false;
        IsVisibleManualButtons = true;
        IsVisibleUploadButton = true;
        AprovisionamientoExistenteVisible = false;
        IsBusyAprovisionamientoExistente = false;
        IsVisibleAprovisionamientoExistenteButtons = true;
        Cantidad = 1;
        // Computed once, so barcode configurations downloaded after construction don't change
        // whether the weight field is shown.
        PesoVisible = db.ConfiguracionesCodigosBarra.Any(x => x.pesable == 1);
        // Every generated setter, including those called inside the handler, raises this event, so
        // the handler is re-entered with nested calls.
        PropertyChanged += ReaprovisionamientoPageViewModel_PropertyChanged;
    }

    /// <summary>
    /// Each block checks the property name on its own. The event is raised once per changed
    /// property, so in practice one block does work per call.
    /// </summary>
    private async void ReaprovisionamientoPageViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        #region Manejar botones cuando el popup de aprovisionamiento existente este visible.
        // While the confirmation popup is adding a reading, its buttons are hidden so the add
        // can't be started twice.
        if (e.PropertyName == nameof(IsBusyAprovisionamientoExistente))
        {
            IsVisibleAprovisionamientoExistenteButtons = !IsBusyAprovisionamientoExistente;
        }
        #endregion
        if (e.PropertyName == nameof(Serial))
        {
            // CleanSerial keeps only the digits, so "AB-123" becomes "123". Assigning a changed
            // value raises this handler again for Serial, and that nested call processes the new
            // value, so this one stops. The generated setter raises nothing when the value is
            // unchanged.
            var leida = Serial;
            Serial = CleanSerial(Serial);
            if (Serial != leida)
                return;
            // An empty serial, which is what every clear below produces, does nothing here.
            if (Serial?.Length > 0)
            {
                // Scans are only processed when both the product master and the barcode
                // configurations have rows. Otherwise the serial is left as typed and a toast asks
                // for the download.
                if (db.MaestroProductos != null && db.MaestroProductos.Count > 0 && db.ConfiguracionesCodigosBarra != null && db.ConfiguracionesCodigosBarra.Count > 0)
                {
                    //Si la serial es menor que el largo minimo disponible, entonces no se procesa: el lector sigue escribiendo.
                    if (Serial.Length >= largoMinimoDisponible)
                    {
                        //Si el largo maximo configurado es mayor que 0 y la serial es mas larga de lo permitido, entonces se corta en el tamaño permitido.
                        if (largoMaximoDisponible > 0 && Serial.Length > largoMaximoDisponible)
                        {
                            // With a maximum of 13, a 15-digit serial keeps its first 13 digits;
                            // the nested call for the shortened value processes it.
                            Serial = Serial.Substring(0, largoMaximoDisponible);
                            return;
                        }
                        //Aqui se procesa la serial
                        var config = await DatabaseService.ObtenerConfiguracionCompatible(Serial, db);
                        if (config is not null)
                        {
                            // Example: a configuration with repite 1, pesable 0 and espack 0 opens
                            // the quantity popup, and nothing is stored yet. Weighted or pack
                            // codes go straight to processing with the current Cantidad.
                            if ((config.repite == 1 && config.pesable == 0) && config.espack == 0)
                            {
                                EsVisibleCantidadManualPopup = true;
                                return;
                            }
                            await ProcesarSerial(Cantidad);
                            // Clearing raises the handler again with an empty value, and the
                            // length check above skips it. A repeat waiting for confirmation
                            // keeps its serial until AgregarAprovisionamientoExistente adds it.
                            if (!AprovisionamientoExistenteVisible)
                                Serial = "";

                        }
                    }
                }
                else
                {
                    await _toastAlertService.ShowToast("Primero descargue el maestro de productos y la configuracion de codigos de barra!", ToastDuration.Long);
                }
            }
        }
        if (e.PropertyName == nameof(Cantidad))
        {
            // Resetting to 1 raises this handler again with 1, which passes the check and stops.
            if (Cantidad == 0)
            {
                await _toastAlertService.ShowToast("La cantidad no puede ser 0.", ToastDuration.Short);
                Cantidad = 1;
            }
        }
        #region Manejar visibilidad de botones dependiendo si busy
        // The three busy flags below mirror into button visibility, so setting a busy flag is
        // enough to hide its buttons.
        if (e.PropertyName == nameof(IsBusyUpload))
        {
            IsVisibleUploadButton = !IsBusyUpload;
        }
        if (e.PropertyName == nameof(IsBusyQuantity))
        {
            IsVisibleQuantityButton = !IsBusyQuantity;

        }
        if (e.PropertyName == nameof(IsBusyManual))
        {
            IsVisibleManualButtons = !IsBusyManual;
        }
        #endregion
        // The list arrives through ApplyQueryAttributes from the removal page. Rows are matched by
        // ProductId and by kind (the "Cargado manualmente" marker or not). A row keeps what is
        // left after a partial removal and goes when nothing is left.
        if (e.PropertyName == nameof(AprovisionesEliminadas))
        {
            if (AprovisionesEliminadas is not null && AprovisionesEliminadas.Count > 0)
            {
                // Example: a scanned row with Quantity 5 and Weight 2.5, minus an entry with
                // Quantity 2 and Weight 1.0, keeps Quantity 3 and Weight 1.5. Only the first row
                // matching the ProductId and kind is changed.
                foreach (var deleted in AprovisionesEliminadas)
                {
                    if (deleted.SerialId != "Cargado manualmente")
                    {
                        var lecturaExistente = db.CabeceraAprovisiones.FirstOrDefault(x => x.ProductId == deleted.ProductId && x.SerialId != "Cargado manualmente");
                        // A row with Quantity 1 is removed whole, whatever quantity the entry
                        // carries.
                        if (lecturaExistente.Quantity == 1)
                        {
                            db.CabeceraAprovisiones.Remove(lecturaExistente);
                            db.CabeceraAprovisiones = db.CabeceraAprovisiones;//PARA FORZAR LA NOTIFY PROPERTY Y QUE LA COLECCION SE SINCRONICE.
                        }
                        else
                        {
                            lecturaExistente.Quantity -= deleted.Quantity;
                            lecturaExistente.Weight -= deleted.Weight;
                            // A scanned row is removed only when the subtraction leaves exactly 0.
                            if (lecturaExistente.Quantity == 0)
                                db.CabeceraAprovisiones.Remove(lecturaExistente);
                            db.CabeceraAprovisiones = db.CabeceraAprovisiones;//PARA FORZAR LA NOTIFY PROPERTY Y QUE LA COLECCION SE SINCRONICE.
                        }
                    }
                    else
                    {
                        var lecturaManual = db.CabeceraAprovisiones.FirstOrDefault(x => x.ProductId == deleted.ProductId && x.SerialId == "Cargado manualmente");
                        if (lecturaManual.Quantity == 1)
                        {
                            db.CabeceraAprovisiones.Remove(lecturaManual);
                            db.CabeceraAprovisiones = db.CabeceraAprovisiones;//PARA FORZAR LA NOTIFY PROPERTY Y QUE LA COLECCION SE SINCRONICE.
                        }
                        else
                        {
                            // A manual row is removed when the entry takes its whole quantity.
                            // Otherwise both quantity and weight are reduced.
                            if (deleted.Quantity == lecturaManual.Quantity)
                            {
                                db.CabeceraAprovisiones.Remove(lecturaManual);
                                db.CabeceraAprovisiones = db.CabeceraAprovisiones; //PARA FORZAR LA NOTIFY PROPERTY Y QUE LA COLECCION SE SINCRONICE.
                            }
                            else
                            {
                                lecturaManual.Quantity -= deleted.Quantity;
                                lecturaManual.Weight -= deleted.Weight;
                                db.CabeceraAprovisiones = db.CabeceraAprovisiones;//PARA FORZAR LA NOTIFY PROPERTY Y QUE LA COLECCION SE SINCRONICE.
                            }
                        }
                    }
                }
                // Rebuilds the bound list once after all entries are applied. Clearing the list
                // afterwards mutates it in place and raises no property change.
                ShowInCollection();
                AprovisionesEliminadas?.Clear();
            }
        }
    }

    /// <summary>
    /// Public handler with an event signature, to be wired to the page's appearing event. Without
    /// article locations it stops before setting the length limits. A missing master or barcode
    /// configuration only warns and still continues.
    /// </summary>
    public async void OnAppearing(object sender, EventArgs e)
    {
        try
        {
            if (db.UbicacionesArticulos == null || db.UbicacionesArticulos.Count == 0)
            {
                await _toastAlertService.ShowToast("No hay ubicaciones de articulos en la base de datos.", ToastDuration.Long);
                return;
            }
            // Emptied before the checks, so the page shows nothing until ShowInCollection reloads
            // the stored rows.
            AprovisionamientoCollection?.Clear();
            if (db.MaestroProductos == null || db.MaestroProductos.Count == 0)
            {
                await _toastAlertService.ShowToast("Debe descargar el maestro de productos para comenzar!", ToastDuration.Long);
                MyLogger.logger.Warning("El usuario debe descargar el maestro de productos para comenzar o tal vez ocurrio un error.");
            }

            if (db.ConfiguracionesCodigosBarra == null || db.ConfiguracionesCodigosBarra.Count == 0)
            {
                await _toastAlertService.ShowToast("Debe descargar la configuracion de codigos de barra para comenzar!", ToastDuration.Long);
                MyLogger.logger.Warning("El usuario debe descargar la configuracion de codigos de barra para comenzar o tal vez ocurrio un error.");

            }
            largoMinimoDisponible = DatabaseService.ObtenerLargoMinimo(db);
            largoMaximoDisponible = DatabaseService.ObtenerLargoMaximo(db);
            ShowInCollection();
        }
        catch (Exception ex)
        {
            // Any exception is only logged, so the page stays open with whatever state was set
            // before it.
            MyLogger.logger.Error(ex, MyLogger.BuildMessage("Se produjo una excepcion al intentar inicializar el vm de reaprovisionamiento." + ex.Message + "-" + ex.InnerException?.Message));
        }
    }
    /// <summary>
    /// Keeps digits only, so "12 34-5" becomes "12345". LINQ's Where throws on a null string, which
    /// is why the constructor starts Serial as an empty string.
    /// </summary>
    public static string CleanSerial(string Serial)
    {
        return new string(Serial.Where(Char.IsDigit).ToArray());
    }
    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        // Shell passes navigation parameters here. A value under this key must be a
        // List<AprovisionModel> or the cast throws. Assigning it starts the removal branch of the
        // handler.
        if (query.TryGetValue(nameof(AprovisionesEliminadas), out object? value))
        {
            AprovisionesEliminadas = (List<AprovisionModel>)value;
        }
    }
    [RelayCommand]
    private async Task EliminarAprovisiones()
    {
        try
        {
            // The count check reads the scanned-readings list. After confirmation both stored
            // lists are reset by assigning null, and the positions and bound list are cleared.
            if (db.CabeceraAprovisiones.Count > 0)
            {
                if (await Shell.Current.DisplayAlert("ADVERTENCIA", "Esta seguro que desea eliminar todas las aprovisiones?", "Si", "No"))
                {
                    db.CabeceraAprovisiones = null;
                    db.Aprovisiones = null;
                    AprovisionamientoCollection?.Clear();
                    PosicionInicial = "";
                    PosicionFinal = "";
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
    /// <summary>
    /// Only records which entry is the quantity field, for the focus hand-offs below.
    /// </summary>
    public void QuantityEntry_Focused(object sender, FocusEventArgs e)
    {
        if (sender is Entry entry)
        {
            quantityEntry = entry;
        }
    }
    /// <summary>
    /// When the quantity field loses focus, focus goes back to the barcode entry so the next scan
    /// lands there.
    /// </summary>
    public void QuantityEntry_Unfocused(object sender, FocusEventArgs e)
    {
        if (sender is Entry entry)
        {
            quantityEntry = entry;
            SerialEntry?.Focus();
        }
    }
    /// <summary>
    /// While a repeat scan waits for confirmation, focus leaves the barcode entry for the quantity
    /// entry, so the quantity can be typed.
    /// </summary>
    public void BarCodeEntry_Unfocused(object sender, FocusEventArgs e)
    {
        if (AprovisionamientoExistenteVisible)
        {
            quantityEntry?.Focus();
        }
    }

    #region ABM Picking manual
    [RelayCommand]
    private async Task AbrirAgregarAprovisionesManualmentePopup()
    {
        if (db.MaestroProductos != null && db.MaestroProductos.Count > 0)
        {
            // A new popup is built on each open and kept in a field, because
            // AgregarAprovisionManual and CloseAprovisionesPopup close it through that reference.
            agregarAprovisionManualPopup = new(this);
            await _navigationService.OpenPopupAsync(agregarAprovisionManualPopup);
        }
        else
        {
            await _toastAlertService.ShowToast("Primero descargue el maestro de productos!", ToastDuration.Long);
        }
    }

    #region collection logic
    /// <summary>
    /// Copies every stored row into a fresh collection. When a product id is given, the first row
    /// with that id is moved to the top. Example: rows A, B, C with "C" give C, A, B. Errors are
    /// only logged, which can leave the list empty after the Clear.
    /// </summary>
    internal void ShowInCollection(string productid = "")
    {
        try
        {
            AprovisionamientoCollection?.Clear();
            ObservableCollection<CabeceraAprovisionesModel> AuxCollection = new();
            foreach (var item in db.CabeceraAprovisiones)
            {
                AuxCollection.Add(item);
            }
            AprovisionamientoCollection = AuxCollection;

            //Efecto de ultima linea agregada.
            if (!string.IsNullOrEmpty(productid))
            {
                if (AprovisionamientoCollection.Any(x => x.ProductId == productid))
                {
                    var last = AprovisionamientoCollection.FirstOrDefault(x => x.ProductId == productid);
                    var index = AprovisionamientoCollection.IndexOf(last);
                    AprovisionamientoCollection.MoveTo(index, 0);
                }
            }

        }
        catch (Exception ex)
        {
            MyLogger.logger.Error("Error al intentar mostrar las lecturas en la coleccion." + ex.Message);
        }

    }
    #endregion

    /// <summary>
    /// Parses Serial with the matching configuration. Pack codes go to ObtenerPack, and other codes
    /// to ObtenerPesable or ObtenerNoPesable. A null result means the code could not be resolved.
    /// The cant argument only reaches Add on the direct path, so a held repeat takes Cantidad at
    /// confirmation time instead.
    /// </summary>
    private async Task ProcesarSerial(int cant = 1)
    {
        List<string> data = null;
        var config = await DatabaseService.ObtenerConfiguracionCompatible(Serial, db);
        if (config is null)
        {
            await Shell.Current.DisplayAlert("ERROR", "No existe ninguna configuracion de codigos de barra disponible para esa serial", "Ok");
            return;
        }
        if (config.espack == 0)
        {
            if (config.pesable == 1)
            {
                data = DatabaseService.ObtenerPesable(db, this.Serial, config);
            }
            else
            {
                data = DatabaseService.ObtenerNoPesable(db, this.Serial, config);
            }
        }
        else
        {
            data = DatabaseService.ObtenerPack(db, this.Serial, config);
        }

        if (data is null)
        {
            await Shell.Current.DisplayAlert("ADVERTENCIA", "No se pudo encontrar el codigo de barra, asegurese de haber descargado el maestro de productos.", "Ok");
            MyLogger.logger.Error("No se pudo procesar el codigo de barra '" + this.Serial + "', asegurese de haber descargado el maestro de productos.");
            return;
        }

        // Only non-pack codes are checked here, with the last list element as the product code.
        // Pack codes are matched to the master in Add.
        if (config.espack == 0)
        {
            if (db.MaestroProductos.Count == 0 || !db.MaestroProductos.Any(x => x.codigo == data.Last()))
            {
                await Shell.Current.DisplayAlert("ERROR", "El articulo pickeado no se encuentra en el maestro de productos.", "Ok");
                MyLogger.logger.Error("El articulo pickeado '" + data.Last() + "' no se encuentra en el maestro de productos.");
                return;
            }
        }
        // A duplicate is an exact Serial match in db.Aprovisiones. When repeats are allowed, the
        // parsed list is held and the confirmation popup opens instead of adding. The handler then
        // keeps Serial for that popup.
        if (db.Aprovisiones.Any(x => x.SerialId == Serial))
        {
            if (config.repite == 0)
            {
                await Shell.Current.DisplayAlert("ERROR", "No se permiten duplicados con ese tipo de serial", "Ok");
                MyLogger.logger.Error("Esta intentando agregar un producto que ya fue cargado y no se permite repetir.");
                return;
            }
            this.espack = config.espack == 1;
            this.Data = data;
            this.AprovisionamientoExistenteVisible = true;
        }
        else
        {
            var espack = config.espack == 1;
            Add(data, espack, cant);
        }
    }

    /// <summary>
    /// For non-pack data, the product is found by its last element. For packs, data[1] picks which
    /// pack number field to compare with data[2]. If nothing matches, maestroprod stays null,
    /// building the reading throws, and the catch only logs, so nothing is added.
    /// </summary>
    internal void Add(List<string> data, bool espack = false, int cant = 1)
    {
        try
        {
            MaestroProductoModel maestroprod = null;

            if (!espack)
            {
                maestroprod = db.MaestroProductos.FirstOrDefault(x => x.codigo == data.Last());
            }
            else
            {
                switch (data[1])
                {
                    case "P1":
                        maestroprod = db.MaestroProductos.FirstOrDefault(x => x.nropack1 == data[2]);
                        break;
                    case "P2":
                        maestroprod = db.MaestroProductos.FirstOrDefault(x => x.nropack2 == data[2]);
                        break;
                    case "P3":
                        maestroprod = db.MaestroProductos.FirstOrDefault(x => x.nropack3 == data[2]);
                        break;
                }
            }






            int cantidad = 0;

            // Packs take their quantity from the first element, with 1 when it doesn't parse.
            // Other codes use cant, with 0 turned into 1. Example: pack data ["12", "P2", "0045"]
            // gives Quantity 12, cantxpack 12 and nropack "0045".
            if (data.Count > 1 & espack)
            {
                cantidad = int.TryParse(data.First(), out int cantidadpack) ? cantidadpack : 1;
            }
            else
            {
                cantidad = cant == 0 ? 1 : cant;
            }
            var lectura = new CabeceraAprovisionesModel()
            {
                ProductId = maestroprod.codigo ?? maestroprod.codabr,
                SerialId = Serial,
                Quantity = cantidad,
                Descri = maestroprod.descri,
                CODABR = maestroprod.codabr,
                CODBAR = maestroprod.codbar,
                nropack = espack ? data[2] : "",
                cantxpack = espack ? int.TryParse(data[0], out int result) ? result : 0 : 0,
            };
            // Weight comes from the first element of non-pack data with more than one part.
            // Convert.ToDecimal uses the current culture, and a value it can't read throws into
            // the catch, which adds nothing.
            if (data.Count > 1 && !espack)
            {
                var peso = Convert.ToDecimal(data.First());
                lectura.Weight = peso;
            }
            else
            {
                lectura.Weight = 0;
            }


            // The returned id is matched against ProductId by ShowInCollection, which moves the
            // merged or new row to the top.
            var id = DatabaseService.AgregarOActualizarAprovisionamiento(db, lectura, espack);
            ShowInCollection(id);
        }
        catch (Exception ex)
        {
            MyLogger.logger.Error(ex, "Error al intentar agregar la aprovision." + ex.Message);
        }
    }

    /// <summary>
    /// Processes the serial held by the quantity popup using the typed Cantidad. The popup closes
    /// only when no exception is thrown. On an exception it stays open, and the busy flag is reset
    /// after the catch in every case.
    /// </summary>
    [RelayCommand]
    private async Task AgregarCantidadManual()
    {
        try
        {
            IsBusyQuantity = true;
            IsVisibleQuantityButton = false;
            await ProcesarSerial(Cantidad);
            IsVisibleQuantityButton = true;
            EsVisibleCantidadManualPopup = false;
        }
        catch (Exception ex)
        {
            MyLogger.logger.Error("Error al intentar agregar la cantidad" + ex.Message);
        }
        IsBusyQuantity = false;
        // Serial is cleared on every path, including failures, so the next scan starts empty, but
        // for a repeat waiting for confirmation. This must stay after ProcesarSerial, which reads it.
        if (!AprovisionamientoExistenteVisible)
            Serial = "";
    }
    /// <summary>
    /// Discards the held scan. The empty Serial re-enters the handler and is skipped.
    /// </summary>
    [RelayCommand]
    private void Close()
    {
        EsVisibleCantidadManualPopup = false;
        Serial = "";
    }
    /// <summary>
    /// The code must exist in the master by exact codigo. The inputs are reset and the popup closed
    /// only after a successful add. A rejected code or weight leaves the values in place for
    /// correction. IsBusyManual is reset after the catch on every path.
    /// </summary>
    [RelayCommand]
    private async Task AgregarAprovisionManual()
    {

        try
        {
            IsBusyManual = true;
            var maestrobuscado = db.MaestroProductos.FirstOrDefault(x => x.codigo == CodigoManual);
            if (maestrobuscado != null)
            {
                PesoManual = PesoManual.Replace(",", ".");
                // A comma is turned into a dot, which is then read as the decimal point in any
                // device language. An unparsable weight, or a weight of 0, is rejected, so manual
                // entries always carry a weight.
                var pesoParse = decimal.TryParse(PesoManual, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out decimal peso) ? peso : 0;
                if (pesoParse != 0)
                {
                    var aprovision = new CabeceraAprovisionesModel()
                    {
                        ProductId = CodigoManual,
                        SerialId = "Cargado manualmente",
                        Quantity = CantidadManual,
                        Weight = pesoParse,
                        Descri = maestrobuscado.descri,
                        CODABR = maestrobuscado.codabr,
                        CODBAR = maestrobuscado.codbar
                    };
                    var id = DatabaseService.AgregarOActualizarAprovisionamiento(db, aprovision, false);
                    ShowInCollection(id);
                    CodigoManual = "";
                    CantidadManual = 0;
                    PesoManual = "0";
                    await _navigationService.ClosePopupAsync(agregarAprovisionManualPopup);
                }
                else
                {
                    await _toastAlertService.ShowToast("El peso ingresado no es valido.", ToastDuration.Long);
                }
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
    /// <summary>
    /// Clears the manual inputs and closes the popup without storing anything.
    /// </summary>
    [RelayCommand]
    private async Task CloseAprovisionesPopup()
    {
        CodigoManual = "";
        CantidadManual = 0;
        PesoManual = "0";
        await _navigationService.ClosePopupAsync(agregarAprovisionManualPopup);
    }


    #endregion


    [RelayCommand]
    private async Task AbrirSubidaAprovisiones()
    {

        // The upload popup opens only when db.Aprovisiones has entries, and a new popup is built
        // each time for the later close.
        if (db.Aprovisiones.Count > 0)
        {
            subirAprovisionamientoPopup = new(this);
            await _navigationService.OpenPopupAsync(subirAprovisionamientoPopup);
        }
        else
        {
            await _toastAlertService.ShowToast("No hay lecturas para subir.", ToastDuration.Short);
        }
    }

    [RelayCommand]
    private async Task SubirAprovisionamiento()
    {
        try
        {
            // Trimmed values are written back, so the popup shows them without spaces. Both must
            // be non-empty before anything else is checked.
            PosicionInicial = PosicionInicial.Trim();
            PosicionFinal = PosicionFinal.Trim();
            if (!string.IsNullOrEmpty(PosicionInicial) && !string.IsNullOrEmpty(PosicionFinal))
            {
                IsBusyUpload = true;
                // When the session check returns true, the app navigates to InitialPage and
                // nothing is uploaded.
                if (await SharedTools.CheckSessionState(db))
                {
                    await _navigationService.GoToAsync("InitialPage", true);
                }
                else if (db.CabeceraAprovisiones != null)
                {
                    // MapAprovisionamiento must run before the upload, because it fills the shared
                    // dto that AprovisionarStock sends with the first UtilData row.
                    if (!MapAprovisionamiento(db.CabeceraAprovisiones))
                    {
                        await _toastAlertService.ShowToast("La posicion ingresada no existe!.", ToastDuration.Long);
                    }
                    else if (await AprovisionamientoService.AprovisionarStock(dto, db.UtilData.FirstOrDefault()))
                    {

                        // Stored lists are cleared only after a true result. A false result keeps
                        // every reading and leaves the popup open.
                        db.Aprovisiones = null;
                        db.CabeceraAprovisiones = null;
                        AprovisionamientoCollection?.Clear();
                        MyLogger.logger.Information("Se subieron las aprovisiones pickeadas al servidor por el usuario {user}.", MyLogger.UsuarioActivo);
                        await _navigationService.ClosePopupAsync(subirAprovisionamientoPopup);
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
                await _toastAlertService.ShowToast("Debe seleccionar una posicion inicial y final para subir las aprovisiones.", ToastDuration.Short);
            }
        }
        catch (Exception ex)
        {
            MyLogger.logger.Error(ex, "Se produjo una excepcion al intentar subir las lecturas pickeada en modulo de relevamiento de stock:" + ex.Message + "," + ex.InnerException?.Message);
        }
        // Reached after success, failure or a logged exception, so the upload button always comes
        // back.
        IsBusyUpload = false;
    }
    [RelayCommand]
    private async Task CloseSubirAprovisionamientoPopup()
    {
        // Discards the observation text and closes the popup without uploading.
        Observ = "";
        await _navigationService.ClosePopupAsync(subirAprovisionamientoPopup);
    }


    /// <summary>
    /// Adds the held repeat scan with the current Cantidad. Serial is cleared only after Add, which
    /// reads it for SerialId, and clearing it earlier would store an empty serial. The popup is
    /// hidden even when the add fails.
    /// </summary>
    [RelayCommand]
    private void AgregarAprovisionamientoExistente()
    {
        try
        {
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
        // Drops the pending repeat without adding it. The cleared Serial re-enters the handler and
        // is skipped.
        AprovisionamientoExistenteVisible = false;
        IsBusyAprovisionamientoExistente = false;
        Serial = "";
    }


    /// <summary>
    /// Both location codes must exist in UbicacionesArticulos. If either is missing, the method
    /// returns false early, and the caller uploads nothing.
    /// </summary>
    private bool MapAprovisionamiento(List<CabeceraAprovisionesModel> aprovisiones)
    {
        try
        {
            // Locations are matched by Codigo, and their Numero is stored in the dto. When the
            // initial position fails, the final position is not looked up.
            var ubicacioni = db.UbicacionesArticulos.FirstOrDefault(x => x.Codigo == PosicionInicial.Trim());
            if (ubicacioni is not null)
            {
                dto.aprovision.ubicacionInicial = ubicacioni.Numero;
            }
            else
            {
                return false;
            }

            var ubicacionf = db.UbicacionesArticulos.FirstOrDefault(x => x.Codigo == PosicionFinal.Trim());
            if (ubicacionf is not null)
            {
                dto.aprovision.ubicacionFinal = ubicacionf.Numero;
            }
            else
            {
                return false;
            }
            // Each reading is copied field by field into a new DTO list, which replaces the
            // details from any earlier upload.
            List<AprovisionModelDTO> aprovisionDTOS = new();
            foreach (var cabecera in aprovisiones)
            {
                var aprovisionDTO = new AprovisionModelDTO()
                {
                    SerialId = cabecera.SerialId,
                    Descri = cabecera.Descri,
                    CODABR = cabecera.CODABR,
                    CODBAR = cabecera.CODBAR,
                    ProductId = cabecera.ProductId,
                    Quantity = cabecera.Quantity,
                    Weight = cabecera.Weight,
                    nropack = cabecera.nropack,
                    cantxpack = cabecera.cantxpack
                };
                aprovisionDTOS.Add(aprovisionDTO);
            }
            dto.aprovision.articulos.DetalleAprovisiones = aprovisionDTOS;
            // The header fields below are fixed values. Only observ, from the upload popup, and
            // fecha, the device's local time, change between uploads.
            dto.aprovision.articulos.compro = "-";
            dto.aprovision.articulos.deposi = 1;
            dto.aprovision.articulos.intdep = 1;
            dto.aprovision.articulos.nrocom = "-";
            dto.aprovision.articulos.nrocon = 1;
            dto.aprovision.articulos.nrodep = 1;
            dto.aprovision.articulos.nroint = 1;
            dto.aprovision.articulos.respon = 1;
            dto.aprovision.articulos.observ = Observ;
            dto.aprovision.articulos.fecha = DateTime.Now;
            return true;
        }
        catch (Exception)
        {
            // Rethrows unchanged, so SubirAprovisionamiento's catch logs the error and ends the
            // upload.
            throw;
        }
    }
    /// <summary>
    /// Created once per view model and reused. Each call to MapAprovisionamiento overwrites its
    /// locations, details and header before sending.
    /// </summary>
    public SubirAprovisionamientoRequestDTO dto = new();
    private AgregarAprovisionManualPopup agregarAprovisionManualPopup;
    private SubirAprovisionamientoPopup subirAprovisionamientoPopup;
    /// <summary>
    /// Parsed parts of a repeat scan, kept between ProcesarSerial and
    /// AgregarAprovisionamientoExistente.
    /// </summary>
    private List<string> Data;
}
