/*
 * Popup with no logic of its own; its bindings resolve against the passed view model.
 */
using CommunityToolkit.Maui.Views;

namespace AlvoTia.Pages.Popups;

public partial class SubirAprovisionamientoPopup : Popup //Confirmar subir aprovisionamiento
{
	public SubirAprovisionamientoPopup(ReaprovisionamientoPageViewModel vm)
	{
		InitializeComponent();
		BindingContext = vm;
	}
}
