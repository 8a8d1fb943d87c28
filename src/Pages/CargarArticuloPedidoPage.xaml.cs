/*
 * Code-behind that sends each text field's change event to the view model's matching command, with
 * no parameter. It turns a delete tap on a serialized-product row into a call that removes that
 * row's item.
 */
namespace AlvoTia.Pages;

public partial class CargarArticuloPedidoPage : ContentPage
{
    readonly CargarArticuloPedidoViewModel vm;

    public CargarArticuloPedidoPage(CargarArticuloPedidoViewModel vm)
    {
        InitializeComponent();
        // The view model is kept in a field as well as set as BindingContext, so the handlers can
        // reach its commands without casting.
        BindingContext = this.vm = vm;
    }

    void OnUbicacionTextChanged(object sender, TextChangedEventArgs e) => vm.UbicacionTextChangedCommand.Execute(null);

    void OnArticuloTextChanged(object sender, TextChangedEventArgs e) => vm.ArticuloTextChangedCommand.Execute(null);

    void OnCantidadTextChanged(object sender, TextChangedEventArgs e) => vm.CantidadTextChangedCommand.Execute(null);

    /// <summary>
    /// The tapped control's BindingContext is the row's item, and the cast needs it to be a
    /// ProductoSerializado; any other item throws InvalidCastException.
    /// </summary>
    void OnEliminarSerializadoClicked(object sender, EventArgs e) => vm.EliminarSerializado((ProductoSerializado)((BindableObject)sender).BindingContext);
}
