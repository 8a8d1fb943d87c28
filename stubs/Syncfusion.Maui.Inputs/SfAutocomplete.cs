// Stand-in for Syncfusion.Maui.Inputs' SfAutocomplete (the real library is not served here). It is
// an Entry: typing text that names an item of ItemsSource (by DisplayMemberPath) selects it, and
// Completed picks the first item that matches the text (SuggestionMode); selecting an item shows
// its display text. WatermarkText is shown as the Entry's Placeholder.
using System.Collections;
using Syncfusion.Maui.Core;

namespace Syncfusion.Maui.Inputs
{
    public enum SuggestionMode
    {
        StartsWith,
        Contains,
    }

    public enum TextHighlightMode
    {
        None,
    }

    /// <summary>
    /// Derives from Entry and never opens a suggestion list, whereas Syncfusion's SfAutocomplete
    /// shows a drop-down of matching items while the user types; here Suggestions is used only by
    /// Completed to pick the first match.
    /// </summary>
    public class SfAutocomplete : Entry
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfAutocomplete), null);
        /// <summary>Two-way by default, so a selection reaches the bound property.</summary>
        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfAutocomplete), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SfAutocomplete)b).OnSelectedItemChanged(n));
        public static readonly BindableProperty DisplayMemberPathProperty =
            BindableProperty.Create(nameof(DisplayMemberPath), typeof(string), typeof(SfAutocomplete), string.Empty);
        public static readonly BindableProperty WatermarkTextProperty =
            BindableProperty.Create(nameof(WatermarkText), typeof(string), typeof(SfAutocomplete), string.Empty,
                propertyChanged: (b, o, n) => ((SfAutocomplete)b).Placeholder = (string)n);
        /// <summary>
        /// WatermarkStyle, TextHighlightMode, CornerRadius and TextHorizontalOptions are stored but
        /// nothing in this stub reads them, so they change nothing on screen, unlike Syncfusion's
        /// control, which applies them.
        /// </summary>
        public static readonly BindableProperty WatermarkStyleProperty =
            BindableProperty.Create(nameof(WatermarkStyle), typeof(TextInputLayoutHintStyle), typeof(SfAutocomplete), null);
        public static readonly BindableProperty SuggestionModeProperty =
            BindableProperty.Create(nameof(SuggestionMode), typeof(SuggestionMode), typeof(SfAutocomplete), SuggestionMode.StartsWith);
        public static readonly BindableProperty TextHighlightModeProperty =
            BindableProperty.Create(nameof(TextHighlightMode), typeof(TextHighlightMode), typeof(SfAutocomplete), TextHighlightMode.None);
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(CornerRadius), typeof(SfAutocomplete), default(CornerRadius));
        public static readonly BindableProperty TextHorizontalOptionsProperty =
            BindableProperty.Create(nameof(TextHorizontalOptions), typeof(LayoutOptions), typeof(SfAutocomplete), LayoutOptions.Start);

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public string DisplayMemberPath { get => (string)GetValue(DisplayMemberPathProperty); set => SetValue(DisplayMemberPathProperty, value); }
        public string WatermarkText { get => (string)GetValue(WatermarkTextProperty); set => SetValue(WatermarkTextProperty, value); }
        public TextInputLayoutHintStyle WatermarkStyle { get => (TextInputLayoutHintStyle)GetValue(WatermarkStyleProperty); set => SetValue(WatermarkStyleProperty, value); }
        public SuggestionMode SuggestionMode { get => (SuggestionMode)GetValue(SuggestionModeProperty); set => SetValue(SuggestionModeProperty, value); }
        public TextHighlightMode TextHighlightMode { get => (TextHighlightMode)GetValue(TextHighlightModeProperty); set => SetValue(TextHighlightModeProperty, value); }
        public CornerRadius CornerRadius { get => (CornerRadius)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public LayoutOptions TextHorizontalOptions { get => (LayoutOptions)GetValue(TextHorizontalOptionsProperty); set => SetValue(TextHorizontalOptionsProperty, value); }

        bool syncing;

        public SfAutocomplete()
        {
            TextChanged += (s, e) =>
            {
                if (syncing)
                    return;
                var text = e.NewTextValue ?? string.Empty;
                if (text.Length == 0)
                    Select(null);
                else if (Items().FirstOrDefault(i => string.Equals(DisplayText(i), text, StringComparison.OrdinalIgnoreCase)) is { } exact)
                    Select(exact);
            };
            Completed += (s, e) =>
            {
                var text = Text ?? string.Empty;
                if (text.Length == 0 || (SelectedItem != null && string.Equals(DisplayText(SelectedItem), text, StringComparison.OrdinalIgnoreCase)))
                    return;
                Select(Suggestions(text).FirstOrDefault());
            };
        }

        /// <summary>The items of ItemsSource whose display text matches <paramref name="text"/>
        /// (case-insensitive, by SuggestionMode).</summary>
        public IEnumerable<object> Suggestions(string text) =>
            Items().Where(i => DisplayText(i) is { } d && (SuggestionMode == SuggestionMode.Contains
                ? d.Contains(text ?? string.Empty, StringComparison.OrdinalIgnoreCase)
                : d.StartsWith(text ?? string.Empty, StringComparison.OrdinalIgnoreCase)));

        IEnumerable<object> Items() => ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>();

        void Select(object item)
        {
            if (!Equals(SelectedItem, item))
                SelectedItem = item;
        }

        void OnSelectedItemChanged(object item)
        {
            if (item == null)
                return;
            var display = DisplayText(item);
            if (display == Text)
                return;
            syncing = true;
            try { Text = display; }
            finally { syncing = false; }
        }

        string DisplayText(object item)
        {
            object value = item;
            if (!string.IsNullOrEmpty(DisplayMemberPath))
                foreach (var name in DisplayMemberPath.Split('.'))
                    value = value?.GetType().GetProperty(name)?.GetValue(value);
            return value?.ToString();
        }
    }
}
