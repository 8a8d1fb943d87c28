/*
 * Code-behind for a content page built from its XAML markup.
 */
using AlvoTia.Models;

namespace AlvoTia.Pages;
public partial class HistoryDetailPage : ContentPage
{
	public HistoryDetailPage()
	{
		// Must run first so the XAML-declared controls exist.
		InitializeComponent();
	}
}
