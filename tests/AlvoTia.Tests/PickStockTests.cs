/*
 * Covers the Stock tab: scanning codes into readings grouped per product, the quantity and repeat
 * prompts, manual readings, the reading detail page, deleting everything, the Excel export and the
 * upload. PickStockTest provides the setup: OpenStockWithMasterData logs in and downloads the
 * master that scanning needs, and ScanAndUpload scans, uploads and answers the observation popup.
 * Results are checked in the shown text, in Db, in the JSON store files read through Store, and in
 * what the fake server records in ApiState.Lecturas.
 */
using OfficeOpenXml;
using Xunit;

namespace AlvoTia.Tests;

/// <summary>Logs in, downloads the master data and opens the Stock tab (PickStockPage on a standard device,
/// HoneyPickStockPage on a Honeywell one).</summary>
public abstract class PickStockTest : AppTest
{
    /// <summary>
    /// Returns the raw JSON text of a store file; tests count how often a fragment appears by
    /// splitting on it and subtracting one from the number of pieces.
    /// </summary>
    protected static string Store(string file) => File.ReadAllText(StoreFile(file));

    protected async Task OpenStockWithMasterData()
    {
        await LogIn();
        await DescargarMaestro("Stock");
    }

    /// <summary>Scans the codes (none asking for a quantity) and uploads them with the observation.</summary>
    protected async Task<string> ScanAndUpload(string observ, params string[] codes)
    {
        // Codes that open a quantity or repeat prompt would leave that popup waiting here, which
        // is why only codes that ask nothing are allowed.
        foreach (var code in codes) await Run($"type BarCodeEntry {code}");
        await Run("tap UploadReadings");
        await Run($"type Observaciones {observ}");
        return await Run("tap btnAceptar");
    }
}

public class PickStockTests : PickStockTest
{
    [Fact]
    public async Task Scan_WithoutMaster_AsksForIt_ThenAddsReadingsGroupedPerProduct()
    {
        await LogIn();
        await Run("tab Stock");
        // Scanning before the master is downloaded only shows a toast asking for it.
        Assert.Contains("TOAST Primero descargue el maestro", await Run("type BarCodeEntry 012345678905"));

        await DescargarMaestro("Stock");
        await Run("type BarCodeEntry 2104521012509");
        // A second weighable code of product 4521 joins that product's row instead of opening a
        // new one.
        await Run("type BarCodeEntry 2104521020001");
        await Run("type BarCodeEntry 17790001000023");
        await Run("type BarCodeEntry 012345678905");
        // An unknown code raises an alert and adds nothing, which leaves three rows.
        Assert.Contains("ALERT ERROR: No se pudo procesar el codigo de barra", await Run("type BarCodeEntry 099999999999"));

        var show = await Run("show");
        Assert.Contains("(3 items)", show);
        Assert.Contains("TALADRO PERCUTOR 650 W | Codigo: 3001 | Cantidad: 1", show);
        Assert.Contains("QUESO CREMOSO X KG | Codigo: 4521 | Cantidad: 2 | Peso: 3.250", show);
        Assert.Contains("AGUA MINERAL 500 ML | Codigo: 1002 | Cantidad: 6", show);
        // a pack's units are not its weight
        Assert.Null(Db.CabeceraLecturas.Single(c => c.ProductId == "1002").Weight);
    }

    [Fact]
    public async Task PackCodes_AnotherPackCodeOfTheSameProduct_CountsToo()
    {
        await OpenStockWithMasterData();
        await Run("type BarCodeEntry 17790001000023");
        // The first pack counts 6 and this other pack code of 1002 adds 12, giving one row of 18.
        await Run("type BarCodeEntry 27790001000020");

        Assert.Contains("AGUA MINERAL 500 ML | Codigo: 1002 | Cantidad: 18", await Run("show"));
    }

    [Fact]
    public async Task WeighableCode_OnACommaDecimalDevice_ReadsTheSameWeight()
    {
        // Under a comma-decimal culture the weight in the code must still come out as 1.25.
        DeviceCulture("es-AR");
        await OpenStockWithMasterData();
        await Run("type BarCodeEntry 2104521012509");

        Assert.Equal(1.25m, Db.CabeceraLecturas.Single().Weight);
    }

    [Fact]
    public async Task Quantity_RepeatableCode_AsksForIt_AgregarAddsIt_CancelarCloses()
    {
        await OpenStockWithMasterData();

        // This code asks for a quantity, and the entered 3 becomes the row's quantity.
        await Run("type BarCodeEntry 7790001000019");
        Assert.Contains("Entry QuantityEntry", await Run("show"));
        await Run("type QuantityEntry 3");
        await Run("tap Agregar");
        await Run("type BarCodeEntry 7790001000019");
        // Cancelar closes the prompt without adding anything, so the oil row stays at 3.
        await Run("tap Cancelar");
        await Run("type BarCodeEntry 012345678905");

        var show = await Run("show");
        Assert.DoesNotContain("QuantityEntry", show);
        Assert.Contains("ACEITE GIRASOL 1.5 L | Codigo: 1001 | Cantidad: 3", show);
        // the quantity typed for the first code does not count for the next one
        Assert.Contains("TALADRO PERCUTOR 650 W | Codigo: 3001 | Cantidad: 1", show);
    }

    [Fact]
    public async Task Repeat_RefusedWithoutRepeats_ElseConfirmedAndStoredWithItsSerial()
    {
        await OpenStockWithMasterData();
        await Run("type BarCodeEntry 012345678905");
        // A repeated plain serial is refused, while a repeated pack (below) shows the "Lectura
        // existente" prompt.
        Assert.Contains("ALERT ERROR: No se permiten duplicados", await Run("type BarCodeEntry 012345678905"));

        await Run("type BarCodeEntry 17790001000023");
        await Run("type BarCodeEntry 17790001000023");
        Assert.Contains("Lectura existente", await Run("show"));
        // The confirmed repeat adds a second 6 for 12 in total; the third scan is cancelled and is
        // not stored.
        await Run("tap Agregar");
        await Run("type BarCodeEntry 17790001000023");
        await Run("tap Cancelar");

        var show = await Run("show");
        Assert.DoesNotContain("Lectura existente", show);
        Assert.Contains("AGUA MINERAL 500 ML | Codigo: 1002 | Cantidad: 12", show);
        Assert.Equal(2, Store("Lecturas.json").Split("\"SerialId\":\"17790001000023\"").Length - 1);
    }

    [Fact]
    public async Task ManualReading_AddsACargadoManualmenteHeader_RefusesUnknownCodeAndZeroWeight()
    {
        await OpenStockWithMasterData();
        await Run("type BarCodeEntry 2104521012509");
        // The culture changes after the first scan, so that reading's weight was parsed before the
        // change; both rows are then shown with a comma.
        DeviceCulture("es-AR");
        await Run("tap AddReadings");
        await Run("type ProductCodeEntry 4521");
        // With the weight still empty, the weight check fails before the code is looked up.
        Assert.Contains("TOAST El peso ingresado no es valido", await Run("tap btnYes"));
        await Run("type ProductCodeEntry 9999");
        await Run("type QuantityEntry 2");
        await Run("type WeightEntry 1,5");
        // With a valid weight, an unknown product code is refused.
        Assert.Contains("TOAST El codigo ingresado no existe", await Run("tap btnYes"));
        await Run("type ProductCodeEntry 4521");
        await Run("type WeightEntry 0");
        // A zero weight is refused just as an empty one is.
        Assert.Contains("TOAST El peso ingresado no es valido", await Run("tap btnYes"));
        await Run("type WeightEntry 1,5");
        await Run("tap btnYes");

        var show = await Run("show");
        Assert.DoesNotContain("AddManualReadingPopup", show);
        Assert.Contains("QUESO CREMOSO X KG | Codigo: 4521 | Cantidad: 2 | Peso: 1,5", show);
        Assert.Contains("QUESO CREMOSO X KG | Codigo: 4521 | Cantidad: 1 | Peso: 1,250", show);
        Assert.Contains("\"SerialId\":\"Cargado manualmente\"", Store("CabeceraLecturas.json"));
        // The manual header is the second one, stored with the weight 1.5 typed under the comma
        // culture.
        Assert.Equal(1.5m, Db.CabeceraLecturas[1].Weight);
    }

    [Fact]
    public async Task Detail_EliminarRemovesThatReading_BackLowersTheRowTotals()
    {
        await OpenStockWithMasterData();
        await Run("type BarCodeEntry 2104521012509");
        await Run("type BarCodeEntry 2104521020001");
        // Row 0 is the 4521 row holding the two weighable readings.
        await Run("select DataCollection 0");
        Assert.Contains("PAGE ReadingDetailPage", await Run("show"));

        // Only the second reading is deleted; the first stays in the store.
        await Run("tap Eliminar #1");
        Assert.Contains("2104521012509", Store("Lecturas.json"));
        Assert.DoesNotContain("2104521020001", Store("Lecturas.json"));

        // Back on the list, the row totals are recomputed from the one reading left: 1 unit,
        // 1.250.
        await Run("back");
        var show = await Run("show");
        Assert.Contains("PAGE PickStockPage", show);
        Assert.Contains("QUESO CREMOSO X KG | Codigo: 4521 | Cantidad: 1 | Peso: 1.250", show);

        // a scanned line holding all its row's quantity, after a manual row of the same product
        await Run("tap AddReadings");
        await Run("type ProductCodeEntry 1002");
        await Run("type QuantityEntry 2");
        await Run("type WeightEntry 1");
        await Run("tap btnYes");
        await Run("type BarCodeEntry 17790001000023");
        // Row 2 is the scanned 1002 row; deleting its only reading removes the row and leaves the
        // manual 1002 row untouched.
        await Run("select DataCollection 2");
        await Run("tap Eliminar #0");
        await Run("back");
        show = await Run("show");
        Assert.Contains("DataCollection (2 items)", show);
        Assert.Contains("AGUA MINERAL 500 ML | Codigo: 1002 | Cantidad: 2 | Peso: 1", show);
    }

    [Fact]
    public async Task DeleteAll_AfterConfirmation_EmptiesTheReadings()
    {
        await OpenStockWithMasterData();
        await Run("type BarCodeEntry 012345678905");

        // The warning is accepted, so both the readings and their headers end empty.
        Assert.Contains("ALERT ADVERTENCIA", await Run("tap trash.png"));

        Assert.Contains("DataCollection (0 items)", await Run("show"));
        Assert.Equal("[]", Store("Lecturas.json"));
        Assert.Equal("[]", Store("CabeceraLecturas.json"));
    }

    [Fact]
    public async Task Excel_AfterConfirmation_WritesTheRomaneoAndSharesIt()
    {
        await OpenStockWithMasterData();
        await Run("type BarCodeEntry 2104521012509");

        var output = await Run("tap ExcelExport");

        // The export is written to the Romaneo folder under today's date, and its path is then
        // shared.
        var path = StoreFile(Path.Combine("Romaneo", $"Romaneo {DateTime.Now:dd-MM-yyyy}.xlsx"));
        Assert.Contains("SHARE " + path, output);
        using var xlsx = new ExcelPackage(new FileInfo(path));
        var sheet = xlsx.Workbook.Worksheets.First();
        Assert.Equal(new[] { "Peso", "Codigo", "Descripcion" }, new[] { 1, 2, 3 }.Select(c => sheet.Cells[1, c].Text));
        // Values are read with the invariant culture, so the weight compares as "1.25" whatever
        // the device culture.
        Assert.Equal(new[] { "1.25", "4521", "QUESO CREMOSO X KG" }, new[] { 1, 2, 3 }.Select(c => Convert.ToString(sheet.Cells[2, c].Value, System.Globalization.CultureInfo.InvariantCulture)));
    }

    [Fact]
    public async Task Upload_PostsTheGroupedReadings_ClearsThem_AndKeepsEachUploadInTheHistory()
    {
        await OpenStockWithMasterData();
        // Both readings of 4521 are sent as one grouped line with quantity 2.
        await ScanAndUpload("primera", "2104521012509", "2104521020001");
        Assert.Contains("TOAST Se subieron todas las lecturas", await ScanAndUpload("segunda", "012345678905"));

        Assert.Equal(2, ApiState.Lecturas.Count);
        var detalle = ApiState.Lecturas[0]["lecturas"]["DetalleLectura"].AsArray();
        Assert.Equal("4521", (string)Assert.Single(detalle)["ProductId"]);
        Assert.Equal(2, (int)detalle[0]["Quantity"]);
        Assert.Contains("DataCollection (0 items)", await Run("show"));
        Assert.Equal("[]", Store("Lecturas.json"));
        // Each upload adds one history header, and the details add up to three: two from the first
        // upload and one from the second.
        Assert.Equal(2, Store("CabeceraHistorial.json").Split("\"State\"").Length - 1);
        Assert.Equal(3, Store("DetalleLecturasHistorial.json").Split("\"fechaSubida\"").Length - 1);

        // With the fake API stopped, the upload fails with an error alert.
        await Api.StopAsync();
        Assert.Contains("ALERT ERROR: Se produjo un error al subir las lecturas", await ScanAndUpload("sin red", "012345678905"));
    }
}
