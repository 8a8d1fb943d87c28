/*
 * Popup without logic of its own; its bindings resolve against the given PickStockViewModel.
 */
using CommunityToolkit.Maui.Views;

namespace AlvoTia.Pages.Popups;

public partial class UploadReadingsPopup : Popup // Confirmar subir lecturas
{
    public UploadReadingsPopup(PickStockViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
