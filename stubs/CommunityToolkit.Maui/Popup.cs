// Stand-in for CommunityToolkit.Maui's Popup and ShowPopupAsync (the real library is not served
// here). A shown popup is listed in Popup.Shown, where the text screen finds it; the task that
// ShowPopupAsync returns completes when CloseAsync is called.
using System.Collections.ObjectModel;

[assembly: Microsoft.Maui.Controls.XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]

namespace CommunityToolkit.Maui.Views
{
    /// <summary>A popup whose Content is what the app's XAML puts inside it.</summary>
    public class Popup : ContentView
    {
        /// <summary>The popups now shown, oldest first (the last one is on top).</summary>
        public static ObservableCollection<Popup> Shown { get; } = new();

        TaskCompletionSource<object> closed;
        Element parentSetByShow;

        internal Task<object> Open(Page page)
        {
            if (closed != null)
                return closed.Task;
            closed = new TaskCompletionSource<object>();
            if (Parent == null && page != null)
            {
                // The popup's own BindingContext (set by its constructor) wins; otherwise it
                // inherits the page's, as a child does.
                parentSetByShow = page;
                Parent = page;
            }
            Shown.Add(this);
            return closed.Task;
        }

        /// <summary>Closes the popup; the ShowPopupAsync task completes with <paramref name="result"/>.
        /// Closing a popup that is not shown does nothing.</summary>
        public Task CloseAsync(object result = null, CancellationToken token = default)
        {
            var tcs = closed;
            if (tcs == null)
                return Task.CompletedTask;
            closed = null;
            Shown.Remove(this);
            if (parentSetByShow != null && ReferenceEquals(Parent, parentSetByShow))
                Parent = null;
            parentSetByShow = null;
            tcs.TrySetResult(result);
            return Task.CompletedTask;
        }
    }
}

namespace CommunityToolkit.Maui.Extensions
{
    using CommunityToolkit.Maui.Views;

    public static class PopupExtensions
    {
        /// <summary>Shows the popup over the page; completes when the popup is closed, with the
        /// result given to CloseAsync.</summary>
        public static Task<object> ShowPopupAsync(this Page page, Popup popup, CancellationToken token = default)
        {
            ArgumentNullException.ThrowIfNull(popup);
            return popup.Open(page);
        }
    }
}
