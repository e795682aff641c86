// Stand-in phone: the platform part of a device that MAUI lacks on plain net10.0. It keeps one UI
// thread, installs the device services the app reads (preferences in a JSON file, connectivity,
// app data folder, launcher, app theme), starts the app through MauiProgram and opens its window.
using System.Collections.Concurrent;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;
using Newtonsoft.Json;
using CYBERO.MobileMaui;

namespace TE.Host;

public class Phone : IPlatformApplication
{
    static readonly BlockingCollection<Action> queue = new();
    static Thread uiThread;
    static int busy;
    public static AppTheme Theme = AppTheme.Light;

    public IServiceProvider Services { get; private set; }
    public IApplication Application { get; private set; }
    public Window Window { get; private set; }
    public MauiApp MauiApp { get; private set; }

    /// <summary>
    /// Starts the app with its data in appData, as a phone does at launch.
    /// </summary>
    public static Phone Start(string appData)
    {
        Directory.CreateDirectory(appData);
        if (uiThread == null)
        {
            uiThread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new UiContext());
                foreach (var action in queue.GetConsumingEnumerable())
                {
                    Interlocked.Increment(ref busy);
                    try { action(); }
                    catch (Exception ex) { Console.WriteLine($"[error] {ex.GetType().Name}: {ex.Message}"); }
                    finally { Interlocked.Decrement(ref busy); }
                }
            }) { IsBackground = true, Name = "UI" };
            uiThread.Start();
            DispatcherProvider.SetCurrent(new UiDispatcherProvider());
        }
        SetEssential(typeof(Preferences), "SetDefault", new FilePreferences(Path.Combine(appData, "preferences.json")));
        SetEssential(typeof(Connectivity), "SetCurrent", new OnlineConnectivity());
        SetEssential(typeof(FileSystem), "SetCurrent", new AppFileSystem(appData));
        SetEssential(typeof(Launcher), "SetDefault", new PrintLauncher());
        SetEssential(typeof(AppInfo), "SetCurrent", new PhoneAppInfo());

        var phone = new Phone();
        Run(() =>
        {
            phone.MauiApp = MauiProgram.CreateMauiApp();
            phone.Services = phone.MauiApp.Services;
            phone.Application = phone.Services.GetRequiredService<IApplication>();
            IPlatformApplication.Current = phone;
            phone.Window = (Window)phone.Application.CreateWindow(null);
            phone.Window.Handler = new WindowHandler(new MauiContext(phone.Services));
            ((IWindow)phone.Window).Created();
            Shell.Current.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Shell.CurrentState)) CreateVisiblePage();
            };
            CreateVisiblePage();
        });
        Settle();
        Run(() => ((IWindow)phone.Window).Activated());
        Settle();
        return phone;
    }

    /// <summary>
    /// The platform creates the page of the visible ShellContent.
    /// </summary>
    static void CreateVisiblePage()
    {
        (Shell.Current?.CurrentItem?.CurrentItem?.CurrentItem as IShellContentController)?.GetOrCreateContent();
    }

    static void SetEssential(Type type, string method, object implementation)
    {
        type.GetMethod(method, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public)
            .Invoke(null, new[] { implementation });
    }

    /// <summary>
    /// Runs the action on the UI thread and waits for it.
    /// </summary>
    public static void Run(Action action)
    {
        if (Thread.CurrentThread == uiThread) { action(); return; }
        Exception error = null;
        using var done = new ManualResetEventSlim();
        queue.Add(() => { try { action(); } catch (Exception ex) { error = ex; } finally { done.Set(); } });
        done.Wait();
        if (error != null) throw error;
    }

    /// <summary>
    /// Waits until the UI thread has had nothing to do for a while, so async work has landed.
    /// </summary>
    public static void Settle(int quietMs = 400, int maxMs = 20000)
    {
        var quiet = 0;
        for (var waited = 0; quiet < quietMs && waited < maxMs; waited += 50)
        {
            Thread.Sleep(50);
            quiet = queue.Count == 0 && busy == 0 ? quiet + 50 : 0;
        }
    }

    class UiContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));
        public override void Send(SendOrPostCallback d, object state) => Run(() => d(state));
        public override SynchronizationContext CreateCopy() => this;
    }

    class UiDispatcherProvider : IDispatcherProvider
    {
        readonly UiDispatcher dispatcher = new();
        /// <summary>
        /// Every thread gets the UI dispatcher, whereas MAUI gives no dispatcher to a thread that
        /// has none.
        /// </summary>
        public IDispatcher GetForCurrentThread() => dispatcher;
    }

    class UiDispatcher : IDispatcher
    {
        public bool IsDispatchRequired => Thread.CurrentThread != uiThread;
        public bool Dispatch(Action action) { queue.Add(action); return true; }
        public bool DispatchDelayed(TimeSpan delay, Action action) { Task.Delay(delay).ContinueWith(_ => queue.Add(action)); return true; }
        public IDispatcherTimer CreateTimer() => new UiTimer();
    }

    class UiTimer : IDispatcherTimer
    {
        Timer timer;
        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => timer != null;
        public event EventHandler Tick;
        public void Start()
        {
            timer = new Timer(_ => queue.Add(() =>
            {
                if (!IsRunning) return;
                if (!IsRepeating) Stop();
                Tick?.Invoke(this, EventArgs.Empty);
            }), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        }
        public void Stop() { timer?.Dispose(); timer = null; }
    }

    /// <summary>
    /// The native side of an element: nothing to draw, only the MauiContext that pages are made from.
    /// </summary>
    public class WindowHandler : ElementHandler<IElement, object>
    {
        public WindowHandler(IMauiContext context) : base(ElementHandler.ElementMapper, null) { SetMauiContext(context); }
        protected override object CreatePlatformElement() => new object();
    }

    /// <summary>
    /// Preferences live in one JSON file that is rewritten on every change. The shared-store name
    /// is ignored, so unlike the platform, every shared name reads and writes the same store.
    /// </summary>
    class FilePreferences : IPreferences
    {
        readonly string file;
        readonly Dictionary<string, string> values;
        public FilePreferences(string file)
        {
            this.file = file;
            values = File.Exists(file) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file)) : new();
        }
        void Save() => File.WriteAllText(file, JsonConvert.SerializeObject(values, Formatting.Indented));
        public bool ContainsKey(string key, string sharedName) => values.ContainsKey(key);
        public void Remove(string key, string sharedName) { values.Remove(key); Save(); }
        public void Clear(string sharedName) { values.Clear(); Save(); }
        public void Set<T>(string key, T value, string sharedName) { values[key] = value is string text ? text : JsonConvert.SerializeObject(value); Save(); }
        public T Get<T>(string key, T defaultValue, string sharedName) => !values.TryGetValue(key, out var v) ? defaultValue : typeof(T) == typeof(string) ? (T)(object)v : JsonConvert.DeserializeObject<T>(v);
    }

    /// <summary>
    /// Always reports internet over Wi-Fi and never raises ConnectivityChanged.
    /// </summary>
    class OnlineConnectivity : IConnectivity
    {
        public IEnumerable<ConnectionProfile> ConnectionProfiles => new[] { ConnectionProfile.WiFi };
        public NetworkAccess NetworkAccess => NetworkAccess.Internet;
        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
    }

    class AppFileSystem(string appData) : IFileSystem
    {
        public string CacheDirectory => Path.Combine(appData, "cache");
        public string AppDataDirectory => appData;
        /// <summary>
        /// Package files are opened as plain paths relative to the working directory, not from an
        /// app package.
        /// </summary>
        public Task<Stream> OpenAppPackageFileAsync(string filename) => Task.FromResult<Stream>(File.OpenRead(filename));
        public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(filename));
    }

    class PrintLauncher : ILauncher
    {
        /// <summary>
        /// Every address counts as openable, and opening one only prints it.
        /// </summary>
        public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);
        public Task<bool> OpenAsync(Uri uri) { Console.WriteLine($"[launcher] opened {uri}"); return Task.FromResult(true); }
        public Task<bool> OpenAsync(OpenFileRequest request) { Console.WriteLine($"[launcher] opened {request.File?.FullPath}"); return Task.FromResult(true); }
        public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
    }

    class PhoneAppInfo : IAppInfo
    {
        /// <summary>
        /// Name and version are fixed, the settings screen does nothing, and the theme is whatever
        /// the theme command last stored in Phone.Theme.
        /// </summary>
        public string PackageName => "TE.MobileMaui";
        public string Name => "TE.MobileMaui";
        public string VersionString => "1.0";
        public Version Version => new(1, 0);
        public string BuildString => "1";
        public void ShowSettingsUI() { }
        public AppTheme RequestedTheme => Theme;
        public AppPackagingModel PackagingModel => AppPackagingModel.Unpackaged;
        public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
    }
}
