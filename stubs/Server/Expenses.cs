// Stands in for the expense app's server: a local replacement used for runs and tests, not the real service.
// Expense sync, receipt files, external expenses and the dashboard counters.
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.StaticFiles;

namespace TE.Server;

public static partial class ServerApp
{
    const string ExpFile = "expenses.json";

    /// <summary>The user's record by server id (when above zero), else by Guid.</summary>
    static JsonObject Find(JsonArray all, long uid, long serverId, string guid)
    {
        var mine = J.Objs(all).Where(x => J.L(x, "IdUsuario") == uid).ToList();
        return (serverId > 0 ? mine.FirstOrDefault(x => J.L(x, "ServerIdGasto") == serverId) : null)
            ?? (string.IsNullOrEmpty(guid) ? null : mine.FirstOrDefault(x => J.S(x, "Guid") == guid));
    }

    /// <summary>Saves an uploaded file as files/&lt;id&gt;_&lt;name&gt; and gives its URL.</summary>
    static async Task<string> SaveFile(Store st, HttpRequest r, IFormFile f, long id)
    {
        var name = new string(Path.GetFileName(f.FileName ?? "").Select(ch => char.IsAsciiLetterOrDigit(ch) || ch is '.' or '_' or '-' ? ch : '_').ToArray());
        if (name.Trim('.', '_') == "") name = "file";
        if (!Path.HasExtension(name)) name += ".jpg"; // the client needs an extension in the URL's last segment
        name = $"{id}_{name}";
        await using (var fs = File.Create(Path.Combine(st.FilesDir, name))) await f.CopyToAsync(fs);
        return $"{BaseUrl(r)}/files/{name}";
    }

    static IResult SendFile(Store st, string name)
    {
        var p = Path.Combine(st.FilesDir, name);
        if (Path.GetFileName(name) != name || !File.Exists(p)) return Msg(404, "Archivo no encontrado.");
        return Results.File(p, new FileExtensionContentTypeProvider().TryGetContentType(name, out var ct) ? ct : "application/octet-stream");
    }

    /// <summary>Stamps the record as changed, saves the list, and answers 202 with the record.</summary>
    static IResult Stored(Store st, JsonArray all, JsonObject rec)
    {
        rec["ServerFechamod"] = DateTime.UtcNow.Ticks;
        st.Save(ExpFile, all);
        return Json(rec.DeepClone(), 202);
    }

    static void MapExpenses(WebApplication app, Store st)
    {
        app.MapPost("/expense/sendExpense", Auth(st, async (c, uid) =>
        {
            var form = c.Request.HasFormContentType ? await c.Request.ReadFormAsync() : null;
            JsonObject sent;
            try { sent = JsonNode.Parse(form?["expense"].ToString() ?? "") as JsonObject; } catch { sent = null; }
            if (sent == null) return Msg(400, "Falta el gasto (parte 'expense' de un multipart/form-data).");
            bool deleted = J.B(sent, "Deleted");
            var all = st.List(ExpFile);
            var rec = Find(all, uid, J.L(sent, "ServerIdGasto"), J.S(sent, "Guid"));
            var id = rec != null ? J.L(rec, "ServerIdGasto") : J.Objs(all).Select(x => J.L(x, "ServerIdGasto")).DefaultIfEmpty(0).Max() + 1;
            if (!deleted || rec == null)
            {
                // The sent fields replace the stored ones; the image URL stays the server's own.
                var copy = (JsonObject)sent.DeepClone();
                copy["ImagenUrl"] = J.S(rec, "ImagenUrl") ?? "";
                if (rec != null) all[all.IndexOf(rec)] = copy; else all.Add(copy);
                rec = copy;
            }
            rec["Deleted"] = deleted;
            rec["ServerIdGasto"] = id;
            rec["IdUsuario"] = uid;
            var file = form.Files.GetFile("file");
            if (file != null && !deleted) rec["ImagenUrl"] = await SaveFile(st, c.Request, file, id);
            return Stored(st, all, rec);
        }));

        app.MapPost("/expense/scanReceipt", Auth(st, async (c, uid) =>
        {
            string guid = c.Request.Query["guid"];
            var file = c.Request.HasFormContentType ? (await c.Request.ReadFormAsync()).Files.GetFile("file") : null;
            if (string.IsNullOrEmpty(guid) || file == null) return Msg(400, "Faltan el guid o el archivo (parte 'file').");
            var all = st.List(ExpFile);
            var rec = Find(all, uid, 0, guid);
            if (rec == null)
                all.Add(rec = new JsonObject
                {
                    ["Guid"] = guid, ["IdUsuario"] = uid, ["ServerIdGasto"] = J.Objs(all).Select(x => J.L(x, "ServerIdGasto")).DefaultIfEmpty(0).Max() + 1,
                    ["Fecha"] = DateTime.Today.ToString("yyyy-MM-ddT00:00:00"), ["Monto"] = 0, ["Observacion"] = "",
                });
            if (long.TryParse(c.Request.Query["fechamod"], out var fm)) rec["Fechamod"] = fm;
            rec["ScanImage"] = true; rec["Scanning"] = true; rec["Deleted"] = false; rec["Synced"] = true;
            rec["ImagenUrl"] = await SaveFile(st, c.Request, file, J.L(rec, "ServerIdGasto"));
            return Stored(st, all, rec);
        }));

        app.MapPost("/expense/getLastSync", Auth(st, (c, uid) =>
        {
            var now = DateTime.UtcNow.Ticks;
            long.TryParse(c.Request.Query["lastSync"], out var since);
            var list = new JsonArray();
            foreach (var x in J.Objs(st.List(ExpFile)).Where(x => J.L(x, "IdUsuario") == uid && J.L(x, "ServerFechamod") > since))
            {
                var e = (JsonObject)x.DeepClone();
                e["ID"] = J.L(x, "ServerIdGasto");
                list.Add(e);
            }
            return Task.FromResult(Json(new JsonObject { ["Expenses"] = list, ["DateSync"] = now }));
        }));

        app.MapPost("/expense/delete", Auth(st, async (c, uid) =>
        {
            var b = await Body(c);
            var all = st.List(ExpFile);
            var rec = Find(all, uid, J.L(b, "ServerIdGasto"), J.S(b, "Guid"));
            if (rec == null) return Msg(404, "Gasto no encontrado.");
            rec["Deleted"] = true;
            Stored(st, all, rec);
            return True();
        }));

        app.MapGet("/files/{name}", (string name) => SendFile(st, name));
        app.MapGet("/comprobantes/{name}/{a}/{b}/{q}/blob.jpg", (string name) => SendFile(st, name));

        app.MapGet("/expense/getGastosExternos", Auth(st, (c, uid) =>
        {
            long.TryParse(c.Request.Query["idTarea"], out var tarea);
            long.TryParse(c.Request.Query["idUsuario"], out var user);
            var list = J.Objs(st.List("externos.json")).Where(x => J.L(x, "IdTarea") == tarea && J.L(x, "IdUsuario") == user);
            return Task.FromResult(Json(new JsonArray(list.Select(x => x.DeepClone()).ToArray())));
        }));

        app.MapPost("/dashboard/getDashboardCount", Auth(st, (c, uid) =>
        {
            int Count(string file, string estado) => J.Objs(st.List(file)).Count(x => J.L(x, "IdUsuario") == uid && J.S(x, "Estado") == estado);
            return Task.FromResult(Json(new JsonObject
            {
                ["AnticiposAprobar"] = Count("anticipos.json", "PendienteAprobacion"),
                ["RendicionesAprobar"] = Count("rendiciones.json", "PendienteAprobacion"),
                ["AnticiposRendir"] = Count("anticipos.json", "Aprobado"),
                ["RendicionesBorrador"] = Count("rendiciones.json", "Borrador"),
            }));
        }));
    }
}
