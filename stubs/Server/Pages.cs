// Stands in for the expense app's server: a local replacement used for runs and tests, not the real service.
// Minimal HTML pages for the web modules the app opens in its browser view.
using System.Globalization;
using System.Text.Json.Nodes;

namespace TE.Server;

public static partial class ServerApp
{
    static readonly Dictionary<string, string> Titles = new()
    {
        ["Anticipos"] = "Anticipos", ["NuevoAnticipo"] = "Nuevo anticipo", ["AprobarAnticipo"] = "Aprobar anticipos",
        ["Anticipo"] = "Anticipo", ["Rendiciones"] = "Rendiciones", ["NuevaRendicion"] = "Nueva rendición",
        ["NuevaRendicionTc"] = "Nueva rendición de tarjeta de crédito", ["AprobarRendicion"] = "Aprobar rendiciones",
        ["Rendicion"] = "Rendición", ["FondosFijos"] = "Fondos fijos",
    };

    static string Money(JsonNode x, string k) => J.D(x, k).ToString("N2", CultureInfo.InvariantCulture);
    static string Ul(IEnumerable<string> items) => "<ul>" + string.Concat(items.Select(i => $"<li>{i}</li>")) + "</ul>";

    static void MapPages(WebApplication app, Store st)
    {
        app.MapGet("/mobile/{page}", (HttpContext c, string page) =>
        {
            if (!Titles.TryGetValue(page, out var title)) return Html("Página no encontrada", $"<p>No existe el módulo {H(page)}.</p>", 404);
            string token = c.Request.Query["token"];
            var uid = UserOf(st, c, token);
            if (uid == null) return Html("Sesión no válida", "<p>La sesión no es válida o expiró. Vuelva a iniciar sesión en la aplicación.</p>", 401);
            if (string.IsNullOrEmpty(token)) token = c.Request.Headers.Authorization.ToString()[7..].Trim();

            if (page.StartsWith("Nuev"))
                return Html(title, $"<p>Formulario para crear: {H(title)}.</p><form method=\"post\">"
                    + "<label>Título <input name=\"Titulo\"></label><br><label>Monto <input name=\"Monto\" type=\"number\" step=\"0.01\"></label><br>"
                    + (page == "NuevaRendicionTc" ? "<label>Tarjeta <input name=\"Tarjeta\"></label><br>" : "")
                    + "<button type=\"submit\">Guardar</button></form>");

            if (page == "FondosFijos")
                return Html(title, Ul(J.Objs(st.List(ExpFile)).Where(x => J.L(x, "IdUsuario") == uid && J.L(x, "Tipo") == 3 && !J.B(x, "Deleted"))
                    .Select(e => $"{H(J.S(e, "Observacion"))}: {Money(e, "Monto")}")));

            bool anticipo = page.Contains("Anticipo");
            string detail = anticipo ? "Anticipo" : "Rendicion", tq = Uri.EscapeDataString(token);
            var recs = J.Objs(st.List(anticipo ? "anticipos.json" : "rendiciones.json")).Where(x => J.L(x, "IdUsuario") == uid);
            string Item(JsonObject x) =>
                $"<a href=\"/mobile/{detail}?id={J.L(x, "Id")}&amp;token={tq}\">{H(J.S(x, "Titulo"))}</a> — {H(J.S(x, "Estado"))} — {Money(x, "Monto")}"
                + (!anticipo && J.G(x, "Comprobantes") is JsonArray files
                    ? Ul(files.Select(f => $"<a href=\"{BaseUrl(c.Request)}/comprobantes/{Uri.EscapeDataString(f?.ToString() ?? "")}/960/720/70/blob.jpg\">{H(f)}</a>"))
                    : "");

            if (page == detail)
            {
                long.TryParse(c.Request.Query["id"], out var id);
                var r = recs.FirstOrDefault(x => J.L(x, "Id") == id);
                return Html(title, r == null ? $"<p>{H(title)} {id} no encontrado.</p>" : $"<div>{Item(r)}</div>");
            }
            if (page.StartsWith("Aprobar")) recs = recs.Where(x => J.S(x, "Estado") == "PendienteAprobacion");
            return Html(title, Ul(recs.Select(Item)));
        });
    }
}
