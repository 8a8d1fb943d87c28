using Xunit;

namespace AlvoTia.Tests;

/// <summary>Stock picking on a Honeywell device (HoneyPickStockPage), scans from the scanner stand-in.</summary>
public class HoneyPickStockTests : PickStockTest
{
    /// <summary>
    /// The launcher receives this value at start, so the app comes up as on a Honeywell device.
    /// </summary>
    protected override string Manufacturer => "Honeywell";

    [Fact]
    public async Task Scans_AddReadingsPerProduct_AlertTheUnknownCode_AndAskForTheMasterFirst()
    {
        await LogIn();
        await Run("tab Stock");
        // Before the master download, a scan only gives a toast and adds nothing.
        Assert.Contains("TOAST Primero descargue el maestro", await Run("scan 012345678905"));

        await DescargarMaestro("Stock");
        await Run("scan 012345678905");
        await Run("scan 2104521012509");
        await Run("scan 17790001000023");
        // The unknown code raises an alert and adds no row, since the list stays at three items.
        Assert.Contains("ALERT ERROR: No se pudo procesar el codigo de barra", await Run("scan 012345678912"));

        var show = await Run("show");
        Assert.Contains("CollectionView DataCollection (3 items)", show);
        // One scan of this pack gives 6, the quantity that its detail row shows further down.
        Assert.Contains("6x | Ref: AGUA MINERAL 500 ML | Cod: 1002", show);
        Assert.Contains("1x | Ref: QUESO CREMOSO X KG | Cod: 4521", show);
        Assert.Contains("1x | Ref: TALADRO PERCUTOR 650 W | Cod: 3001", show);
    }

    [Fact]
    public async Task RepeatingCode_AsksTheQuantity_AcceptAddsIt_CancelCloses()
    {
        await OpenStockWithMasterData();
        await Run("scan 7790001000019");
        // This code opens the quantity popup at its first scan, with txtUd prefilled to 1.
        Assert.Contains("Entry txtUd \"1\"", await Run("show"));
        await Run("type txtUd 3");
        await Run("tap Agregar");
        await Run("scan 012345678905");

        await Run("scan 7790001000019");
        // The second quantity popup is cancelled, so the oil stays at 3.
        await Run("tap Cancelar");

        var show = await Run("show");
        Assert.DoesNotContain("popupAddQuantity", show);
        Assert.Contains("3x | Ref: ACEITE GIRASOL 1.5 L | Cod: 1001", show);
        Assert.Contains("1x | Ref: TALADRO PERCUTOR 650 W | Cod: 3001", show);
    }

    [Fact]
    public async Task RepeatedSerial_IsRefusedWithoutRepeats_ElseAgregarAddsItAgainWithItsSerial()
    {
        await OpenStockWithMasterData();
        await Run("scan 012345678905");
        // A second scan of the same serial is refused outright.
        Assert.Contains("ALERT ERROR: No se permiten duplicados", await Run("scan 012345678905"));

        await Run("scan 17790001000023");
        await Run("scan 17790001000023");
        // This pack code instead asks whether to add the repeated reading again.
        Assert.Contains("SfPopup popupExisteLectura", await Run("show"));
        await Run("tap Agregar");
        // After Agregar there are two packs of 6, which gives 12.
        Assert.Contains("12x | Ref: AGUA MINERAL 500 ML", await Run("show"));

        await Run("select DataCollection 0");
        var detalle = await Run("show");
        // n matches split the text into n+1 parts, so this counts two detail rows carrying that
        // serial.
        Assert.Equal(2, detalle.Split("| 17790001000023 | 1002 | 6").Length - 1);
    }

    [Fact]
    public async Task ManualReading_DetailDelete_Excel_AndDeleteAll()
    {
        await OpenStockWithMasterData();
        await Run("scan 012345678905");
        await Run("tap AddReadings");
        await Run("type ProductCodeEntry 1002");
        await Run("type QuantityEntry 2");
        await Run("tap btnYes");
        // From here the culture is es-AR, with a decimal comma; the weight typed as "1.5" is still
        // expected to be stored as 1.5.
        DeviceCulture("es-AR");
        await Run("tap AddReadings");
        await Run("type ProductCodeEntry 1001");
        await Run("type QuantityEntry 4");
        await Run("type WeightEntry 1.5");
        await Run("tap btnYes");
        Assert.Contains("4x | Ref: ACEITE GIRASOL 1.5 L", await Run("show"));
        Assert.Equal(1.5m, Db.CabeceraLecturas.Last().Weight);

        // Row 0 is expected to be the oil reading, and the checks after back show it is gone.
        await Run("select DataCollection 0");
        Assert.Contains("TOAST Lectura eliminada", await Run("tap Eliminar"));
        await Run("back");
        var show = await Run("show");
        Assert.DoesNotContain("ACEITE", show);
        Assert.Contains("TALADRO", show);

        // a scanned pack (no weight) holding all its row's quantity, after the manual row of 1002
        await Run("scan 17790001000023");
        // Row 2 is the pack just scanned; deleting it leaves the two units from the manual row of
        // 1002.
        await Run("select DataCollection 2");
        Assert.Contains("| 17790001000023 | 1002 | 6 | <Eliminar>", await Run("show"));
        await Run("tap Eliminar");
        await Run("back");
        show = await Run("show");
        Assert.Contains("DataCollection (2 items)", show);
        Assert.Contains("2x | Ref: AGUA MINERAL 500 ML", show);

        // The export gives a SHARE line, and the trash icon then deletes all readings.
        Assert.Contains("SHARE ", await Run("tap ExcelExport"));
        Assert.Contains("TOAST Se eliminaron todas las lecturas", await Run("tap trash.png"));
        Assert.Contains("DataCollection (0 items)", await Run("show"));
    }

    [Fact]
    public async Task Upload_PostsWithTheObservation_ClearsAndAppendsToTheHistory()
    {
        await OpenStockWithMasterData();
        await Run("scan 2104521012509");
        await Run("tap UploadReadings");
        await Run("type Observaciones primera");
        Assert.Contains("TOAST Se subieron todas las lecturas", await Run("tap btnYes"));
        await Run("scan 012345678905");
        await Run("tap UploadReadings");
        await Run("tap btnYes");

        Assert.Equal(2, ApiState.Lecturas.Count);
        Assert.StartsWith("primera", (string)ApiState.Lecturas[0]["lecturas"]["observ"]);
        Assert.Contains("DataCollection (0 items)", await Run("show"));
        await Run("tab Configuración");
        await Run("tap Historial de pickeos");
        Assert.Contains("HeaderCollection (2 items)", await Run("show"));
    }

    [Fact]
    public async Task ComingBackToTheTab_ShowsTheReadingsReloadedFromTheHistory()
    {
        await OpenStockWithMasterData();
        await Run("scan 2104521012509");
        await Run("tap UploadReadings");
        await Run("tap btnYes");
        await Run("tab Configuración");
        await Run("tap Historial de pickeos");
        await Run("select HeaderCollection 0");
        // UploadReadings on the history's readings page puts that upload back, and the Stock tab
        // shows it on return.
        await Run("tap UploadReadings");

        await Run("tab Stock");
        Assert.Contains("1x | Ref: QUESO CREMOSO X KG", await Run("show"));
    }
}
