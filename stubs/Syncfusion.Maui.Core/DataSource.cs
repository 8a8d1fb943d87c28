// Stand-in for Syncfusion.Maui.DataSource (shipped inside Syncfusion.Maui.Core; the real library
// is not served here): the MoveTo extension the view models call.
using System.Collections.ObjectModel;

namespace Syncfusion.Maui.DataSource
{
    /// <summary>Makes the namespace exist: src/Pages/PickStockViewModel.cs has
    /// `using Syncfusion.Maui.DataSource;` but uses nothing from it.</summary>
    public static class NamespaceAnchor { }
}

namespace Syncfusion.Maui.DataSource.Extensions
{
    public static class CollectionExtensions
    {
        /// <summary>Moves the item at <paramref name="oldIndex"/> to <paramref name="newIndex"/>
        /// (one Move change notification).</summary>
        public static void MoveTo<T>(this ObservableCollection<T> collection, int oldIndex, int newIndex)
        {
            ArgumentNullException.ThrowIfNull(collection);
            if (oldIndex != newIndex)
                collection.Move(oldIndex, newIndex);
        }
    }
}
