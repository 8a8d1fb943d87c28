/*
 * Code-behind for the reading detail page: a row's delete button passes the reading bound to that
 * row to the view model's delete method, and any exception is logged rather than escaping this
 * async void handler.
 */
using AlvoTia.Utils;
using AlvoTia.Models;

namespace AlvoTia.Pages;
public partial class ReadingDetailPage : ContentPage
{

	public ReadingDetailPage(ReadingDetailViewModel vm)
	{
		InitializeComponent();
        BindingContext = vm;
	}
    private async void Button_Clicked(object sender, EventArgs e)
    {
        try
        {
            var reading = (sender as Syncfusion.Maui.Buttons.SfButton)!.BindingContext as LecturaModel;
            await (BindingContext as ReadingDetailViewModel)!.DeleteReadingDetail(reading);
        }
        catch (Exception ex)
        {
            MyLogger.logger.Error("Error al intentar eliminar una lectura en los detalles." + ex.Message);
        }
    }
}
