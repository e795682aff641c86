/*
 * Shows a web view for one category chosen by the current shell route: on arrival, the last route
 * segment becomes a numeric Type on the view model before it initializes with the page's toolbar.
 * Navigation events toggle the view model's loading indicator, divert receipt links to
 * ReceiptPage, and back presses step through web history first.
 */
using System.Linq;

namespace CYBERO.MobileMaui.Views;
public partial class BrowserPage : ContentPage
{
    ViewModels.BrowserPageViewModel VM;
    int history = 0;
    public BrowserPage(ViewModels.BrowserPageViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = VM = viewModel;        
    }

    protected override async void OnNavigatedTo(NavigatedToEventArgs args)
    {
        VM.Type = GetCategoryIdFromRoute();
        await VM.Initialize(ToolbarItems);
        base.OnNavigatedTo(args);
    }

    /// <summary>
    /// Codes group by tens per family (1x Anticipos, 2x Rendiciones, 30 FondosFijos); e.g. a route
    /// ending "/NuevaRendicion" gives 21, any unlisted segment gives 0.
    /// </summary>
    short GetCategoryIdFromRoute()
    {
        var path = Shell.Current.CurrentState.Location.OriginalString.Split(@"/").LastOrDefault();
        switch (path)
        {
            case "Anticipos": return 10;
            case "NuevoAnticipo": return 11;
            case "AprobarAnticipo": return 12;
            case "Anticipo": return 13;
            case "Rendiciones": return 20;
            case "NuevaRendicion": return 21;
            case "NuevaRendicionTc": return 22;
            case "AprobarRendicion": return 23;
            case "Rendicion": return 24;
            case "FondosFijos": return 30;
            default: return 0;   
        }
    }

    private async void webview_Navigated(object sender, WebNavigatedEventArgs e)
    {
        VM.ShowIndicator(false);
        // A loaded URL containing "about" is skipped by going forward again when forward history
        // exists.
        if (e.Url.IndexOf("about") >= 0 && webView.CanGoForward)
            webView.GoForward();
    }

    private async void webview_Navigating(object sender, WebNavigatingEventArgs e)
    {
        // Such links never load here, and the indicator is not shown for them; the full URL goes
        // to ReceiptPage as Receipt.
        if (e.Url.IndexOf("/comprobantes/") > 0)
        {
            e.Cancel = true;
            await Shell.Current.GoToAsync("ReceiptPage?Receipt=" + e.Url + "&reTakePhoto=false");
        }
        else
            VM.ShowIndicator(true);
    }

    protected override bool OnBackButtonPressed()
    {        
        base.OnBackButtonPressed();        
        // Back moves within the web history while possible; without history the press goes on
        // to the shell, which leaves the page.
        if (webView.CanGoBack)
        {
            webView.GoBack();             
            return true;
        }
        return base.OnBackButtonPressed();
    }
}
