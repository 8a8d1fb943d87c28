/*
 * Covers order picking from the Pedidos tab: loading the list, taking an order, preparing its
 * lines, and cancelling, skipping or finishing, all against a fake server whose data lives in
 * ApiState. PedidosTestsBase holds the shared steps: EntrarConMaestro comes first so the product
 * master is present, TomarPedido takes a list row, and Linea and EstadoPedido read back what the
 * server now holds for a line or an order. One subclass types the entries on a standard device and
 * the other scans them on a Honeywell one. The taken order's local lines and serials are checked
 * through LocalDb.
 */
using AlvoTia.DataAccess;
using AlvoTia.Utils;
using Microsoft.Maui.Networking;
using System.Text.Json.Nodes;
using Xunit;

namespace AlvoTia.Tests;

/// <summary>Order picking (Pedidos tab): what both devices share.</summary>
public abstract class PedidosTestsBase : AppTest
{
    /// <summary>Logs in, downloads the master as a user does (Configuración, the download button, the
    /// popup's Descargar) and opens the Pedidos tab, which loads the order list.</summary>
    protected async Task<string> EntrarConMaestro()
    {
        // The last confirmed location is process-wide; a freshly started app has none.
        Constants.CurrentUbi = "";
        await LogIn();
        // Returns the output of opening the Pedidos tab after the download, which is the loaded
        // order list.
        return await DescargarMaestro("Pedidos");
    }

    /// <summary>Takes the order at <paramref name="fila"/> of the list (answering the confirmation).</summary>
    protected async Task<string> TomarPedido(int fila)
    {
        // Selecting a row raises the take-order confirmation; the returned show output is the
        // detail page that follows.
        await Run($"select DataCollection {fila}");
        return await Run("show");
    }

    protected JsonObject Linea(int numint) =>
        ApiState["detallePedido"].OfType<JsonObject>().Single(l => (int)l["numint"] == numint);

    protected string EstadoPedido(int numint) =>
        (string)ApiState["pedidos"].OfType<JsonObject>().Single(p => (int)p["numint"] == numint)["estado"];

    /// <summary>The server ends every session (its calls answer 401), or gives them back.</summary>
    protected void SesionesDelServidor(bool vigentes)
    {
        // Each session keeps its user but gets an expiry either eight hours ahead or one second
        // past, so the same token switches between accepted and rejected without logging in again.
        foreach (var (token, sesion) in ApiState.Tokens)
            ApiState.Tokens[token] = (sesion.User, vigentes ? DateTime.Now.AddHours(8) : DateTime.Now.AddSeconds(-1));
    }
}

/// <summary>A standard device: CargarArticuloPedidoPage, the entries typed in.</summary>
public class PedidosTests : PedidosTestsBase
{
    [Fact]
    public async Task ListaDePedidos_SinMaestroLoDice_YSeCargaAlAparecerYAlRecargar()
    {
        await LogIn();
        // Opening the tab without a master only warns, and selecting a row is refused the same
        // way.
        var sinMaestro = await Run("tab Pedidos");
        Assert.Contains("TOAST Debe descargar el maestro de productos!", sinMaestro);
        Assert.Contains("TOAST Primero debe descargar el maestro de productos!", await Run("select DataCollection 0"));

        var lista = await DescargarMaestro("Pedidos");
        // Once the master is downloaded, the list output no longer mentions it.
        Assert.DoesNotContain("maestro", lista);
        var show = await Run("show");
        Assert.Contains("DataCollection (2 items)", show);
        Assert.Contains("0001-00001234", show);

        // Another device finishes order 5002; the reload button shows the list without it.
        ApiState["pedidos"].OfType<JsonObject>().Single(p => (int)p["numint"] == 5002)["estado"] = "finalizado";
        // The reload fetches the list again, and the finished order is left out, so one of the two
        // rows remains.
        await Run("tap reload.svg");
        show = await Run("show");
        Assert.Contains("DataCollection (1 items)", show);
        Assert.DoesNotContain("0001-00001235", show);
    }

    [Fact]
    public async Task TomarPedido_PideConfirmacion_YGuardaLineasYSerialesEnLocalDb()
    {
        await EntrarConMaestro();
        // Row 1 is the order whose lines are 90003 and 90004; selecting it asks for confirmation
        // first.
        var alerta = await Run("select DataCollection 1");
        Assert.Contains("ALERT Atencion: Desea tomar el pedido? [Tomar pedido/Cancelar]", alerta);

        var show = await Run("show");
        Assert.Contains("PAGE PedidoDetailPage", show);
        Assert.Contains("[0] notstarted.png | [ ] | B-02-01 | TALADRO PERCUTOR 650 W", show);
        Assert.Contains("[1] notstarted.png | [ ] | A-01-01 | ACEITE GIRASOL 1.5 L", show);
        var db = new LocalDb();
        // Only the taken order's lines are stored locally, along with the three serials listed for
        // its serialized article.
        Assert.Equal([90003, 90004], db.DetallesPedidos.Select(l => l.numint));
        Assert.Equal(["(01)00012345678905(21)TP0001", "(01)00012345678905(21)TP0002", "(01)00012345678905(21)TP0003"],
            db.MaestroSeriales.Select(s => s.serial));
    }

    [Fact]
    public async Task PrepararLinea_CompruebaCadaCampo_EnviaLaLinea_YCancelarNoCambiaNada()
    {
        await EntrarConMaestro();
        await TomarPedido(0);

        // Cancelar on the water line: back with nothing posted, the line still unprepared.
        await Run("select DataCollection 1");
        Assert.Contains("PAGE CargarArticuloPedidoPage", await Run("show"));
        await Run("tap Cancelar");
        var show = await Run("show");
        Assert.Contains("[1] notstarted.png | [ ] | A-01-02 | AGUA MINERAL 500 ML | 7790001000026 | 12 | 1002", show);
        // A null cantPreparada shows that Cancelar posted nothing for the line.
        Assert.Null(Linea(90002)["cantPreparada"]);

        await Run("select DataCollection 0");
        await Run("type UbicacionEntry B-02-01");
        await Run("type ArticuloEntry 7790001000026");
        // A wrong location, a wrong article and a zero quantity are all reported together in one
        // tap.
        await Run("type CantidadEntry 0");
        await Run("tap Cargar");
        show = await Run("show");
        Assert.Contains("La ubicacion ingresada no corresponde a la ubicacion del articulo seleccionado.", show);
        Assert.Contains("El articulo ingresado no corresponde al articulo seleccionado.", show);
        Assert.Contains("Debe ingresar una cantidad valida.", show);
        // the pack code of another product (the water's) is not this line's article either
        await Run("type ArticuloEntry 17790001000023");
        await Run("tap Cargar");
        Assert.Contains("El articulo ingresado no corresponde al articulo seleccionado.", await Run("show"));

        // With the location and article now right, only the quantity check is left: 4 is more than
        // the 3 ordered.
        await Run("type UbicacionEntry A-01-01");
        await Run("type ArticuloEntry 7790001000019");
        await Run("type CantidadEntry 4");
        await Run("tap Cargar");
        show = await Run("show");
        Assert.DoesNotContain("La ubicacion ingresada", show);
        Assert.Contains("La cantidad ingresada no puede ser mayor a la cantidad pedida.", show);
        // A refused tap posts nothing to the server.
        Assert.Null(Linea(90001)["cantPreparada"]);

        await Run("type CantidadEntry 2");
        // Two of three units makes the line partial: the incompleted icon, estado "parcial", the
        // value saved locally, and Finalizar Pedido still disabled.
        Assert.Contains("TOAST El articulo se preparo exitosamente!", await Run("tap Cargar"));
        show = await Run("show");
        Assert.Contains("incompleted.png | [x] | A-01-01 | ACEITE GIRASOL 1.5 L | 7790001000019 | 3 | 2 | 1001", show);
        Assert.Contains("Finalizar Pedido\" (disabled)", show);
        Assert.Equal((2, "parcial"), ((int)Linea(90001)["cantPreparada"], (string)Linea(90001)["estado"]));
        Assert.Equal(2, new LocalDb().DetallesPedidos.Single(l => l.numint == 90001).cantPreparada);
    }

    [Fact]
    public async Task PrepararLineaSerializada_TomaLasSeriales_YEliminarDevuelveUnLugar()
    {
        await EntrarConMaestro();
        // Row 1 again, whose first line is the serialized 3001 article with 2 units ordered, so
        // two serials fill it.
        await TomarPedido(1);
        await Run("select DataCollection 0");
        await Run("type UbicacionEntry B-02-01");
        await Run("type ArticuloEntry 012345678905");
        await Run("type SerialEntry (01)00012345678905(21)TP0001");
        await Run("type SerialEntry (01)00012345678905(21)TP0002");
        Assert.Contains("Ya termino de pickear las seriales", await Run("show"));

        // Removing the first serial frees one slot, so a third serial can take its place.
        Assert.Contains("TOAST Serial eliminado con exito!", await Run("tap Eliminar #0"));
        var show = await Run("show");
        Assert.Contains("1 serial a pickear", show);
        Assert.Contains("[0] (01)00012345678905(21)TP0002", show);
        await Run("type SerialEntry (01)00012345678905(21)TP0003");
        await Run("tap Cargar");

        Assert.Contains("completed.png | [x] | B-02-01 | TALADRO PERCUTOR 650 W | 012345678905 | 2 | 2 | 3001", await Run("show"));
        // TP0001 was removed, so only the two serials kept are posted with the line.
        Assert.Equal("[502,503]", Linea(90003)["productosSerializados"].ToJsonString());
    }

    [Fact]
    public async Task CancelarPedido_EnviaLasLineas_YVuelveALaLista()
    {
        await EntrarConMaestro();
        await TomarPedido(0);
        // Cancelling the order posts every line as cancelado and returns to the list.
        await Run("tap Cancelar Pedido");

        Assert.Contains("PAGE PickPedidosPage", await Run("show"));
        Assert.Equal(("cancelado", "cancelado"), ((string)Linea(90001)["estado"], (string)Linea(90002)["estado"]));
    }

    [Fact]
    public async Task TomarOtroPedido_SinLineasEnElServidor_NoMuestraLasDelAnterior()
    {
        await EntrarConMaestro();
        await TomarPedido(0);
        await Run("tap Cancelar Pedido");
        // The second order's lines are removed on the server before it is taken.
        var lineas = ApiState["detallePedido"];
        foreach (var linea in lineas.OfType<JsonObject>().Where(l => (int)l["pedido"] == 5002).ToList())
            lineas.Remove(linea);

        // Taking it shows no lines at all, and none from the cancelled order are kept locally.
        Assert.DoesNotContain("notstarted.png", await TomarPedido(1));
        Assert.Empty(new LocalDb().DetallesPedidos);
    }

    [Fact]
    public async Task TomarPedido_SinRed_NoDescargaNiVuelveAlInicio()
    {
        await EntrarConMaestro();
        // With no network, taking an order opens its detail page empty, without the URL popup, and
        // stores no lines.
        Android.Launcher.Phone.NetworkAccess = NetworkAccess.None;
        await TomarPedido(0);

        var show = await Run("show");
        Assert.Contains("PAGE PedidoDetailPage", show);
        Assert.DoesNotContain("AddUrlPopup", show);
        Assert.DoesNotContain("notstarted.png", show);
        Assert.Empty(new LocalDb().DetallesPedidos);
    }
}

/// <summary>A Honeywell device: HoneyCargarArticuloPedidoPage, location, article and serials scanned.</summary>
public class PedidosTestsHoneywell : PedidosTestsBase
{
    /// <summary>
    /// On a Honeywell device the line page is HoneyCargarArticuloPedidoPage and its fields are
    /// filled by scans.
    /// </summary>
    protected override string Manufacturer => "Honeywell";

    [Fact]
    public async Task PrepararLinea_EscaneaUbicacionArticuloYSeriales_CargarYSinStockEnvianLaLinea()
    {
        await EntrarConMaestro();
        await TomarPedido(1);
        await Run("select DataCollection 0");
        Assert.Contains("PAGE HoneyCargarArticuloPedidoPage", await Run("show"));

        // The location must be scanned first and must match the line; a wrong one is refused with
        // a toast.
        Assert.Contains("TOAST La ubicación ingresada no es la correcta!", await Run("scan A-01-01"));
        await Run("scan B-02-01");
        // Neither another product's pack code nor another product's plain code is accepted as this
        // line's article.
        Assert.Contains("TOAST El articulo ingresado no es el correcto!", await Run("scan 17790001000023"));
        Assert.Contains("TOAST El articulo ingresado no es el correcto!", await Run("scan 7790001000019"));
        await Run("scan 012345678905");
        // The serial is accepted both without the parentheses and with them.
        await Run("scan 010001234567890521TP0001");
        await Run("scan (01)00012345678905(21)TP0002");
        // Deleting the first serial leaves one of the two slots to fill again.
        await Run("tap Eliminar #0");
        var show = await Run("show");
        Assert.Contains("1 serial a pickear", show);
        await Run("scan (01)00012345678905(21)TP0003");
        Assert.Contains("TOAST El articulo se preparo exitosamente!", await Run("tap Cargar"));
        Assert.Equal(("preparado", "[502,503]"), ((string)Linea(90003)["estado"], Linea(90003)["productosSerializados"].ToJsonString()));

        await Run("select DataCollection 0");
        // Sin stock posts the oil line as sinstock with cantPreparada 0, and no scan is needed for
        // it.
        Assert.Contains("TOAST El articulo se marco como sin stock exitosamente!", await Run("tap Sin stock"));
        show = await Run("show");
        Assert.Contains("nostock.png | [x] | A-01-01 | ACEITE GIRASOL 1.5 L | 7790001000019 | 1 | 0 | 1001", show);
        Assert.Equal(("sinstock", 0), ((string)Linea(90004)["estado"], (int)Linea(90004)["cantPreparada"]));
    }

    [Fact]
    public async Task FinalizarPedido_EnviaLaCabecera_BorraLasLineas_YLaListaYaNoLoMuestra()
    {
        await EntrarConMaestro();
        await TomarPedido(0);
        await Run("select DataCollection 0");
        // the server refuses the first skip: the line page stays and offers its buttons again
        SesionesDelServidor(vigentes: false);
        // With sessions expired, the skip fails and the line page stays with its Saltar button.
        await Run("tap Saltar");
        Assert.Contains("Button \"Saltar\"", await Run("show"));
        SesionesDelServidor(vigentes: true);
        Assert.Contains("TOAST El articulo se salteo exitosamente!", await Run("tap Saltar"));
        await Run("select DataCollection 0");
        // Both lines are skipped, which is enough for the order to be finished.
        await Run("tap Saltar");
        Assert.Equal(("salteado", "salteado"), ((string)Linea(90001)["estado"], (string)Linea(90002)["estado"]));

        // the server refuses the first finish: no success is shown and the order stays open
        SesionesDelServidor(vigentes: false);
        Assert.Contains("TOAST No se pudo finalizar el pedido.", await Run("tap Finalizar Pedido"));
        Assert.Contains("PAGE PedidoDetailPage", await Run("show"));
        SesionesDelServidor(vigentes: true);
        // Once the finish succeeds, the server marks order 5001 finalizado, the list drops it, and
        // the local lines are deleted.
        await Run("tap Finalizar Pedido");

        var show = await Run("show");
        Assert.Contains("PAGE PickPedidosPage", show);
        Assert.Contains("DataCollection (1 items)", show);
        Assert.DoesNotContain("0001-00001234", show);
        Assert.Equal("finalizado", EstadoPedido(5001));
        Assert.Empty(new LocalDb().DetallesPedidos);
    }
}
