/*
 * Maps the numeric Type to a server web page and a title, and adds a New toolbar item on the two
 * list pages that have one. It builds the page URL with the session token and, for single-item
 * pages, the id from navigation.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CYBERO.MobileMaui.Resources.Translations;
using CYBERO.MobileMaui.Services;

namespace CYBERO.MobileMaui.ViewModels;

/// <summary>
/// A web module of the server, opened with the user's session.
/// </summary>
public partial class BrowserPageViewModel : BaseViewModel, IQueryAttributable
{
    /// <summary>
    /// Set before Initialize; an unmapped value gives an empty title and leaves UrlSource as it
    /// was.
    /// </summary>
    public short Type { get; set; }

    [ObservableProperty]
    string urlSource;

    string id;

    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        // Only Types 13 and 24 put this id in the URL.
        if (query.ContainsKey("id"))
            id = query["id"].ToString();
    }

    public Task Initialize(IList<ToolbarItem> toolbarItems)
    {
        var (page, title) = Type switch
        {
            10 => ("Anticipos", AppTranslations.MenuAnticipos),
            11 => ("NuevoAnticipo", AppTranslations.BrowserNuevoAnticipo),
            12 => ("AprobarAnticipo", AppTranslations.MenuAprobarAnticipos),
            13 => ("Anticipo", AppTranslations.BrowserAnticipo),
            20 => ("Rendiciones", AppTranslations.MenuRendiciones),
            21 => ("NuevaRendicion", AppTranslations.BrowserNuevaRendicion),
            22 => ("NuevaRendicionTc", AppTranslations.BrowserNuevaRendicionTc),
            23 => ("AprobarRendicion", AppTranslations.MenuAprobarRendiciones),
            24 => ("Rendicion", AppTranslations.BrowserRendicion),
            30 => ("FondosFijos", AppTranslations.MenuFondosFijos),
            _ => (null, "")
        };
        Title = title;

        // List pages lead to their new-item routes.
        toolbarItems.Clear();
        // Type 10 leads to NuevoAnticipo, and Type 20 to NuevaRendicionTc or NuevaRendicion
        // depending on ShowRendTcNew; other types get no button.
        var newRoute = Type == 10 ? "NuevoAnticipo" : Type == 20 ? (App.UserSettingDetails.ShowRendTcNew ? "NuevaRendicionTc" : "NuevaRendicion") : null;
        if (newRoute != null)
            toolbarItems.Add(new ToolbarItem { Text = AppTranslations.BrowserNuevo, Command = new AsyncRelayCommand(() => Shell.Current.GoToAsync(newRoute)) });

        if (page != null)
        {
            // The Bearer prefix is dropped, and token and id are escaped, with null becoming
            // empty. For example, Type 13 with id 7 gives APP_URL/mobile/Anticipo?token=...&id=7.
            var token = App.UserSettingDetails.Token?.Replace("Bearer ", "");
            UrlSource = $"{UtilService.APP_URL}/mobile/{page}?token={Uri.EscapeDataString(token ?? "")}" + (Type is 13 or 24 ? $"&id={Uri.EscapeDataString(id ?? "")}" : "");
        }
        return Task.CompletedTask;
    }

    public void ShowIndicator(bool show)
    {
        IsBusy = show;
    }
}
