/*
 * Completes a SAML-based sign-in from a JSON payload and handles sign-out. LoginSaml reads the
 * cipher text, IV and email and exchanges them through LoginService.Authenticate for tokens. It
 * builds the user settings the same way ReAuthenticate does and stores them in Preferences and in
 * App.UserSettingDetails. It then replaces the flyout header, starts a sync and navigates to the
 * dashboard. Logout removes the stored settings and returns to the login page.
 */
using Newtonsoft.Json;
using Microsoft.Maui.Storage;
using CommunityToolkit.Maui.Alerts;
using CYBERO.MobileMaui.Models;
using CYBERO.MobileMaui.Controls;
using CYBERO.MobileMaui.Services;

namespace CYBERO.MobileMaui.Helpers
{
    public class SharedHelper : ISharedHelper
    {
        private readonly ISyncHelper _syncHelper;

        public SharedHelper(ISyncHelper syncHelper)
        {
            _syncHelper = syncHelper;
        }

        /// <summary>
        /// Order matters here. App.UserSettingDetails is set before Sync starts, because Sync reads
        /// IdUsuario and the token from it. Sync is started without being awaited, so navigation
        /// does not wait for it and its exceptions are not observed here.
        /// </summary>
        public async Task LoginSaml(string content)
        {
            try
            {
                var samlData = JsonConvert.DeserializeObject<TokenSaml>(content);
                var token = await LoginService.Authenticate(samlData.Ciphered, samlData.IV, samlData.Email);
                var configuracion = JsonConvert.DeserializeObject<Models.Configuracion>(token.configuracion);
                var userSettingDetails = new UserSetting()
                {
                    IdUsuario = configuracion.user.idUsuario,
                    Nombre = configuracion.user.nombre,
                    Apellido = configuracion.user.apellido,
                    Email = configuracion.user.email,
                    Token = "Bearer " + token.access_token,
                    RefreshToken = token.refresh_token,
                    Moneda = configuracion.idMoneda,
                    IdEmpresa = configuracion.user.idEmpresa,
                    ShowMagicScan = configuracion.showMagicScan,
                    ShowRendTcNew = configuracion.showRendTcNew
                };

                if (Preferences.ContainsKey("UserSettingDetails"))
                {
                    Preferences.Remove("UserSettingDetails");
                }
                var userStr = JsonConvert.SerializeObject(userSettingDetails);
                Preferences.Set("UserSettingDetails", userStr);
                App.UserSettingDetails = userSettingDetails;
                Shell.Current.FlyoutHeader = new FlyoutHeaderControl();
                _syncHelper.Sync();
                await Shell.Current.GoToAsync("//DashboardPage");
            }
            catch (Exception ex)
            {
                // Not awaited. Content that is a server error body shows its Message; any other
                // failure shows its own message.
                Logout();
                SyncError resultAPI = null;
                try { resultAPI = JsonConvert.DeserializeObject<SyncError>(content); } catch (JsonException) { }
                // The token source is never cancelled, so Show runs to completion.
                var cts = new System.Threading.CancellationTokenSource();
                await Toast.Make(resultAPI?.Message ?? ex.Message).Show(cts.Token);
            }
        }

        /// <summary>
        /// Only the persisted entry is removed. App.UserSettingDetails in memory keeps its values,
        /// including the token.
        /// </summary>
        public async Task Logout()
        {
            if (Preferences.ContainsKey("UserSettingDetails"))
            {
                Preferences.Remove("UserSettingDetails");
            }
            await Shell.Current.GoToAsync("//LoginPage");
        }
    }
}
