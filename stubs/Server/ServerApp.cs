// Stands in for the expense app's server: a local replacement used for runs and tests, not the real service.
// Hosting, shared helpers, and the sign-in, token, device and error-report endpoints.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace TE.Server;

public static partial class ServerApp
{
    const string Denied = "Authorization has been denied for this request.";
    const string LinkBase = "https://mobilelink.example/login?token=";

    /// <summary>A built, not yet started server on http://127.0.0.1:port keeping its state in dataDir.</summary>
    public static WebApplication Create(int port, string dataDir, int tokenLifetimeSeconds)
    {
        var b = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            ApplicationName = typeof(ServerApp).Assembly.GetName().Name,
            ContentRootPath = AppContext.BaseDirectory,
        });
        b.WebHost.UseUrls($"http://127.0.0.1:{port}");
        b.Logging.SetMinimumLevel(LogLevel.Warning);
        var app = b.Build();
        var st = new Store(dataDir);

        // The single lock: one request at a time reads and writes the data files.
        var gate = new SemaphoreSlim(1, 1);
        app.Use(async (c, next) =>
        {
            await gate.WaitAsync();
            try { await next(); }
            catch (Exception e)
            {
                Console.WriteLine($"SERVER ERROR {e}");
                if (!c.Response.HasStarted) { c.Response.Clear(); await Msg(500, e.Message).ExecuteAsync(c); }
            }
            finally { gate.Release(); }
            Console.WriteLine($"{c.Request.Method} {c.Request.Path}{c.Request.QueryString} -> {c.Response.StatusCode}");
        });
        // Empty error answers (unknown route, wrong method) still get a JSON body with a Message.
        app.UseStatusCodePages(sc => Msg(sc.HttpContext.Response.StatusCode, $"Error {sc.HttpContext.Response.StatusCode}: {sc.HttpContext.Request.Path}").ExecuteAsync(sc.HttpContext));

        MapAuth(app, st, tokenLifetimeSeconds);
        MapExpenses(app, st);
        MapPages(app, st);
        return app;
    }

    internal static IResult Json(JsonNode n, int code = 200) => Results.Content(n.ToJsonString(J.Opt), "application/json", Encoding.UTF8, code);
    internal static IResult Msg(int code, string message) => Json(new JsonObject { ["Message"] = message }, code);
    internal static IResult True() => Results.Content("true", "application/json", Encoding.UTF8, 200);
    internal static IResult Html(string title, string body, int code = 200) => Results.Content(
        $"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{H(title)}</title></head><body><h1>{H(title)}</h1>{body}</body></html>",
        "text/html", Encoding.UTF8, code);
    internal static string H(object s) => (s?.ToString() ?? "").Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
    internal static string BaseUrl(HttpRequest r) => $"{r.Scheme}://{r.Host}";

    static async Task<JsonNode> Body(HttpContext c)
    {
        try { return await JsonNode.ParseAsync(c.Request.Body); } catch { return null; }
    }

    /// <summary>tokens.json: {"access":[{token,idUsuario,expires}], "refresh":[{token,idUsuario}], "tickets":[{ciphered,iv,email}]}.</summary>
    static JsonObject Tokens(Store st) => st.Load("tokens.json") as JsonObject ?? new JsonObject();

    static JsonArray Part(JsonObject tokens, string k) => tokens[k] as JsonArray ?? (JsonArray)(tokens[k] = new JsonArray());

    static bool Live(JsonNode access) => DateTimeOffset.TryParse(J.S(access, "expires"), out var e) && e > DateTimeOffset.UtcNow;

    /// <summary>The user of a bare access token, or of the request's "Authorization: Bearer" header when none is given.</summary>
    internal static long? UserOf(Store st, HttpContext c, string bare = null)
    {
        string h = c.Request.Headers.Authorization;
        var tok = !string.IsNullOrEmpty(bare) ? bare
            : h != null && h.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? h[7..].Trim() : null;
        var a = J.Objs(Part(Tokens(st), "access")).FirstOrDefault(a => tok != null && J.S(a, "token") == tok && Live(a));
        return a == null ? null : J.L(a, "idUsuario");
    }

    /// <summary>A handler that answers 401 unless the request carries a valid bearer token.</summary>
    internal static Func<HttpContext, Task<IResult>> Auth(Store st, Func<HttpContext, long, Task<IResult>> f) =>
        c => UserOf(st, c) is long uid ? f(c, uid) : Task.FromResult(Msg(401, Denied));

    /// <summary>Issues an access and refresh token pair for the user (dropping expired access tokens).</summary>
    static IResult Issue(Store st, JsonObject t, long uid, int life)
    {
        var access = Part(t, "access");
        foreach (var old in J.Objs(access).Where(a => !Live(a)).ToList()) access.Remove(old);
        string at = Guid.NewGuid().ToString("N"), rt = Guid.NewGuid().ToString("N");
        access.Add(new JsonObject { ["token"] = at, ["idUsuario"] = uid, ["expires"] = DateTime.UtcNow.AddSeconds(life).ToString("o") });
        Part(t, "refresh").Add(new JsonObject { ["token"] = rt, ["idUsuario"] = uid });
        st.Save("tokens.json", t);

        var u = J.Objs(st.List("users.json")).FirstOrDefault(x => J.L(x, "idUsuario") == uid);
        var conf = new JsonObject
        {
            ["user"] = new JsonObject
            {
                ["idUsuario"] = uid, ["nombre"] = J.S(u, "nombre") ?? "", ["apellido"] = J.S(u, "apellido") ?? "",
                ["email"] = J.S(u, "email") ?? "", ["idEmpresa"] = (int)J.L(u, "idEmpresa"),
            },
            ["idMoneda"] = J.S(u, "idMoneda") ?? "ARS",
            ["showMagicScan"] = J.B(u, "showMagicScan", true),
            ["showRendTcNew"] = J.B(u, "showRendTcNew", false),
        };
        return Json(new JsonObject { ["access_token"] = at, ["refresh_token"] = rt, ["configuracion"] = conf.ToJsonString(J.Opt) });
    }

    static bool IsEmail(string e)
    {
        int at = e.IndexOf('@');
        return at > 0 && at == e.LastIndexOf('@') && e.IndexOf('.', at) > at + 1 && !e.EndsWith('.') && !e.Any(char.IsWhiteSpace);
    }

    static void MapAuth(WebApplication app, Store st, int life)
    {
        app.MapPost("/token", async (HttpContext c) =>
        {
            var f = c.Request.HasFormContentType ? await c.Request.ReadFormAsync() : FormCollection.Empty;
            string grant = f["grant_type"], rt = f["refresh_token"];
            var t = Tokens(st);
            var r = J.Objs(Part(t, "refresh")).FirstOrDefault(x => grant == "refresh_token" && J.S(x, "token") == rt);
            if (r == null) return Results.Content("{\"error\":\"invalid_grant\"}", "application/json", Encoding.UTF8, 400);
            Part(t, "refresh").Remove(r);
            return Issue(st, t, J.L(r, "idUsuario"), life);
        });

        app.MapGet("/saml/login", (string email) =>
        {
            if (email == null)
                return Html("Iniciar sesión", "<form method=\"get\" action=\"/saml/login\"><label>Correo: <input name=\"email\" type=\"email\"></label> <button type=\"submit\">Ingresar</button></form>");
            if (!IsEmail(email))
                return Results.Redirect(LinkBase + Uri.EscapeDataString(new JsonObject { ["Message"] = $"El correo {email} no es válido." }.ToJsonString(J.Opt)));
            var users = st.List("users.json");
            if (!J.Objs(users).Any(u => string.Equals(J.S(u, "email"), email, StringComparison.OrdinalIgnoreCase)))
            {
                var name = email[..email.IndexOf('@')];
                users.Add(new JsonObject
                {
                    ["idUsuario"] = J.Objs(users).Select(u => J.L(u, "idUsuario")).DefaultIfEmpty(0).Max() + 1,
                    ["nombre"] = char.ToUpper(name[0]) + name[1..], ["apellido"] = "Demo", ["email"] = email, ["idEmpresa"] = 1,
                    ["idMoneda"] = "ARS", ["showMagicScan"] = true, ["showRendTcNew"] = false, ["devices"] = new JsonArray(),
                });
                st.Save("users.json", users);
            }
            string ci = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)), iv = Convert.ToBase64String(RandomNumberGenerator.GetBytes(16));
            var t = Tokens(st);
            Part(t, "tickets").Add(new JsonObject { ["ciphered"] = ci, ["iv"] = iv, ["email"] = email });
            st.Save("tokens.json", t);
            return Results.Redirect(LinkBase + Uri.EscapeDataString(new JsonObject { ["Ciphered"] = ci, ["IV"] = iv, ["Email"] = email }.ToJsonString(J.Opt)));
        });

        app.MapPost("/account/authenticate", async (HttpContext c) =>
        {
            var b = await Body(c);
            var t = Tokens(st);
            var tk = J.Objs(Part(t, "tickets")).FirstOrDefault(x => b != null && J.S(x, "ciphered") == J.S(b, "Ciphered") && J.S(x, "iv") == J.S(b, "IV") && J.S(x, "email") == J.S(b, "Email"));
            var u = tk == null ? null : J.Objs(st.List("users.json")).FirstOrDefault(x => string.Equals(J.S(x, "email"), J.S(tk, "email"), StringComparison.OrdinalIgnoreCase));
            if (u == null) return Msg(400, "El inicio de sesión no es válido.");
            Part(t, "tickets").Remove(tk);
            return Issue(st, t, J.L(u, "idUsuario"), life);
        });

        app.MapPost("/account/registerDevice", Auth(st, async (c, uid) =>
        {
            var id = J.S(await Body(c), "DeviceId");
            if (string.IsNullOrEmpty(id)) return Msg(400, "Falta DeviceId.");
            var users = st.List("users.json");
            var u = J.Objs(users).FirstOrDefault(x => J.L(x, "idUsuario") == uid);
            if (u == null) return Msg(404, "Usuario no encontrado.");
            if (J.G(u, "devices") is not JsonArray d) u["devices"] = d = new JsonArray();
            if (!d.Any(x => x?.ToString() == id)) d.Add(id);
            st.Save("users.json", users);
            Console.WriteLine($"DEVICE registered for user {uid}: {id}");
            return True();
        }));

        app.MapPost("/error/send", async (HttpContext c) =>
        {
            var b = await Body(c) as JsonObject ?? new JsonObject();
            Console.WriteLine($"ERROR REPORT {J.S(b, "section")}: {J.S(b, "message")}");
            b["received"] = DateTime.UtcNow.ToString("o");
            var errs = st.List("errors.json");
            errs.Add(b);
            st.Save("errors.json", errs);
            return True();
        });
    }
}
