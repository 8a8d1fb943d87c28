/*
 * View model behind the main page, exposing the business, user, app version, API version and
 * database as upper-cased labels. The constructor subscribes to its own property changes and
 * starts InitializeAsync without awaiting it. That method either loads the labels through Init or
 * navigates to InitialPage, depending on SharedTools.CheckSessionState. A Relogued value passed as
 * a navigation query reloads the labels through the property-changed handler. SetMyloggerInfo
 * copies app, user and device details into MyLogger's static fields, and it needs Init to have
 * found a UtilData row first.
 */
using Android.Content;
using AlvoTia.DataAccess;
using AlvoTia.Interfaces;
using AlvoTia.Models;
using AlvoTia.Utils;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Networking;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace AlvoTia.Pages
{
    public partial class MainPageViewModel : ObservableObject, IQueryAttributable
    {
        private readonly LocalDb db;
        private readonly INavigationService _navigationService;
        [ObservableProperty]
        private string business;
        [ObservableProperty]
        private string user;
        [ObservableProperty]
        private string appVersion;
        [ObservableProperty]
        private string apiVersion;
        [ObservableProperty]
        private string dataBase;
        [ObservableProperty]
        private bool relogued;
        private UtilDataModel utilData;

        public MainPageViewModel(INavigationService navigationService, LocalDb localDb)
        {

            try
            {
                db = localDb;
                _navigationService = navigationService;
                // Subscribing here, before any query can arrive, lets ApplyQueryAttributes setting
                // Relogued trigger the reload.
                this.PropertyChanged += MainPageViewModel_PropertyChanged;
                // The task is discarded, so the constructor returns before the labels are set.
                // Exceptions inside it never reach this catch; InitializeAsync handles its own.
                _ = InitializeAsync();
            }
            catch (Exception ex)
            {
                MyLogger.logger.Error(ex, MyLogger.BuildMessage("Se produjo una excepcion al intentar inicializar el vm de mainpage." + ex.Message + "-" + ex.InnerException?.Message));
            }

        }

        private async Task InitializeAsync()
        {
            try
            {
                // A false result loads the labels in place. A true result hands control to
                // InitialPage, with true passed to GoToAsync.
                if (!await SharedTools.CheckSessionState(db))
                {
                    Init();
                }
                else
                    await _navigationService.GoToAsync(nameof(AlvoTia.Pages.InitialPage), true);
            }
            catch (Exception)
            {
                    // The caught exception is not passed to the logger, so only this fixed message
                    // is recorded.
                    MyLogger.logger.Error(MyLogger.BuildMessage("Se produjo una excepcion al intentar inicializar la pagina mainpage." ));
                }
            
        }

        private void MainPageViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Relogued))
            {
                // The flag is put back after the labels are loaded, so the next login that passes
                // it again changes it and reloads them.
                if (Relogued)
                {
                    Init();
                    Relogued = false;
                }
            }
        }

        internal void Init()
        {
            // Only the first UtilData row is read. When the table is empty, the labels keep their
            // previous values and only an error is logged.
            utilData = db.UtilData.FirstOrDefault();
            if (utilData != null)
            {
                var context = Android.App.Application.Context;
                var pInfo = context.PackageManager.GetPackageInfo(context.PackageName, 0);
                // The version comes from the Android package info rather than from UtilData, so it
                // is available regardless of the stored row.
                AppVersion = pInfo.VersionName.ToUpper();
                Business = utilData.empresa.ToUpper();
                User = utilData.nombreUsuario.ToUpper();
                ApiVersion = utilData.apiVersion.ToUpper();
                DataBase = utilData.basedatos.ToUpper();
            }
            else
            {
                MyLogger.logger.Error(MyLogger.BuildMessage("No se pudo cargar la informacion del usuario logueado"));
            }
        }
        internal void SetMyloggerInfo()
        {
            var context = Android.App.Application.Context;
            var pInfo = context.PackageManager.GetPackageInfo(context.PackageName, 0);
            MyLogger.Version = pInfo.VersionName.ToUpper();

            // Depends on Init having found a row, because utilData is null until then.
            MyLogger.UsuarioActivo = utilData.nombreUsuario;
            MyLogger.Modelo = DeviceInfo.Model;
            MyLogger.Dispositivo = DeviceInfo.Manufacturer;
            MyLogger.Nombre = DeviceInfo.Name;
            MyLogger.VersionAndroid = DeviceInfo.VersionString;
            MyLogger.Plataforma = DeviceInfo.Platform.ToString();
            // ChargeLevel is a fraction, so a level of 0.5 is written as "50%".
            MyLogger.NivelBateria = (Battery.ChargeLevel * 100.0).ToString() + "%";
            // True whenever WiFi is among the current profiles, even if cellular or others are
            // also present.
            MyLogger.TieneWifi = Connectivity.Current.ConnectionProfiles.Contains(ConnectionProfile.WiFi);
        }

        /// <summary>
        /// Only the Relogued key is read and other keys are ignored. The value is cast directly, so
        /// anything other than a boxed bool throws InvalidCastException.
        /// </summary>
        public void ApplyQueryAttributes(IDictionary<string, object> query)
        {
            if (query.TryGetValue(nameof(Relogued), out var relogued))
            {
                Relogued = (bool)relogued;
            }
        }

       

        public void OnAppearing(object sender, EventArgs e)
        {
        }
    }
}
