using Microsoft.Maui.Controls;

namespace AlvoTia.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfigPage : ContentPage { }
}
