/*
 * Builds in code the views for the page's reading list and its two popups; each nested class's
 * LoadDataTemplate returns a new view on each call, so it can serve as a template factory. Reading
 * rows bind four labels to CabeceraLecturaModel properties. The manual-quantity popup gets a label
 * header, a numeric Entry bound to PickStockViewModel.Cantidad whose focus changes go to the
 * page's handlers, and a footer built by the page. The existing-reading popup gets a title, a
 * question and a footer built by the page. The root field links a template to its page; only the
 * quantity content and footer templates read it.
 */
using AlvoTia.Models;
using Microsoft.Maui.Controls.Shapes;

namespace AlvoTia.Pages;

// The item and popup templates that PickStockPage.Layout builds its layout with.
public partial class PickStockPage
{
    /// <summary>
    /// Gives white Lato centred text; with a path, Text is bound to that property of the
    /// BindingContext through the format, so format "Cantidad: {0}" with Quantity 3 shows
    /// "Cantidad: 3", and without a path the fixed text is shown.
    /// </summary>
    static Label TemplateLabel(string text = null, string path = null, string format = null)
    {
        var label = new Label { Text = text, TextColor = Colors.White, FontFamily = "lato", HorizontalOptions = LayoutOptions.Center };
        if (path != null)
            label.SetBinding(Label.TextProperty, path, stringFormat: format);
        return label;
    }

    private sealed class ReadingItemTemplate
    {
        internal PickStockPage root;

        internal object LoadDataTemplate() => new Border
        {
            Stroke = Colors.DarkViolet,
            StrokeShape = new RoundRectangle { CornerRadius = 8 },
            Margin = new Thickness(5),
            Padding = new Thickness(8),
            Content = new VerticalStackLayout
            {
                Children =
                {
                    TemplateLabel(path: nameof(CabeceraLecturaModel.Descri)),
                    TemplateLabel(path: nameof(CabeceraLecturaModel.ProductId), format: "Codigo: {0}"),
                    TemplateLabel(path: nameof(CabeceraLecturaModel.Quantity), format: "Cantidad: {0}"),
                    TemplateLabel(path: nameof(CabeceraLecturaModel.Weight), format: "Peso: {0}"),
                }
            }
        };
    }

    private sealed class ManualQuantityHeaderTemplate
    {
        internal PickStockPage root;

        internal object LoadDataTemplate() => TemplateLabel("Ingrese la cantidad");
    }

    private sealed class ManualQuantityContentTemplate
    {
        internal PickStockPage root;

        internal object LoadDataTemplate()
        {
            var quantityEntry = new Entry { Keyboard = Keyboard.Numeric, StyleId = "QuantityEntry", TextColor = Colors.White };
            quantityEntry.SetBinding(Entry.TextProperty, nameof(PickStockViewModel.Cantidad));
            // The handlers are taken from root on each new entry, so root must be set before
            // LoadDataTemplate runs, or this line throws NullReferenceException.
            quantityEntry.Focused += root.QuantityEntry_Focused;
            quantityEntry.Unfocused += root.QuantityEntry_Unfocused;
            return quantityEntry;
        }
    }

    private sealed class ManualQuantityFooterTemplate
    {
        internal PickStockPage root;

        /// <summary>
        /// Reads root like the content template, so root must be set first here too.
        /// </summary>
        internal object LoadDataTemplate() => root.LoadManualQuantityTemplate();
    }

    private sealed class ExistingReadingHeaderTemplate
    {
        internal PickStockPage root;

        internal object LoadDataTemplate() => TemplateLabel("Lectura existente");
    }

    private sealed class ExistingReadingContentTemplate
    {
        internal PickStockPage root;

        internal object LoadDataTemplate() => TemplateLabel("La lectura ya fue cargada. ¿Desea agregarla de nuevo?");
    }

    private sealed class ExistingReadingFooterTemplate
    {
        internal PickStockPage root;

        internal object LoadDataTemplate() => LoadLecturaExistenteTemplate();
    }
}
