/*
 * Defines a configuration view model built on ObservableObject that works with a LocalDb, a
 * navigation service and a toast service. The constructor fills the captions and flags through
 * Init and then listens to its own PropertyChanged events. That handler derives button visibility
 * from the busy flags and writes the status messages, so the commands only need to flip flags.
 * DownloadMasterProductAndBarcodesConfigs runs three downloads in a fixed order: products, barcode
 * configurations, item locations. Each download is judged by the row count it leaves in the
 * database. GoLogout calls TryClearAll, while GoLogoutSesion only blanks the session fields of the
 * stored user data.
 */
using System.ComponentModel;
using System.Net.Http.Headers;
using System.Text.Json;
using AlvoTia.DataAccess;
using AlvoTia.Interfaces;
using AlvoTia.Models;
using AlvoTia.Services;
using AlvoTia.Utils;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json;

namespace AlvoTia.Pages;

public partial class ConfigPageViewModel : ObservableObject
{
    private readonly MaestroProductosService _productMasterService;
    private readonly ConfigCodigosBarraService _barCodesConfigService;
    /// <summary>
    /// The local store that provides UtilData, the downloaded collections whose counts decide
    /// success, and TryClearAll for logout.
    /// </summary>
    private readonly LocalDb db;
    private readonly INavigationService _navigationService;
    private readonly IToastAlertService _toastAlertService;

    [ObservableProperty]
    private bool isYesNoVisible;

    [ObservableProperty]
    private string dwlMasterProduct;

    [ObservableProperty]
    private string dwlCargo;

    [ObservableProperty]
    private string changeUser;

    [ObservableProperty]
    private string changeBusiness;

    [ObservableProperty]
    private string about;

    [ObservableProperty]
    private string logo2Source;

    [ObservableProperty]
    private string downloadSource;

    [ObservableProperty]
    private string userChangeSource;

    [ObservableProperty]
    private string logoutSource;

    [ObservableProperty]
    private string aboutSource;

    [ObservableProperty]
    private string historySource;

    [ObservableProperty]
    private bool isYesNoBusy;

    [ObservableProperty]
    private bool isAllButtonsVisible;

    /// <summary>
    /// Static, so every instance of this view model shares the same list.
    /// </summary>
    public static List<MaestroProductoModel> ProductMasterList;

    [ObservableProperty]
    private bool isBusyMaestroProductos;

    [ObservableProperty]
    private string maestroProductosStatusMessage;

    [ObservableProperty]
    private bool maestroDownloadStatus;

    [ObservableProperty]
    private bool maestroDownloadErrorStatus;

    [ObservableProperty]
    private bool isBusyMaestroConfigs;

    [ObservableProperty]
    private string maestroConfigsStatusMessage;

    [ObservableProperty]
    private bool configsDownloadStatus;

    [ObservableProperty]
    private bool configsDownloadErrorStatus;

    [ObservableProperty]
    private bool isBusyMaestroUbicaciones;

    [ObservableProperty]
    private string maestroUbicacionesStatusMessage;

    [ObservableProperty]
    private bool ubicacionesDownloadStatus;

    [ObservableProperty]
    private bool ubicacionesDownloadErrorStatus;

    [ObservableProperty]
    private bool isButtonsVisible;

    [ObservableProperty]
    private bool isProductMasterPopUpVisible;

    [ObservableProperty]
    private bool isYesNoSesionVisible;

    [ObservableProperty]
    private bool isYesNoSesionBusy;

    [ObservableProperty]
    private bool isAllSesionButtonsVisible;

    public ConfigPageViewModel(INavigationService navigationService, IToastAlertService toastAlertService, LocalDb localDb)
    {
        _navigationService = navigationService;
        _toastAlertService = toastAlertService;
        db = localDb;
        // Init runs before the handler is attached, so the default values it sets do not trigger
        // any of the handler's derived updates.
        Init();

        PropertyChanged += ConfigPageViewModel_PropertyChanged;
    }

    /// <summary>
    /// The IsYesNoBusy, IsYesNoSesionBusy and IsBusyMaestroUbicaciones flags each hide their button
    /// group while true and show it again when false.
    /// </summary>
    private void ConfigPageViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if(e.PropertyName == nameof(IsYesNoBusy))
        {
            IsAllButtonsVisible = !IsYesNoBusy;
        }

        if(e.PropertyName == nameof(IsYesNoSesionBusy))
        {
            IsAllSesionButtonsVisible = !IsYesNoSesionBusy;
        }

        if(e.PropertyName == nameof(IsBusyMaestroUbicaciones))
        {
            IsButtonsVisible = !IsBusyMaestroUbicaciones;
        }

        // Only a change to true counts. For example, when MaestroDownloadStatus becomes true, the
        // products busy flag clears, the error flag becomes false and the success message replaces
        // any earlier text.
        if (e.PropertyName == nameof(MaestroDownloadStatus) && MaestroDownloadStatus == true)
        {
            IsBusyMaestroProductos = false;
            MaestroDownloadErrorStatus = !MaestroDownloadStatus;
            MaestroProductosStatusMessage = "La descarga del maestro de productos ha finalizado correctamente.";
        }

        if (e.PropertyName == nameof(ConfigsDownloadStatus) && ConfigsDownloadStatus == true)
        {
            IsBusyMaestroConfigs = false;
            ConfigsDownloadErrorStatus = !ConfigsDownloadStatus;
            MaestroConfigsStatusMessage = "La descarga de las configuraciones de codigos de barra ha finalizado correctamente.";
        }

        if (e.PropertyName == nameof(UbicacionesDownloadStatus) && UbicacionesDownloadStatus == true)
        {
            IsBusyMaestroUbicaciones = false;
            UbicacionesDownloadErrorStatus = !UbicacionesDownloadStatus;
            MaestroUbicacionesStatusMessage = "La descarga de las ubicaciones de articulos ha finalizado correctamente.";
        }

        // A busy flag turning true writes the matching "Descargando" message, which the download
        // method later replaces.
        if (e.PropertyName == nameof(IsBusyMaestroProductos) && IsBusyMaestroProductos == true)
        {
            MaestroProductosStatusMessage = "Descargando maestro de productos...";
        }

        if (e.PropertyName == nameof(IsBusyMaestroConfigs) && IsBusyMaestroConfigs == true)
        {
            MaestroConfigsStatusMessage = "Descargando configuraciones de codigos de barra...";
        }

        if (e.PropertyName == nameof(IsBusyMaestroUbicaciones) && IsBusyMaestroUbicaciones == true)
        {
            MaestroUbicacionesStatusMessage = "Descargando ubicaciones de articulos...";
        }
    }

    /// <summary>
    /// Resets captions, image file names, status messages and all busy, status and error flags to
    /// the idle state, with the buttons visible and every popup closed.
    /// </summary>
    internal void Init()
    {
        DwlMasterProduct = "Descargar Maestro de Productos";
        DwlCargo = "Descargar Cargamento";
        ChangeUser = "Cambiar de Usuario";
        ChangeBusiness = "Cambiar de Empresa";
        About = "Acerca de...";
        Logo2Source = "logo2.png";
        DownloadSource = "download.png";
        UserChangeSource = "userchange.png";
        LogoutSource = "logout.png";
        AboutSource = "about.png";
        HistorySource = "history.png";

        IsBusyMaestroProductos = false;
        IsBusyMaestroConfigs = false;
        IsBusyMaestroUbicaciones = false;
        MaestroProductosStatusMessage = "La descarga del maestro del productos no comenzó.";
        MaestroConfigsStatusMessage = "La descarga de las configuraciones de codigos de barra no comenzó.";
        MaestroUbicacionesStatusMessage = "La descarga de las ubicaciones de articulos no comenzó.";
        MaestroDownloadStatus = false;
        ConfigsDownloadStatus = false;
        UbicacionesDownloadStatus = false;
        MaestroDownloadErrorStatus = false;
        ConfigsDownloadErrorStatus = false;
        UbicacionesDownloadErrorStatus = false;
        IsButtonsVisible = true;
        IsYesNoBusy = false;
        IsAllButtonsVisible = true;
        IsYesNoVisible = false;
        IsProductMasterPopUpVisible = false;
        IsYesNoSesionVisible = false;
        IsYesNoSesionBusy = false;
        IsAllSesionButtonsVisible = true;
    }

    [RelayCommand]
    public void OpenDownloadProductMasterPopup()
    {
        IsProductMasterPopUpVisible = true;
    }

    [RelayCommand]
    public async Task GoToHistoryPage()
    {
        try
        {
            await _navigationService.GoToAsync("HeaderHistorialPage", true);
        }
        catch (Exception ex)
        {
            MyLogger.logger.Error($"Se produjo una excepcion en GoToHistoryPage: {ex.Message}");
        }
    }

    /// <summary>
    /// Only opens the confirmation prompt; GoLogout does the actual clearing.
    /// </summary>
    [RelayCommand]
    public void Logout()
    {
        IsYesNoVisible = true;
    }

    [RelayCommand]
    public async Task GoLogout()
    {
        try
        {
            // Setting the busy flag hides the prompt buttons through the PropertyChanged handler,
            // and finally shows them again even if clearing or navigation throws.
            IsYesNoBusy = true;
            db.TryClearAll();
            IsYesNoVisible = false;
            await _navigationService.GoToAsync("InitialPage", animate: true);
        }
        catch (Exception ex)
        {
            MyLogger.logger.Error(ex, $"Se produjo una excepcion al intentar desloguearse: {ex.Message},{ex.InnerException?.ToString()}");
        }
        finally
        {
            IsYesNoBusy = false;
        }
    }

    [RelayCommand]
    public async Task DownloadMasterProductAndBarcodesConfigs()
    {
        try
        {
            // The status flags are reset to false first because SetProperty only raises
            // PropertyChanged on a real change, so setting them back to true later fires the
            // handler again.
            MaestroDownloadStatus = false;
            ConfigsDownloadStatus = false;
            UbicacionesDownloadStatus = false;

            MaestroDownloadErrorStatus = false;
            ConfigsDownloadErrorStatus = false;
            UbicacionesDownloadErrorStatus = false;

            MaestroProductosStatusMessage = "La descarga del maestro del productos no comenzó.";
            MaestroConfigsStatusMessage = "La descarga de las configuraciones de codigos de barra no comenzó.";
            MaestroUbicacionesStatusMessage = "La descarga de las ubicaciones de articulos no comenzó.";

            IsAllButtonsVisible = false;

            // The downloads run only when CheckSessionState returns false; a true result shows the
            // re-login toast instead.
            if (!await SharedTools.CheckSessionState(db))
            {

                // The first UtilData row supplies the user data passed to every download; without
                // it, only a toast is shown.
                var utildata = db.UtilData.FirstOrDefault();
                if (utildata is not null)
                {
                    IsBusyMaestroProductos = true;
                    await MaestroProductosService.DescargarMaestroProductosAsync(utildata, db);

                    // Success is judged by whether MaestroProductos holds any rows after the call,
                    // not by a value the download returns.
                    if (db.MaestroProductos.Count > 0)
                    {
                        IsBusyMaestroProductos = false;
                        MaestroDownloadStatus = true;
                    }
                    else
                    {
                        IsBusyMaestroProductos = false;
                        MaestroProductosStatusMessage = "No se pudo completar la descarga del maestro de productos.";
                        // MaestroDownloadStatus was reset to false at the start, so this sets the
                        // error flag to true.
                        MaestroDownloadErrorStatus = !MaestroDownloadStatus;
                    }

                    // The configuration download runs whatever the product download's outcome was;
                    // the location download below runs the same way.
                    IsBusyMaestroConfigs = true;
                    await ConfigCodigosBarraService.DescargarConfigsCodigosBarraAsync(utildata, db);
                    // Set after the download finishes; on success the handler replaces it at once
                    // with the completion message.
                    MaestroConfigsStatusMessage = "Procesando y almacenando datos...";

                    if (db.ConfiguracionesCodigosBarra.Count > 0)
                    {
                        IsBusyMaestroConfigs = false;
                        ConfigsDownloadStatus = true;
                    }
                    else
                    {
                        IsBusyMaestroConfigs = false;
                        MaestroConfigsStatusMessage = "No se pudo completar la descarga de las configuraciones de codigos de barra.";
                        ConfigsDownloadErrorStatus = !ConfigsDownloadStatus;
                    }

                    IsBusyMaestroUbicaciones = true;
                    await UbicacionesArticulosService.ObtenerUbicacionesArticulosAsync(utildata, db);
                    MaestroUbicacionesStatusMessage = "Procesando y almacenando datos...";

                    if (db.UbicacionesArticulos.Count > 0)
                    {
                        IsBusyMaestroUbicaciones = false;
                        UbicacionesDownloadStatus = true;
                    }
                    else
                    {
                        IsBusyMaestroUbicaciones = false;
                        // Set to false explicitly so the error flag on the next line becomes true.
                        UbicacionesDownloadStatus = false;
                        MaestroUbicacionesStatusMessage = "No se pudo completar la descarga de las ubicaciones de articulos.";
                        UbicacionesDownloadErrorStatus = !UbicacionesDownloadStatus;
                    }
                }
                else
                {
                    await _toastAlertService.ShowToast("No se encontraron los datos del usuario en la base de datos!", ToastDuration.Long);
                }
            }
            else
            {
                await _toastAlertService.ShowToast("Debe volver a iniciar sesión!", ToastDuration.Long);
            }
        }
        catch (Exception ex)
        {
            MyLogger.logger.Error(MyLogger.BuildMessage($"Se produjo una excepcion al intentar descargar el maestro de productos y/o las configs de codigos de barra:{ex.Message}{ex.InnerException?.Message}"));
        }
        // Outside the try block, so the buttons come back after a success, after a toast and after
        // a logged exception alike.
        IsAllButtonsVisible = true;
    }

    [RelayCommand]
    public void OpenYesNoSesionPopup()
    {
        IsYesNoSesionVisible = true;
    }

    [RelayCommand]
    public async Task GoLogoutSesion()
    {
        try
        {
            // The busy flag hides the session prompt's buttons through the handler until finally
            // clears it.
            IsYesNoSesionBusy = true;
            LogoutSession();
            IsYesNoSesionVisible = false;
            // The InitialPage navigation carries an isLogout value of true.
            var navigationParameter = new Dictionary<string, object>
            {
                { "isLogout", true }
            };
            await _navigationService.GoToAsync("InitialPage", animate: true, navigationParameter);
        }
        catch (Exception ex)
        {
            MyLogger.logger.Error($"Se produjo una excepcion al intentar desloguearse: {ex.Message},{ex.InnerException?.ToString()}");
        }
        finally
        {
            IsYesNoSesionBusy = false;
        }
    }

    [RelayCommand]
    public void GoProductMasterMaterialCancel()
    {
        // Each of these cancel commands only closes its popup and changes no data.
        IsProductMasterPopUpVisible = false;
    }

    [RelayCommand]
    public void GoDownloadCargoCancel()
    {
        IsYesNoVisible = false;
    }

    [RelayCommand]
    public void CancelLogoutSesion()
    {
        IsYesNoSesionVisible = false;
    }

    /// <summary>
    /// Blanks the session fields of the first UtilData row, zeroes the identifiers and sets the
    /// expiration to DateTime.MinValue. It then stores the list back as a new list holding only
    /// that row. Exceptions are logged and not rethrown, so GoLogoutSesion still closes the prompt
    /// and navigates after a failure here.
    /// </summary>
    void LogoutSession()
    {
        try
        {
            var utildata = db.UtilData.FirstOrDefault();
            if (utildata is not null)
            {
                utildata.userId = 0;
                utildata.empresa = string.Empty;
                utildata.token = string.Empty;
                utildata.expiration = DateTime.MinValue;
                utildata.nombreUsuario = string.Empty;
                utildata.apiVersion = string.Empty;
                utildata.clientId = 0;
                utildata.basedatos = string.Empty;
                utildata.depositId = 0;
                db.UtilData = [utildata];
            }
        }
        catch (Exception ex)
        {
            MyLogger.logger.Error(MyLogger.BuildMessage($"Se produjo una excepcion al intentar desloguearse: {ex.Message}, {ex.InnerException?.ToString()}"));
        }
    }
}
