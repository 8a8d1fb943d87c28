/*
 * Covers the first run: the popup that needs a reachable API URL before anything else, then the
 * InitialPage login form, whose checks are met one at a time in the order the form tests them.
 * Only a URL that answers is stored in UtilData; an empty or unreachable one keeps the popup open.
 * A good login lands on MainPage with the session's data, and the token stored locally must be one
 * the fake server holds.
 */
using Xunit;

namespace AlvoTia.Tests;

/// <summary>The API URL popup and the login on InitialPage.</summary>
public class LoginTests : AppTest
{
    [Fact]
    public async Task AddUrl_StoresATestedUrl_EmptyOrUnreachableKeepThePopup()
    {
        Assert.Contains("TOAST Debe ingresar la url donde esta alojada la API!", await Run("tap btnAceptar"));
        // Port 1 on loopback has nothing listening, so the test request fails and the URL is
        // rejected.
        await Run("type UrlEntry http://127.0.0.1:1/api");
        Assert.Contains("TOAST La Url ingresada no es válida.", await Run("tap btnAceptar"));
        Assert.Contains("POPUP AddUrlPopup", await Run("show"));

        await Run($"type UrlEntry {Url}");
        Assert.Contains("TOAST Url ingresada correctamente.", await Run("tap btnAceptar"));
        Assert.DoesNotContain("POPUP AddUrlPopup", await Run("show"));
        Assert.Equal(Url, Db.UtilData.Single().url);
    }

    [Fact]
    public async Task Login_WrongDataAlertsAndStays_GoodLoginShowsTheSessionOnMainPage()
    {
        await Run($"type UrlEntry {Url}");
        await Run("tap btnAceptar");
        // Each tap fixes just the field the previous alert named, walking through the validations
        // in order: empty data, no client or internal choice, a client without a mail, an internal
        // user typed as a mail, then a wrong password.
        Assert.Contains("ALERT Error: Debe escribir sus datos para ingresar!!", await Run("tap Ingresar"));
        await Run("type txtAlias ALVO");
        await Run("type txtUser operario");
        await Run("type txtPass 1234");
        Assert.Contains("ALERT Error: Debe seleccionar si es cliente o interno!!", await Run("tap Ingresar"));
        await Run("tap ChkCliente");
        Assert.Contains("ALERT Error: Debe ingresar un mail válido!!", await Run("tap Ingresar"));
        await Run("tap ChkInterno");
        await Run("type txtUser cliente@alvotia.test");
        Assert.Contains("ALERT Error: Debe ingresar su nombre de usuario no un mail!!", await Run("tap Ingresar"));
        await Run("type txtUser operario");
        await Run("type txtPass mala");
        Assert.Contains("ALERT Error: Datos incorrectos!!", await Run("tap Ingresar"));
        // A failed login leaves the user on InitialPage.
        Assert.Contains("PAGE InitialPage", await Run("show"));

        await Run("type txtPass 1234");
        await Run("tap Ingresar");
        var show = await Run("show");
        Assert.Contains("PAGE MainPage", show);
        foreach (var label in new[] { "Empresa \"ALVOTIA DEMO\"", "User \"OPERARIO\"", "AppVersion \"1.0\"", "ApiVersion \"1.0.0-STANDIN\"", "DataBase \"PICKING_DEMO\"" })
            Assert.Contains(label, show);
        Assert.True(ApiState.Tokens.ContainsKey(Db.UtilData.Single().token));
        // Every log line so far went through one logger at a time: the log file is open once at most.
        Assert.True(Directory.GetFiles("/proc/self/fd").Count(fd => new FileInfo(fd).LinkTarget?.Contains("/logs/log-") == true) <= 1);
    }

    [Fact]
    public async Task Login_AgainAsAnotherUser_MainPageShowsTheNewSession()
    {
        await LogIn();
        // Going back to InitialPage while logged in lets a second user log in over the first
        // session, here as a client with a mail.
        await Run("go InitialPage");
        await LogIn("cliente@alvotia.test", "abcd", "ChkCliente");

        var show = await Run("show");
        Assert.Contains("PAGE MainPage", show);
        Assert.Contains("User \"CLIENTE@ALVOTIA.TEST\"", show);
    }
}
