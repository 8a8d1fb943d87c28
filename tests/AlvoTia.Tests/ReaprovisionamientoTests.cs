/*
 * Drives the replenishment tab through text commands passed to Run: "type" names a field and gives
 * its text, "tap" presses a control and "show" returns the screen. Each test checks three outputs:
 * the screen text a command returns, the posts recorded in ApiState, and the JSON tables the app
 * keeps in its data folder. The abstract base gives every test the same start, which is to log in
 * and then download the master on the tab. It also reads those tables, parsing a file anew on each
 * call, so a check sees what the app had written by then.
 */
using System.Text.Json.Nodes;
using Xunit;

namespace AlvoTia.Tests;

/// <summary>What the replenishment tests share: the way to the tab with the master downloaded, and
/// the app's local store.</summary>
public abstract class ReaprovisionamientoTest : AppTest
{
    /// <summary>Logs in, downloads the master as a user does and opens the "Reaprovicionamiento" tab.</summary>
    protected async Task<string> AbrirReaprovisionamiento()
    {
        // LogIn comes first. The text DescargarMaestro returns is passed back, though no test here
        // uses it.
        await LogIn();
        return await DescargarMaestro("Reaprovicionamiento");
    }

    /// <summary>A list of LocalDb (its JSON file in the app's data folder).</summary>
    protected static JsonArray Tabla(string nombre)
    {
        var file = StoreFile(nombre + ".json");
        // A table the app has not written yet reads as empty instead of throwing, so Assert.Empty
        // passes for a table never created. A file that is not a JSON array makes AsArray throw.
        return File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file)).AsArray() : new JsonArray();
    }

    /// <summary>
    /// Picks the header row of a product and kind: manual rows carry the SerialId "Cargado
    /// manualmente" and scanned rows anything else, so one product can have one row of each.
    /// SingleOrDefault gives null when no row matches and throws when two do, so every lookup also
    /// checks against duplicates.
    /// </summary>
    protected static JsonObject Cabecera(string productId, bool manual = false) =>
        Tabla("CabeceraAprovisiones").OfType<JsonObject>().SingleOrDefault(c =>
            (string)c["ProductId"] == productId && ((string)c["SerialId"] == "Cargado manualmente") == manual);
}

public class ReaprovisionamientoTests : ReaprovisionamientoTest
{
    [Fact]
    public async Task Ubicaciones_SoloLaInicialODesconocida_NoSubeYConservaLosArticulos()
    {
        await AbrirReaprovisionamiento();
        // Only the initial location is given, so the upload below stops at the toast asking for
        // both locations.
        await Run("type UbiInicialEntry A-01-01");
        await Run("type BarCodeEntry 012345678905");

        await Run("tap Aprovisionar");
        var subir = await Run("tap Aceptar");
        // ZZ-99 is not a known location and is refused on the second Aceptar.
        await Run("type UbiFinalEntry ZZ-99");
        var desconocida = await Run("tap Aceptar");

        Assert.Contains("TOAST Debe seleccionar una posicion inicial y final", subir);
        Assert.Contains("TOAST La posicion ingresada no existe!.", desconocida);
        // Neither attempt posts, and the scanned article's header stays in the store.
        Assert.Empty(ApiState.Aprovisionamientos);
        Assert.NotNull(Cabecera("3001"));
    }

    [Fact]
    public async Task Escanear_PlanoPesableYPack_AgregaUnaFilaPorProducto()
    {
        await AbrirReaprovisionamiento();

        // Four scans give three rows. Two of the codes land on product 4521, whose row shows
        // Cantidad 2, and the pack code adds 6 in one scan.
        await Run("type BarCodeEntry 012345678905");
        await Run("type BarCodeEntry 2104521012509");
        await Run("type BarCodeEntry 2104521020008");
        await Run("type BarCodeEntry 17790001000023");
        var show = await Run("show");

        Assert.Contains("CollectionView DataCollection (3 items)", show);
        Assert.Contains("Codigo | 3001 | Descripcion | TALADRO PERCUTOR 650 W | Cantidad | 1 | Peso | 0", show);
        Assert.Contains("Codigo | 4521 | Descripcion | QUESO CREMOSO X KG | Cantidad | 2 | Peso | 3.250", show);
        Assert.Contains("Codigo | 1002 | Descripcion | AGUA MINERAL 500 ML | Cantidad | 6 | Peso | 0", show);
        // Aprovisiones keeps one entry per scan, 4 here, while the grid groups the scans by
        // product.
        Assert.Equal(4, Tabla("Aprovisiones").Count);
    }

    [Fact]
    public async Task Escanear_DesconocidoCortoYLargo_AlertaEsperaYCorta()
    {
        await AbrirReaprovisionamiento();

        // An unknown 12-digit code alerts and the 5-digit one is left in the entry. The 15-digit
        // one is cut to its first 14 characters before it is stored.
        Assert.Contains("ALERT ADVERTENCIA: No se pudo encontrar el codigo de barra", await Run("type BarCodeEntry 099999999999"));
        await Run("type BarCodeEntry 77900");
        Assert.Contains("Entry BarCodeEntry \"77900\"", await Run("show"));
        await Run("type BarCodeEntry 177900010000239");

        Assert.Equal("17790001000023", (string)Cabecera("1002")["SerialId"]);
        // Only the cut code made a header.
        Assert.Single(Tabla("CabeceraAprovisiones"));
    }

    [Fact]
    public async Task Cantidad_CodigoQueSeRepite_PideCantidadYConfirmarLaAgrega()
    {
        await AbrirReaprovisionamiento();

        // This code opens the quantity popup instead of adding at once, and the typed 3 becomes
        // the row's Cantidad.
        await Run("type BarCodeEntry 7790001000019");
        var popup = await Run("show");
        await Run("type CantidadEntry 3");
        await Run("tap Confirmar");
        await Run("type BarCodeEntry 7790001000026");
        // Cancelling the next code's popup closes it and leaves no header for 1002.
        await Run("tap Cancelar");
        var show = await Run("show");

        Assert.Contains("Label \"Agregar Aprovision\"", popup);
        Assert.Contains("Codigo | 1001 | Descripcion | ACEITE GIRASOL 1.5 L | Cantidad | 3", show);
        Assert.DoesNotContain("(popup)", show);
        Assert.Null(Cabecera("1002"));
    }

    [Fact]
    public async Task Repetir_SinRepeticionLoRechaza_ConRepeticionPreguntaYLoSuma()
    {
        await AbrirReaprovisionamiento();
        await Run("type BarCodeEntry 012345678905");
        await Run("type BarCodeEntry 17790001000023");

        // the first one is refused although another scan came between
        Assert.Contains("ALERT ERROR: No se permiten duplicados con ese tipo de serial", await Run("type BarCodeEntry 012345678905"));
        // The pack code may repeat. A second scan asks to update, and confirming adds its 6 to the
        // first 6, making 12.
        await Run("type BarCodeEntry 17790001000023");
        Assert.Contains("Label \"Actualizar Aprovisionamiento\"", await Run("show"));
        await Run("tap Confirmar");

        Assert.Equal(1, (int)Cabecera("3001")["Quantity"]);
        Assert.Equal(12, (int)Cabecera("1002")["Quantity"]);
        // The refused scan leaves no entry, and the rest are kept in scan order.
        Assert.Equal(["012345678905", "17790001000023", "17790001000023"],
            Tabla("Aprovisiones").Select(a => (string)a["SerialId"]));
    }

    [Fact]
    public async Task Manual_CodigoDelMaestroConPeso_AgregaCargadoManualmente()
    {
        // With es-AR the weight is typed with a comma, and the asserts expect 0,5 to be read as
        // 0.5.
        DeviceCulture("es-AR");
        await AbrirReaprovisionamiento();

        await Run("tap add.png");
        await Run("type ProductCodeEntry 9999");
        await Run("type QuantityEntry 2");
        await Run("type WeightEntry 0,5");
        // A code missing from the master keeps the popup open, so only the failing fields are
        // retyped and Quantity stays 2.
        Assert.Contains("TOAST El codigo ingresado no existe en el maestro de productos.", await Run("tap Sí"));
        await Run("type ProductCodeEntry 1001");
        await Run("type WeightEntry ");
        Assert.Contains("TOAST El peso ingresado no es valido.", await Run("tap Sí"));
        await Run("type WeightEntry 0,5");
        await Run("tap Sí");
        var show = await Run("show");

        Assert.DoesNotContain("POPUP AgregarAprovisionManualPopup", show);
        Assert.Contains("Codigo | 1001 | Descripcion | ACEITE GIRASOL 1.5 L | Cantidad | 2 | Peso | 0.5", show);
        Assert.Equal(2, (int)Cabecera("1001", manual: true)["Quantity"]);
        Assert.Equal(0.5m, (decimal)Cabecera("1001", manual: true)["Weight"]);
    }

    [Fact]
    public async Task Manual_YEscaneadoDelMismoProducto_SeSumanCadaUnoEnSuFila()
    {
        await AbrirReaprovisionamiento();
        await Run("tap add.png");
        await Run("type ProductCodeEntry 1001");
        await Run("type QuantityEntry 2");
        await Run("type WeightEntry 1");
        await Run("tap Sí");

        // The first scan is confirmed with no quantity typed, and the second scan needs two
        // confirmations. The scanned header ends at 2, apart from the manual row's 2.
        await Run("type BarCodeEntry 7790001000019");
        await Run("tap Confirmar");
        await Run("type BarCodeEntry 7790001000019");
        await Run("tap Confirmar");
        await Run("tap Confirmar");

        Assert.Equal(2, Tabla("CabeceraAprovisiones").Count);
        Assert.Equal(2, (int)Cabecera("1001", manual: true)["Quantity"]);
        Assert.Equal(2, (int)Cabecera("1001")["Quantity"]);
    }

    [Fact]
    public async Task EliminarTodo_TrasConfirmar_VaciaArticulosYUbicaciones()
    {
        await AbrirReaprovisionamiento();
        await Run("type UbiInicialEntry A-01-01");
        await Run("type UbiFinalEntry B-02-01");
        await Run("type BarCodeEntry 012345678905");

        // No answer to the Si/No alert is typed. The checks expect the delete to have run by the
        // next show, clearing the grid, both location entries and both tables.
        var eliminar = await Run("tap trash.png");
        var show = await Run("show");

        Assert.Contains("ALERT ADVERTENCIA: Esta seguro que desea eliminar todas las aprovisiones? [Si/No]", eliminar);
        Assert.Contains("CollectionView DataCollection (0 items)", show);
        Assert.Contains("Entry UbiInicialEntry \"\"", show);
        Assert.Contains("Entry UbiFinalEntry \"\"", show);
        Assert.Empty(Tabla("Aprovisiones"));
        Assert.Empty(Tabla("CabeceraAprovisiones"));
    }

    [Fact]
    public async Task Subir_ConAmbasUbicaciones_PostaNumerosYArticulosYLimpia()
    {
        await AbrirReaprovisionamiento();
        await Run("type UbiInicialEntry A-01-01");
        await Run("type UbiFinalEntry B-02-01");
        await Run("type BarCodeEntry 2104521012509");
        await Run("type BarCodeEntry 17790001000023");

        await Run("tap Aprovisionar");
        // The first word after type names the field and the rest is its text, so the posted observ
        // is "de prueba".
        await Run("type Observaciones de prueba");
        var subir = await Run("tap Aceptar");

        Assert.Contains("TOAST Se subieron todas las aprovisiones.", subir);
        var aprovision = Assert.Single(ApiState.Aprovisionamientos)["aprovisionamiento"]["aprovision"];
        // Locations are posted as ids, 1 for A-01-01 and 3 for B-02-01, not as the typed codes.
        Assert.Equal(1, (int)aprovision["ubicacionInicial"]);
        Assert.Equal(3, (int)aprovision["ubicacionFinal"]);
        Assert.Equal("de prueba", (string)aprovision["articulos"]["observ"]);
        // There is one detail line per product in scan order, with its quantity.
        Assert.Equal(["4521 x1", "1002 x6"], aprovision["articulos"]["detallelectura"].AsArray()
            .Select(l => $"{l["ProductId"]} x{l["Quantity"]}"));
        Assert.Contains("CollectionView DataCollection (0 items)", await Run("show"));
        Assert.Empty(Tabla("CabeceraAprovisiones"));
    }

    [Fact]
    public async Task Subir_FallaElPost_ConservaLosArticulos()
    {
        await AbrirReaprovisionamiento();
        await Run("type UbiInicialEntry A-01-01");
        await Run("type UbiFinalEntry B-02-01");
        await Run("type BarCodeEntry 012345678905");
        // With ApiState.Tokens cleared the post fails.
        ApiState.Tokens.Clear();

        await Run("tap Aprovisionar");
        var subir = await Run("tap Aceptar");

        Assert.Contains("ALERT ERROR: Se produjo un error al subir las lecturas.", subir);
        Assert.Contains("POPUP SubirAprovisionamientoPopup", await Run("show"));
        Assert.NotNull(Cabecera("3001"));
    }
}
