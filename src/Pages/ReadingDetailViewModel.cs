/*
 * Shows the readings that belong to a reading header passed in through navigation, and lets the
 * user delete them. Assigning SelectedReading, usually through ApplyQueryAttributes, fires
 * OnPropertyChanged, which loads copies of the matching local-database readings into
 * ReadingDetails. DeleteReadingDetail removes a reading from the database and from the list, and
 * records it. Back then returns to the previous page and passes along every reading recorded as
 * deleted.
 */
using System.Collections.ObjectModel;
using AlvoTia.Models;
using AlvoTia.Interfaces;
using AlvoTia.Utils;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AlvoTia.DataAccess;

namespace AlvoTia.Pages
{
    public partial class ReadingDetailViewModel : ObservableObject, IQueryAttributable
    {
       private readonly INavigationService _navigationService;
       private readonly IToastAlertService _toastAlertService;
       private readonly LocalDb db;
       public ReadingDetailViewModel(LocalDb localDb, INavigationService navigationService, IToastAlertService toastAlertService)
        {
            _navigationService = navigationService;
            _toastAlertService = toastAlertService;
            db = localDb;
            SelectedReading = new CabeceraLecturaModel();
            ReadingDetails= new ObservableCollection<LecturaModel>();
            deletedReadings = new List<LecturaModel>();
            // This subscription comes after the constructor's initial SelectedReading assignment,
            // so the empty header does not trigger a database query.
            this.PropertyChanged += OnPropertyChanged;
        }
        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SelectedReading))
            {
                if (SelectedReading != null)
                {
                    List<LecturaModel> lecturas = [];
                    // The manual-entry marker value splits readings into two groups, and a header
                    // lists only readings of its product from its own group.
                    if (SelectedReading.SerialId != "Cargado manualmente")
                    {
                        lecturas.AddRange(db.Lecturas.Where(x => x.ProductId == SelectedReading.ProductId && x.SerialId != "Cargado manualmente"));
                    }
                    else
                    {
                        lecturas.AddRange(db.Lecturas.Where(x => x.ProductId == SelectedReading.ProductId && x.SerialId == "Cargado manualmente"));
                    }
                    // New copies are appended after any rows already in ReadingDetails. A new
                    // collection is assigned so the bound view receives a property change. Because
                    // the rows are copies, deletion must find database records by Id.
                    ReadingDetails = new ObservableCollection<LecturaModel>(ReadingDetails.Concat(from d in lecturas select new LecturaModel
                    {
                        Id = d.Id,
                        ProductId = d.ProductId,
                        SerialId = d.SerialId,
                        Quantity = d.Quantity,
                        Weight = d.Weight,
                        Descri = d.Descri,
                        CODABR = d.CODABR,
                        CODBAR = d.CODBAR
                    }));
                }
            }
        }
        [ObservableProperty]
        ObservableCollection<LecturaModel> readingDetails;
        [ObservableProperty]
        CabeceraLecturaModel selectedReading;
        readonly List<LecturaModel> deletedReadings;
        public void ApplyQueryAttributes(IDictionary<string, object> query)
        {
            // Only the SelectedReading key is read, and assigning it starts the load. The cast
            // throws if the value has another type.
            if (query.TryGetValue("SelectedReading", out var selectedReading))
            {
                SelectedReading = (CabeceraLecturaModel)selectedReading;
            }
        }
        [RelayCommand]
        public async Task DeleteReadingDetail(LecturaModel reading)
        {
            try
            {               
                // A null reading or an Id missing from the database does nothing, and no toast is
                // shown.
                if (reading != null && db.Lecturas.Any(x => x.Id == reading.Id))
                {
                    LecturaModel readingToRemove = db.Lecturas.FirstOrDefault(x => x.Id == reading.Id);
                    if(db.Lecturas.Remove(readingToRemove))
                    {
                        // This reassigns the property to itself, which runs its setter after the
                        // in-place removal.
                        db.Lecturas = db.Lecturas;
                        // Removes the row item itself, because reading is the object bound to that row.
                        ReadingDetails.Remove(reading);
                        // The copy is recorded so that Back can pass every deleted reading to the
                        // previous page.
                        deletedReadings.Add(reading);
                        await _toastAlertService.ShowToast("Lectura eliminada correctamente.", ToastDuration.Long);
                    }
                    else
                    {
                        await _toastAlertService.ShowToast("Error al intentar eliminar la lectura.", ToastDuration.Long);
                    } 
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, so the user sees no toast in this case.
                MyLogger.logger.Error("Error al intentar eliminar una lectura en los detalles." + ex.Message);
            }
        }
        [RelayCommand]
        public async Task Back()
        {
            try
            {
                Dictionary<string, object> navigationParameter = new()
                {
                    { "deletedReadings", deletedReadings}
                };
                // The ".." route goes back one level, and the previous page receives the list
                // under the key deletedReadings.
                await _navigationService.GoToAsync("..", true, navigationParameter);
            }
            catch(Exception ex)
            {
                MyLogger.logger.Error("Error al intentar volver a la pantalla anterior." + ex.Message);
            }
        }
    }
}
