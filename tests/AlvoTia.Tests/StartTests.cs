/*
 * Launches the app with no saved session and checks the first page with its URL popup and menu. It
 * then starts the app over a truncated UtilData.json, where the typed URL must be saved and the
 * unreadable text kept in UtilData.json.bak.
 */
using Xunit;

namespace AlvoTia.Tests;

public class StartTests : AppTest
{
    [Fact]
    public async Task Start_WithoutASession_ShowsInitialPageWithTheUrlPopup()
    {
        var show = await Run("show");

        Assert.Contains("PAGE InitialPage", show);
        Assert.Contains("POPUP AddUrlPopup", show);
        Assert.Contains("Menú", show);
        Assert.Contains("Reaprovicionamiento", show);
    }

    [Fact]
    public async Task Start_WithAnUnreadableStoreFile_KeepsItsRecordsAside()
    {
        File.WriteAllText(StoreFile("UtilData.json"), "[{\"url\": \"http://antes");
        // The app is started after the file is written, so it reads the broken content.
        Screen = await Android.Launcher.Start(typeof(App).Assembly, Manufacturer, TextWriter.Null);

        await Run($"type UrlEntry {Url}");
        await Run("tap btnAceptar");
        Assert.Equal(Url, Db.UtilData.Single().url);
        Assert.Equal("[{\"url\": \"http://antes", File.ReadAllText(StoreFile("UtilData.json.bak")));
    }
}
