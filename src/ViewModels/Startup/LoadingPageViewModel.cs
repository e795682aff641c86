using Newtonsoft.Json;
using CYBERO.MobileMaui.Controls;
using CYBERO.MobileMaui.Models;

namespace CYBERO.MobileMaui.ViewModels.Startup;

/// <summary>
/// Decides the first page once the loading page is up: the dashboard for a stored session, else
/// the login page.
/// </summary>
public partial class LoadingPageViewModel : BaseViewModel
{
    public LoadingPageViewModel()
    {
        Application.Current.Dispatcher.Dispatch(async () => await Start());
    }

    async Task Start()
    {
        var settings = Preferences.Get("UserSettingDetails", null);
        if (String.IsNullOrEmpty(settings))
        {
            await Shell.Current.GoToAsync("//LoginPage");
            return;
        }
        App.UserSettingDetails = JsonConvert.DeserializeObject<UserSetting>(settings);
        Shell.Current.FlyoutHeader = new FlyoutHeaderControl();
        await Shell.Current.GoToAsync("//DashboardPage");
    }
}
