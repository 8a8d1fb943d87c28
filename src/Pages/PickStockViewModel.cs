/*
 * Drives the stock picking page. Scanned or typed text in Serial is cut down to digits and matched
 * against a downloaded barcode configuration. ProcessSerial turns it into a field list, and Add
 * turns that list into a CabeceraLecturaModel header stored through DatabaseService and shown in
 * ReadingsCollection. One PropertyChanged handler reacts by property name: it cleans serials,
 * copies the typed quantity into cantidadLectura, pairs busy flags with button visibility,
 * navigates on selection and reverses deleted lines. Repeatable codes go through a quantity popup
 * and serials already read go through a confirmation, and both paths end in Add. Other commands
 * export, clear, add manual readings and upload, and an upload copies the readings into the
 * history lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;
using System.ComponentModel;
using AlvoTia.Models;
using AlvoTia.DataAccess;
using Serilog;
using AlvoTia.Utils;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Controls;
using Syncfusion.Maui.DataSource;
using Syncfusion.Maui.DataSource.Extensions;
using AlvoTia.Interfaces;
using AlvoTia.Pages.Popups;
using AlvoTia.DTOs;
using AlvoTia.DTOs.DTOBaseModels;
using System.Text.Json;
using AlvoTia.Services;
using CommunityToolkit.Maui.Core;
using System.Diagnostics;
using System.Globalization;
using System.Collections;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using System.Runtime.CompilerServices;


namespace AlvoTia.Pages;

public partial class PickStockViewModel : ObservableObject, IQueryAttributable
{

    private readonly INavigationService _navigationService;
    private readonly IToastAlertService _toastAlertService;
    /// <summary>
    /// Source of the product master, barcode configurations, reading lines, reading headers and
    /// history lists; the methods here read these lists and assign new values to them.
    /// </summary>
    private readonly LocalDb db;

    /// <summary>
    /// Barcode entry captured by BarCodeEntry_Unfocused, so that QuantityEntry_Unfocused can hand
    /// focus back to it; it stays null until the serial entry first loses focus.
    /// </summary>
    private Entry SerialEntry;
    /// <summary>
    /// Quantity entry captured by the focus handlers, so AddManualQuantity can take focus away from
    /// it after processing.
    /// </summary>
    private Entry quantityEntry;
    /// <summary>
    /// Holds the digits-only form of Serial, possibly cut to largoMaximoDisponible; ProcessSerial
    /// and Add use it as the SerialId of the reading.
    /// </summary>
    private string serialDepurada; // En la primera lectura viene el \r o algun caracter que no es digito pero que no es invisible
    /// <summary>
    /// Popup instances are kept so the close commands close the same instance that was opened.
    /// </summary>
    private AddManualReadingPopup addManualReadingPopup;
    private UploadReadingsPopup uploadReadingsPopup;
    /// <summary>
    /// Assigned only in Init, so configurations downloaded after construction do not change these
    /// limits; a serial shorter than the minimum is not processed.
    /// </summary>
    private int largoMinimoDisponible;
    /// <summary>
    /// A value of 0 turns off truncation in the handler; a positive value cuts longer serials to
    /// that many digits.
    /// </summary>
    private int largoMaximoDisponible;

    #region Propiedades 

    /// <summary>
    /// Every change, including the reset to "", runs the SERIAL ENTRY branch of the handler.
    /// </summary>
    [ObservableProperty]
    private string serial;

    [ObservableProperty]
    private bool isBusy;

    /// <summary>
    /// ShowInCollection assigns a new instance on each refresh instead of updating the items one by
    /// one.
    /// </summary>
    [ObservableProperty]
    public ObservableCollection<CabeceraLecturaModel> readingsCollection;

    /// <summary>
    /// The handler navigates to the detail page and then sets this back to null, so the same line
    /// can be selected again.
    /// </summary>
    [ObservableProperty]
    private CabeceraLecturaModel selectedReading;

    /// <summary>
    /// Filled through ApplyQueryAttributes; when it changes to a non-empty list, the handler
    /// subtracts those lines from the stored headers.
    /// </summary>
    [ObservableProperty]
    private List<LecturaModel> deletedReadings;

    /// <summary>
    /// While true, BarCodeEntry_Unfocused stops pulling focus back to the serial entry, so the user
    /// can type a quantity.
    /// </summary>
    [ObservableProperty]
    private bool isManualQuantityVisible;

    /// <summary>
    /// The handler copies each non-zero value into cantidadLectura, and Add reads that field.
    /// </summary>
    [ObservableProperty]
    private int cantidad;

    [ObservableProperty]
    private bool isBusyQuantity;

    [ObservableProperty]
    private bool isVisibleQuantityButton;

    [ObservableProperty]
    private bool isBusyManual;

    [ObservableProperty]
    private bool isVisibleManualButtons;

    [ObservableProperty]
    private string codigoManual;

    [ObservableProperty]
    private int cantidadManual;

    /// <summary>
    /// Kept as text so a comma can be turned into a decimal point before parsing.
    /// </summary>
    [ObservableProperty]
    private string pesoManual;

    /// <summary>
    /// Sent as observ in the upload request built by MapReadings.
    /// </summary>
    [ObservableProperty]
    private string observ;

    [ObservableProperty]
    private bool isBusyUpload;

    [ObservableProperty]
    private bool isVisibleUploadButton;

    /// <summary>
    /// Set by ProcessSerial when a repeatable serial was already read, asking whether to add it
    /// again.
    /// </summary>
    [ObservableProperty]
    private bool lecturaExistenteVisible;

    [ObservableProperty]
    private bool isBusyLecturaExistente;

    [ObservableProperty]
    private bool isVisibleLecturaExistenteButtons;


    // Para manejar packs
    private bool espack;
    /// <summary>
    /// Parsed fields kept by ProcessSerial together with espack, so AgregarLecturaExistente can
    /// call Add after the user confirms.
    /// </summary>
    private List<string> Data;
    /// <summary>
    /// Quantity that Add applies to non-pack readings and uses as the fallback for packs.
    /// </summary>
    private int cantidadLectura;

    #endregion

    #region Constructor

    //! Es mas eficiente utilizar la db en vez de utilizar la variable de la clase App (Application.Current)

    public PickStockViewModel(INavigationService navigationService, IToastAlertService toastAlertService, LocalDb localDb)
    {
        // An exception here is only logged; if Init throws, the handler below is never attached
        // and the page gets no automatic processing.
        try
        {
            _navigationService = navigationService;
            _toastAlertService = toastAlertService;
            db = localDb;
            Init();
            // The handler is attached only after Init, so the initial assignments there raise no
            // side effects. This leaves cantidadLectura at 0 until Cantidad first changes, and Add treats 0 as
            // 1.
            PropertyChanged += PickStockViewModel_PropertyChanged;
        }
        catch (Exception e)
        {
            MyLogger.logger.Error(e, "Error al intentar inicializar el modulo de relevamiento de stock.");
        }
    }

    #endregion



    #region Methods	


    /// <summary>
    /// Keeps only the characters for which char.IsDigit is true, e.g. "7791234\r" gives "7791234";
    /// a null argument throws in LINQ.
    /// </summary>
    public static string CleanSerial(string Serial)
    {
        return new string(Serial.Where(char.IsDigit).ToArray());
    }

    /// <summary>
    /// Each block checks PropertyName, so several blocks never run for one change. Because the
    /// method is async void, its awaits let later property changes run before an earlier branch
    /// finishes. Exceptions are only logged.
    /// </summary>
    private async void PickStockViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        try
        {
            #region ON PAIR PROPERTIES

            // Cada vez que vuelve a estar disponible se rehabilitan los botones 
            if(e.PropertyName == "IsBusyLecturaExistente")
            {
                IsVisibleLecturaExistenteButtons = !IsBusyLecturaExistente;
            }

            #endregion

            #region SERIAL ENTRY

            // Depura la serial que esta ingresando el usuario     
            if (e.PropertyName == "Serial")
            {
                // When only non-digits were entered, or Serial was reset to "", the cleaned value
                // is empty and nothing further happens.
                serialDepurada = CleanSerial(Serial);

                if (!string.IsNullOrEmpty(serialDepurada))
                {
                    // Both lists must contain items before any configuration lookup; otherwise a
                    // toast appears on every change that yields digits.
                    if(db.MaestroProductos != null &&
                        db.MaestroProductos.Count > 0 &&
                        db.ConfiguracionesCodigosBarra != null &&
                        db.ConfiguracionesCodigosBarra.Count > 0){
                        
                        // A shorter serial is left in the entry, so more characters can extend it
                        // and run this branch again.
                        if(serialDepurada.Length >= largoMinimoDisponible){
                        
                            // Example: with a maximum of 13 and 15 digits read, the first 13 are
                            // kept.
                            if(largoMaximoDisponible > 0 && serialDepurada.Length > largoMaximoDisponible){
                                serialDepurada = serialDepurada.Substring(0,largoMaximoDisponible);
                            }

                             // A null result shows nothing here and leaves the text in place, so
                             // more digits can still produce a match.
                             BarCodeConfigModel compCfg = await DatabaseService.ObtenerConfiguracionCompatible(serialDepurada,db);

                            if(compCfg != null){

                                // Only codes that repeat, are not weighable and are not packs wait
                                // for a typed quantity; AddManualQuantity later runs ProcessSerial
                                // with the serialDepurada kept from here.
                                if(compCfg.repite == 1 && compCfg.pesable == 0 && compCfg.espack == 0)
                                {
                                    IsManualQuantityVisible = true;
                                }
                                else
                                {
                                    // Only the quantity popup sets a quantity: a quantity typed
                                    // for an earlier code must not count for this one.
                                    cantidadLectura = 1;
                                    Cantidad = 1;
                                    await ProcessSerial();
                                    // Clearing Serial re-enters this handler, where the empty
                                    // cleaned value stops any further processing.
                                    Serial = "";
                                    serialDepurada = "";
                                }

                            }
                        
                        }

                    }
                    else{
                         await _toastAlertService.ShowToast("Primero descargue el maestro de productos y la configuracion de codigos de barra!", ToastDuration.Long);
                    }
                   
                }
            }

            #endregion

            #region CANTIDAD ENTRY

            // Si se le quiere limitar la cantidad para que no ingrese 0 o numeros negativos
            if (e.PropertyName == "Cantidad")
            {
                // A zero leaves cantidadLectura at its last non-zero value, so the next reading still uses that
                // quantity.
                if (Cantidad == 0) //! Se corrompe la lectura porque ya hizo un ProcessSerial()
                {
                    await _toastAlertService.ShowToast("La cantidad no puede ser 0.", ToastDuration.Short);
                }
                else
                {
                    cantidadLectura = Cantidad;
                }
            }        

            #endregion

            #region ON PAIR BUSY/VISIBLE BUTTONS    

            if (e.PropertyName == "IsBusyQuantity")
            {
                IsVisibleQuantityButton = !IsBusyQuantity;
            }

            if (e.PropertyName == "IsBusyManual")
            {
                IsVisibleManualButtons = !IsBusyManual;
            }

            #endregion

            #region SELECTED READING

            // Bug: No sirven los eventos Tap o se confunden.
            if (e.PropertyName == "SelectedReading")
            {
                // The reading is passed under the key "SelectedReading" for the detail page to
                // read.
                if (SelectedReading != null)
                {
                    var queryAttribute = new Dictionary<string, object>
                    {
                        { "SelectedReading", SelectedReading }
                    };

                    await _navigationService.GoToAsync("ReadingDetailPage", true, queryAttribute);
                }

                // This assignment raises the handler again, and with a null value nothing is
                // navigated.
                SelectedReading = null;
            }

            #endregion

            #region DELETED READINGS

            // Actualizar las colecciones y la db si el usuario elimino lineas de lectura
            if (e.PropertyName == "DeletedReadings" && DeletedReadings != null && DeletedReadings.Count > 0)
            {
                // Each deleted line is matched to the first stored header with the same ProductId.
                // Scanned and manual headers are kept apart by the SerialId value "Cargado
                // manualmente". Example: a header with quantity 5 and weight 10, minus a deleted
                // line with 2 and 4, leaves 3 and 6.
                foreach(var deleted in DeletedReadings){

                    if(deleted.SerialId != "Cargado manualmente"){

                        var cabecerasDb = db.CabeceraLecturas.FirstOrDefault(x => x.ProductId == deleted.ProductId && x.SerialId != "Cargado manualmente");

                        // The header is removed entirely when it held one unit or when the deleted
                        // quantity equals its quantity.
                        if(cabecerasDb.Quantity == 1 || deleted.Quantity == cabecerasDb.Quantity){
                            db.CabeceraLecturas.Remove(cabecerasDb);
                            // Assigning the list to its own property calls the property setter
                            // again, so the in-place change passes through it.
                            db.CabeceraLecturas = db.CabeceraLecturas;
                        }else{
                            cabecerasDb.Quantity = cabecerasDb.Quantity - deleted.Quantity;
                            cabecerasDb.Weight = cabecerasDb.Weight - deleted.Weight;

                            // Removing and adding again moves the updated header to the end of the
                            // stored list.
                            db.CabeceraLecturas.Remove(cabecerasDb);
                            db.CabeceraLecturas.Add(cabecerasDb);

                            db.CabeceraLecturas = db.CabeceraLecturas;
                        }

                       

                    }else{

                        var cabecerasDb = db.CabeceraLecturas.FirstOrDefault(x => x.ProductId == deleted.ProductId && x.SerialId == "Cargado manualmente");
                        
                        // Manual headers follow the same rule as scanned ones, checked in two
                        // steps.
                        if(cabecerasDb.Quantity == 1){
                            db.CabeceraLecturas.Remove(cabecerasDb);
                            db.CabeceraLecturas = db.CabeceraLecturas;
                        }else{
                            if(deleted.Quantity == cabecerasDb.Quantity){
                                db.CabeceraLecturas.Remove(cabecerasDb);
                                db.CabeceraLecturas = db.CabeceraLecturas;
                            }
                            else{
                                cabecerasDb.Quantity = cabecerasDb.Quantity - deleted.Quantity;
                                cabecerasDb.Weight = cabecerasDb.Weight - deleted.Weight;

                                db.CabeceraLecturas.Remove(cabecerasDb);
                                db.CabeceraLecturas.Add(cabecerasDb);

                                db.CabeceraLecturas = db.CabeceraLecturas;
                            }
                        }

                    }
                
                }

                // Serial y productId vacio para mostrar todas la lecturas.
                ShowInCollection(""); 
                // Clear empties the list in place and does not raise PropertyChanged for
                // DeletedReadings, so this block does not run again.
                DeletedReadings?.Clear();         
            }

            #endregion

            #region ON PAIR BUSY/VISIBLE BUTTONS    

            if (e.PropertyName == "IsBusyUpload")
            {
                IsVisibleUploadButton = !IsBusyUpload;
            }

            #endregion
        }
        catch (Exception ex)
        {
            MyLogger.logger.Error(ex, "Error al intentar procesar la serial en PickStockViewModel_PropertyChanged()" + ex.Message + ex.InnerException?.Message);
        }

    }


    /// <summary>
    /// Asks before exporting, and only when stored headers exist. The rows written are those in
    /// ReadingsCollection, in their displayed order. The file name uses the day-month-year of the
    /// export, so exports on the same day use the same path.
    /// </summary>
    [RelayCommand]
    private async Task ExportToExcel()
    {
        try
        {           
            // Si hay lecturas realizadas preguntar si quiere exportar, y una vez exportadas eliminar las listas y la db
            if (db.CabeceraLecturas.Count > 0)
            {
                if (await (Shell.Current as Page).DisplayAlert("ATENCION", "Desea exportar las lecturas a excel?", "Si", "No"))
                {
                    var baseFolder = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "Romaneo");

                    // CreateDirectory does nothing when the folder already exists.
                    Directory.CreateDirectory(baseFolder);

                    var fileName = $"Romaneo {DateTime.Now:dd-MM-yyyy}.xlsx";

                    var filePath = Path.Combine(baseFolder, fileName);

                    // Maps model property names to the column titles used in the sheet.
                    Dictionary<string, string> columnHeaderNames = new()
                    {
                        { "Weight", "Peso" },
                        { "ProductId", "Codigo" },
                        { "Descri", "Descripcion" }
                    };

                    // Exportar la collection a excel
                    ExcelService.ExportToExcel(ReadingsCollection.ToList(), filePath, columnHeaderNames);

                    var doc = new ShareFile(filePath);
                    
                    var request = new ShareFileRequest
                    {
                        Title = "Compartir archivo",
                        File = doc
                    };

                    // The success toast appears after the share request returns.
                    await Share.RequestAsync(request);

                    await _toastAlertService.ShowToast("Se exportaron las lecturas a excel.", ToastDuration.Long);
                }
            }
            else
            {
                await _toastAlertService.ShowToast("No hay lecturas para exportar.", ToastDuration.Short);
            }

        }
        catch (Exception e)
        {
            MyLogger.logger.Error("Error al intentar exportar las lecturas a excel." + e.Message);
        }
    }

    [RelayCommand]
    private async Task DeleteReadings()
    {
        try
        {
            // Both the header list and the individual line list are cleared, so the two stay
            // consistent.
            if (db.CabeceraLecturas.Count > 0)
            {
                if (await (Shell.Current as Page).DisplayAlert("ADVERTENCIA", "Esta seguro que desea eliminar todas las lecturas?", "Si", "No"))
                {
                    db.CabeceraLecturas = null;
                    db.Lecturas = null;
                    ReadingsCollection.Clear(); //! No necesitaria esto el CollectionChanged
                    await _toastAlertService.ShowToast("Se eliminaron todas las lecturas.", ToastDuration.Long);
                }
            }
            else
            {
                await _toastAlertService.ShowToast("No hay lecturas para eliminar.", ToastDuration.Short);
            }
        }
        catch (Exception e)
        {
            MyLogger.logger.Error("Error al intentar eliminar todas las lecturas." + e.Message);
        }
    }

    [RelayCommand]
    private async Task OpenUploadReadings()
    {
      // The check uses the individual lines in db.Lecturas, while the upload itself sends the
      // headers.
      if(db.Lecturas.Count > 0){   

        // The popup gets this view model, so it can reach Observ and the upload and close
        // commands.
        uploadReadingsPopup = new UploadReadingsPopup(this);
        await _navigationService.OpenPopupAsync(uploadReadingsPopup);

      }else{
         await _toastAlertService.ShowToast("No hay lecturas para subir.", ToastDuration.Short);
      }
    }

    [RelayCommand]
    private async Task OpenAddManualReading()
    {
        // The manual popup needs only the product master, because it looks up codes directly
        // without barcode configurations.
        if(db.MaestroProductos != null && db.MaestroProductos.Count > 0){
            addManualReadingPopup = new AddManualReadingPopup(this);
            await _navigationService.OpenPopupAsync(addManualReadingPopup);
        }else{
             await _toastAlertService.ShowToast("Primero descargue el maestro de productos!", ToastDuration.Long);
        }
    }



    public void QuantityEntry_Focused(object sender, FocusEventArgs e)
    {
        if (sender is Entry entry)
        {
            // Remembers the quantity entry so AddManualQuantity can unfocus it.
            quantityEntry = entry;
        }
    }

    public void QuantityEntry_Unfocused(object sender, FocusEventArgs e)
    {
        if (sender is Entry entry)
        {
            quantityEntry = entry;
            // Gives focus back to the barcode entry, if one has been captured.
            SerialEntry?.Focus();
        }
    }

    /// <summary>
    /// Focus para mantener el entry de la serial
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public void BarCodeEntry_Unfocused(object sender, FocusEventArgs e)
    {
        try
        {
            if (sender is Entry entry)
            {
                // Focus is forced back only while the quantity popup is hidden.
                if (!IsManualQuantityVisible)
                {
                    entry.Focus();
                    SerialEntry = entry;
                }
            }
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// Al almacenar en el dispositivo las lecturas de dejan de visualizar en el PickStockPage.
    /// Esto sucede porque el elemento se instancio en el constructor y ya no sucede OnAppearing mas adelante, pues al
    /// seguir almacenando en local device no sucede OnAppearing, pareciera que no queda mas control del dispositivo por eso no se 
    /// vuelve a crear y no se vuelve a instanciar.
    /// Por eso se hace la llamada al collection desde aqui.
    /// </summary>
    /// <returns></returns>
    public async void PickStockPage_Loaded(object sender, EventArgs e)
    {
        try
        {
            // Lines left over from an earlier visit to the detail page are dropped before the view
            // is rebuilt.
            DeletedReadings?.Clear();

            // Verificacion inicial de las listas descargadas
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

            // No product id is passed, so the headers keep their stored order.
            ShowInCollection();
           

        }
        catch (Exception ex)
        {
            MyLogger.logger.Error(MyLogger.BuildMessage("Error al intentar cargar la pagina de pickeo de stock." + ex.Message + ex.InnerException?.Message));
        }
    }

    #endregion

    #region Methods Internals

    /// <summary>
    /// Runs before the handler is attached, so none of these assignments cause navigation, toasts
    /// or processing.
    /// </summary>
    internal void Init()
    {
        Serial = "";
        IsBusy = false;
        largoMinimoDisponible = DatabaseService.ObtenerLargoMinimo(db);
        largoMaximoDisponible = DatabaseService.ObtenerLargoMaximo(db);
        ReadingsCollection = new ObservableCollection<CabeceraLecturaModel>();
        Cantidad = 1;

        IsBusyLecturaExistente = false;
        LecturaExistenteVisible = false;
        IsVisibleLecturaExistenteButtons = true;

        IsBusyManual = false;
        IsBusyQuantity = false;
        IsManualQuantityVisible = false;
        IsVisibleQuantityButton = true;
        IsVisibleManualButtons = true;

        IsBusyUpload = false;
        IsVisibleUploadButton = true;

        // Starts with an empty list, so the DELETED READINGS block never meets a null list at
        // first use.
        DeletedReadings = new();
    }


    /// <summary>
    /// Looks up the configuration again for serialDepurada and picks a parser from its espack and
    /// pesable flags. It checks the parsed fields and the product master, and handles serials
    /// already read. Only a new, valid serial reaches Add. Every failure shows an alert and returns
    /// without storing anything.
    /// </summary>
    public async Task ProcessSerial()
    {
        try
        {          
            // Guardo la ultima lectura por utilidad
            SharedTools.LastSerialRead = serialDepurada;
            // Kept as a field as well, because AgregarLecturaExistente restores serialDepurada
            // from it after the entry has been cleared.
            List<string> data = null;
            BarCodeConfigModel compCfg; 
          
          
            //Obtener la configuracion compatible
            compCfg = await DatabaseService.ObtenerConfiguracionCompatible(serialDepurada,db); 
        
            if(compCfg == null){
                await Shell.Current.DisplayAlert("ERROR", "No existe ninguna configuracion de codigos de barra disponible para esa serial", "Ok");
                return;
            }  

            // There are three cases: not a pack and weighable goes to ObtenerPesable, not a pack
            // and not weighable goes to ObtenerNoPesable, and any other espack goes to
            // ObtenerPack.
            if(compCfg.espack == 0){
                
                // Si es pesable, es 13 digitos y 0 digitos luego del codigo para los kg o 1 digito y 12 despues del codigo
                if(compCfg.pesable == 1){
                    data = DatabaseService.ObtenerPesable(db,serialDepurada,compCfg);
                    // 193042083459 -> (1,2,9304) - (1)(2930)(42083459)
                    // 10 12 93035 0123456
                }
                else{
                    data = DatabaseService.ObtenerNoPesable(db,serialDepurada,compCfg);
                    // 2301348016930482 ->  "1" - "3480169304" - "2"
                    // 557 012345678912345
                }   
            }else{
                data = DatabaseService.ObtenerPack(db,serialDepurada,compCfg);
            }

            // Verificar si el codigo de barra arroja una lectura.
            if(data == null)
            {
                // A null field list means the parser could not use the serial, so nothing is
                // stored.
                await Shell.Current.DisplayAlert("ERROR", "No se pudo procesar el codigo de barra, asegurese de haber descargado el maestro de productos.", "Ok");
                MyLogger.logger.Error("No se pudo procesar el codigo de barra '" + serialDepurada + "', asegurese de haber descargado el maestro de productos.");
                return;
            }

            // Verificar que se encuentre el productId en el maestro de productos
            if(compCfg.espack == 0 && !db.MaestroProductos.Any(x => x.codigo == data.Last())){
                await Shell.Current.DisplayAlert("ERROR", "El articulo pickeado no se encuentra en el maestro de productos.", "Ok");
                MyLogger.logger.Error("El articulo pickeado '" + data.Last() +"' no se encuentra en el maestro de productos.");
                return;
            }

            // Verificar si ya se pickeo (no se modifica la cantidad, se informa error)
            if (db.Lecturas.Any(x => x.SerialId == serialDepurada))
            {
                if (compCfg.repite == 0)
                {
                    await Shell.Current.DisplayAlert("ERROR", "No se permiten duplicados con ese tipo de serial", "Ok");
                    MyLogger.logger.Error("Esta intentando agregar un producto que ya fue cargado y no se permite repetir.");
                    return;
                }

                // The fields and pack flag are stored so the confirmation command can add the same
                // reading without parsing again.
                LecturaExistenteVisible = true;
                espack = compCfg.espack == 1;
                Data = data;

                return;
            }

            // Agregar o actualizar la cantidad y peso del producto en la coleccion
            Add(data, espack: compCfg.espack == 1);
        }
        catch (Exception e)
        {
            MyLogger.logger.Error(e, "Error al intentar procesar la serial '" + serialDepurada + "' en ProcessSerial()" + e.Message);
        }
    }

    /// <summary>
    /// Builds one header from the parsed fields and stores it through AgregarOActualizarLecturas,
    /// which returns the product id. The view is then refreshed with that id. Non-packs take their
    /// code from the last field and the quantity from cantidadLectura. Packs use data[0] as units
    /// per pack, data[1] as the pack marker and data[2] as the pack number.
    /// </summary>
    internal void Add(List<string> data, bool espack = false)
    {
        if(cantidadLectura == 0){
            cantidadLectura = 1;
        }

        MaestroProductoModel? producto = null;


        // Buscar el articulo en el maestro de productos 
        // Empiezo a manejar packs

        if(!espack){
            Stopwatch sw = new Stopwatch();

            sw.Start();
            producto = db.MaestroProductos.FirstOrDefault(x => x.codigo == data.Last());
            sw.Stop();

            long ms = sw.ElapsedMilliseconds;
        }else{

            // Example: data {"6","P2","A1"} selects the product whose nropack2 is "A1" and gives
            // nropack "A1", cantxpack 6 and Quantity 6.
            switch(data[1])
            {
                case "P1":
                    producto = db.MaestroProductos.FirstOrDefault(x => x.nropack1 == data[2]);
                    break;
                case "P2":
                    producto = db.MaestroProductos.FirstOrDefault(x => x.nropack2 == data[2]);
                    break;
                case "P3":
                    producto = db.MaestroProductos.FirstOrDefault(x => x.nropack3 == data[2]);
                    break;
                default:
                    break;
            }
          
        }


        CabeceraLecturaModel cabeceraLectura = new CabeceraLecturaModel
        {

            ProductId = (!espack) ? data.Last() : (producto.codigo ?? producto.codabr),//? ProductId es donde se especifica el codigo interno del producto
            SerialId = serialDepurada,
            Descri = producto.descri,
            CODABR = producto.codabr,
            CODBAR = producto.codbar,
            nropack = !espack ? "" : data[2],
            cantxpack = !espack ? 0 : (int.TryParse(data[0],out int cantxpack_) ? cantxpack_ : 0 ), 
        };       
        

        // Si no es pesable la lectura es directa, si es pesable el peso es la data[1], en los pesables el campo data[0] lleva la cantidad. Ej: 001000 (1) - 2838 -(2930) - 2836923

        // Cantidad
        if (!espack)
        {
            cabeceraLectura.Quantity = cabeceraLectura.Quantity ?? 1;
            // The typed quantity replaces any default, so a non-pack reading always carries
            // cantidadLectura.
            cabeceraLectura.Quantity = cantidadLectura;
        }
        else
        {
            cabeceraLectura.Quantity = cabeceraLectura.Quantity ?? 1;
            // A pack counts its units per pack, e.g. data[0] "12" gives Quantity 12. The typed
            // quantity cantidadLectura is used only if data[0] is not numeric.
            cabeceraLectura.Quantity = int.TryParse(data[0], out int q) ? (q) : cantidadLectura;
        }

        // Peso (a pack's first item is its units per pack, not a weight: a pack has none, as a unit)

        if (data.Count > 1 && !espack)
        {
            // Convert.ToDecimal reads the text with the current culture's number format.
            decimal weight = Convert.ToDecimal(data.First());

            cabeceraLectura.Weight = weight;
        }

        // The returned id is used to move the affected line to the top of the view.
        string? productid = DatabaseService.AgregarOActualizarLecturas(db, cabeceraLectura);
        ShowInCollection(productid);
    }

    /// <summary>
    /// Rebuilds the view from every stored header in store order and assigns it as a new
    /// collection. With a non-empty id, the first header with that ProductId is then moved to
    /// position 0. When a product has both a scanned and a manual header, only the first one is
    /// moved.
    /// </summary>
    internal void ShowInCollection(string? productid = "")
    {
        // Mostrar la collection de lecturas
        try
        {
            // The old collection is emptied first, so views still bound to it stop showing stale
            // lines before the new instance is assigned.
            ReadingsCollection?.Clear();

            var collection = new ObservableCollection<CabeceraLecturaModel>();

            //* En vez de un listado de lecturas se mostrara un listado de cabeceras lecturas 

            foreach (var lectura in db.CabeceraLecturas)
            {
                collection.Add(lectura);
            }

            // Asigno la collection local a la collection de clase
            ReadingsCollection = collection;

            // Mover la linea de lectura agregada/modificada al principio de la collection, excepto si se filtraron las lecturas
            if(!string.IsNullOrEmpty(productid) && ReadingsCollection.Any(x => x.ProductId == productid)){       
                var lectura = ReadingsCollection.FirstOrDefault(x => x.ProductId == productid);
                var index = ReadingsCollection.IndexOf(lectura);
                ReadingsCollection.MoveTo(index, 0);
            }

        }
        catch (Exception e)
        {
            MyLogger.logger.Error("Error al intentar mostrar las lecturas en la coleccion." + e.Message);
        }

    }

    #endregion

    #region Historial

    /// <summary>
    /// All given lines share one upload timestamp. Each line is copied into the detail history. The
    /// lines are grouped into one history header per product, with scanned and manual lines kept
    /// apart and quantity and weight summed. One summary record with the totals is also added.
    /// Example: scanned P1 lines (2, 3) and (1, 1) plus a manual P1 line (1, 2) give headers (3, 4)
    /// and (1, 2), and totals of 4 and 6.
    /// </summary>
    internal void AddToHistorial(List<LecturaModel> readings)
    {
        // Acumular en el historial una vez subida las lecturas.
        DateTime dt = DateTime.Now;

        List<HistorialDetalleLecturasModel> salida = new();

        // Crear detalle de lectura
        foreach (var item in readings)
        {

            HistorialDetalleLecturasModel det = new HistorialDetalleLecturasModel
            {
                ProductId = item.ProductId,
                SerialId = item.SerialId,
                Quantity = item.Quantity,
                Weight = item.Weight,
                Descri = item.Descri,
                CODABR = item.CODABR,
                CODBAR = item.CODBAR,
                fechaSubida = dt
            };

            salida.Add(det);
        }

        // The collection expression builds a new list of the old entries followed by the new ones
        // and assigns it through the property setter.
        db.DetalleLecturasHistorial = [.. db.DetalleLecturasHistorial, .. salida];

        // Crear cabecera
        List<HistorialCabeceraLecturasModel> headerList = new();

        foreach (HistorialDetalleLecturasModel det in salida)
        {
            if (det.SerialId != "Cargado manualmente")
            {

                if (headerList.Any(x => x.ProductId == det.ProductId && x.SerialId != "Cargado manualmente"))
                {
                    var result = headerList.FirstOrDefault(x => x.ProductId == det.ProductId && x.SerialId != "Cargado manualmente");

                    // The returned list is the same instance, and the updated header moves to the
                    // end of it.
                    headerList = ModifyReadingHeaderList(headerList, det, result);
                    continue;
                }

                // A new history header takes its SerialId and descriptions from the first line of
                // its group.
                headerList.Add(CreateNewReadingHeaderForHistory(det));
                continue;
            }
            else
            {

                if (headerList.Any(x => x.ProductId == det.ProductId && x.SerialId == "Cargado manualmente"))
                {
                    var result = headerList.FirstOrDefault(x => x.ProductId == det.ProductId && x.SerialId == "Cargado manualmente");

                    headerList = ModifyReadingHeaderList(headerList, det, result);
                    continue;
                }

                headerList.Add(CreateNewReadingHeaderForHistory(det));
                continue;
            }

        }

        // Headers are appended after the details, so both lists hold this upload's records with
        // the same timestamp.
        db.CabeceraLecturasHistorial = [.. db.CabeceraLecturasHistorial, .. headerList];


        // **** Cabecera del registro ****
        var historialCabecera = new CabeceraHistorialModel
        {
            Date = dt,
            State = "Subido!",
            TotalQuantity = 0,
            TotalWeight = 0
        };

        // Totals are summed over the grouped headers; since grouping keeps every unit, they equal
        // the sums over the lines.
        foreach (var a in headerList)
        {
            // variable->headerlist
            historialCabecera.TotalQuantity = historialCabecera.TotalQuantity + a.Quantity;
            historialCabecera.TotalWeight = historialCabecera.TotalWeight + a.Weight;
        }

        // Esto funciona como un Append
        var list = new List<CabeceraHistorialModel>(1)
        {
            historialCabecera
        };

        // Each upload adds exactly one summary record.
        db.CabeceraHistorial = [.. db.CabeceraHistorial, .. list];

    }

    #endregion

    #region Internals

    /// <summary>
    /// Changes result and the list in place and returns that list. Removing and adding again puts
    /// result at the end. If result is not in the list, Remove returns false and result is still
    /// appended.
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
    /// Copies every shown field from the detail, so the header starts with that line's quantity,
    /// weight and upload time.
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

    #endregion

    #region Relay Commands Popups

    /// <summary>
    /// Runs ProcessSerial with the serialDepurada kept by the handler and the quantity typed into
    /// Cantidad. Cantidad is not reset here, so the next repeatable code starts with the last typed
    /// quantity unless another kind of code is read in between.
    /// </summary>
    [RelayCommand]
    private async Task AddManualQuantity()
    {
        try
        {
            IsBusyQuantity = true;
            await ProcessSerial();
            quantityEntry?.Unfocus();
            IsManualQuantityVisible = false;

        }
        catch (Exception e)
        {
            MyLogger.logger.Error(e, "Error al intentar agregar la cantidad" + e.Message);
        }

        // These resets come after the try/catch, so the busy flag and pending serial are cleared
        // even when processing fails.
        IsBusyQuantity = false;
        Serial = "";
        serialDepurada = "";

    }

    /// <summary>
    /// Discards the pending serial without processing it; serialDepurada is cleared as well, so no
    /// later command uses it.
    /// </summary>
    [RelayCommand]
    private void Close()
    {
        try
        {
            IsManualQuantityVisible = false;
            Serial = "";
            serialDepurada = "";
        }
        catch (Exception e)
        {
            MyLogger.logger.Error(e, "Error al intentar cerrar el popup de agregar cantidad manual." + e.Message);
        }
    }

    [RelayCommand]
    private async Task AgregarLecturaManual()
    {
        try
        {
            // Corroborar que el producto ingresado exista en el maestro de productos
            IsBusyManual = true;

            // Manual codes must match a product's codigo exactly, with no cleaning or trimming.
            var producto = db.MaestroProductos.FirstOrDefault(x => x.codigo == CodigoManual);

            if (producto != null)
            {
                // Cambiar la "," por "."
                PesoManual = PesoManual?.Replace(",", ".");

                // After the comma is replaced, "1,5" reads as 1.5 in any culture. Text that does
                // not parse, or no weight at all, becomes 0 and is rejected below, so manual
                // readings always carry a non-zero weight.
                decimal pesoManual = decimal.TryParse(PesoManual, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal peso) ? (peso) : 0;

                // Corroborar que el peso sea un decimal valido
                if (pesoManual != 0)
                {

                    // Formar lecutura
                    CabeceraLecturaModel cabeceraLectura = new CabeceraLecturaModel
                    {
                        ProductId = CodigoManual,
                        SerialId = "Cargado manualmente",
                        Quantity = CantidadManual,
                        Weight = pesoManual,
                        Descri = producto.descri,
                        CODABR = producto.codabr,
                        CODBAR = producto.codbar
                    };

                    // Agregar o actualizar la lectura segun corresponda
                    string? productid = DatabaseService.AgregarOActualizarLecturas(db, cabeceraLectura);
                    ShowInCollection(productid);

                    // The fields are reset only after a successful add; on a rejected entry the
                    // popup stays open with the values the user typed.
                    CodigoManual = "";
                    CantidadManual = 0;
                    PesoManual = "0";                 

                    await _navigationService.ClosePopupAsync(addManualReadingPopup);
                }
                else
                {
                    await _toastAlertService.ShowToast("El peso ingresado no es valido.",ToastDuration.Long);
                }
            }
            else
            {
                await _toastAlertService.ShowToast("El codigo ingresado no existe en el maestro de productos.",ToastDuration.Long);
            }
        }
        catch (Exception e)
        {
            MyLogger.logger.Error("Error al intentar agregar la lectura manual." + e.Message);
        }

        // Runs after the try/catch, so the manual buttons come back even after an error.
        IsBusyManual = false;
    }

    [RelayCommand]
    private async Task CloseAddManualReadingPopup()
    {
        // Resets the fields to the same values used after a successful add.
        CodigoManual = "";
        CantidadManual = 0;
        PesoManual = "0";
        await _navigationService.ClosePopupAsync(addManualReadingPopup);
    }

    #endregion

    #region Relay Commands Upload Readings

    /// <summary>
    /// Continues only when CheckSessionState returns false; a true result sends the user to
    /// InitialPage instead. Stored headers are mapped and posted with the first UtilData entry.
    /// Only a true post result copies the lines to history and clears the store; otherwise nothing
    /// changes and the popup stays open.
    /// </summary>
    [RelayCommand]
    private async Task UploadReadings()
    {
        try
        {
            IsBusyUpload = true;

            if (!await SharedTools.CheckSessionState(db)){

                if (await LecturasService.PostReadings(MapReadings(db.CabeceraLecturas.ToList()),db.UtilData.FirstOrDefault())){
            
                    // History is built before the lists are cleared, because it reads the
                    // individual lines in db.Lecturas.
                    AddToHistorial(db.Lecturas.ToList());

                    // Limpiar db y collections
                    db.Lecturas = null;
                    db.CabeceraLecturas = null;
                    ReadingsCollection?.Clear();
                    MyLogger.logger.Information("Se subieron las lecturas pickeadas al servidor por el usuario {user}.",MyLogger.UsuarioActivo);

                    await _navigationService.ClosePopupAsync(uploadReadingsPopup);
                    await _toastAlertService.ShowToast("Se subieron todas las lecturas.", ToastDuration.Long);

                }
            }else{
                 await _navigationService.GoToAsync("InitialPage",true);
            }

                 
        }
        catch (Exception e)
        {
            MyLogger.logger.Error("Se produjo una excepcion al intentar subir las lecturas pickeada en modulo de relevamiento de stock:" +  e.Message + "," + e.InnerException?.Message);
        }

        // Runs after the try/catch, so the upload button comes back even after an error.
        IsBusyUpload = false;
    }

    [RelayCommand]
    private async Task CloseUploadReadingsPopup()
    {
        // Observ is cleared only here; a successful upload closes the popup without clearing it,
        // so the next upload starts with the earlier text.
        Observ = "";
        await _navigationService.ClosePopupAsync(uploadReadingsPopup);
    }

    #endregion

    #region Lectura Existente

    /// <summary>
    /// Adds the reading stored by ProcessSerial when a repeatable serial was found again. Add uses
    /// whatever cantidadLectura holds at this point, e.g. a quantity typed in the quantity popup.
    /// </summary>
    [RelayCommand]
    private void AgregarLecturaExistente()
    {
        try{
            IsBusyLecturaExistente = true;
            // The serial entry was cleared when this popup opened; the serial read is kept here.
            serialDepurada = SharedTools.LastSerialRead;
            // Add must run after serialDepurada is restored, because it uses that field as the
            // SerialId.
            Add(Data,espack);
            // Set cantidadLectura directly as well: if Cantidad is already 1, assigning 1 again raises no change
            // and the handler would not reset cantidadLectura.
            cantidadLectura = 1;
            Cantidad = 1;

        }catch(Exception e){
            MyLogger.logger.Error("Error al intentar agregar la lectura existente." + e.Message); 
        }

        // The popup is hidden even when Add throws, and the error is logged.
        IsBusyLecturaExistente = false;
        LecturaExistenteVisible = false;
    }

    [RelayCommand]
    private void CloseLecturaExistente()
    {
        // Declines the repeat; the stored Data and espack stay in place until the next duplicate
        // replaces them.
        LecturaExistenteVisible = false;
        IsBusyLecturaExistente = false;
    }


    #endregion

    #region PARAMS

    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        // The incoming key is lower-case "deletedReadings", unlike the "SelectedReading" key sent
        // to the detail page.
        if (query.TryGetValue("deletedReadings", out var deletedReadings))
        {
            // The cast throws InvalidCastException for any other type. The generated setter raises
            // PropertyChanged only when the new reference differs from the stored one, so only a
            // new list instance starts the deletion branch.
            DeletedReadings = (List<LecturaModel>)deletedReadings;
        }
    }


    #endregion

    #region Mapping

    /// <summary>
    /// Builds one upload request: observ comes from Observ, fecha is the current time, and every
    /// other header field has a constant value. Each stored header becomes one detail with its ids,
    /// descriptions, quantity and weight; the pack fields nropack and cantxpack are not copied.
    /// </summary>
    private SubirLecturasRequestDTO MapReadings(List<CabeceraLecturaModel> readings)
    {
      SubirLecturasRequestDTO mappedReadings = new SubirLecturasRequestDTO()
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
        fecha = DateTime.Now,
      };


      var mappedDetail = new List<LecturaModelDTO>();


      foreach (var reading in readings)
      {

        var lecturaModelDTO = new LecturaModelDTO()
        {
            SerialId = reading.SerialId,
            Descri = reading.Descri,
            CODABR = reading.CODABR,
            CODBAR = reading.CODBAR,          
            ProductId = reading.ProductId,
            Quantity = reading.Quantity,
            Weight = reading.Weight,
        };

        mappedDetail.Add(lecturaModelDTO);
      }

      mappedReadings.DetalleLectura = mappedDetail;

      return mappedReadings;
    }


    #endregion
}
