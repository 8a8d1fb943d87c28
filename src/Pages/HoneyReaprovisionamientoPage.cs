namespace AlvoTia.Pages;

using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;

public partial class HoneyReaprovisionamientoPage : Microsoft.Maui.Controls.ContentPage
{
}
