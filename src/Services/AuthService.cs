/*
 * Checks sign-in state and delegates sign-out to the shared helper.
 */
using CYBERO.MobileMaui.Helpers;

namespace CYBERO.MobileMaui.Services;

public class AuthService
{
    private readonly ISharedHelper _sharedHelper;

    public AuthService(ISharedHelper sharedHelper)
    {
        _sharedHelper = sharedHelper;
    }

    public Task<bool> IsUserLogin()
    {
        // Signed in only when both the in-memory settings and the saved preference exist.
        return Task.FromResult(App.UserSettingDetails != null && Preferences.ContainsKey("UserSettingDetails"));
    }

    public async Task SignoutUser()
    {
        await _sharedHelper.Logout();
    }
}
