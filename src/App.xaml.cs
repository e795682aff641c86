/*
 * Sets up the application: it wires theme switching, window-activation sync and deep-link
 * handling, and holds app-wide static helpers for settings, connectivity and toasts. Deep links
 * arrive either through the platform app-link override or as a DeepLinkReceived message. Both
 * paths end in HandleDeepLink, which only acts on one host and its subdomains. That method reads
 * the first path segment and either logs in with a SAML token, navigates to a Shell route with an
 * id, or opens the link externally. Theme changes from the platform swap the merged theme
 * dictionaries and restyle the status bar.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using System.Net;
using CYBERO.MobileMaui.Helpers;
using CYBERO.MobileMaui.Models;

namespace CYBERO.MobileMaui
{
    public partial class App : Application
    {
        /// <summary>
        /// Injected through the constructor; used by CreateWindow to sync each time the window is
        /// activated.
        /// </summary>
        private readonly ISyncHelper _syncHelper;
        private readonly ISharedHelper _sharedHelper;
        public const short CodigoNovedad = 2;
        /// <summary>
        /// Static and shared app-wide; SavePreferenceUserSettingDetails persists whatever this
        /// holds at the time of the call.
        /// </summary>
        public static UserSetting UserSettingDetails;
        public static event EventHandler SelectedThemeChanged;


        public App(ISyncHelper syncHelper, ISharedHelper sharedHelper)
        {
            InitializeComponent();

            _syncHelper = syncHelper;
            _sharedHelper = sharedHelper;
            // Each platform theme change re-runs setTheme so resources and status bar follow the
            // new theme.
            Current.RequestedThemeChanged += (s, a) =>
            {
                setTheme();
            };
                       

            // Registers this instance as the recipient, so deep links raised elsewhere as
            // DeepLinkReceived messages reach HandleDeepLink.
            WeakReferenceMessenger.Default.Register<DeepLinkReceived>(this, (r, m) =>
            {
                var url = m.Value;
                // Waits two seconds before handling; returning false stops the timer, so the
                // callback runs once per message.
                Current.Dispatcher.StartTimer(TimeSpan.FromSeconds(2), () =>
                {
                    if (Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out var uri))
                    {
                        _ = HandleDeepLink(uri);
                    }
                    return false;
                });
                
                

            });

            MainPage = new AppShell();
            _sharedHelper = sharedHelper;
        }

         protected override void OnStart()
        {
            if (PlatformAppTheme == AppTheme.Light)
            {
                Current.UserAppTheme = AppTheme.Dark;
            }
            else
            {
                Current.UserAppTheme = AppTheme.Light;
            }
            base.OnStart();
        }
        protected override Window CreateWindow(IActivationState? activationState)
        {
            var window = base.CreateWindow(activationState);
            // Runs a sync on every activation, not only the first, so returning to the app
            // triggers it again.
            window.Activated += (s, e) => { _syncHelper.Sync(); };
            return window;
        }
        /// <summary>
        /// Unlike the message path, platform app links are handled immediately, with no delay.
        /// </summary>
        protected override async void OnAppLinkRequestReceived(Uri uri)
        {
            base.OnAppLinkRequestReceived(uri);
            await HandleDeepLink(uri);
        }

        private async Task HandleDeepLink(Uri uri)
        {
            if (uri.Host.Equals("mobilelink.example", StringComparison.OrdinalIgnoreCase)
                || uri.Host.EndsWith(".mobilelink.example", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    if (uri.Segments != null && uri.Segments.Length >= 2)
                    {
                        var action = uri.Segments[1].Replace("/", "");
                        var query = uri.Query.Replace("?", "");

                        switch (action.ToLower())
                        {
                            case "login":
                                {
                                    if (!String.IsNullOrEmpty(query))
                                    {
                                        // For query "token=a%2Bb" this yields "token=a%2Bb";
                                        // splitting on '=' keeps "a%2Bb", which UrlDecode turns
                                        // into "a+b". Text after any second '=' is not kept.
                                        var param = query.Split('&').Where(x => x.StartsWith("token")).FirstOrDefault();
                                        
                                        if(param != null)
                                        {
                                            var tokenUrl = param.Split('=')[1];
                                            var token = System.Net.WebUtility.UrlDecode(tokenUrl);
                                            // Awaited, so an exception thrown by LoginSaml ends up
                                            // in the catch below.
                                            await Task.Run(async () => { await _sharedHelper.LoginSaml(token); });
                                        }
                                       
                                    }


                                }
                                break;
                            case "rendicionview.aspx":
                                {
                                    if (!String.IsNullOrEmpty(query))
                                    {
                                        var param = query.Split('&').Where(x => x.StartsWith("id")).FirstOrDefault();
                                        if (param != null)
                                        {
                                            var id = param.Split('=')[1];
                                            // The id text goes into the Shell route query exactly
                                            // as it appeared in the link, without decoding.
                                            await Shell.Current.GoToAsync("Rendicion?id=" + id);
                                        }
                                    }
                                }
                                break;
                            case "anticipoview.aspx":
                                {
                                    if (!String.IsNullOrEmpty(query))
                                    {
                                        var param = query.Split('&').Where(x => x.StartsWith("id")).FirstOrDefault();
                                        if(param != null)
                                        {
                                            var id = param.Split('=')[1];
                                            await Shell.Current.GoToAsync("Anticipo?id=" + id);
                                        }
                                        
                                    }
                                }
                                break;
                            default:
                                // Any other action on the matching host is handed to the system to
                                // open.
                                Launcher.TryOpenAsync(uri);
                                break;
                        }
                    }
                }
                catch
                {

                }
            }

        }
        private void setTheme()
        {
            var mergedDictionaries = Current.Resources.MergedDictionaries;
            if (mergedDictionaries != null)
            {
                if (PlatformAppTheme == AppTheme.Dark)
                {
                      
                    // The opposite theme dictionary is removed before the new one is added, so
                    // lookups resolve against the current theme's values.
                    var lightTheme = mergedDictionaries.OfType<Themes.LightTheme>().FirstOrDefault();
                    if (lightTheme is not null)
                    {
                        mergedDictionaries.Remove(lightTheme);
                    }
                    mergedDictionaries.Add(new Themes.DarkTheme());
                    Current.UserAppTheme = AppTheme.Dark;
                    // Dark theme gets light status-bar content; the light branch below uses dark
                    // content.
                    CommunityToolkit.Maui.Core.Platform.StatusBar.SetStyle(CommunityToolkit.Maui.Core.StatusBarStyle.LightContent);

                }
                else
                {
                    var darkTheme = mergedDictionaries.OfType<Themes.DarkTheme>().FirstOrDefault();
                    if (darkTheme is not null)
                    {
                        mergedDictionaries.Remove(darkTheme);
                    }
                    mergedDictionaries.Add(new Themes.LightTheme());
                    Current.UserAppTheme = AppTheme.Light;
                    CommunityToolkit.Maui.Core.Platform.StatusBar.SetStyle(CommunityToolkit.Maui.Core.StatusBarStyle.DarkContent);
                }

                // Read after the dictionary swap, so the colour comes from the newly added theme.
                CommunityToolkit.Maui.Core.Platform.StatusBar.SetColor((Color)Current.Resources["NavigationBarBackgroundColor"]);
            }
           

        }
        public static bool IsConnectedToInternet()
        {
            // Only full internet access counts; constrained or local-only access returns false.
            return Connectivity.Current.NetworkAccess == NetworkAccess.Internet;
        }

        public static void SavePreferenceUserSettingDetails()
        {
            // Newtonsoft writes a null object as the text "null", which is then stored under the
            // same key.
            var settings = JsonConvert.SerializeObject(UserSettingDetails);
            Preferences.Set("UserSettingDetails", settings);
        }

        /// <summary>
        /// Async void, so callers can't await it; the token source is never cancelled, and the
        /// short-duration toast uses a 14-point font.
        /// </summary>
        public static async void ShowToast(string message)
        {
            var cancellationTokenSource = new CancellationTokenSource();
            var text = message;
            double fontSize = 14;
            var toast = Toast.Make(text, CommunityToolkit.Maui.Core.ToastDuration.Short, fontSize);
            await toast.Show(cancellationTokenSource.Token);
        }
    }
}
