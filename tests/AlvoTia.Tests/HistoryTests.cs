/*
 * Checks the pick history. Most tests make two uploads from the stock page, open the history list
 * and move to the readings of one upload. From there they reload that upload onto the stock page.
 * A last test opens the help center page directly by route.
 */
using Xunit;

namespace AlvoTia.Tests;

public class HistoryTests : PickStockTest
{
    /// <summary>Two uploads (the first of 2 readings, the second of 1 of 2.000 kg), then Configuración → Historial de pickeos.</summary>
    async Task<string> TwoUploadsThenHistory()
    {
        await OpenStockWithMasterData();
        await ScanAndUpload("primera", "2104521012509", "012345678905");
        await ScanAndUpload("segunda", "2104521020001");
        await Run("tab Configuración");
        return await Run("tap Historial de pickeos");
    }

    [Fact]
    public async Task HistoryList_ShowsOneRowPerUpload_NewestFirst()
    {
        await TwoUploadsThenHistory();

        var show = await Run("show");
        Assert.Contains("PAGE HeaderHistorialPage", show);
        Assert.Contains("HeaderCollection (2 items)", show);
        // The list is newest first: row 0 is the second upload, with one reading weighing 2.000.
        Assert.Matches(@"\[0\] Fecha: .* \| Subido! \| Cantidad:  \| 1 \| Peso:  \| 2.000\s", show);
        // Row 1 is the first upload, with two readings and an expected total weight of 1.250.
        Assert.Matches(@"\[1\] Fecha: .* \| Subido! \| Cantidad:  \| 2 \| Peso:  \| 1.250\s", show);
    }

    [Fact]
    public async Task SelectingAnUpload_ShowsTheReadingsUploadedThen()
    {
        await TwoUploadsThenHistory();

        // Row 1 is the older upload, so its two readings appear and the second upload's code does
        // not.
        await Run("select HeaderCollection 1");

        var show = await Run("show");
        Assert.Contains("PAGE ReadingsHistoryPage", show);
        Assert.Contains("HistoryCollection (2 items)", show);
        Assert.Contains("QUESO CREMOSO X KG | 2104521012509", show);
        Assert.Contains("TALADRO PERCUTOR 650 W | 012345678905", show);
        Assert.DoesNotContain("2104521020001", show);
    }

    [Fact]
    public async Task RecargarLecturas_PutsExactlyThatUploadBackOnTheStockPage()
    {
        await TwoUploadsThenHistory();
        await Run("select HeaderCollection 1");

        // On the readings page, UploadReadings reloads those readings, and an "Advertencia!" alert
        // is expected.
        Assert.Contains("ALERT Advertencia!", await Run("tap UploadReadings"));
        // Two backs leave the readings page and the history list before the test switches tabs.
        await Run("back");
        await Run("back");
        await Run("tab Stock");

        var show = await Run("show");
        Assert.Contains("DataCollection (2 items)", show);
        // The cheese reading comes back with the weight it had in the first upload.
        Assert.Contains("QUESO CREMOSO X KG | Codigo: 4521 | Cantidad: 1 | Peso: 1.250", show);
        Assert.Contains("TALADRO PERCUTOR 650 W | Codigo: 3001 | Cantidad: 1", show);
    }

    [Fact]
    public async Task HelpCenter_ListsEachErrorCodeWithMessageAndSolution()
    {
        // The page is opened by route, without logging in.
        await Run("go HelpCenterPage");
        var show = await Run("show");

        Assert.Contains("PAGE HelpCenterPage", show);
        // The asserted rows put Error 002 at index 1 and Error 005 at index 4.
        Assert.Contains("HelpCollection (5 items)", show);
        Assert.Contains("[1] Error 002 | 'El articulo pickeado no se encuentra en el maestro de productos.' | Generalmente este error", show);
        Assert.Contains("[4] Error 005 | 'Debe descargar la configuracion de codigos de barra para comenzar!' | El maestro de configuraciones", show);
    }
}
