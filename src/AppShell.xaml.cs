using CYBERO.MobileMaui.ViewModels;
using CYBERO.MobileMaui.Views;

namespace CYBERO.MobileMaui
{
    public partial class AppShell : Shell
    {
        public AppShell()
        {

            InitializeComponent();

            BindingContext = new AppShellViewModel();


            // MAIN
            // These routes can be pushed onto any section with Shell navigation, unlike the menu
            // routes declared in AppShell.xaml.
            Routing.RegisterRoute("ExpensePage", typeof(ExpensePage));
            Routing.RegisterRoute("CameraPage", typeof(CameraPage));
            Routing.RegisterRoute("SamlPage", typeof(Views.Startup.SamlPage));

            // OTHER
            Routing.RegisterRoute("ReceiptPage", typeof(ReceiptPage));


            // BROWSER
            Routing.RegisterRoute("NuevoAnticipo", typeof(BrowserPage));
            // Each of these names opens the same BrowserPage type, and the route name is the only
            // difference between them. Renaming one changes the route that navigation calls must
            // use.
            Routing.RegisterRoute("Anticipo", typeof(BrowserPage));
            Routing.RegisterRoute("NuevaRendicion", typeof(BrowserPage));
            Routing.RegisterRoute("NuevaRendicionTc", typeof(BrowserPage));
            Routing.RegisterRoute("Rendicion", typeof(BrowserPage));


        }
    }
}
