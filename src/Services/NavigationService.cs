/*
 * Puts Shell navigation and CommunityToolkit popups behind INavigationService. Every navigation
 * overload and OpenPopupAsync forwards to Shell.Current, so a Shell must be running when they are
 * called. ClosePopupAsync closes the popup itself instead.
 */
using AlvoTia.Interfaces;
using CommunityToolkit.Maui.Extensions;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using System.Threading.Tasks;

namespace AlvoTia.Services
{
    public class NavigationService : INavigationService
    {
        public Task GoToAsync(string uri, IDictionary<string, object> parameters)
        {
            return Shell.Current.GoToAsync(uri, parameters);
        }

        public Task GoToAsync(string uri, bool animate, IDictionary<string, object> parameters)
        {
            return Shell.Current.GoToAsync(uri, animate, parameters);
        }

        public Task GoToAsync(string uri)
        {
            return Shell.Current.GoToAsync(uri);
        }

        public Task GoToAsync(string uri, bool animate)
        {
            return Shell.Current.GoToAsync(uri, animate);
        }

        public Task OpenPopupAsync(Popup popup)
        {
            return Shell.Current.ShowPopupAsync(popup);
        }

        /// <summary>
        /// Closing goes through the popup and not through Shell, so it needs the same instance that
        /// was opened.
        /// </summary>
        public Task ClosePopupAsync(Popup popup)
        {
            return popup.CloseAsync();
        }
    }
}
