using CommunityToolkit.Maui.Views;

namespace AlvoTia.Interfaces
{
    /// <summary>
    /// Wraps page navigation and popup display, so view models can navigate without referring to
    /// pages directly.
    /// </summary>
    public interface INavigationService
    {
        /// <summary>
        /// Switches the current page to the specified view with a given payload
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="parameters"></param>
        Task GoToAsync(string uri, IDictionary<string, object> parameters);
        /// <summary>
        /// Same as the overload above, with control over whether the transition is animated.
        /// </summary>
        Task GoToAsync(string uri, bool animate, IDictionary<string, object> parameters);
        /// <summary>
        /// Switches the current page to the specified view
        /// </summary>
        /// <param name="uri"></param>
        Task GoToAsync(string uri);
        /// <summary>
        /// Same as the overload above, with control over whether the transition is animated.
        /// </summary>
        Task GoToAsync(string uri, bool animate);


        /// <summary>
        /// Shows the given popup. The same instance is what ClosePopupAsync expects to close.
        /// </summary>
        Task OpenPopupAsync(Popup popup);

        Task ClosePopupAsync(Popup popup);
    }
}
