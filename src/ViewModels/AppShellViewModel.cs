/*
 * Logout command for the shell: closes the flyout, then resolves the shared helper from the app's
 * services and signs out.
 */
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using CYBERO.MobileMaui.Helpers;

namespace CYBERO.MobileMaui.ViewModels;

public partial class AppShellViewModel : BaseViewModel
{
    [RelayCommand]
    async Task Logout()
    {
        Shell.Current.FlyoutIsPresented = false;
        await IPlatformApplication.Current.Services.GetRequiredService<ISharedHelper>().Logout();
    }
}
