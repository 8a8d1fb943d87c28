/*
 * Fills SharedTools' help list first, then shows that shared list in HelpCollection; reversing the
 * two steps would bind the list before it is loaded.
 */
using AlvoTia.Utils;

namespace AlvoTia.Pages.CentroAyuda;

public partial class HelpCenterPage : ContentPage
{
    public HelpCenterPage()
    {
        InitializeComponent();
        SharedTools.LoadHelpCenter();
        HelpCollection.ItemsSource = SharedTools.HelpSolutionsList;
    }
}
