/*
 * Runs the configuration screen's actions against the shared AppDataBaseContext and
 * LocalRepository. It downloads the product master and replaces the local product, machine, mold
 * and material tables. It saves the server's cargo list only while the local Cargo table is empty.
 * It also offers two logouts: one clears the session and configuration tables, the other also
 * deletes every operational table. Observable flags such as IsYesNoVisible and IsAllButtonsVisible
 * are the only channel back to the view, deciding which popup and which buttons show.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AlvoTia.Core;
using AlvoTia.Core.Constants;
using AlvoTia.Data.Specific;
using AlvoTia.Models;
using AlvoTia.Pages;
using CommunityToolkit.Maui.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Maui.Controls;
using System.Text.Json;

namespace AlvoTia.Pages
{
    public partial class ConfigPageViewModel : BaseViewModel
    {
        private readonly IProductMasterService _productMasterService;
        private readonly IStorageManager _storageManager;
        private readonly ICargoRequestWarehouseService _cargoRequestWarehouseService;

        /// <summary>
        /// The product master service and storage manager must not be null or construction throws
        /// ArgumentNullException; the cargo service is stored as given.
        /// </summary>
        public ConfigPageViewModel(
            IProductMasterService productMasterService,
            IStorageManager storageManager,
            ICargoRequestWarehouseService cargoRequestWarehouseService)
        {
            _productMasterService = productMasterService ?? throw new ArgumentNullException(nameof(productMasterService));
            _storageManager = storageManager ?? throw new ArgumentNullException(nameof(storageManager));
            _cargoRequestWarehouseService = cargoRequestWarehouseService;
        }

        #region Variables

        /// <summary>
        /// Default button captions shown until something assigns the properties.
        /// </summary>
        private string dwlMasterProduct = "Descargar MMFF";

        public string DwlMasterProduct
        {
            get => dwlMasterProduct;
            set => SetProperty(ref dwlMasterProduct, value);
        }
        private string dwlCargo = "Descargar Cargas";

        public string DwlCargo
        {
            get => dwlCargo;
            set => SetProperty(ref dwlCargo, value);
        }

        /// <summary>
        /// Copied from LocalRepository.CurrentEmpresa once, when the view model is built, so a
        /// later change to the repository value does not reach this property unless it is set
        /// again.
        /// </summary>
        private string changeBusiness = LocalRepository.CurrentEmpresa;
        public string ChangeBusiness
        {
            get => changeBusiness;
            set => SetProperty(ref changeBusiness, value);
        }

        /// <summary>
        /// Controls the product-master confirmation popup: opened by OpenDownloadProductMasterPopup
        /// and closed only after a download that stored data.
        /// </summary>
        private bool isProductMasterPopUpVisible;
        public bool IsProductMasterPopUpVisible { get => isProductMasterPopUpVisible; set => SetProperty(ref isProductMasterPopUpVisible, value); }

        /// <summary>
        /// The toolkit generates the IsInitialLoadingState property and its change notification
        /// from this field; the fields below get generated properties the same way.
        /// </summary>
        [ObservableProperty]
        public bool isInitialLoadingState;

        /// <summary>
        /// Shared by two prompts: the warning raised when work orders exist, and the one raised
        /// when the local cargo count differs from the server's.
        /// </summary>
        [ObservableProperty]
        bool isYesNoVisible;
        
        [ObservableProperty]
        bool isAllButtonsVisible;

        [ObservableProperty]
        bool isYesNoSesionVisible;
        
        [ObservableProperty]
        bool isAllSesionButtonsVisible;

        #endregion

        #region Command

        /// <summary>
        /// With no work orders stored, the product-master popup opens; otherwise the yes/no prompt
        /// shows with all its buttons instead.
        /// </summary>
        [RelayCommand]
        public async void OpenDownloadProductMasterPopup()
        {
            if (!await AppDataBaseContext.Instance.HasAnyWorkOrder())
            {
                IsProductMasterPopUpVisible = true;
            }
            else
            {
                IsYesNoVisible = true;
                IsAllButtonsVisible = true;
            }
        }

        [RelayCommand]
        public async Task GoDownloadProductMaster()
        {
            // The service result is checked in order: null, then a server message, then an empty
            // mold list, and each of these alerts and returns before any local table is touched.
            var getInfo = await _productMasterService.GetProductMasterMaterialFromAPI(LocalRepository.CompanyId);

            if (getInfo == null)
            {
                await Shell.Current.DisplayAlert("Error", "No se obtuvo información de Product Master", "Cerrar");
                return;
            }

            if (getInfo.Message != null)
            {
                // Only this exact message text triggers a forced logout through the generated
                // LogoutCommand; any other message is just shown.
                if (getInfo.Message == "No se encontro la configuración para la descarga de información Product Master - UOM")
                {
                    await Shell.Current.DisplayAlert("Error", "Configuración no encontrada.\n\nEs requerido volver a iniciar sesión.", "Aceptar");
                    LogoutCommand.Execute(null);
                    return;
                }

                await Shell.Current.DisplayAlert("Error", getInfo.Message, "Cerrar");
                return;
            }

            // An empty ProductMoldes list stops here, so the existing local product master stays
            // untouched.
            if (getInfo.ProductMoldes.Count() <= 0)
            {
                await Shell.Current.DisplayAlert("Error", "No se obtuvo información de Product Master", "Cerrar");
                return;
            }

            // Each table is cleared right before its insert, so new rows never mix with rows from
            // an earlier download.
            await AppDataBaseContext.Instance.ClearProductMaster();
            await AppDataBaseContext.Instance.InsertProductMasterAsync(getInfo);
            await AppDataBaseContext.Instance.ClearMachine();
            await AppDataBaseContext.Instance.InsertProductMachineAsync(getInfo);
            await AppDataBaseContext.Instance.ClearMold();
            await AppDataBaseContext.Instance.InsertProductMoldAsync(getInfo);
            await AppDataBaseContext.Instance.ClearMaterial();
            await AppDataBaseContext.Instance.InsertProductMaterialAsync(getInfo);
            // Vibrates for 500 milliseconds to signal the end of a successful download.
            Vibration.Vibrate(500);

            await Shell.Current.DisplayAlert(
                "Operación realizada con éxito",
                $"Descarga Product Master \n" +
                $"Inserción Producto Master \n" +
                $"Inserción Moldes \n" +
                $"Inserción Máquinas \n" +
                $"Inserción Materiales",
                "Cerrar");

            // Reached only on success; every error path above returns with the popup still open.
            IsProductMasterPopUpVisible = false;
        }

        [RelayCommand]
        public async Task DownloadCargoList()
        {
            // The answer's count is compared with the local Cargo row count. For example, 3 local
            // rows against 5 from the server shows the yes/no prompt and saves nothing. 5 against
            // 5 saves nothing and hides the buttons. 0 local rows saves all 5.
            var answer = await _cargoRequestWarehouseService.GetFromAPI(LocalRepository.ServerAddress, LocalRepository.CurrentEmpresa, LocalRepository.Id);
            int localItems = (await AppDataBaseContext.Instance.Cargo.ToListAsync()).Count;
            if (localItems != answer.Count() && localItems > 0)
            {
                IsYesNoVisible = true;
                IsAllButtonsVisible = false;
                return;
            }
            else if (localItems > 0)
            {
                // The local rows already match the server list, so nothing is saved again.
                IsAllButtonsVisible = false;
                return;
            }
            else
            {
                IsAllButtonsVisible = true;
            }

            try
            {
                // Only reached when the local table was empty; a failure while saving shows its
                // message in an alert.
                await SaveCargoRequestWarehouse(answer);
            }
            catch (Exception ex)
            {
                await Shell.Current.DisplayAlert("Error", ex.Message, "Cerrar");
            }
        }


        [RelayCommand]
        public async Task GoToHistoryPage()
        {
            await Shell.Current.GoToAsync("///HistoryOperatorPage");
        }

        [RelayCommand]
        public async void Logout()
        {
            // Waits 200 milliseconds, then navigates to the login page as an absolute route, which
            // replaces the current navigation stack.
            await Task.Delay(200);
            await Shell.Current.GoToAsync($"///{nameof(LoginPage)}");
        }

        [RelayCommand]
        public void GoLogoutCancel()
        {
            IsYesNoVisible = false;
        }

        /// <summary>
        /// Runs the full wipe in DeleteData, which also removes operational tables.
        /// </summary>
        [RelayCommand]
        public async Task GoLogout()
        {
            await DeleteData();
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

                var result = await _storageManager.GetItemAsync<UserAuth>(nameof(UserAuth));

                if (result is null)
                {
                    return;
                }

                result.CurrentPage = string.Empty;
                result.Modal = string.Empty;

                await LocalRepository.UpdateUserAuthAsync(result);

                await AppDataBaseContext.Instance.DeleteTable<CompanyConfig>();
                await AppDataBaseContext.Instance.DeleteTable<Resolution>();
                await AppDataBaseContext.Instance.DeleteTable<DefaultConfig>();
                await AppDataBaseContext.Instance.DeleteTable<ShowVolume>();
                await AppDataBaseContext.Instance.DeleteTable<LoginConfig>();
                await AppDataBaseContext.Instance.DeleteTable<UserAuth>();

                await Shell.Current.GoToAsync("///LoginPage");
            }
            catch (Exception ex)
            {
                await Shell.Current.DisplayAlert("Error", ex.Message, "Cerrar");
            }
        }


        [RelayCommand]
        public void InitMainPageMethod()
        {
            // The LoadData task is discarded, so the command returns at once while the loading
            // flag changes in the background.
            _ = LoadData();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sets the loading flag and then, in finally, sets it false six times with five 50
        /// millisecond pauses between them, about 250 milliseconds in all; the flag always ends
        /// false.
        /// </summary>
        public async Task LoadData()
        {
            try
            {
                IsInitialLoadingState = true;

            }
            catch (TaskCanceledException e)
            {
            }
            catch (UnauthorizedAccessException e)
            {
            }
            catch (NotImplementedException e)
            {
            }
            catch (Exception ex)
            {
            }
            finally
            {
                IsInitialLoadingState = false;
                await Task.Delay(50);
                IsInitialLoadingState = false;
                await Task.Delay(50);
                IsInitialLoadingState = false;
                await Task.Delay(50);
                IsInitialLoadingState = false;
                await Task.Delay(50);
                IsInitialLoadingState = false;
                await Task.Delay(50);
                IsInitialLoadingState = false;

            }
        }

        /// <summary>
        /// Every downloaded item is marked with status "A" before the whole list is added and
        /// written in a single SaveChangesAsync call.
        /// </summary>
        private async Task SaveCargoRequestWarehouse(IList<CargoRequestWarehouseModel> answer)
        {
            foreach (var item in answer)
            {
                item.Status = "A";
            }
            await AppDataBaseContext.Instance.Cargo.AddRangeAsync(answer);
            await AppDataBaseContext.Instance.SaveChangesAsync();
        }

        /// <summary>
        /// Navigates to the login page before deleting anything, so the wipe runs after the page
        /// has changed. If no UserAuth is stored, it returns after that navigation with no data
        /// deleted.
        /// </summary>
        private async Task DeleteData()
        {
            try
            {

                IsYesNoVisible = false;

                await Shell.Current.GoToAsync("///LoginPage");

                var result = await _storageManager.GetItemAsync<UserAuth>(nameof(UserAuth));

                if (result is null)
                {
                    return;
                }

                result.CurrentPage = string.Empty;
                result.Modal = string.Empty;
                await LocalRepository.UpdateUserAuthAsync(result);

                // ExecuteDeleteAsync sends a bulk delete straight to the database without loading
                // the rows into the context.
                await AppDataBaseContext.Instance.OperationsRecord.ExecuteDeleteAsync();
                await AppDataBaseContext.Instance.HistoryOperationRecord.ExecuteDeleteAsync();
                await AppDataBaseContext.Instance.WorkOrder.ExecuteDeleteAsync();
                await AppDataBaseContext.Instance.Cargo.ExecuteDeleteAsync();
                await AppDataBaseContext.Instance.CargoFilterProduct.ExecuteDeleteAsync();
                await AppDataBaseContext.Instance.DetallePedido.ExecuteDeleteAsync();
                await AppDataBaseContext.Instance.DetalleProduct.ExecuteDeleteAsync();
                await AppDataBaseContext.Instance.UnidadM.ExecuteDeleteAsync();


                // The same configuration and authentication tables that GoLogoutSesion removes are
                // deleted after the operational ones.
                await AppDataBaseContext.Instance.DeleteTable<DefaultConfig>();
                await AppDataBaseContext.Instance.DeleteTable<ShowVolume>();
                await AppDataBaseContext.Instance.DeleteTable<CompanyConfig>();
                await AppDataBaseContext.Instance.DeleteTable<Resolution>();
                await AppDataBaseContext.Instance.DeleteTable<LoginConfig>();
                await AppDataBaseContext.Instance.DeleteTable<UserAuth>();

                // The vibration only happens if every delete above succeeded; any exception skips
                // it and shows its message instead.
                Vibration.Vibrate(500);

            }
            catch (Exception ex)
            {
                await Shell.Current.DisplayAlert("Error", ex.Message, "Cerrar");
            }
        }

        #endregion
    }
}
