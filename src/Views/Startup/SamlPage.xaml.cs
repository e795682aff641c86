using CommunityToolkit.Mvvm.Messaging;
using CYBERO.MobileMaui.Models;
using CYBERO.MobileMaui.Services;

namespace CYBERO.MobileMaui.Views.Startup;

/// <summary>
/// The sign-in page of the server; the app link it ends on goes to the app's deep-link handling.
/// </summary>
public partial class SamlPage : ContentPage
{
    public SamlPage()
    {
        InitializeComponent();
        webView.Source = UtilService.APP_URL + "/saml/login";
    }

    private void webView_Navigating(object sender, WebNavigatingEventArgs e)
    {
        if (Uri.TryCreate(e.Url, UriKind.Absolute, out var uri) && uri.Host.EndsWith("mobilelink.example", StringComparison.OrdinalIgnoreCase))
        {
            e.Cancel = true;
            WeakReferenceMessenger.Default.Send(new DeepLinkReceived(e.Url));
        }
    }
}
