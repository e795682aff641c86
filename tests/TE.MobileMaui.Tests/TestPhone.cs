using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using CYBERO.MobileMaui;
using TE.Host;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TE.MobileMaui.Tests;

/// <summary>
/// The stand-in phone running the app through MauiProgram, against the server replacement that
/// this test run starts on a loopback port.
/// </summary>
public class TestPhone
{
    public static string BaseUrl, ServerData;
    static readonly StringWriter screen = new();

    [ModuleInitializer]
    internal static void StartServer()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        BaseUrl = $"http://127.0.0.1:{port}";
        ServerData = Directory.CreateTempSubdirectory("te-server").FullName;
        Environment.SetEnvironmentVariable("TE_BASE_URL", BaseUrl);
        TE.Server.ServerApp.Create(port, ServerData, 3600).StartAsync().Wait();
        Console.SetOut(TextWriter.Synchronized(screen));
    }

    public Phone Phone;
    public Commands Commands;
    public string Data;

    /// <summary>
    /// A phone as after a fresh launch; prepare writes into its app data folder first.
    /// </summary>
    public static TestPhone Start(string data = null)
    {
        App.UserSettingDetails = null;
        WeakReferenceMessenger.Default.Reset();
        var phone = new TestPhone { Data = data ?? Directory.CreateTempSubdirectory("te-phone").FullName };
        phone.Phone = Phone.Start(phone.Data);
        phone.Commands = new Commands(phone.Phone);
        return phone;
    }

    /// <summary>
    /// Signs in by single sign-on, as a user does, and lands on the dashboard.
    /// </summary>
    public static TestPhone SignedIn(string email)
    {
        var phone = Start();
        phone.Do("tap Login", $"web {BaseUrl}/saml/login?email={email}", "wait 2.5");
        return phone;
    }

    /// <summary>
    /// Runs the commands and returns what the screen showed meanwhile.
    /// </summary>
    public string Do(params string[] lines)
    {
        var start = screen.ToString().Length;
        foreach (var line in lines) Commands.Execute(line);
        return screen.ToString().Substring(start);
    }

    public static Page Current { get { Page page = null; Phone.Run(() => page = Shell.Current.Navigation.ModalStack.LastOrDefault() ?? Shell.Current.CurrentPage); return page; } }

    /// <summary>
    /// Waits up to ten seconds for background work to make the condition true.
    /// </summary>
    public static bool Eventually(Func<bool> condition)
    {
        for (var i = 0; i < 100 && !condition(); i++) Thread.Sleep(100);
        return condition();
    }

    /// <summary>
    /// Starts the work on the UI thread, as the app would, and waits for it to end.
    /// </summary>
    public static void Await(Func<Task> work)
    {
        Task task = null;
        Phone.Run(() => task = work());
        task.Wait(TimeSpan.FromSeconds(30));
    }

    public T Service<T>() => Phone.Services.GetRequiredService<T>();

    /// <summary>
    /// Every stored expense row of this phone, soft-deleted ones included.
    /// </summary>
    public static List<CYBERO.MobileMaui.Models.Expense> Local(TestPhone phone) => phone.Service<CYBERO.MobileMaui.Data.DatabaseContext>().GetItemsAsync<CYBERO.MobileMaui.Models.Expense>(x => true).Result;

    public static JArray ServerFile(string name) => File.Exists(Path.Combine(ServerData, name)) ? JArray.Parse(File.ReadAllText(Path.Combine(ServerData, name))) : new JArray();

    public static void WriteServerFile(string name, object value) => File.WriteAllText(Path.Combine(ServerData, name), Newtonsoft.Json.JsonConvert.SerializeObject(value));
}
