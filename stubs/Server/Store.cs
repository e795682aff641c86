// Stands in for the expense app's server: a local replacement used for runs and tests, not the real service.
// State is kept in JSON files in one folder, re-read on every request so a tester may edit them by hand;
// the server handles one request at a time, so no further locking is needed here.
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace TE.Server;

public class Store
{
    public readonly string Dir;
    static readonly JsonSerializerOptions Pretty = new() { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    public Store(string dir)
    {
        Dir = Path.GetFullPath(dir);
        Directory.CreateDirectory(FilesDir);
    }

    public string FilesDir => Path.Combine(Dir, "files");

    public JsonNode Load(string file)
    {
        var p = Path.Combine(Dir, file);
        if (!File.Exists(p)) return null;
        var text = File.ReadAllText(p);
        return string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text);
    }

    /// <summary>The file's list, or an empty one when the file is missing.</summary>
    public JsonArray List(string file) => Load(file) as JsonArray ?? new JsonArray();

    public void Save(string file, JsonNode node)
    {
        var p = Path.Combine(Dir, file);
        File.WriteAllText(p + ".tmp", node.ToJsonString(Pretty));
        File.Move(p + ".tmp", p, true);
    }
}

/// <summary>Lenient readers for hand-edited JSON: exact property name first, then any casing.</summary>
public static class J
{
    public static readonly JsonSerializerOptions Opt = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    public static JsonNode G(JsonNode o, string k)
    {
        if (o is not JsonObject j) return null;
        if (j.TryGetPropertyValue(k, out var v)) return v;
        foreach (var p in j) if (string.Equals(p.Key, k, StringComparison.OrdinalIgnoreCase)) return p.Value;
        return null;
    }

    public static string S(JsonNode o, string k) => G(o, k) is JsonValue v ? v.ToString() : null;
    public static long L(JsonNode o, string k) => long.TryParse(S(o, k), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : 0;
    public static double D(JsonNode o, string k) => double.TryParse(S(o, k), NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : 0;
    public static bool B(JsonNode o, string k, bool def = false) => bool.TryParse(S(o, k), out var v) ? v : def;
    public static IEnumerable<JsonObject> Objs(JsonArray a) => a.OfType<JsonObject>();
}
