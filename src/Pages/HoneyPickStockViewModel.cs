/*
 * Records stock readings from a Honeywell barcode scanner, keeps them in LocalDb, shows them on a
 * page and uploads them to a server. A scan is reduced to digits and trimmed to the configured
 * length. It is then matched to a barcode configuration and decoded by DatabaseService into a data
 * list, which Add turns into a CabeceraLecturaModel header and stores through
 * DatabaseService.AgregarOActualizarLecturas. ShowInCollection then rebuilds ReadingsCollection
 * from db.CabeceraLecturas. Visibility flags switch a quantity prompt, a confirmation prompt for
 * already-read serials, a manual-entry popup and an upload prompt. A PropertyChanged handler ties
 * busy flags to button visibility, copies Cantidad into cantidadLectura, opens the detail page on
 * selection and applies deletions sent back from it. The fields serialDepurada, cantidadLectura,
 * Data and espack carry one scan from the reader event through ProcessSerial to Add, possibly
 * across a prompt.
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
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Syncfusion.Maui.DataSource.Extensions;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;

namespace AlvoTia.Pages;

public partial class HoneyPickStockViewModel : ObservableObject, IQueryAttributable
{
    private readonly INavigationService _navigationService;
    private readonly IToastAlertService _toastAlertService;
    /// <summary>
    /// Lists on this store are read and changed in place throughout; after an in-place change the
    /// list is assigned back to its own property, so that property's setter runs.
    /// </summary>
    private readonly LocalDb db;
    private Entry SerialEntry;
    Entry quantityEntry;
    /// <summary>
    /// Holds the digits-only, length-limited scan being worked on; ProcessSerial and Add read it
    /// instead of taking a parameter, so it must be set before they run and is emptied once a scan
    /// is finished or discarded.
    /// </summary>
    private string serialDepurada;
    /// <summary>
    /// Kept so the closing commands can pass the same popup instance back to the navigation
    /// service.
    /// </summary>
    HoneyAddManualReadingPopup addManualReadingPopup;
    /// <summary>
    /// Scans with fewer digits than this are ignored; when the maximum is above zero, longer scans
    /// are cut to that many digits. Both values are read only in Init.
    /// </summary>
    private int largoMinimoDisponible;
    private int largoMaximoDisponible;

    [ObservableProperty] private string serial;
    [ObservableProperty] private bool isBusy;
    [ObservableProperty] private bool pesoVisible;
    /// <summary>
    /// Replaced by a new collection on every ShowInCollection call rather than edited item by item.
    /// </summary>
    [ObservableProperty] public ObservableCollection<CabeceraLecturaModel> readingsCollection;
    [ObservableProperty] private CabeceraLecturaModel selectedReading;
    /// <summary>
    /// Set from navigation by ApplyQueryAttributes; setting it makes the property handler subtract
    /// these readings from their headers.
    /// </summary>
    [ObservableProperty] private List<LecturaModel> deletedReadings;
    [ObservableProperty] private bool isManualQuantityVisible;
    /// <summary>
    /// Bound quantity; the property handler copies any non-zero value into cantidadLectura, which
    /// is the value Add actually uses.
    /// </summary>
    [ObservableProperty] private int cantidad;
    [ObservableProperty] private bool isBusyQuantity;
    [ObservableProperty] private bool isVisibleQuantityButton;
    [ObservableProperty] private bool isBusyManual;
    [ObservableProperty] private bool isVisibleManualButtons;
    [ObservableProperty] private string codigoManual;
    [ObservableProperty] private int cantidadManual;
    [ObservableProperty] private string pesoManual;
    /// <summary>
    /// Sent as the observ field of the upload request built by MapReadings.
    /// </summary>
    [ObservableProperty] private string observ;
    [ObservableProperty] private bool subirLecturasVisible;
    [ObservableProperty] private bool isBusySubidaLecturas;
    [ObservableProperty] private bool isVisibleBotonesSubidaLectura;
    [ObservableProperty] private bool lecturaExistenteVisible;
    [ObservableProperty] private bool isBusyLecturaExistente;
    [ObservableProperty] private bool isVisibleLecturaExistenteButtons;
    /// <summary>
    /// espack and Data keep a decoded scan whose serial was already read, so
    /// AgregarLecturaExistente can add it once the user confirms.
    /// </summary>
    private bool espack;
    private List<string> Data;
    /// <summary>
    /// Quantity applied by Add to non-pack readings and as the fallback for packs; reset to 1
    /// before each scan that does not need the quantity prompt.
    /// </summary>
    int cantidadLectura;

    public HoneyPickStockViewModel(INavigationService navigationService, IToastAlertService toastAlertService,
        LocalDb localDb)
    { 
        // Init runs before the handler is subscribed, so its property assignments trigger none of
        // the handler's side effects; if Init throws, the error is logged and the handler is never
        // subscribed.
        try
        {
            _navigationService = navigationService;
            _toastAlertService = toastAlertService;
            db = localDb;
            Init();
            PropertyChanged += HoneyPickStockViewModel_PropertyChanged;
        }
        catch (Exception ex) 
        {
            MyLogger.logger.Error(ex, "Error al intentar inicializar el modulo de relevamiento de stock."); 
        }
    }

    /// <summary>
    /// Keeps only the digit characters, e.g. "AB-12 34" gives "1234"; a string with no digits gives
    /// an empty string.
    /// </summary>
    public static string CleanSerial(string Serial)
    {
        return new string(Serial.Where(char.IsDigit).ToArray());
    }

    /// <summary>
    /// Runs on every property change and tests the property name against each case in turn; as an
    /// async void handler, it catches its own exceptions so a failure is only logged.
    /// </summary>
    async void HoneyPickStockViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        try
        {
            if (e.PropertyName == nameof(IsBusyLecturaExistente))
            {
                IsVisibleLecturaExistenteButtons = !IsBusyLecturaExistente;
            }

            if (e.PropertyName == nameof(Cantidad))
            {
                // A zero quantity keeps cantidadLectura at its previous value. Add then uses that value, or 1 if
                // cantidadLectura is still zero.
                if (Cantidad == 0)
                {
                    // The return leaves the handler, so cantidadLectura is not updated by a zero.
                    await _toastAlertService.ShowToast("La cantidad no puede ser 0.", ToastDuration.Short);
                    return;
                }
                else
                {
                    cantidadLectura = Cantidad;
                }
            }

            if (e.PropertyName == nameof(IsBusyQuantity))
            {
                IsVisibleQuantityButton = !IsBusyQuantity;
            }

            if(e.PropertyName == nameof(IsBusyManual))
            {
                IsVisibleManualButtons = !IsBusyManual;
            }
            // Setting SelectedReading to null afterwards lets the same row be chosen again; that
            // assignment re-enters this handler with null, which sets null again, and the
            // generated setter raises nothing for an unchanged value, so it stops there.
            if (e.PropertyName == nameof(SelectedReading))
            {
                if (SelectedReading != null)
                {
                    Dictionary<string, object> keyValuePairs = new Dictionary<string, object>
                    {
                        ["SelectedReading"] = SelectedReading
                    };
                    await _navigationService.GoToAsync("ReadingDetailPage", true, keyValuePairs);
                }

                SelectedReading = null;
            }

            // Each deleted reading is taken off its header: the header is removed when its
            // quantity is 1 or equals the deleted quantity; otherwise both quantity and weight are
            // reduced. For example, a header with quantity 5 and weight 10 minus a reading of
            // quantity 2 and weight 4 leaves quantity 3 and weight 6.
            if (e.PropertyName == nameof(DeletedReadings))
            {
                if (DeletedReadings != null && DeletedReadings.Count > 0)
                {
                    foreach (LecturaModel deleted in DeletedReadings)
                    {
                        CabeceraLecturaModel cab;
                        // Scanned and manual headers are both found by ProductId and told apart
                        // by the "Cargado manualmente" marker, so each product can have one of
                        // each.
                        if (deleted.SerialId != "Cargado manualmente")
                        {
                            cab = db.CabeceraLecturas.FirstOrDefault(x => x.ProductId == deleted.ProductId && x.SerialId != "Cargado manualmente");
                            if (cab.Quantity == 1 || deleted.Quantity == cab.Quantity)
                            {
                                db.CabeceraLecturas.Remove(cab);
                                db.CabeceraLecturas = db.CabeceraLecturas;
                            }
                            else
                            {
                                cab.Quantity = cab.Quantity - deleted.Quantity;
                                cab.Weight = cab.Weight - deleted.Weight;
                                // Removing and re-adding the changed header puts it at the end of
                                // the stored list.
                                db.CabeceraLecturas.Remove(cab);
                                db.CabeceraLecturas.Add(cab);
                                db.CabeceraLecturas = db.CabeceraLecturas;
                            }
                        }
                        else
                        {
                            cab = db.CabeceraLecturas.FirstOrDefault(x =>
                                x.ProductId == deleted.ProductId && x.SerialId == "Cargado manualmente");
                            if (cab.Quantity == 1)
                            {
                                db.CabeceraLecturas.Remove(cab);
                                db.CabeceraLecturas = db.CabeceraLecturas;
                            }
                            else
                            {
                                if (deleted.Quantity == cab.Quantity)
                                {
                                    db.CabeceraLecturas.Remove(cab);
                                    db.CabeceraLecturas = db.CabeceraLecturas;
                                }
                                else
                                {
                                    cab.Quantity = cab.Quantity - deleted.Quantity;
                                    cab.Weight = cab.Weight - deleted.Weight;
                                    db.CabeceraLecturas.Remove(cab);
                                    db.CabeceraLecturas.Add(cab);
                                    db.CabeceraLecturas = db.CabeceraLecturas;
                                }
                            }
                        }
                    }

                    // The view is rebuilt once after all deletions; the list is then cleared in
                    // place, which raises no property change.
                    ShowInCollection();
                    DeletedReadings?.Clear();
                }
            }

            if (e.PropertyName == nameof(IsBusySubidaLecturas))
            {
                IsVisibleBotonesSubidaLectura = !IsBusySubidaLecturas;
            }
        }
        catch (Exception ex) 
        {
            MyLogger.logger.Error(ex, "Error al intentar procesar la serial en PickStockViewModel_PropertyChanged()" + ex.Message + ex.InnerException?.Message); 
        }
    }

    [RelayCommand]
    async Task ExportToExcel()
    {
        try
        {
            // The emptiness check uses the stored headers, but the rows exported are those in
            // ReadingsCollection, which ShowInCollection keeps in step with them.
            if (db.CabeceraLecturas.Count > 0)
            {
                var answer = await Shell.Current.DisplayAlert("ATENCION", "Desea exportar las lecturas a excel?", "Si",
                                    "No");
                if (answer)
                {
                    var folderPath =
                        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                            "Romaneo");
                    Directory.CreateDirectory(folderPath);

                    // The name holds only the current day in day-month-year order, so every export
                    // on the same day uses the same path.
                    var fileName = $"Romaneo {DateTime.Now:dd-MM-yyyy}.xlsx";

                    var filePath = Path.Combine(folderPath, fileName);

                    // The keys are CabeceraLecturaModel property names and the values are the
                    // column titles given to ExcelService.
                    var headers = new Dictionary<string, string>
                    {
                        { "Weight", "Peso" },
                        { "ProductId", "Codigo" },
                        { "Descri", "Descripcion" },
                    };

                    ExcelService.ExportToExcel<CabeceraLecturaModel>(ReadingsCollection.ToList(), filePath,
                        headers);

                    var file = new ShareFile(filePath);
                    var request = new ShareFileRequest
                    {
                        Title = "Compartir archivo",
                        File = file
                    };

                    // The file is offered to the platform share sheet before the success toast is
                    // shown; declining the first alert skips all of this without a message.
                    await Share.RequestAsync(request);
                    await _toastAlertService.ShowToast("Se exportaron las lecturas a excel.", ToastDuration.Long);
                    return;
                }
            }
            else
            {
                await _toastAlertService.ShowToast("No hay lecturas para exportar.", ToastDuration.Short);
                return;
            }
        }
        catch (Exception ex)
        {
            MyLogger.logger.Error("Error al intentar exportar las lecturas a excel." + ex.Message);
        }
    }

    [RelayCommand]
    async Task DeleteReadings()
    {
        try
        {
            if (db.CabeceraLecturas.Count > 0)
            {
                var answer = await Shell.Current.DisplayAlert("ADVERTENCIA",
                    "Esta seguro que desea eliminar todas las lecturas?", "Si", "No");
                if (answer)
                {
                    // Assigning null to both the header and the detail lists removes every
                    // reading, and the view collection is emptied too, so the three stay in step.
                    db.CabeceraLecturas = null;
                    db.Lecturas = null;
                    ReadingsCollection.Clear();
                    await _toastAlertService.ShowToast("Se eliminaron todas las lecturas.", ToastDuration.Long);
                }
            }
            else
            {
                await _toastAlertService.ShowToast("No hay lecturas para eliminar.", ToastDuration.Short);
                return;
            }
        }
        catch (Exception ex)
        {
            MyLogger.logger.Error("Error al intentar eliminar todas las lecturas." + ex.Message);
        }
    }

    [RelayCommand]
    async Task AbrirSubidaLecturasPopup()
    {
        // The check uses the detail readings in db.Lecturas, not the headers shown on the page.
        if (db.Lecturas.Count > 0)
        {
            SubirLecturasVisible = true;
        }
        else
        {
            await _toastAlertService.ShowToast("No hay lecturas para subir.", ToastDuration.Short);
            return;
        }
    }

    [RelayCommand]
    async Task OpenAddManualReading()
    {
        // Manual entry needs the product master, because AgregarLecturaManual looks the typed code
        // up there.
        if (db.MaestroProductos != null && db.MaestroProductos.Count > 0)
        {
            addManualReadingPopup = new HoneyAddManualReadingPopup(this);
            await _navigationService.OpenPopupAsync(addManualReadingPopup);
        }
        else
        {
            await _toastAlertService.ShowToast("Primero descargue el maestro de productos!", ToastDuration.Long);
            return;
        }
    }

    /// <summary>
    /// Scanner event. Example: raw data "AB0012345678901" becomes "0012345678901" (13 digits); with
    /// a minimum of 8 and a maximum of 12 it is cut to "001234567890". Scans shorter than the
    /// minimum, or with no matching configuration, are dropped without a message.
    /// </summary>
    public async void MBarcodeReader_BarcodeDataReady(object sender, BarcodeDataArgs e)
    {
        try
        {
            if (e != null && e.Data != null)
            {
                serialDepurada = CleanSerial(e.Data.ToString());
                if (serialDepurada.Length > 0)
                {
                    if (db.MaestroProductos != null && db.MaestroProductos.Count > 0 && db.ConfiguracionesCodigosBarra != null && db.ConfiguracionesCodigosBarra.Count > 0)
                    {
                        if (serialDepurada.Length >= largoMinimoDisponible)
                        {
                            if (largoMaximoDisponible > 0)
                            {
                                if (serialDepurada.Length > largoMaximoDisponible)
                                {
                                    serialDepurada = serialDepurada.Substring(0, largoMaximoDisponible);
                                }
                            } 
                            var dbConfig = await DatabaseService.ObtenerConfiguracionCompatible(serialDepurada, db);
                            if (dbConfig != null)
                            {
                                // A repeatable, non-weighable code that is not a pack needs a
                                // typed quantity: the prompt is shown and processing waits for
                                // AddManualQuantity, which reuses serialDepurada.
                                if (dbConfig.repite == 1 && dbConfig.pesable == 0)
                                {
                                    if (dbConfig.espack == 0)
                                    {
                                        IsManualQuantityVisible = true;
                                        return;
                                    }
                                }
                                // Only the quantity popup sets a quantity: a quantity typed for an
                                // earlier code must not count for this one.
                                cantidadLectura = 1;
                                // cantidadLectura is set directly as well, because assigning 1 to
                                // Cantidad when it is already 1 raises no change and so would not
                                // reach the handler.
                                Cantidad = 1;
                                await ProcessSerial();
                                // Clearing both serial fields after processing keeps the next scan
                                // from seeing this one.
                                Serial = "";
                                serialDepurada = "";
                            }
                        }
                    }
                    else
                    {
                        await _toastAlertService.ShowToast(
                            "Primero descargue el maestro de productos y la configuracion de codigos de barra!",
                            ToastDuration.Long);
                        return;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            MyLogger.logger.Error(ex, "Error al intentar procesar la serial en MBarcodeReader_BarcodeDataReady()" + ex.Message);
        }
    }

    public async void PickStockPage_Loaded(object sender, EventArgs e)
    {
        try
        {
            // Missing master data only produces warnings; the stored readings are shown either
            // way.
            DeletedReadings?.Clear();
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
            ShowInCollection();
        }
        catch(Exception ex)
        {
            MyLogger.logger.Error(MyLogger.BuildMessage("Error al intentar cargar la pagina de pickeo de stock." + ex.Message + ex.InnerException?.Message));
        }
    }

    internal void Init()
    {
        Serial = "";
        IsBusy = false;
        // The length bounds are read only here, so they keep the values present in the database
        // when the view model was built.
        largoMinimoDisponible = DatabaseService.ObtenerLargoMinimo(db);
        largoMaximoDisponible = DatabaseService.ObtenerLargoMaximo(db);
        // The weight column is shown when any barcode configuration is weighable.
        PesoVisible = db.ConfiguracionesCodigosBarra.Any(x => x.pesable == 1);
        ReadingsCollection = new ObservableCollection<CabeceraLecturaModel>();
        // Quantity starts at 1. Because the handler is not subscribed yet, cantidadLectura stays 0
        // here, and Add treats 0 as 1.
        Cantidad = 1;
        IsBusyLecturaExistente = false;
        LecturaExistenteVisible = false;
        IsVisibleLecturaExistenteButtons = true;
        IsBusyManual = false;
        IsBusyQuantity = false;
        IsManualQuantityVisible = false;
        IsVisibleQuantityButton = true;
        IsVisibleManualButtons = true;
        IsBusySubidaLecturas = false;
        IsVisibleBotonesSubidaLectura = true;
        DeletedReadings = new List<LecturaModel>();
    }

    public async Task ProcessSerial()
    {
        try
        {
            // The serial is also kept in SharedTools.LastSerialRead, because
            // AgregarLecturaExistente restores serialDepurada from it after the confirmation
            // prompt.
            SharedTools.LastSerialRead = serialDepurada;
            List<string> data = null;
            var dbConfig = await DatabaseService.ObtenerConfiguracionCompatible(serialDepurada, db);
            if(dbConfig == null)
            {
                await Shell.Current.DisplayAlert("ERROR", "No existe ninguna configuracion de codigos de barra disponible para esa serial", "Ok");
                return;
            }
            // Packs are decoded by ObtenerPack; other codes are decoded by ObtenerPesable or
            // ObtenerNoPesable, depending on whether the configuration is weighable.
            if (dbConfig.espack == 0)
            {
                if (dbConfig.pesable == 1)
                {
                    data = DatabaseService.ObtenerPesable(db, serialDepurada, dbConfig);
                }
                else
                {
                    data = DatabaseService.ObtenerNoPesable(db, serialDepurada, dbConfig);
                }
            }
            else
            {
                data = DatabaseService.ObtenerPack(db, serialDepurada, dbConfig);
            }

            if (data == null)
            {
                await Shell.Current.DisplayAlert("ERROR", "No se pudo procesar el codigo de barra, asegurese de haber descargado el maestro de productos.", "Ok");
                MyLogger.logger.Error("No se pudo procesar el codigo de barra '"+serialDepurada+"', asegurese de haber descargado el maestro de productos.");
                return;
            }
            // For non-pack codes, the last element of the decoded list is the product code, and it
            // must exist in the product master; pack codes are matched later by pack number in
            // Add.
            if(dbConfig.espack == 0)
            {
                if (!db.MaestroProductos.Any(x => x.codigo == data.Last()))
                {
                    await Shell.Current.DisplayAlert("ERROR", "El articulo pickeado no se encuentra en el maestro de productos.", "Ok");
                    MyLogger.logger.Error("El articulo pickeado '" + data.Last() + "' no se encuentra en el maestro de productos.");
                    return;
                }
            }
            // Duplicates are detected against the stored detail readings by serial. A
            // non-repeatable code is refused, while a repeatable one is parked in Data and espack
            // behind the confirmation prompt instead of being added at once.
            if (db.Lecturas.Any(x => x.SerialId == serialDepurada))
            {
                if(dbConfig.repite == 0)
                {
                    await Shell.Current.DisplayAlert("ERROR", "No se permiten duplicados con ese tipo de serial", "Ok");
                    MyLogger.logger.Error("Esta intentando agregar un producto que ya fue cargado y no se permite repetir.");
                    return;
                }
                LecturaExistenteVisible = true;
                espack = dbConfig.espack == 1;
                Data = data;
                return;
            }
            Add(data, dbConfig.espack == 1);
        }
        catch (Exception ex)
        {
            MyLogger.logger.Error(ex, "Error al intentar procesar la serial '"+serialDepurada+"' en ProcessSerial()" + ex.Message);
        }
    }

    /// <summary>
    /// Builds a header from a decoded list. For a non-pack code, the last element is the product
    /// code and, when there is more than one element, the first is the weight. For a pack, element
    /// 0 is units per pack, element 1 selects the pack column and element 2 is the pack number.
    /// </summary>
    internal void Add(List<string> data, bool espack = false)
    {
        // A zero quantity would add nothing, so it is raised to 1.
        if (cantidadLectura == 0)
        {
            cantidadLectura = 1;
        }

        MaestroProductoModel dbMaestro = null;
        if (!espack)
        {
            dbMaestro = db.MaestroProductos.FirstOrDefault(x => x.codigo == data.Last());
        }
        else
        {
            // Example: ["6", "P2", "778"] looks up the product whose nropack2 is "778", and gives
            // Quantity 6, cantxpack 6 and nropack "778". Any other selector leaves dbMaestro null.
            switch (data[1])
            {
                case "P1":
                    dbMaestro = db.MaestroProductos.FirstOrDefault(x => x.nropack1 == data[2]);
                    break;
                case "P2":
                    dbMaestro = db.MaestroProductos.FirstOrDefault(x => x.nropack2 == data[2]);
                    break;
                case "P3":
                    dbMaestro = db.MaestroProductos.FirstOrDefault(x => x.nropack3 == data[2]);
                    break;
                default:
                    break;
            }
        }

        // For a pack, the product id is the master's codigo, or codabr when codigo is null;
        // otherwise it is the scanned product code.
        CabeceraLecturaModel lectura = new CabeceraLecturaModel
        {
            ProductId = espack ? (dbMaestro.codigo ?? dbMaestro.codabr) : data.Last(),
            SerialId = serialDepurada,
            Descri = dbMaestro.descri,
            CODABR = dbMaestro.codabr,
            CODBAR = dbMaestro.codbar,
            nropack = espack ? data[2] : "",
            cantxpack = espack ? int.TryParse(data[0], out var x) ? x : 0 : 0
        };
        if (!espack)
        {
            lectura.Quantity = lectura.Quantity ?? 1;
            lectura.Quantity = cantidadLectura;
        }
        else
        {
            lectura.Quantity = lectura.Quantity ?? 1;
            // The pack quantity comes from data[0]. If data[0] does not parse, the current
            // quantity cantidadLectura is used.
            lectura.Quantity = int.TryParse(data[0], out var o) ? o : cantidadLectura;
        }

        // Any data list with more than one element has its first element read as the weight,
        // except a pack's, whose first element is its units per pack: a pack has no weight, as a
        // unit. Convert.ToDecimal uses the current culture and throws on text it can't parse.
        if (data.Count > 1 && !espack)
        {
            decimal peso = Convert.ToDecimal(data.First());
            lectura.Weight = peso;
        }

        // The value returned by the store call is passed to ShowInCollection as the product id to
        // bring forward in the list.
        var res = DatabaseService.AgregarOActualizarLecturas(db, lectura);
        ShowInCollection(res);
    }

    /// <summary>
    /// Builds a new collection from the stored headers and assigns it, so the property change
    /// replaces the bound list in one step; the old collection is emptied first.
    /// </summary>
    internal void ShowInCollection(string productid = "")
    {
        try
        {
            ReadingsCollection?.Clear();
            ObservableCollection<CabeceraLecturaModel> observ = new ObservableCollection<CabeceraLecturaModel>();
            foreach (CabeceraLecturaModel item in db.CabeceraLecturas)
            {
                observ.Add(item);
            }
            ReadingsCollection = observ;

            // When a product id is given, the first header with that id is located, and its index
            // is passed to MoveTo with a target of 0. Scanned and manual headers can share an id,
            // and only the first of them is moved.
            if (!string.IsNullOrEmpty(productid))
            {
                if (ReadingsCollection.Any(x => x.ProductId == productid))
                {
                    var produ = ReadingsCollection.FirstOrDefault(x => x.ProductId == productid);
                    var index = ReadingsCollection.IndexOf(produ);
                    ReadingsCollection.MoveTo(index, 0);
                }
            }
        }
        catch (Exception ex)
        {
            MyLogger.logger.Error("Error al intentar mostrar las lecturas en la coleccion." + ex.Message);
        }
    }

    /// <summary>
    /// Copies uploaded detail readings into the history tables. Every detail gets the same
    /// timestamp, and the details are regrouped into headers keyed by product and by the "Cargado
    /// manualmente" marker, as live headers are. Example: scans of A with quantity 2 and weight 1.5
    /// and with quantity 3 and weight 2, plus a manual A with quantity 1, give a scanned A header
    /// of 5 and 3.5 and a manual A header of 1.
    /// </summary>
    internal void AddToHistorial(List<LecturaModel> readings)
    {
        DateTime fecha = DateTime.Now;
        List<HistorialDetalleLecturasModel> detalle = new List<HistorialDetalleLecturasModel>();
        foreach (var x in readings)
        {
            HistorialDetalleLecturasModel det = new HistorialDetalleLecturasModel
            {
                ProductId = x.ProductId,
                SerialId = x.SerialId,
                Quantity = x.Quantity,
                Weight = x.Weight,
                Descri = x.Descri,
                CODABR = x.CODABR,
                CODBAR = x.CODBAR,
                fechaSubida = fecha
            };
            detalle.Add(det);
        }

        db.DetalleLecturasHistorial.AddRange(detalle);
        db.DetalleLecturasHistorial = db.DetalleLecturasHistorial;
        List<HistorialCabeceraLecturasModel> cabecera = new List<HistorialCabeceraLecturasModel>();
        foreach (var det in detalle)
        {
            if (det.SerialId != "Cargado manualmente")
            {
                if (cabecera.Any(x => x.ProductId == det.ProductId && x.SerialId != "Cargado manualmente"))
                {
                    var result = cabecera.FirstOrDefault(x => x.ProductId == det.ProductId && x.SerialId != "Cargado manualmente");
                    cabecera = ModifyReadingHeaderList(cabecera, det, result);
                }
                else
                {
                    cabecera.Add(CreateNewReadingHeaderForHistory(det));
                }
            }
            else
            {
                if (cabecera.Any(x => x.ProductId == det.ProductId && x.SerialId == "Cargado manualmente"))
                {
                    var result = cabecera.FirstOrDefault(x => x.ProductId == det.ProductId && x.SerialId == "Cargado manualmente");
                    cabecera = ModifyReadingHeaderList(cabecera, det, result);
                }
                else
                {
                    cabecera.Add(CreateNewReadingHeaderForHistory(det));
                }
            }
        }

        db.CabeceraLecturasHistorial.AddRange(cabecera);
        db.CabeceraLecturasHistorial = db.CabeceraLecturasHistorial;
        // The summary record totals quantity and weight over the regrouped headers; since those
        // are sums of the details, the totals equal the details' totals.
        CabeceraHistorialModel cabeceraHistorial = new CabeceraHistorialModel
        {
            Date = fecha,
            State = "Subido!",
            TotalQuantity = 0
        };
        cabeceraHistorial.TotalWeight = 0M;
        foreach (var item in cabecera)
        {
            cabeceraHistorial.TotalQuantity = cabeceraHistorial.TotalQuantity + item.Quantity;
            cabeceraHistorial.TotalWeight = cabeceraHistorial.TotalWeight + item.Weight;
        }

        db.CabeceraHistorial.Add(cabeceraHistorial);
        db.CabeceraHistorial = db.CabeceraHistorial;
    }

    /// <summary>
    /// Adds the detail's quantity and weight into the matching header. Removing and re-adding the
    /// header moves it to the end; the same list instance is changed and returned.
    /// </summary>
    internal static List<HistorialCabeceraLecturasModel> ModifyReadingHeaderList(List<HistorialCabeceraLecturasModel> cabeceraLecturasList, HistorialDetalleLecturasModel det, HistorialCabeceraLecturasModel result)
    {
        cabeceraLecturasList.Remove(result);
        result.Quantity = result.Quantity + det.Quantity;
        result.Weight = result.Weight + det.Weight;
        cabeceraLecturasList.Add(result);
        return cabeceraLecturasList;
    }

    /// <summary>
    /// The new header starts with the detail's own quantity and weight, and takes its upload time
    /// as fechaSubido.
    /// </summary>
    internal static HistorialCabeceraLecturasModel CreateNewReadingHeaderForHistory(HistorialDetalleLecturasModel det)
    {
        return new HistorialCabeceraLecturasModel
        {
            SerialId = det.SerialId,
            CODABR = det.CODABR,
            CODBAR = det.CODBAR,
            Descri = det.Descri,
            ProductId = det.ProductId,
            Quantity = det.Quantity,
            Weight = det.Weight,
            fechaSubido = det.fechaSubida
        };
    }

    /// <summary>
    /// The typed quantity has already reached cantidadLectura through the property handler, and
    /// ProcessSerial reuses the serialDepurada kept from the scan. The busy flag and the serial
    /// fields are reset after the try block, so they are reset even when processing fails.
    /// </summary>
    [RelayCommand]
    async Task AddManualQuantity()
    {
        try
        {
            IsBusyQuantity = true;
            await ProcessSerial();
            quantityEntry?.Unfocus();
            IsManualQuantityVisible = false;
        }
        catch(Exception ex)
        {
            MyLogger.logger.Error(ex, "Error al intentar agregar la cantidad" + ex.Message);
        }
        IsBusyQuantity = false;
        Serial = "";
        serialDepurada = "";
    }

    /// <summary>
    /// Closes the quantity prompt and drops the pending scan without adding it.
    /// </summary>
    [RelayCommand]
    void Close()
    {
        try
        {
            IsManualQuantityVisible = false;
            Serial = "";
            serialDepurada = "";
        }
        catch(Exception ex)
        {
            MyLogger.logger.Error(ex, "Error al intentar cerrar el popup de agregar cantidad manual." + ex.Message);
        }
    }

    /// <summary>
    /// Adds a reading for a typed product code under the "Cargado manualmente" serial, with the
    /// typed quantity and weight; a code missing from the product master only produces a toast and
    /// leaves the popup open.
    /// </summary>
    [RelayCommand]
    async Task AgregarLecturaManual()
    {
        try
        {
            IsBusyManual = true;
            if (db.MaestroProductos.FirstOrDefault(x => x.codigo == codigoManual) != null)
            {
                // Commas become dots, so "1,5" is read as "1.5" in any culture. Text that still does
                // not parse, or no weight at all, is treated as a weight of zero.
                PesoManual = PesoManual?.Replace(",", ".");
                // Example: "1.000,5" becomes "1.000.5", which does not parse, so the weight stored
                // is zero.
                decimal peso = decimal.TryParse(PesoManual, NumberStyles.Number, CultureInfo.InvariantCulture, out var x) ? x : decimal.Zero;

                var dbMaestro = db.MaestroProductos.FirstOrDefault(x => x.codigo == codigoManual);
                CabeceraLecturaModel lectura = new CabeceraLecturaModel
                {
                    ProductId = CodigoManual,
                    SerialId = "Cargado manualmente",
                    Quantity = CantidadManual,
                    Weight = peso,
                    Descri = dbMaestro.descri,
                    CODABR = dbMaestro.codabr,
                    CODBAR = dbMaestro.codbar
                };

                var res = DatabaseService.AgregarOActualizarLecturas(db, lectura);
                ShowInCollection(res);
                // The fields are reset before the popup closes, so it opens empty the next time.
                CodigoManual = "";
                CantidadManual = 0;
                PesoManual = "0";
                // The popup instance kept in addManualReadingPopup is the one closed here, so it must be the one
                // opened by OpenAddManualReading.
                await _navigationService.ClosePopupAsync(addManualReadingPopup);
            }
            else
            {
                await _toastAlertService.ShowToast("El codigo ingresado no existe en el maestro de productos.", ToastDuration.Long);
            }
        }
        catch (Exception ex)
        {
            MyLogger.logger.Error("Error al intentar agregar la lectura manual." + ex.Message);
        }
        IsBusyManual = false;
    }

    /// <summary>
    /// Cancels manual entry, resetting the same fields that a successful add resets.
    /// </summary>
    [RelayCommand]
    async Task CloseAddManualReadingPopup()
    {
        CodigoManual = "";
        CantidadManual = 0;
        PesoManual = "0";

        await _navigationService.ClosePopupAsync(addManualReadingPopup);
    }

    /// <summary>
    /// The readings are uploaded only when CheckSessionState returns false; when it returns true,
    /// the app navigates to InitialPage instead.
    /// </summary>
    [RelayCommand]
    async Task SubirLecturas()
    {
        try
        {
            IsBusySubidaLecturas = true;
            bool sessionState = await SharedTools.CheckSessionState(db);
            if (!sessionState)
            {
                // The headers, not the detail readings, are sent, together with the first UtilData
                // entry. Only a true result moves the details into history and clears both lists;
                // otherwise everything is kept for another attempt.
                if (await LecturasService.PostReadings(MapReadings(db.CabeceraLecturas.ToList()), db.UtilData.FirstOrDefault()))
                {
                    AddToHistorial(db.Lecturas.ToList());
                    db.Lecturas = null;
                    db.CabeceraLecturas = null;
                    ReadingsCollection?.Clear();
                    MyLogger.logger.Information("Se subieron las lecturas pickeadas al servidor por el usuario {user}.", MyLogger.UsuarioActivo);
                    await _toastAlertService.ShowToast("Se subieron todas las lecturas.", ToastDuration.Long);
                }
            }
            else
            {
                await _navigationService.GoToAsync("InitialPage", true);
            }
        }
        catch(Exception ex)
        {
            MyLogger.logger.Error("Se produjo una excepcion al intentar subir las lecturas pickeada en modulo de relevamiento de stock:"+ex.Message+","+ex.InnerException?.Message);
        }
        // The busy flag is cleared and the prompt hidden whatever the outcome; Observ is not
        // cleared here, so its text stays for the next upload.
        IsBusySubidaLecturas = false;
        SubirLecturasVisible = false;
    }

    [RelayCommand]
    void CloseSubidaLecturas()
    {
        // Cancelling clears the observation text and hides the prompt.
        Observ = "";
        SubirLecturasVisible = false;
    }

    /// <summary>
    /// Confirms adding a repeatable serial that was already read, using the Data and espack parked
    /// by ProcessSerial and the quantity current at that time.
    /// </summary>
    [RelayCommand]
    void AgregarLecturaExistente()
    {
        try
        {
            IsBusyLecturaExistente = true;
            // After the confirmed add, both the quantity and its copy are reset to 1, so the next
            // scan does not reuse a typed quantity.
            // The serial entry was cleared when this popup opened; the serial read is kept here.
            serialDepurada = SharedTools.LastSerialRead;
            Add(Data, espack);
            cantidadLectura = 1;
            Cantidad = 1;
        }
        catch(Exception ex)
        {
            MyLogger.logger.Error("Error al intentar agregar la lectura existente." + ex.Message);
        }
        IsBusyLecturaExistente = false;
        LecturaExistenteVisible = false;
    }

    /// <summary>
    /// Declining leaves Data unused; the next parked scan overwrites it.
    /// </summary>
    [RelayCommand]
    void CloseLecturaExistente()
    {
        LecturaExistenteVisible = false;
        IsBusyLecturaExistente = false;
    }

    /// <summary>
    /// The detail page returns removed readings under "deletedReadings"; the assignment triggers
    /// the property handler, which applies them to the headers.
    /// </summary>
    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        if(query.TryGetValue("deletedReadings", out var outReadings))
        {
            DeletedReadings = (List<LecturaModel>)outReadings;
        }
    }

    /// <summary>
    /// Builds the upload request: the header fields are fixed values, except observ, taken from
    /// Observ, and the current time. Each stored header becomes one detail line carrying the same
    /// serial, product, descriptions, quantity and weight.
    /// </summary>
    SubirLecturasRequestDTO MapReadings(List<CabeceraLecturaModel> readings)
    {
        SubirLecturasRequestDTO DTO = new SubirLecturasRequestDTO
        {
            compro = "-",
            deposi = 1,
            intdep = 1,
            nrocom = "-",
            nrocon = 1,
            nrodep = 1,
            nroint = 1,
            respon = 1,
            observ = Observ,
            fecha = DateTime.Now
        };

        List<LecturaModelDTO> details = new List<LecturaModelDTO>();
        foreach(CabeceraLecturaModel model in readings)
        {
            LecturaModelDTO detail = new LecturaModelDTO
            {
                SerialId = model.SerialId,
                Descri = model.Descri,
                CODABR = model.CODABR,
                CODBAR = model.CODBAR,
                ProductId = model.ProductId,
                Quantity = model.Quantity,
                Weight = model.Weight
            };
            details.Add(detail);
        }
        DTO.DetalleLectura = details;
        return DTO;
    }
}
