/*
 * Holds part of the restocking view model: seven async command properties with public setters for
 * views to bind to, and two public hooks, Navigating and AppearingView. The QueryProperty
 * attribute makes Shell navigation copy the "Institution" query value into InstitutionObjectJSON
 * when the page is reached.
 */
using AlvoTia.Classes;
using AlvoTia.Models;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Controls;
using System.ComponentModel;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Newtonsoft.Json.Linq;
using Microsoft.Maui.Networking;
using System.Text.Json;
using Microsoft.Maui.Storage;


namespace AlvoTia.Pages
{
    [QueryProperty(nameof(InstitutionObjectJSON), "Institution")]
    public partial class HoneyReaprovisionamientoPageViewModel : INotifyPropertyChanged
    {
        #region COMMANDS

        public IAsyncRelayCommand AbrirAgregarAprovisionesManualmentePopupCommand { get; set; }

        public IAsyncRelayCommand CancelarAprovisionManualmentePopupCommand { get; set; }

        public IAsyncRelayCommand EliminarAprovisionesCommand { get; set; }

        public IAsyncRelayCommand AbrirSubirAprovisionesPopupCommand { get; set; }

        public IAsyncRelayCommand CancelarSubirAprovisionesCommand { get; set; }
        public IAsyncRelayCommand AbrirAprovisionamientoExistentePopupCommand { get; set; }
        public IAsyncRelayCommand CancelarAprovisionamientoExistenteCommand { get; set; }

        #endregion COMMANDS
        #region PRIVATE FUNCTIONS

        /// <summary>
        /// Both hooks have empty bodies, so calling either one changes no state.
        /// </summary>
        public void Navigating()
        {
        }
        public void AppearingView()
        { 
        }
        #endregion PRIVATE FUNCTIONS
    }
}
