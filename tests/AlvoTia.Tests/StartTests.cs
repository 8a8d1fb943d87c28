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
}
