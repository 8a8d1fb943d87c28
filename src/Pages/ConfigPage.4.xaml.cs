using AlvoTia.Services;
using CommunityToolkit.Mvvm.Input;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Handlers;
using Syncfusion.Maui.Buttons;
#if ANDROID
using Syncfusion.Maui.Core.Platform;
#endif

namespace AlvoTia.Pages;

public partial class ConfigPage : ContentPage
{
    private DataTemplate CreateLogoutButtonTemplate()
    {
        return new DataTemplate(() =>
        {
            var logoutButton = new SfButton
            {
                Text = "Cerrar Sesión",
                FontFamily = "lato",
                Background = Brush.DarkViolet,
                Stroke = Brush.Transparent,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            logoutButton.SetBinding(SfButton.CommandProperty, nameof(ConfigPageViewModel.GoLogoutCommand));
            logoutButton.SetBinding(VisualElement.IsVisibleProperty, nameof(ConfigPageViewModel.IsAllButtonsVisible));
            logoutButton.FontSize = Device.GetNamedSize(NamedSize.Body, typeof(SfButton));
            return logoutButton;
        });
    }
}
