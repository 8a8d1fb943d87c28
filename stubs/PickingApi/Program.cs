// Stand-in for the picking API server, which cannot be had here.
// Serves under /api the calls of src/Services, with JSON names as the app's DTOs declare them, from
// the in-memory state loaded from data.json (next to the assembly, or --data PATH).
// Start: dotnet run --project stubs/PickingApi -- --urls http://127.0.0.1:5080 (app URL: .../api).
//
// How the app parses the barcodes of data.json with its ConfigCodigosBarra (DatabaseService):
//   13 digits starting 7 -> config 1, plain, repeats allowed (the app asks for a quantity): by codbar.
//   13 digits starting 2 -> config 2, weighable, no repeats: 21 CCCCC WWWWW D, product codigo =
//       CCCCC as a number, weight = WW.WWW kg (ubipes 0-based, larpes-1 digits, point after `decimals`).
//   14 digits -> config 3, pack: the product whose nropack1..3 is the code, quantity cantxpack1..3.
//   12 digits starting 0 -> config 4, plain, no repeats: by codbar.
// Lines: cantPreparada null until posted; estado pendiente, preparado/parcial (0), salteado (1),
// sinstock (2), cancelado. Orders: pendiente, en preparacion, finalizado (no longer listed).
using System.Collections.Concurrent;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

PickingApiServer.Build(args).Run();

/// <summary>The stand-in's state; tests can get it from app.Services.</summary>
public sealed class PickingApiState
{
    public required JsonObject Data { get; init; }
    public ConcurrentDictionary<string, (JsonObject User, DateTime Expires)> Tokens { get; } = new();
    public List<JsonNode> Lecturas { get; } = new();
    public List<JsonNode> Aprovisionamientos { get; } = new();
    public JsonArray this[string name] => Data[name]!.AsArray();
}

public static class PickingApiServer
{
    static readonly JsonSerializerOptions Plain = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    static readonly JsonDocumentOptions JsonDocOptions = new() { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        if (string.IsNullOrEmpty(builder.Configuration["urls"])) builder.WebHost.UseUrls("http://127.0.0.1:5080");
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
        var dataPath = builder.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data.json");
        var st = new PickingApiState { Data = JsonNode.Parse(File.ReadAllText(dataPath), null, JsonDocOptions)!.AsObject() };
        builder.Services.AddSingleton(st);
        var app = builder.Build();
        Console.WriteLine($"PickingApi stand-in: data {dataPath}");

        var open = app.MapGroup("/api");
        var api = app.MapGroup("/api").AddEndpointFilter(async (ctx, next) =>
        {
            var auth = ctx.HttpContext.Request.Headers.Authorization.ToString();
            var token = auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? auth[7..].Trim() : "";
            if (!st.Tokens.TryGetValue(token, out var s) || s.Expires <= DateTime.Now)
                return Fail(ctx.HttpContext, 401, token == "" ? "Falta el token (Authorization: Bearer)." : "Token invalido o vencido.");
            ctx.HttpContext.Items["user"] = s.User;
            return await next(ctx);
        });

        open.MapGet("/test", (HttpContext c) => { Log(c, "200 ok"); return Results.Ok("ok"); });

        open.MapPost("/cuenta/login", async (HttpContext c) =>
        {
            var b = await ReadBody(c.Request);
            string? alias = AsString(b?["alias"]), nombre = AsString(b?["nombre"]), clave = AsString(b?["clave"]);
            int? tipo = AsInt(b?["tipocliente"]);
            JsonObject? u;
            lock (st) u = st["usuarios"].OfType<JsonObject>().FirstOrDefault(x =>
                string.Equals(AsString(x["alias"]), alias, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(AsString(x["nombre"]), nombre, StringComparison.OrdinalIgnoreCase) &&
                AsString(x["clave"]) == clave && AsInt(x["tipocliente"]) == tipo);
            if (u == null) return Fail(c, 401, $"Datos incorrectos (alias '{alias}', usuario '{nombre}', tipocliente {tipo}).");
            var token = Convert.ToHexString(Guid.NewGuid().ToByteArray()) + Convert.ToHexString(Guid.NewGuid().ToByteArray());
            var expires = DateTime.Now.AddHours(8);
            st.Tokens[token] = (u, expires);
            Log(c, $"200 login ok: {nombre} (alias {alias}, tipocliente {tipo}), token {token[..8]}..., expira {expires:yyyy-MM-dd HH:mm}");
            return Results.Json(new
            {
                token, expiration = expires,
                businessId = AsInt(u["businessId"]) ?? 0, userId = AsInt(u["userId"]) ?? 0,
                clientId = AsInt(u["clientId"]) ?? 0, depositId = AsInt(u["depositId"]) ?? 0,
                nombreUsuario = AsString(u["nombreUsuario"]), empresa = AsString(u["empresa"]),
                apiVersion = AsString(st.Data["apiVersion"]), basedatos = AsString(u["basedatos"]),
            });
        });

        api.MapGet("/maestroproductos/get", (HttpContext c) => List(c, st, "maestroproductos", "maestroproductos"));
        api.MapGet("/codbar/get", (HttpContext c) => List(c, st, "ConfigCodigosBarra", "ConfigCodigosBarra"));
        api.MapGet("/ubicacionesart/get", (HttpContext c) => List(c, st, "ubicacionesarticulos", "ubicacionesarticulos"));

        api.MapGet("/pedido/cabeceras", (HttpContext c) =>
        {
            var pedidos = new JsonArray();
            lock (st)
                foreach (var p in st["pedidos"].OfType<JsonObject>().Where(p => AsString(p["estado"]) != "finalizado"))
                {
                    var lines = Lines(st, AsInt(p["numint"])).ToList();
                    var copy = p.DeepClone().AsObject();
                    copy["lineas"] = lines.Count;
                    copy["productos"] = lines.Sum(l => AsInt(l["cantPedida"]) ?? 0);
                    pedidos.Add(copy);
                }
            Log(c, $"200 {pedidos.Count} pedidos: {string.Join(", ", pedidos.Select(p => $"{p!["numint"]} ({p["estado"]})"))}");
            return Ok(new JsonObject { ["pedidos"] = pedidos });
        });

        api.MapGet("/pedido/detalle/{id:int}", (HttpContext c, int id) =>
        {
            JsonArray lines;
            lock (st)
            {
                if (Pedido(st, id) == null) return Fail(c, 404, $"No existe el pedido {id}.");
                lines = new JsonArray(Lines(st, id).Select(l => l.DeepClone()).ToArray());
            }
            Log(c, $"200 pedido {id}: {string.Join("; ", lines.Select(l => $"linea {l!["numint"]} {l["codigo"]} {l["cantPreparada"]?.ToString() ?? "null"}/{l["cantPedida"]} {l["estado"]}"))}");
            return Ok(new JsonObject { ["detallePedido"] = lines });
        });

        api.MapPost("/pedido/{id:int}/seriales", (HttpContext c, int id) =>
        {
            JsonArray seriales;
            lock (st)
            {
                if (Pedido(st, id) == null) return Fail(c, 404, $"No existe el pedido {id}.");
                var codigos = Lines(st, id).Select(l => AsString(l["codigo"])).ToHashSet();
                seriales = new JsonArray(st["seriales"].Where(s => codigos.Contains(AsString(s!["codart"]))).Select(s => s!.DeepClone()).ToArray());
            }
            Log(c, $"200 {seriales.Count} seriales del pedido {id}");
            return Ok(new JsonObject { ["seriales"] = seriales });
        });

        api.MapPost("/pedido/cambioestado/linea/{tipo:int}", async (HttpContext c, int tipo) =>
        {
            if (tipo is < 0 or > 2) return Fail(c, 400, $"Tipo de cambio de estado {tipo} desconocido (0 preparado, 1 salteado, 2 sin stock).");
            var b = await ReadBody(c.Request);
            int? numint = AsInt(b?["numint"]), cant = AsInt(b?["cantPreparada"]);
            string msg;
            lock (st)
            {
                var line = st["detallePedido"].OfType<JsonObject>().FirstOrDefault(l => AsInt(l["numint"]) == numint);
                if (line == null) return Fail(c, 404, $"No existe la linea {numint}.");
                var pedido = AsInt(line["pedido"]);
                if (AsString(Pedido(st, pedido)?["estado"]) == "finalizado") return Fail(c, 409, $"El pedido {pedido} ya esta finalizado.");
                if (cant is < 0 || cant > AsInt(line["cantPedida"])) return Fail(c, 400, $"Cantidad preparada {cant} invalida para la linea {numint} (pedida {line["cantPedida"]}).");
                line["cantPreparada"] = cant;
                line["estado"] = tipo switch { 1 => "salteado", 2 => "sinstock", _ => cant >= AsInt(line["cantPedida"]) ? "preparado" : "parcial" };
                line["productosSerializados"] = b?["productosSerializados"]?.DeepClone() ?? new JsonArray();
                if (Pedido(st, pedido) is { } p && AsString(p["estado"]) == "pendiente") p["estado"] = "en preparacion";
                msg = $"200 linea {numint} del pedido {pedido}: {line["estado"]}, preparada {cant?.ToString() ?? "null"}/{line["cantPedida"]}, seriales [{string.Join(",", line["productosSerializados"]!.AsArray())}]";
            }
            Log(c, msg);
            return Ok(new JsonObject());
        });

        api.MapPost("/pedido/cambioestado/cabecera/{id:int}", async (HttpContext c, int id) =>
        {
            var b = await ReadBody(c.Request);
            lock (st)
            {
                var p = Pedido(st, id);
                if (p == null) return Fail(c, 404, $"No existe el pedido {id}.");
                p["estado"] = "finalizado";
            }
            Log(c, $"200 pedido {id} finalizado (cuerpo: {b?.ToJsonString(Plain) ?? "vacio"})");
            return Ok(new JsonObject());
        });

        api.MapPost("/pedido/cancelar/lineas", async (HttpContext c) =>
        {
            var b = await ReadBody(c.Request);
            if (b is not JsonArray items) return Fail(c, 400, "Se esperaba una lista de lineas.");
            var done = new List<string>();
            lock (st)
                foreach (var numint in items.Select(i => AsInt(i?["numint"])))
                {
                    var line = st["detallePedido"].OfType<JsonObject>().FirstOrDefault(l => AsInt(l["numint"]) == numint);
                    if (line == null || AsString(Pedido(st, AsInt(line["pedido"]))?["estado"]) == "finalizado") continue;
                    line["estado"] = "cancelado";
                    line["cantPreparada"] = null;
                    line["productosSerializados"] = new JsonArray();
                    if (Pedido(st, AsInt(line["pedido"])) is { } p) p["estado"] = "pendiente";
                    done.Add($"{numint}");
                }
            Log(c, $"200 {done.Count} de {items.Count} lineas canceladas: [{string.Join(",", done)}]");
            return Ok(new JsonObject());
        });

        api.MapPost("/lecturas/post/{userType:int}", async (HttpContext c, int userType) =>
        {
            var b = await ReadBody(c.Request);
            if (b is not JsonObject o) return Fail(c, 400, "Se esperaba un objeto de lecturas.");
            var lines = o["DetalleLectura"] as JsonArray ?? new JsonArray();
            lock (st) st.Lecturas.Add(new JsonObject { ["userType"] = userType, ["usuario"] = User(c), ["lecturas"] = o.DeepClone() });
            Log(c, $"200 lectura #{st.Lecturas.Count} guardada (userType {userType}, observ '{AsString(o["observ"])}'): " +
                   string.Join("; ", lines.Select(l => $"{AsString(l?["ProductId"])} x{l?["Quantity"]} peso {l?["Weight"]} serial {AsString(l?["SerialId"])}")));
            return Ok(new JsonObject());
        });

        api.MapPost("/aprovisionamiento/post", async (HttpContext c) =>
        {
            var b = await ReadBody(c.Request);
            var a = b?["aprovision"];
            if (a is not JsonObject) return Fail(c, 400, "Se esperaba un objeto aprovision.");
            var lines = a["articulos"]?["detallelectura"] as JsonArray ?? new JsonArray();
            lock (st) st.Aprovisionamientos.Add(new JsonObject { ["usuario"] = User(c), ["aprovisionamiento"] = b!.DeepClone() });
            Log(c, $"200 aprovisionamiento #{st.Aprovisionamientos.Count} guardado: ubicacion {a["ubicacionInicial"]} -> {a["ubicacionFinal"]}: " +
                   string.Join("; ", lines.Select(l => $"{AsString(l?["ProductId"])} x{l?["Quantity"]} peso {l?["Weight"]} pack {AsString(l?["nropack"])}")));
            return Ok(new JsonObject());
        });

        app.MapFallback("/api/{**rest}", (HttpContext c) => Fail(c, 404, $"El stand-in no sirve {c.Request.Method} {c.Request.Path}."));
        return app;
    }

    static IResult List(HttpContext c, PickingApiState st, string name, string property)
    {
        JsonNode rows;
        lock (st) rows = st[name].DeepClone();
        Log(c, $"200 {rows.AsArray().Count} {name}");
        return Ok(new JsonObject { [property] = rows });
    }

    static JsonObject? Pedido(PickingApiState st, int? id) => st["pedidos"].OfType<JsonObject>().FirstOrDefault(p => AsInt(p["numint"]) == id);
    static IEnumerable<JsonObject> Lines(PickingApiState st, int? id) => st["detallePedido"].OfType<JsonObject>().Where(l => AsInt(l["pedido"]) == id);

    // ResponseModelDTO: success and errors, then the call's own properties.
    static IResult Ok(JsonObject body)
    {
        var o = new JsonObject { ["success"] = true, ["errors"] = null };
        foreach (var (k, v) in body.ToList()) { body.Remove(k); o[k] = v; }
        return Results.Text(o.ToJsonString(Plain), "application/json");
    }

    // Error bodies are ErrorDetailModelDTO.
    static IResult Fail(HttpContext c, int code, string detail)
    {
        Log(c, $"{code} {detail}");
        var title = code switch { 400 => "Bad Request", 401 => "Unauthorized", 404 => "Not Found", 409 => "Conflict", _ => "Error" };
        var body = new JsonObject
        {
            ["state"] = title, ["code"] = code, ["type"] = "https://httpstatuses.io/" + code, ["detail"] = detail,
            ["errors"] = new JsonArray(new JsonObject { ["code"] = code, ["title"] = title, ["source"] = c.Request.Path.Value, ["detail"] = detail }),
        };
        return Results.Text(body.ToJsonString(Plain), "application/json", statusCode: code);
    }

    static void Log(HttpContext c, string what) =>
        Console.WriteLine($"{DateTime.Now:HH:mm:ss} {c.Request.Method} {c.Request.Path} [{User(c) ?? "-"}] -> {what}");

    static string? User(HttpContext c) => c.Items["user"] is JsonObject u ? AsString(u["nombre"]) : null;

    static async Task<JsonNode?> ReadBody(HttpRequest r)
    {
        var text = await new StreamReader(r.Body).ReadToEndAsync();
        try { return string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text); }
        catch (JsonException) { return null; }
    }

    static string? AsString(JsonNode? n) => n is JsonValue v && v.TryGetValue<string>(out var s) ? s : null;
    static int? AsInt(JsonNode? n) => n is JsonValue v && v.TryGetValue<int>(out var i) ? i : null;
}
