using Xunit;

namespace AlvoTia.Tests;

/// <summary>The configuration tab (ConfigPage) and its popups.</summary>
public class ConfigTests : AppTest
{
    /// <summary>
    /// These are the three status rows of the download popup after a full download. The
    /// expired-token test checks only the last one, ubicaciones, as its sign that the download ran
    /// to the end.
    /// </summary>
    const string ProductosListo = "La descarga del maestro de productos ha finalizado correctamente.";
    const string ConfigsListo = "La descarga de las configuraciones de codigos de barra ha finalizado correctamente.";
    const string UbicacionesListo = "La descarga de las ubicaciones de articulos ha finalizado correctamente.";

    /// <summary>
    /// The download and session actions need a logged-in session, so every test starts here.
    /// </summary>
    async Task AbrirConfiguracion()
    {
        await LogIn();
        await Run("tab Configuración");
    }

    [Fact]
    public async Task DownloadMaster_ShowsTheThreeStatusRowsAndStoresTheRows_CancelCloses()
    {
        await AbrirConfiguracion();
        await Run("tap Descargar Maestro de Productos");
        // Before Descargar is tapped, each status row reads "no comenzó".
        Assert.Contains("La descarga de las ubicaciones de articulos no comenzó.", await Run("show"));

        await Run("tap Descargar");
        var show = await Run("show");
        Assert.Contains(ProductosListo, show);
        Assert.Contains(ConfigsListo, show);
        Assert.Contains(UbicacionesListo, show);
        // After one download, each of the three local tables is expected to hold four rows.
        Assert.Equal((4, 4, 4), (Db.MaestroProductos.Count, Db.ConfiguracionesCodigosBarra.Count, Db.UbicacionesArticulos.Count));

        await Run("tap Cancelar");
        Assert.DoesNotContain("(popup)", await Run("show"));
    }

    [Fact]
    public async Task DownloadMaster_WithAnExpiredToken_LogsInAgainFirst()
    {
        await AbrirConfiguracion();
        // Expired yesterday at a later time of day than now: the session check must renew it all the same.
        var vencido = DateTime.Today.AddSeconds(-1);
        Db.UtilData.Single().expiration = vencido;
        foreach (var (token, sesion) in ApiState.Tokens) ApiState.Tokens[token] = (sesion.User, vencido);

        await Run("tap Descargar Maestro de Productos");
        await Run("tap Descargar");
        Assert.Contains(UbicacionesListo, await Run("show"));
        // A future expiration shows that a new login stored a fresh session before the download
        // ran.
        Assert.True(Db.UtilData.Single().expiration > DateTime.Now);

        // Expired again, and the password changed on the server: the new login fails, so no download starts.
        Db.UtilData.Single().expiration = vencido;
        ApiState["usuarios"][0]["clave"] = "otra";
        // The download popup is still open from the first download, so Descargar can be tapped
        // again without reopening it.
        Assert.Contains("TOAST Debe volver a iniciar sesión!", await Run("tap Descargar"));
    }

    [Fact]
    public async Task HistorialDePickeos_GoesToHeaderHistorialPage()
    {
        await AbrirConfiguracion();
        await Run("tap Historial de pickeos");
        Assert.Contains("PAGE HeaderHistorialPage", await Run("show"));
    }

    [Fact]
    public async Task CerrarSesion_CancelCloses_AcceptBlanksTheSessionAndGoesToInitialPage()
    {
        await AbrirConfiguracion();
        await Run("tap Cerrar Sesión");
        Assert.Contains("Cerrará Sesión", await Run("show"));
        await Run("tap Cancelar");
        Assert.DoesNotContain("(popup)", await Run("show"));

        await Run("tap Cerrar Sesión");
        await Run("tap Aceptar");
        var show = await Run("show");
        Assert.Contains("PAGE InitialPage", show);
        // After logout the URL is kept, so the URL popup does not come back.
        Assert.DoesNotContain("POPUP AddUrlPopup", show);
        var sesion = Db.UtilData.Single();
        Assert.Equal(("", "", Url), (sesion.token, sesion.empresa, sesion.url));
    }

    [Fact]
    public async Task CambiarDeEmpresa_CancelCloses_AcceptClearsAllLocalDataAndGoesToInitialPage()
    {
        await AbrirConfiguracion();
        await Run("tap Cambiar de Empresa");
        Assert.Contains("¿Ya se posteó?", await Run("show"));
        await Run("tap Cancelar");
        Assert.DoesNotContain("(popup)", await Run("show"));

        await Run("tap Cambiar de Empresa");
        await Run("tap Aceptar");
        var show = await Run("show");
        Assert.Contains("PAGE InitialPage", show);
        // Unlike Cerrar Sesión, the URL popup comes back and the session row is gone altogether.
        Assert.Contains("POPUP AddUrlPopup", show);
        Assert.Empty(Db.UtilData);
    }
}
