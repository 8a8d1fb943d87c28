/*
 * Loads the stored history headers into a list sorted newest first. When a header is selected, it
 * navigates to the readings history page and passes that header under the "selectedHeader" key.
 * After each navigation the selection is reset to null, so the same row can be picked again.
 */
using AlvoTia.DataAccess;
using AlvoTia.Interfaces;
using AlvoTia.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text.Json;

namespace AlvoTia.Pages;
public partial class CabeceraHistorialViewModel : ObservableObject
{
    [ObservableProperty]
    CabeceraHistorialModel selectedHeader;

    [ObservableProperty]
    ObservableCollection<CabeceraHistorialModel> cabecera;

    private readonly INavigationService _navigationService;
    private readonly LocalDb db;

    public CabeceraHistorialViewModel(INavigationService navigationService, LocalDb localDb)
    {
        _navigationService = navigationService;
        db = localDb;
        Init();
        // The handler is subscribed after Init, so only later property changes reach it.
        PropertyChanged += CabeceraHistorialViewModel_PropertyChanged;
    }

    private async void CabeceraHistorialViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {        
        if (e.PropertyName == nameof(SelectedHeader))
        {
            if (SelectedHeader != null)
            {
                Dictionary<string, object> navigationParameters = new Dictionary<string, object>
                {
                    { "selectedHeader", SelectedHeader }
                };
                await _navigationService.GoToAsync(nameof(ReadingsHistoryPage), true, navigationParameters);
            }
            // Clearing the selection raises PropertyChanged once more; the handler then sees null
            // and does nothing.
            SelectedHeader = null;
        }
    }

    internal void Init()
    {
        Cabecera = new ObservableCollection<CabeceraHistorialModel>();

        if (db.CabeceraHistorial.Count > 0)
        {
            // Each stored row is copied into a new model, and Cabecera is replaced rather than
            // filled, so bound views receive a new collection.
            Cabecera = new(Cabecera.Concat(db.CabeceraHistorial.ToList().Select(d => new CabeceraHistorialModel
            {
                Date = d.Date,
                State = d.State,
                TotalWeight = d.TotalWeight,
                TotalQuantity = d.TotalQuantity,
                Id = d.Id
            }).OrderByDescending(x => x.Date)));
        }
    }
}
