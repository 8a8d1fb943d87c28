/*
 * Drives the restocking flow on a Honeywell device through scripted commands, checking the text
 * each Run call returns and the rows left in the local tables. Every test opens the flow first,
 * and most then call UbicacionYUnArticulo to scan the initial location and one item. Scans are
 * grouped per product into header rows read with Cabecera, while each accepted scan is also kept
 * as its own row in the Aprovisiones table. Later steps depend on earlier ones: the next step, the
 * final location and the upload all need an initial location and an item already in place, so the
 * order of Run calls within a test matters.
 */
using Xunit;

namespace AlvoTia.Tests;

public class HoneyReaprovisionamientoTests : ReaprovisionamientoTest
{
    /// <summary>
    /// Reporting the maker as Honeywell gives the Honey variants of the pages and popups, such as
    /// HoneyAgregarAprovisionManualPopup checked below, driven by scan commands.
    /// </summary>
    protected override string Manufacturer => "Honeywell";

    /// <summary>The initial location A-01-01, then a plain item (3001).</summary>
    async Task UbicacionYUnArticulo()
    {
        await AbrirReaprovisionamiento();
        await Run("scan A-01-01");
        await Run("scan 012345678905");
    }

    [Fact]
    public async Task Escanear_UbicacionInicialYArticulos_AgrupaPorProducto()
    {
        await AbrirReaprovisionamiento();

        // An unknown location is refused with a toast, so the valid scan that follows is still
        // taken as the initial location.
        Assert.Contains("TOAST La posicion ingresada no existe!.", await Run("scan ZZ-99"));
        await Run("scan A-01-01");
        await Run("scan 012345678905");
        await Run("scan 2104521012509");
        await Run("scan 2104521020008");
        // Six scans end as four rows: both codes of product 4521 land on one row with 2 units and
        // weight 3.250, and this single pack scan counts 6 units for 1002.
        await Run("scan 17790001000023");
        await Run("scan 7790001000019");
        // The plain oil code opens a quantity prompt; answering 3 and confirming gives row 1001 a
        // quantity of 3 rather than 1.
        await Run("type CantidadEntry 3");
        await Run("tap Confirmar");
        var show = await Run("show");

        Assert.Contains("Label \"A-01-01\"", show);
        Assert.Contains("CollectionView DataCollection (4 items)", show);
        Assert.Contains("1001 | ACEITE GIRASOL 1.5 L | 3 | 0", show);
        Assert.Contains("4521 | QUESO CREMOSO X KG | 2 | 3.250", show);
        Assert.Contains("1002 | AGUA MINERAL 500 ML | 6 | 0", show);
        Assert.Contains("3001 | TALADRO PERCUTOR 650 W | 1 | 0", show);
    }

    [Fact]
    public async Task Repetir_SinRepeticionLoRechaza_ConRepeticionPreguntaYLoSuma()
    {
        await UbicacionYUnArticulo();
        await Run("scan 17790001000023");

        // A second scan of the same plain serial is refused outright, while a repeated pack scan
        // (next line) asks first.
        Assert.Contains("ALERT ERROR: No se permiten duplicados con ese tipo de serial", await Run("scan 012345678905"));
        await Run("scan 17790001000023");
        Assert.Contains("Label \"Aprovisionamiento existente\"", await Run("show"));
        await Run("tap Agregar");

        // The pack counted 6 and the confirmed repeat added another 6, giving 12.
        Assert.Equal(12, (int)Cabecera("1002")["Quantity"]);
        // Only accepted scans are kept, so the refused repeat is absent and the pack serial
        // appears twice, in scan order.
        Assert.Equal(["012345678905", "17790001000023", "17790001000023"],
            Tabla("Aprovisiones").Select(a => (string)a["SerialId"]));
    }

    [Fact]
    public async Task SiguientePaso_YUbicacionFinal_MuestraLaSubida()
    {
        await UbicacionYUnArticulo();

        await Run("tap Siguiente paso");
        Assert.Contains("Label \"Escanear posicion Final:\"", await Run("show"));
        await Run("scan B-02-01");
        var show = await Run("show");

        Assert.Contains("Label \"B-02-01\"", show);
        Assert.Contains("Label \"Subir aprovisionamientos\"", show);
    }

    [Fact]
    public async Task Manual_ConUbicacionInicial_AgregaCargadoManualmente()
    {
        // With a comma-decimal culture, the "1,25" typed below must be read as 1.25 and not as
        // 125.
        DeviceCulture("es-AR");
        await AbrirReaprovisionamiento();
        // The add button needs an initial location first and only answers with a toast.
        Assert.Contains("TOAST Primero seleccione una posicion inicial.", await Run("tap add.png"));
        await Run("scan A-01-01");

        await Run("tap add.png");
        await Run("type ProductCodeEntry 1001");
        await Run("type QuantityEntry 2");
        await Run("type WeightEntry 1,25");
        await Run("tap Agregar");
        var show = await Run("show");

        Assert.DoesNotContain("POPUP HoneyAgregarAprovisionManualPopup", show);
        Assert.Contains("1001 | ACEITE GIRASOL 1.5 L | 2 | 1.25", show);
        // The manual entry gets its own header, marked manual, separate from any scanned header of
        // the same product.
        Assert.Equal(2, (int)Cabecera("1001", manual: true)["Quantity"]);
        Assert.Equal(1.25m, (decimal)Cabecera("1001", manual: true)["Weight"]);
    }

    [Fact]
    public async Task EliminarTodoYCancelar_VacianLosArticulosYLasUbicaciones()
    {
        await UbicacionYUnArticulo();

        // The alert is answered by accepting, so the headers are already empty before any other
        // step.
        Assert.Contains("ALERT ADVERTENCIA: Esta seguro que desea eliminar todas las aprovisiones?", await Run("tap trash.png"));
        Assert.Empty(Tabla("CabeceraAprovisiones"));
        // A scan after the delete adds an item again, which shows that Cancelar below clears both
        // the items and the initial location.
        await Run("scan 012345678905");
        await Run("tap Cancelar");
        var show = await Run("show");

        Assert.DoesNotContain("A-01-01", show);
        Assert.Empty(Tabla("CabeceraAprovisiones"));
        Assert.Empty(Tabla("Aprovisiones"));
    }

    [Fact]
    public async Task Subir_PostaYLimpia()
    {
        await UbicacionYUnArticulo();
        await Run("tap Siguiente paso");
        await Run("scan B-02-01");

        // Types "de prueba" into the Observaciones entry before accepting the upload.
        await Run("type Observaciones de prueba");
        var subir = await Run("tap Aceptar");

        Assert.Contains("TOAST Se subieron todas las aprovisiones.", subir);
        // Exactly one upload reaches the server, carrying the locations as numbers rather than as
        // the scanned labels.
        var aprovision = Assert.Single(ApiState.Aprovisionamientos)["aprovisionamiento"]["aprovision"];
        Assert.Equal(1, (int)aprovision["ubicacionInicial"]);
        Assert.Equal(3, (int)aprovision["ubicacionFinal"]);
        Assert.Equal("3001", (string)aprovision["articulos"]["detallelectura"][0]["ProductId"]);
        Assert.Empty(Tabla("CabeceraAprovisiones"));
        Assert.DoesNotContain("A-01-01", await Run("show"));
    }

    [Fact]
    public async Task Subir_FallaElPost_ConservaLosArticulosYUbicaciones()
    {
        await UbicacionYUnArticulo();
        await Run("tap Siguiente paso");
        await Run("scan B-02-01");
        // With no tokens left on the server, the session is no longer accepted and the upload
        // fails.
        ApiState.Tokens.Clear();

        var subir = await Run("tap Aceptar");
        var show = await Run("show");

        Assert.Contains("ALERT ERROR: Se produjo un error al subir las lecturas.", subir);
        Assert.Contains("3001 | TALADRO PERCUTOR 650 W | 1 | 0", show);
        Assert.Contains("Label \"B-02-01\"", show);
        Assert.NotNull(Cabecera("3001"));
    }
}
