/*
 * Shows the reading headers stored for one upload date and can push that upload's detailed
 * readings back into the current readings tray. Shell navigation delivers the header through
 * ApplyQueryAttributes, and assigning it fires the PropertyChanged handler. That handler loads the
 * matching headers and then clears SelectedHeader. RecargarLecturas depends on this list, because
 * the date it filters by comes from the list's first entry.
 */
using AlvoTia.DataAccess;
using AlvoTia.Interfaces;
using AlvoTia.Models;
using AlvoTia.Services;
using AlvoTia.Utils;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace AlvoTia.Pages;

public partial class CabeceraLecturasHistorialViewModel : ObservableObject, IQueryAttributable
{
    [ObservableProperty]
    HistorialCabeceraLecturasModel selectedCabeceraLecturas;

    [ObservableProperty]
    CabeceraHistorialModel selectedHeader;

    [ObservableProperty]
    ObservableCollection<HistorialCabeceraLecturasModel> cabeceraLecturas;

    private readonly IToastAlertService _toastAlertService;
    private readonly LocalDb db;

    public CabeceraLecturasHistorialViewModel(LocalDb localDb, IToastAlertService toastAlertService)
    {
        db = localDb;
        _toastAlertService = toastAlertService;
        // Init runs before the handler is attached, so its placeholder header triggers no loading.
        Init();
        PropertyChanged += CabeceraLecturasHistorialViewModel_PropertyChanged;
    }

    private void CabeceraLecturasHistorialViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {        
        if (e.PropertyName == nameof(SelectedHeader))
        {
            // Rows match only when their fechaSubido exactly equals the header's Date. If the
            // store is empty, the list keeps its previous content.
            if (SelectedHeader != null && db.CabeceraLecturasHistorial.Count > 0)
            {
                // Emptying the old instance first also clears any view still holding it before the
                // new collection replaces it.
                CabeceraLecturas.Clear();
                CabeceraLecturas = new ObservableCollection<HistorialCabeceraLecturasModel>(db.CabeceraLecturasHistorial.Where(x => x.fechaSubido == SelectedHeader.Date).ToList());
            }
            SelectedHeader = null;
        }
    }

    internal void Init()
    {
        SelectedHeader = new CabeceraHistorialModel();
        CabeceraLecturas = new ObservableCollection<HistorialCabeceraLecturasModel>();
    }

    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        if (query.TryGetValue("selectedHeader", out object header))
        {
            // This assignment is what triggers the load in the PropertyChanged handler.
            SelectedHeader = (CabeceraHistorialModel)header;
        }

    }

    [RelayCommand]
    async Task RecargarLecturas()
    {
        try
        {
            #region Recargar lecturas
            // If the user cancels the dialog, nothing is reloaded and no toast is shown.
            if (await Shell.Current.DisplayAlert("Advertencia!", "Desea volver a subir estas lecturas? se recargaran las mismas en la bandeja de lecturas.", "Aceptar", "Cancelar"))
            {

                if (db.DetalleLecturasHistorial.Count > 0)
                {
                    // The upload date comes from the first loaded header. If CabeceraLecturas is
                    // empty, First throws, and the catch below turns that into the error toast and
                    // a log entry.
                    var lecturasRecuperadas = db.DetalleLecturasHistorial.Where(x => x.fechaSubida == CabeceraLecturas.First().fechaSubido).ToList();

                    foreach (HistorialDetalleLecturasModel lectura in lecturasRecuperadas)
                    {
                        if(lectura != null)
                        {
                            var lecturaDetalle = new CabeceraLecturaModel
                            {
                                CODABR = lectura.CODABR,
                                CODBAR = lectura.CODBAR,
                                Descri = lectura.Descri,
                                ProductId = lectura.ProductId,
                                Quantity = lectura.Quantity,
                                SerialId = lectura.SerialId,
                                Weight = lectura.Weight
                            };

                            var recargar = DatabaseService.AgregarOActualizarLecturas(db, lecturaDetalle);
                            
                            // A null result stops the loop. Readings already added stay, the rest
                            // are skipped, and the db's CabeceraLecturas and Lecturas references
                            // are cleared.
                            if (recargar == null)
                            {
                                await _toastAlertService.ShowToast("Error al actualizar la cabecera de lecturas", ToastDuration.Long);
                                db.CabeceraLecturas = null;
                                db.Lecturas = null;
                                return;
                            }

                        }
                    }

                    // Shown once for the whole batch, after every reading was reloaded.
                    await _toastAlertService.ShowToast("Lecturas recargadas correctamente", ToastDuration.Long);
                }
                else
                {
                    await _toastAlertService.ShowToast("No hay lecturas para recargar", ToastDuration.Long);
                }
            }
            #endregion

        }
        catch (Exception e)
        {
            await _toastAlertService.ShowToast("Error al recargar las lecturas", ToastDuration.Long);
            // The log text joins the exception message and any inner exception message directly
            // after the prefix, with no separators.
            MyLogger.logger.Error("Se produjo una excepcion al intentar recargar las lecturas" + e.Message + e.InnerException?.Message);
        }
    }
}
