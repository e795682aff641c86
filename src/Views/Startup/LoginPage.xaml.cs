/*
 * Builds the login page from XAML and binds the injected view model as its context.
 */
using CYBERO.MobileMaui.ViewModels.Startup;

namespace CYBERO.MobileMaui.Views.Startup;

public partial class LoginPage : ContentPage
{
    public LoginPage(LoginPageViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }
}
