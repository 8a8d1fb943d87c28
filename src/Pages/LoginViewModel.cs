/*
 * Drives a login screen that first collects an API URL through a popup and then signs in either a
 * client or an internal user. The constructor resets all bindable state and opens the URL popup.
 * AddUrl tests the entered URL and stores it as the single row of the local UtilData table. Login
 * later fills that row with the session data returned by the login service, so a stored row must
 * exist before Login runs. A PropertyChanged handler keeps derived state in step: button
 * visibility follows the busy flags, the client and internal choices exclude each other, and a
 * logout navigation closes the popup.
 */
using AlvoTia.DataAccess;
using System.Threading.Tasks;
using AlvoTia.Utils;
using AlvoTia.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AlvoTia.Models;
using AlvoTia.Pages.Popups;
using System.Linq;
using AlvoTia.Interfaces;
using System.Collections.Generic;
using CommunityToolkit.Maui.Core;
using Microsoft.Maui.Controls;

namespace AlvoTia.Pages;

public partial class LoginViewModel : ObservableObject, IQueryAttributable {
    #region Variables
    readonly LoginService _loginService;
    private readonly INavigationService _navigationService;
    private readonly IToastAlertService _toastAlertService;
    private readonly LocalDb db;
    /// <summary>
    /// Single model instance that AddUrl writes the tested URL into and saves as the table's only
    /// row.
    /// </summary>
    readonly UtilDataModel result = new();
    /// <summary>
    /// Kept so the popup instance opened in Init is the same one that AddUrl or the logout path
    /// later closes.
    /// </summary>
    AddUrlPopup addUrlPopup;

    /// <summary>
    /// Each field generates a bindable property. The handler below compares against the generated
    /// names, such as "IsBusy", so renaming a field means updating those strings too.
    /// </summary>
    [ObservableProperty] string aliasValue;
    [ObservableProperty] string userValue;
    [ObservableProperty] string passValue;
    [ObservableProperty] bool isLoginBusy;
    [ObservableProperty] bool isBtnLoginVisible;
    [ObservableProperty] bool esCliente;
    [ObservableProperty] bool esInterno;
    [ObservableProperty] string userHint;
    [ObservableProperty] bool fromCloseSession;
    [ObservableProperty] string url;
    [ObservableProperty] bool isBusy;
    [ObservableProperty] bool isBtnAddVisible;
    #endregion

    #region Constructor & PropChanged
    public LoginViewModel(LocalDb localDb, LoginService loginService, INavigationService navigationService, IToastAlertService toastAlertService)
    {
        try
        {
            db = localDb;
            _navigationService = navigationService;
            _toastAlertService = toastAlertService;
            _loginService = loginService;
            // Init runs before the handler is attached, so its assignments trigger none of the
            // derived updates. That is why Init sets each visibility flag itself.
            Init();
            PropertyChanged += LoginViewModel_PropertyChanged;
        }
        catch (System.Exception ex)
        {
            MyLogger.logger.Error(ex, MyLogger.BuildMessage("Se produjo una excepcion en LoginViewModel-Constructor(): " + ex.Message + ". " + ex.InnerException?.Message));
        }
    }

    /// <summary>
    /// This is an async void event handler, so whoever raised the change does not wait for the
    /// popup close.
    /// </summary>
    private async void LoginViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
        if( e.PropertyName == "IsBusy" )
        {
            IsBtnAddVisible = !IsBusy;
        }

        if( e.PropertyName == "IsLoginBusy" ) {
            IsBtnLoginVisible = !IsLoginBusy;
        }

        // Selecting client clears internal. The resulting EsInterno change reaches the next check
        // with EsInterno false, so the two branches do not bounce back and forth. Example: with
        // EsInterno true, the user picks client; the hint becomes "Mail" and EsInterno becomes
        // false.
        if( e.PropertyName == "EsCliente" && EsCliente == true)
        {
            UserHint = "Mail";
            EsInterno = false;
        }

        if (e.PropertyName == "EsInterno" && EsInterno == true)
        {
            UserHint = "Usuario";
            EsCliente = false;
        }

        // Only a change to true closes the popup. Generated properties raise the event only when
        // the value differs, so a later logout while FromCloseSession is already true does not
        // fire this again.
        if( e.PropertyName == "FromCloseSession" && FromCloseSession == true )
        {
            await _navigationService.ClosePopupAsync(addUrlPopup);
        }
    }
    #endregion

    #region Métodos
    internal void Init()
    {
        try
        {
            EsCliente = false;
            EsInterno = false;
            AliasValue = "";
            UserValue = "";
            PassValue = "";
            IsBusy = false;
            IsBtnAddVisible = true;
            IsLoginBusy = false;
            IsBtnLoginVisible = true;
            UserHint = "Usuario";
            addUrlPopup = new AddUrlPopup(this);
            // Init does not wait for the popup to appear. A failure inside the returned task is
            // not caught by the surrounding try.
            _ = _navigationService.OpenPopupAsync(addUrlPopup);
        }
        catch (System.Exception ex)
        {
            MyLogger.logger.Error(MyLogger.BuildMessage("Se produjo una excepcion en LoginViewModel-Init()" + ex.Message));
        }
    }
    #endregion

    #region OnClick Buttons
    [RelayCommand]
    async Task TryLogin(){
        try
        {
            //Muestro el loading.
            IsLoginBusy = true;

            //Intento el login con los valores que ingreso el personal
            var loggedIn = await Login();

            // On success the page navigates back one level with "Relogued" set to true. A false
            // result is only logged, because Login has already shown the user the reason in an
            // alert.
            if (loggedIn == true)
            {
                MyLogger.logger.Information(MyLogger.BuildMessage("Se ha iniciado sesión correctamente en LoginService."));

                //Mando a la pagina de inicio
                Dictionary<string, object> navigationParameter = new() { { "Relogued", true } };
                await _navigationService.GoToAsync("..", true, navigationParameter);
            }
            else
            {
                MyLogger.logger.Error(MyLogger.BuildMessage("La respuesta de la api fue nula en loginService."));
            }
        }
        catch (System.Exception ex)
        {
            MyLogger.logger.Error(MyLogger.BuildMessage("Se produjo una excepcion en LoginViewModel-TryLoginCommand(): " + ex.Message + ex.InnerException?.Message));
        }

        // Reached after success, after failure and after a caught exception, so the login button
        // always becomes visible again.
        IsLoginBusy = false;
    }
    
    /// <summary>
    /// Checks the inputs in order: all three fields filled, a user type chosen, then a user format
    /// that matches the type. It shows an alert and returns false on the first failure; otherwise
    /// it calls the login service and saves the session. Example: with client selected and user
    /// "abc", the '@' check fails and the service is never called.
    /// </summary>
    internal async Task<bool> Login()
    {
        try
        {
            //Controlo que los datos no estén vacíos.
            if (!string.IsNullOrEmpty(AliasValue) && !string.IsNullOrEmpty(UserValue) && !string.IsNullOrEmpty(PassValue))
            {
                if( !EsInterno && !EsCliente )
                {
                    await Shell.Current.DisplayAlert("Error", "Debe seleccionar si es cliente o interno!!", "ok");
                    return false;
                }
                // Clients sign in with a mail and internal users with a name, so the '@' check
                // runs in opposite directions.
                if( EsCliente == true && !UserValue.Contains('@') )
                {
                    await Shell.Current.DisplayAlert("Error", "Debe ingresar un mail válido!!", "ok");
                    return false;
                }
                if( EsInterno == true && UserValue.Contains('@') )
                {
                    await Shell.Current.DisplayAlert("Error", "Debe ingresar su nombre de usuario no un mail!!", "ok");
                    return false;
                }
                
                //Guardo la info que me devolvio el login.
                var response = await _loginService.LoginBusiness(UserValue, PassValue, AliasValue, EsCliente ? 1 : EsInterno ? 0 : 2);

                // A null response, or one without a token, is treated as a wrong alias, user or
                // password.
                if (response != null && response.token != null)
                {
                    //Guardo en la database los datos para no tener que inicar de nuevo la sesión.
                    UtilDataModel dataModel = db.UtilData.FirstOrDefault();
                    dataModel.businessId = response.businessId;
                    dataModel.token = response.token;
                    dataModel.expiration = response.expiration;
                    dataModel.userId = response.userId;
                    dataModel.clientId = response.clientId;
                    dataModel.depositId=response.depositId;
                    dataModel.apiVersion = response.apiVersion;
                    dataModel.empresa=response.empresa;
                    dataModel.nombreUsuario=UserValue;
                    dataModel.basedatos=response.basedatos;
                    dataModel.alias=AliasValue; 
                    dataModel.user=UserValue;
                    dataModel.password=PassValue;
                    // Uses the same mapping as the service call: client is 1 and internal is 0.
                    // The checks above ensure one of the two flags is set.
                    dataModel.userType = EsCliente ? 1 : EsInterno ? 0 : 2;
                    // Assigning a new one-element collection is how the updated row is written
                    // back to the table.
                    db.UtilData = new(1) { dataModel };
                    return true;
                }
                else
                {
                    //Si response es null significa que el usuario ingreso mal el alias, el usuario o la pass por lo tanto le pongo ese aviso.
                    MyLogger.logger.Information("El usuario {user} ingreso sus datos incorrectamente.", UserValue);
                    await Shell.Current.DisplayAlert("Error", "Datos incorrectos!!", "ok");
                    return false;
                }
            }
            else
            {
                //Aviso al usuario que debe poner todos sus datos.
                await Shell.Current.DisplayAlert("Error", "Debe escribir sus datos para ingresar!!", "ok");
                return false;
            }
        }
        catch (System.Exception ex)
        {
            MyLogger.logger.Error(MyLogger.BuildMessage("Se produjo una excepcion en LoginViewModel-Login(): " + ex.Message + ex.InnerException?.Message));
        }

        // Reached only after an exception has been logged.
        return false;
    }

    /// <summary>
    /// Tests the trimmed URL before saving it. Only a passing test clears the table, stores the URL
    /// and closes the popup. A failed test or empty input shows a toast and leaves the popup open.
    /// </summary>
    [RelayCommand]
    async Task AddUrl(){
        try
        {
            IsBusy = true;

            if (!string.IsNullOrEmpty(Url))
            {
                var res = await UrlService.TestUrlAsync(Url.Trim());
                
                if (res == true)
                {
                    //Borro lo que haya en la tabla
                    if (db.UtilData.Count > 0)
                    {
                        // Clearing first makes the new URL the only row, which drops any earlier
                        // session data stored with the old one.
                        db.UtilData = null;
                    }

                    //Guardo la url en la database.
                    result.url = Url.Trim();
                    db.UtilData = new(1) { result };

                    MyLogger.logger.Information("Url ingresada correctamente.");
                    await _navigationService.ClosePopupAsync(addUrlPopup);
                    await _toastAlertService.ShowToast("Url ingresada correctamente.", ToastDuration.Long);
                }
                else
                {
                    await _toastAlertService.ShowToast("La Url ingresada no es válida.", ToastDuration.Long);
                    MyLogger.logger.Information("Fallo al intentar probar la url ingresada.");
                }
            }
            else
            {
                //Aviso a la persona que debe ingresar algo.
                await _toastAlertService.ShowToast("Debe ingresar la url donde esta alojada la API!", ToastDuration.Long);
            }

        }
        catch (System.Exception ex)
        {
            MyLogger.logger.Error("Se produjo una excepcion en LoginviewModel-AddUrlCommand(): " + ex.Message);
        }

        // Reset after the try, so the add button reappears even when an exception was caught.
        IsBusy = false;
    }

    /// <summary>
    /// Shell passes navigation query values here. An "isLogout" entry is read as a bool and sets
    /// FromCloseSession, which closes the URL popup through the handler when true.
    /// </summary>
    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        if( query.TryGetValue("isLogout", out object value) )
        {
            FromCloseSession = (bool)value;
        }
    }
    #endregion
}
