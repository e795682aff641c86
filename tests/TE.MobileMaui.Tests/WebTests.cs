/*
 * Tests the web module pages. Each route opens BrowserPage with a Type number and a server URL
 * carrying the session token; receipt links open ReceiptPage, and back walks browser history. Deep
 * links open the module, the system launcher or nothing, and the theme switch swaps resource
 * dictionaries and the status bar. Screen text lists each loaded address with its HTTP status, and
 * most asserts follow navigation through it.
 */
using System.Reflection;
using CYBERO.MobileMaui;
using CYBERO.MobileMaui.Views;
using TE.Host;
using static TE.MobileMaui.Tests.TestPhone;

namespace TE.MobileMaui.Tests;

public class WebTests
{
    [Fact]
    public void Modules_OpenTheirPageWithTheSession_ReceiptLinksOpenTheViewer_BackWalksHistory()
    {
        var phone = SignedIn("web@example.com");
        // Tokens go into module URLs without their Bearer prefix.
        var token = App.UserSettingDetails.Token.Replace("Bearer ", "");
        WriteServerFile("rendiciones.json", new[] { new { Id = 31, IdUsuario = App.UserSettingDetails.IdUsuario, Titulo = "Viaje", Estado = "Borrador", Monto = 10.0, Comprobantes = new[] { "1_ticket.jpg" } } });
        // Each tuple is route, page title and Type. The URL path drops the two leading slashes, so
        // //Anticipos loads BaseUrl/mobile/Anticipos?token=....
        foreach (var (route, title, type) in new[] { ("//Anticipos", "Anticipos", 10), ("//AprobarAnticipo", "Aprobar anticipos", 12), ("//AprobarRendicion", "Aprobar rendiciones", 23), ("//FondosFijos", "Fondos fijos", 30), ("//Rendiciones", "Rendiciones", 20) })
        {
            var screen = phone.Do($"go {route}", "show");
            Assert.Contains($"page: BrowserPage \"{title}\"", screen);
            Assert.Contains($"Type = {type}", screen);
            Assert.Contains($"web {BaseUrl}/mobile/{route[2..]}?token={token} (200)", screen);
        }
        var list = phone.Do("show");
        Assert.Contains("Viaje", list);
        Assert.Contains("toolbar \"Nuevo\"", list);

        // Opening a detail page inside the browser and going back must reload the Rendiciones list
        // URL.
        phone.Do($"web {BaseUrl}/mobile/Rendicion?id=31&token={token}");
        Assert.Contains("Viaje", phone.Do("show"));
        phone.Do("back");
        Assert.Contains($"web {BaseUrl}/mobile/Rendiciones?token={token} (200)", phone.Do("show"));

        // A comprobantes image address loaded in the browser is taken over by ReceiptPage.
        phone.Do($"web {BaseUrl}/comprobantes/1_ticket.jpg/960/720/70/blob.jpg");
        Assert.IsType<ReceiptPage>(Current);
        phone.Do("back");

        Assert.Contains("page: BrowserPage \"Nueva rendición\"", phone.Do("tap Nuevo", "show"));
        Assert.Contains("page: BrowserPage \"Rendiciones\"", phone.Do("back", "show"));
        // With ShowRendTcNew set, the page is entered again before Nuevo, which then opens
        // NuevaRendicionTc.
        App.UserSettingDetails.ShowRendTcNew = true;
        Assert.Contains($"/mobile/NuevaRendicionTc?token={token} (200)", phone.Do("go //Anticipos", "go //Rendiciones", "tap Nuevo", "show"));
        Assert.Contains("Nuevo anticipo", phone.Do("go //Anticipos", "tap Nuevo", "show"));
        // A forged token in the URL is answered with 401.
        Assert.Contains("(401)", phone.Do($"web {BaseUrl}/mobile/Anticipos?token=forged", "show"));
    }

    [Fact]
    public void RouteNames_GiveTheirTypes_UnknownGivesZero()
    {
        var phone = SignedIn("routes@example.com");
        var types = new Dictionary<string, short>();
        foreach (var route in new[] { "Anticipo?id=5", "NuevoAnticipo", "NuevaRendicion", "NuevaRendicionTc", "Rendicion?id=6" })
        {
            // Each sub-route is reached from Anticipos; the expected Types are 13, 11, 21, 22 and
            // 24 in the order listed.
            phone.Do("go //Anticipos", $"go {route}");
            types[route] = ((CYBERO.MobileMaui.ViewModels.BrowserPageViewModel)Current.BindingContext).Type;
        }
        Assert.Equal(new short[] { 13, 11, 21, 22, 24 }, types.Values);
        Assert.Contains("id=6", ((CYBERO.MobileMaui.ViewModels.BrowserPageViewModel)Current.BindingContext).UrlSource);

        phone.Do("go //ExpensesPage");
        // A BrowserPage built outside navigation, while ExpensesPage is current, has no module
        // route, so the private GetCategoryIdFromRoute, called on the UI thread, must give 0.
        var browser = (BrowserPage)Activator.CreateInstance(typeof(BrowserPage), new CYBERO.MobileMaui.ViewModels.BrowserPageViewModel());
        short unknown = 1;
        Phone.Run(() => unknown = (short)typeof(BrowserPage).GetMethod("GetCategoryIdFromRoute", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(browser, null));
        Assert.Equal(0, unknown);
    }

    [Fact]
    public void DeepLinks_OpenTheModule_OtherPathsOpenOutside_OtherHostsAreIgnored()
    {
        var phone = SignedIn("links@example.com");
        // rendicionview.aspx and anticipoview.aspx links on the app's link host open the matching
        // module, with the id appended after the token.
        var screen = phone.Do("link https://mobilelink.example/rendicionview.aspx?id=7", "wait 2.5", "show");
        Assert.Contains("page: BrowserPage \"Rendición\"", screen);
        Assert.Contains("/mobile/Rendicion?token=", screen);
        Assert.Contains("&id=7 (200)", screen);
        Assert.Contains("&id=9 (200)", phone.Do("link https://mobilelink.example/anticipoview.aspx?id=9", "wait 2.5", "show"));
        // Other paths on the same host go to the system launcher.
        Assert.Contains("[launcher] opened https://mobilelink.example/ayuda", phone.Do("link https://mobilelink.example/ayuda", "wait 2.5"));

        var before = Current;
        // A link on another host leaves the current page and opens nothing.
        screen = phone.Do("link https://other.example/rendicionview.aspx?id=8", "wait 2.5");
        Assert.Same(before, Current);
        Assert.DoesNotContain("[launcher]", screen);
    }

    [Fact]
    public void Theme_SwapsTheDictionariesAndTheStatusBar()
    {
        var phone = Start();
        // The same MergedDictionaries collection is checked after each switch, so the swap must
        // change it in place.
        var dictionaries = Application.Current.Resources.MergedDictionaries;
        var screen = phone.Do("theme dark");
        Assert.Contains(dictionaries, d => d is CYBERO.MobileMaui.Themes.DarkTheme);
        Assert.DoesNotContain(dictionaries, d => d is CYBERO.MobileMaui.Themes.LightTheme);
        // Dark theme pairs LightContent status bar text with #141414, and light pairs DarkContent
        // with #FFFFFF.
        Assert.Contains("[status bar] style LightContent", screen);
        Assert.Contains("[status bar] color #141414", screen);

        screen = phone.Do("theme light");
        Assert.Contains(dictionaries, d => d is CYBERO.MobileMaui.Themes.LightTheme);
        Assert.DoesNotContain(dictionaries, d => d is CYBERO.MobileMaui.Themes.DarkTheme);
        Assert.Contains("[status bar] style DarkContent", screen);
        Assert.Contains("[status bar] color #FFFFFF", screen);
    }
}
