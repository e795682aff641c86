namespace CYBERO.MobileMaui.Services;

/// <summary>
/// Server addresses and client keys. TE_BASE_URL and TE_APP_URL point the app at its server;
/// BASE_URL carries no path.
/// </summary>
public static class UtilService
{
    public static readonly string BASE_URL = (Environment.GetEnvironmentVariable("TE_BASE_URL") ?? "http://localhost:5080").TrimEnd('/');
    public static readonly string APP_URL = (Environment.GetEnvironmentVariable("TE_APP_URL") ?? BASE_URL).TrimEnd('/');
    public const string API_VERSION = "1.0";
    public const string CLIENT_ID = "TE.MobileMaui";
    public static readonly string CLIENT_SECRET = Environment.GetEnvironmentVariable("TE_CLIENT_SECRET") ?? "";
    public const string AUTH_URI = "/token";
}
