using System.Globalization;
using AlvoTia.DataAccess;
using Android;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlvoTia.Tests;

/// <summary>
/// Starts the API stand-in on a free loopback port and the app through the Android launcher, on an
/// empty local store, and acts on the screen as a user would.
/// </summary>
public abstract class AppTest : IAsyncLifetime
{
    protected WebApplication Api;
    protected PickingApiState ApiState => Api.Services.GetRequiredService<PickingApiState>();
    protected Screen Screen;
    protected string Url => Api.Urls.First() + "/api";
    protected virtual string Manufacturer => "Google";

    /// <summary>The running app's local store.</summary>
    protected LocalDb Db => Android.Launcher.Application.Services.GetRequiredService<LocalDb>();

    /// <summary>A file of the app's local store (LocalApplicationData).</summary>
    protected static string StoreFile(string name) =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), name);

    /// <summary>The app's local store goes to a fresh folder for this test run.</summary>
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void UseAFreshDataFolder() =>
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("alvotia").FullName);

    public async Task InitializeAsync()
    {
        foreach (var file in Directory.GetFiles(StoreFile(""), "*.json"))
            File.Delete(file);
        Api = PickingApiServer.Build(["--urls", "http://127.0.0.1:0"]);
        await Api.StartAsync();
        Screen = await Android.Launcher.Start(typeof(App).Assembly, Manufacturer, TextWriter.Null);
    }

    public async Task DisposeAsync()
    {
        CultureInfo.DefaultThreadCurrentCulture = null;
        await Api.DisposeAsync();
    }

    /// <summary>The phone's language for the rest of the test, e.g. es-AR (decimal comma).</summary>
    protected static void DeviceCulture(string name) => CultureInfo.DefaultThreadCurrentCulture = new CultureInfo(name);

    protected Task<string> Run(string command) => Screen.Run(command);

    /// <summary>Downloads the master data as a user does (Configuración, the product-master popup's
    /// Descargar) and opens <paramref name="tab"/>.</summary>
    protected async Task<string> DescargarMaestro(string tab)
    {
        await Run("tab Configuración");
        await Run("tap Descargar Maestro de Productos");
        await Run("tap Descargar");
        return await Run($"tab {tab}");
    }

    /// <summary>Enters the API stand-in's URL in the start popup and logs in (as the internal user unless told).</summary>
    protected async Task<string> LogIn(string user = "operario", string pass = "1234", string clientType = "ChkInterno")
    {
        await Run($"type UrlEntry {Url}");
        await Run("tap btnAceptar");
        await Run("type txtAlias ALVO");
        await Run($"type txtUser {user}");
        await Run($"type txtPass {pass}");
        await Run($"tap {clientType}");
        return await Run("tap Ingresar");
    }
}
