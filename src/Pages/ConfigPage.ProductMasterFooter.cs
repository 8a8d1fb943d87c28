/*
 * Builds in code a footer holding one centered violet "Descargar" button, whose command and
 * visibility come from bindings on the page's view model.
 */
namespace AlvoTia.Pages;

public partial class ConfigPage : ContentPage
{
    #region Datatemplates methods
    // LOADERS

	
	private object LoadDataTemplate(){
		var stack = new HorizontalStackLayout{
			Spacing = 20,
			HorizontalOptions = LayoutOptions.CenterAndExpand,
		};
		var button = new Syncfusion.Maui.Buttons.SfButton{
			FontSize = Microsoft.Maui.Controls.Device.GetNamedSize(NamedSize.Body, typeof(Syncfusion.Maui.Buttons.SfButton)),
			Text = "Descargar",
			CornerRadius = new CornerRadius(8),
			VerticalOptions= LayoutOptions.Center,
			HorizontalOptions = LayoutOptions.Center,
			Background = Brush.DarkViolet,
			TextColor = Colors.White,            
			FontFamily = "Lato",
			Stroke = Brush.Transparent,
		};
        // The path is resolved against the inherited BindingContext when the template is applied,
        // so a context that isn't a ConfigPageViewModel leaves the button without a command.
        button.SetBinding(Syncfusion.Maui.Buttons.SfButton.CommandProperty, nameof(ConfigPageViewModel.DownloadMasterProductAndBarcodesConfigsCommand));
        // Hiding the button leaves the empty stack in place.
        button.SetBinding(VisualElement.IsVisibleProperty, nameof(ConfigPageViewModel.IsButtonsVisible));
        
		stack.Children.Add(button);
		return stack;
	}
    #endregion

}
