using Honeywell.AIDC.CrossPlatform;

namespace AlvoTia.Utils;

/// <summary>
/// Opens the Honeywell reader while a page is shown and hands each scan to the page's handler.
/// </summary>
public static class LectorHoneywell
{
    public static void Conectar(ContentPage page, EventHandler<BarcodeDataArgs> alLeer)
    {
        BarcodeReader reader = null;
        page.Appearing += async (s, e) =>
        {
            reader ??= new BarcodeReader();
            reader.BarcodeDataReady -= alLeer;
            reader.BarcodeDataReady += alLeer;
            if (!reader.IsReaderOpened)
                await reader.OpenAsync();
        };
        page.Disappearing += async (s, e) =>
        {
            if (reader == null)
                return;
            reader.BarcodeDataReady -= alLeer;
            await reader.CloseAsync();
        };
    }
}
