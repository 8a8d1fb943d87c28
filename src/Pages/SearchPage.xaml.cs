/*
 * Search page whose injected view model is also its binding context. It blocks hardware back
 * navigation, clears the view model's loading flag when the page is left, and can check entry
 * texts for JSON.
 */
using AlvoTia.Entidades.Almacenes;
using AlvoTia.Entidades.Productos;
using AlvoTia.Models;
using AlvoTia.Pages;
using AlvoTia.Services;
using Microsoft.Maui.Controls;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;

namespace AlvoTia.Pages;

public partial class SearchPage : ContentPage
{
    private SearchViewModel vm;
    private AppDatabaseService databaseService;
    private ApiService apiServices;

    public SearchPage(SearchViewModel vm,
        AppDatabaseService databaseService,
        ApiService apiServices)
	{
		InitializeComponent();
        BindingContext = vm;
        this.vm = vm;
        this.databaseService = databaseService;
        this.apiServices = apiServices;
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // The flag is cleared on leave so the loading indicator does not stay set after the page
        // goes away.
        if (vm != null)
        {
            vm.IsLoadingVisibility = false;
        }
    }

    protected override bool OnBackButtonPressed()
    {
        // Returning true marks the back press as handled, so the platform back button does not pop
        // this page.
        return true;
    }

    /// <summary>
    /// Stops at the first entry whose Text parses as JSON; an empty list yields false.
    /// </summary>
    private static bool EntriesContainJsonObjects(List<EntityMap> entries)
    {
        foreach (var entry in entries)
        {
            if (IsJsonObject(entry.Text))
            {
                return true;
            }
        }
        return false;
    }

    private static bool IsJsonObject(string value)
    {
        // Null or empty text is rejected before Parse, which would throw on it.
        if (string.IsNullOrEmpty(value))
            return false;

        try
        {
            // Any valid JSON text counts here; the parsed document is disposed at once because
            // only success matters.
            using var obj = JsonDocument.Parse(value);
            return true;
        }
        catch
        {
            // Every exception thrown while parsing is treated as not JSON.
            return false;
        }
    }

}
