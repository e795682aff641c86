using CommunityToolkit.Mvvm.Input;

namespace CYBERO.MobileMaui.ViewModels.Startup;

public partial class LoginPageViewModel : BaseViewModel
{
    /// <summary>
    /// Single sign-on runs in the sign-in page.
    /// </summary>
    [RelayCommand]
    async Task Login() => await Shell.Current.GoToAsync("//SamlPage");
}
