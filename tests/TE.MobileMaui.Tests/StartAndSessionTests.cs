/*
 * Tests app start-up, single sign-on, token renewal, the dashboard counters and logout, each on a
 * fresh phone from TestPhone. The first page depends on the UserSettingDetails preference, so
 * tests seed a preferences.json or check that key to follow the session. Sign-in runs through the
 * server's sign-in page, and toasts and screen content are read from the text Do returns.
 */
using Newtonsoft.Json;
using CYBERO.MobileMaui;
using CYBERO.MobileMaui.Handlers;
using CYBERO.MobileMaui.Helpers;
using CYBERO.MobileMaui.Models;
using CYBERO.MobileMaui.Services;
using CYBERO.MobileMaui.Views;
using CYBERO.MobileMaui.Views.Startup;
using TE.Host;
using static TE.MobileMaui.Tests.TestPhone;

namespace TE.MobileMaui.Tests;

public class StartAndSessionTests
{
    [Fact]
    public void Start_ShowsLoginWithoutSession_AndDashboardWithStoredSession()
    {
        var phone = Start();
        Assert.IsType<LoginPage>(Current);

        // A new data folder with a preferences.json holding a serialized UserSetting under
        // UserSettingDetails acts as a stored session; the value is itself a JSON string nested in
        // the dictionary.
        var data = Directory.CreateTempSubdirectory("te-phone").FullName;
        var settings = new UserSetting { IdUsuario = 41, Nombre = "Eva", Apellido = "Paz", Email = "eva@example.com", Token = "Bearer x" };
        File.WriteAllText(Path.Combine(data, "preferences.json"), JsonConvert.SerializeObject(new Dictionary<string, string> { ["UserSettingDetails"] = JsonConvert.SerializeObject(settings) }));
        phone = Start(data);
        Assert.IsType<DashboardPage>(Current);
        Assert.Equal("eva@example.com", App.UserSettingDetails.Email);
        // The flyout header image is loaded from UtilService.APP_URL.
        Assert.Contains("flyout: image " + UtilService.APP_URL, phone.Do("show"));
    }

    [Fact]
    public void SignIn_StoresSessionAndShowsDashboard_BadEmailToastsAndStays()
    {
        var phone = Start();
        // A malformed email must give a toast starting with El correo and leave LoginPage showing.
        var screen = phone.Do("tap Login", $"web {BaseUrl}/saml/login?email=no-es-correo", "wait 2.5");
        Assert.Contains("[toast] El correo", screen);
        Assert.IsType<LoginPage>(Current);
        // A deep link whose token is not JSON surfaces the parser's message as a toast instead of
        // signing in.
        Assert.Contains("[toast] Unexpected character", phone.Do("link https://mobilelink.example/login?token=notjson", "wait 3"));
        Assert.IsType<LoginPage>(Current);

        // The 2.5 second wait lets the redirect back into the app store the session before Current
        // is checked.
        phone.Do("tap Login", $"web {BaseUrl}/saml/login?email=sso@example.com", "wait 2.5");
        Assert.IsType<DashboardPage>(Current);
        Assert.Equal("sso@example.com", App.UserSettingDetails.Email);
        Assert.StartsWith("Bearer ", App.UserSettingDetails.Token);
        Assert.True(Preferences.ContainsKey("UserSettingDetails"));
        Assert.Contains("sso@example.com", phone.Do("show"));
    }

    [Fact]
    public async Task DeniedRequest_RenewsTokenOnceAndRetries_RefusedRenewalIsInvalidToken()
    {
        SignedIn("renew@example.com");
        var refresh = App.UserSettingDetails.RefreshToken;
        // With an expired token the first request is denied; GetDashboardCount must renew once
        // with the refresh token and retry, and the renewal replaces RefreshToken.
        App.UserSettingDetails.Token = "Bearer expired";
        var dashboard = await DashboardService.GetDashboardCount();
        Assert.NotNull(dashboard);
        Assert.NotEqual(refresh, App.UserSettingDetails.RefreshToken);

        App.UserSettingDetails.Token = "Bearer expired";
        // With an unknown refresh token the renewal is refused, and the call throws with message
        // invalid_token instead of retrying again; ReAuthenticate reports the same refusal through
        // hasError.
        App.UserSettingDetails.RefreshToken = "unknown";
        var error = await Assert.ThrowsAsync<Exception>(() => DashboardService.GetDashboardCount());
        Assert.Equal("invalid_token", error.Message);
        Assert.True((await BaseRequests.ReAuthenticate("unknown")).hasError);
    }

    [Fact]
    public void Dashboard_ShowsServerCountersAfterSync_AndOffersNewExpense()
    {
        var phone = SignedIn("dash@example.com");
        var id = App.UserSettingDetails.IdUsuario;
        // Two Aprobado advances and one PendienteAprobacion for this user give AnticiposRendir 2
        // and AnticiposAprobar 1; the single Borrador report gives RendicionesBorrador 1.
        WriteServerFile("anticipos.json", new[] {
            new { Id = 1, IdUsuario = id, Titulo = "a", Estado = "PendienteAprobacion", Monto = 1.0 },
            new { Id = 2, IdUsuario = id, Titulo = "b", Estado = "Aprobado", Monto = 1.0 },
            new { Id = 3, IdUsuario = id, Titulo = "c", Estado = "Aprobado", Monto = 1.0 } });
        WriteServerFile("rendiciones.json", new[] { new { Id = 4, IdUsuario = id, Titulo = "d", Estado = "Borrador", Monto = 1.0 } });
        Await(() => phone.Service<ISyncHelper>().Sync());
        // Counters reach the screen after Sync ends, so the screen is polled for up to ten
        // seconds.
        Assert.True(Eventually(() => phone.Do("show").Contains("AnticiposRendir = 2")));
        var screen = phone.Do("show");
        Assert.Contains("AnticiposAprobar = 1", screen);
        Assert.Contains("RendicionesBorrador = 1", screen);
        Assert.Contains("RendicionesAprobar = 0", screen);

        phone.Do("tap NewExpense");
        Assert.Equal("Nuevo gasto", Current.Title);
    }

    [Fact]
    public void Logout_FromFlyoutFooter_ShowsLoginAndRestartStaysLoggedOut()
    {
        var phone = SignedIn("bye@example.com");
        phone.Do("tap Cerrar sesión");
        Assert.IsType<LoginPage>(Current);
        Assert.False(Preferences.ContainsKey("UserSettingDetails"));
        // Restarting on the same data folder shows logout removed the stored session, not only the
        // page.
        Start(phone.Data);
        Assert.IsType<LoginPage>(Current);
    }
}
