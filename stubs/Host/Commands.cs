// Stand-in phone: what a person does on the device (look, tap, type, go back, open a link, receive
// a push, change the theme), as typed commands, with the screen written as text.
using System.Collections;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Input;
using CommunityToolkit.Maui.Behaviors;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Handlers;
using CYBERO.MobileMaui.Models;

namespace TE.Host;

public class Commands(Phone phone)
{
    static Page Page => Shell.Current?.Navigation.ModalStack.LastOrDefault() ?? Shell.Current?.CurrentPage;

    /// <summary>
    /// Runs one command line and waits for the app to settle; returns false for quit.
    /// </summary>
    public bool Execute(string line)
    {
        var parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0) return true;
        var arg = parts.Length > 1 ? parts[1].Trim() : "";
        try
        {
            switch (parts[0])
            {
                case "quit": return false;
                case "show": Phone.Run(Show); break;
                case "go": Phone.Run(() => Shell.Current.GoToAsync(arg).ContinueWith(t => Console.WriteLine($"[error] {t.Exception.InnerException.Message}"), TaskContinuationOptions.OnlyOnFaulted)); break;
                case "back": Phone.Run(() => { if (Page is CYBERO.MobileMaui.Controls.Popups.BasePopupPage) Shell.Current.Navigation.PopModalAsync(); else Shell.Current.SendBackButtonPressed(); }); break;
                case "set": Phone.Run(() => Set(arg)); break;
                case "tap": Phone.Run(() => Tap(arg)); break;
                case "touch": Phone.Run(() => Touch(int.Parse(arg), false)); break;
                case "hold": Phone.Run(() => Touch(int.Parse(arg), true)); break;
                case "link": WeakReferenceMessenger.Default.Send(new DeepLinkReceived(arg)); break;
                case "push": WeakReferenceMessenger.Default.Send(new PushNotificationReceived(arg)); break;
                case "web": Phone.Run(() => (WebViewOf(Page) ?? throw new InvalidOperationException("no web view on this page")).Navigate(arg)); break;
                case "theme":
                    Phone.Theme = arg == "dark" ? AppTheme.Dark : AppTheme.Light;
                    Phone.Run(() => phone.Application.ThemeChanged());
                    break;
                case "wait": Thread.Sleep(TimeSpan.FromSeconds(double.Parse(arg))); break;
                default: Console.WriteLine($"unknown command {parts[0]}"); break;
            }
        }
        catch (Exception ex) { Console.WriteLine($"[error] {ex}"); }
        Phone.Settle();
        Phone.Run(AttachWebViews);
        Phone.Settle();
        return true;
    }

    static void Show()
    {
        var page = Page;
        Console.WriteLine($"route: {Shell.Current.CurrentState.Location}");
        Console.WriteLine($"page: {page?.GetType().Name} \"{page?.Title}\"");
        if (Shell.Current.FlyoutHeader is View header)
            Console.WriteLine("flyout: " + string.Join(" | ", Texts(header)) + string.Concat(Descendants(Shell.Current.FlyoutFooter as Element).OfType<Button>().Select(f => $" | button \"{f.Text}\"")));
        var vm = page?.BindingContext;
        if (vm != null)
        {
            foreach (var p in vm.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).OrderBy(p => p.Name))
            {
                var value = p.GetValue(vm);
                if (value is ICommand) Console.WriteLine($"  command {p.Name}");
                else if (value is IEnumerable items && value is not string) Console.WriteLine($"  {p.Name} = [{string.Join(", ", items.Cast<object>().Take(8).Select(Text))}{(items.Cast<object>().Count() > 8 ? ", ..." : "")}]");
                else Console.WriteLine($"  {p.Name} = {Text(value)}");
            }
        }
        foreach (var item in page?.ToolbarItems ?? new List<ToolbarItem>())
            Console.WriteLine($"  toolbar \"{item.Text}\"");
        foreach (var button in Descendants(page).OfType<Button>().Where(b => b.IsVisible))
            Console.WriteLine($"  button \"{button.Text}\"");
        var list = Descendants(page).OfType<CollectionView>().FirstOrDefault();
        if (list != null)
        {
            var index = 0;
            foreach (var (group, item) in ListItems(list))
            {
                if (group != null) Console.WriteLine($"  == {string.Join(" ", Texts(Header(list, group)))}");
                else Console.WriteLine($"  [{index++}] {Text(item)} ({Card(list, item).GetType().Name}: {string.Join(" | ", Texts(Card(list, item)))})");
            }
        }
        var web = WebViewOf(page);
        if (web != null) Console.WriteLine(web.Describe());
    }

    /// <summary>
    /// The list's items in order; a group comes before its items.
    /// </summary>
    static IEnumerable<(object group, object item)> ListItems(CollectionView list)
    {
        foreach (var entry in list.ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>())
        {
            if (!list.IsGrouped) { yield return (null, entry); continue; }
            yield return (entry, null);
            foreach (var item in (IEnumerable)entry) yield return (null, item);
        }
    }

    static View Header(CollectionView list, object group)
    {
        var header = (View)list.GroupHeaderTemplate.CreateContent();
        header.BindingContext = group;
        return header;
    }

    static object Item(int index) => ListItems(Descendants(Page).OfType<CollectionView>().First()).Where(x => x.group == null).ElementAt(index).item;

    /// <summary>
    /// The card the list shows for the item, built from its template as the platform does.
    /// </summary>
    static View Card(CollectionView list, object item)
    {
        // Each call builds a new card bound to the item, so touch and text read from a copy rather
        // than from a cell the list has realized on screen.
        var template = list.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, list) : list.ItemTemplate;
        var card = (View)template.CreateContent();
        card.BindingContext = item;
        return card;
    }

    static void Touch(int index, bool longPress)
    {
        var list = Descendants(Page).OfType<CollectionView>().First();
        var touch = Card(list, Item(index)).Behaviors.OfType<TouchBehavior>().First();
        if (longPress) touch.LongPressCommand?.Execute(touch.LongPressCommandParameter);
        else touch.Command?.Execute(touch.CommandParameter);
    }

    static void Set(string arg)
    {
        var parts = arg.Split(' ', 2);
        var vm = Page.BindingContext;
        var property = vm.GetType().GetProperty(parts[0]) ?? throw new ArgumentException($"no property {parts[0]}");
        var text = parts.Length > 1 ? parts[1] : "";
        var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
        object value = type == typeof(string) ? text
            : type == typeof(DateTime) ? DateTime.Parse(text)
            : type.IsPrimitive ? Convert.ChangeType(text, type)
            : vm.GetType().GetProperties().Select(p => p.GetValue(vm)).OfType<IEnumerable>().SelectMany(x => x.Cast<object>())
                .FirstOrDefault(x => type.IsInstanceOfType(x) && Text(x).Contains(text, StringComparison.OrdinalIgnoreCase))
                ?? throw new ArgumentException($"no item \"{text}\" for {parts[0]}");
        property.SetValue(vm, value);
    }

    static void Tap(string arg)
    {
        var parts = arg.Split(' ');
        var vm = Page.BindingContext;
        var parameter = parts.Length == 2 && int.TryParse(parts[1], out var index) ? Item(index) : null;
        var command = vm?.GetType().GetProperty(parts[0])?.GetValue(vm) as ICommand
            ?? vm?.GetType().GetProperty(parts[0] + "Command")?.GetValue(vm) as ICommand
            ?? Page.ToolbarItems.FirstOrDefault(t => t.Text == arg)?.Command;
        var button = Descendants(Page).Concat(Descendants(Shell.Current.FlyoutFooter as Element)).OfType<Button>().FirstOrDefault(b => b.Text == arg);
        // Else a view with a tap gesture that shows this text.
        var tapped = Descendants(Page).OfType<View>().FirstOrDefault(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any() && Texts(v).Contains(arg));
        if (command != null) command.Execute(parameter);
        else if (button != null) ((IButton)button).Clicked();
        else if (tapped != null) foreach (var tap in tapped.GestureRecognizers.OfType<TapGestureRecognizer>())
                typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tap, new object[] { tapped, null });
        else throw new ArgumentException($"no command {parts[0]}");
    }

    static IEnumerable<Element> Descendants(Element element)
    {
        if (element == null) yield break;
        foreach (var child in ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>())
        {
            yield return child;
            foreach (var d in Descendants(child)) yield return d;
        }
    }

    static IEnumerable<string> Texts(View view) => new[] { view }.Concat(Descendants(view)).Select(e => e switch
    {
        Label l when l.IsVisible && !string.IsNullOrEmpty(l.Text) => l.Text,
        Image i when i.Source is UriImageSource u => $"image {u.Uri}",
        Image i when i.Source is FileImageSource f => $"image {f.File}",
        _ => null
    }).Where(t => t != null);

    static string Text(object value) => value switch
    {
        null => "null",
        Expense e => $"{e.Fecha:yyyy-MM-dd} {e.MontoMoneda} \"{e.Observacion}\" source {e.Source}{(e.ScanImage ? " scan" : "")}{(e.Synced ? "" : " unsynced")}",
        _ when value.GetType().GetProperties().FirstOrDefault(p => p.PropertyType == typeof(string) && p.Name is "descripcion" or "Name" or "Text") is PropertyInfo p => $"{p.GetValue(value)}",
        _ => value.ToString()
    };

    static WebViewDevice WebViewOf(Page page) => Descendants(page).OfType<WebView>().Where(w => w.IsVisible).Select(w => w.Handler as WebViewDevice).FirstOrDefault(h => h != null);

    void AttachWebViews()
    {
        foreach (var web in Descendants(Page).OfType<WebView>().Where(w => w.Handler == null))
        {
            var device = new WebViewDevice();
            device.SetMauiContext(phone.Window.Handler.MauiContext);
            web.Handler = device;
        }
    }
}

/// <summary>
/// The device's web view: loads addresses over HTTP, following redirects, raises Navigating and
/// Navigated as a real web view does, keeps its history and shows a page as text.
/// </summary>
public class WebViewDevice : ViewHandler<IWebView, object>
{
    static readonly HttpClient http = new(new HttpClientHandler { AllowAutoRedirect = false });
    readonly List<string> history = new();
    string url, body;
    int status;

    public static readonly PropertyMapper<IWebView, WebViewDevice> Mapper = new(ViewMapper)
    {
        [nameof(IWebView.Source)] = (h, v) => { if (v.Source is UrlWebViewSource s && !string.IsNullOrEmpty(s.Url) && s.Url != h.url) h.Navigate(s.Url); }
    };

    public static readonly CommandMapper<IWebView, WebViewDevice> Actions = new(ViewCommandMapper)
    {
        [nameof(IWebView.GoBack)] = (h, v, a) => { if (h.history.Count > 1) { h.history.RemoveAt(h.history.Count - 1); var back = h.history[^1]; h.history.RemoveAt(h.history.Count - 1); h.Navigate(back); } },
    };

    public WebViewDevice() : base(Mapper, Actions) { }

    protected override object CreatePlatformView() => new object();

    public void Navigate(string address)
    {
        // Navigating runs before every hop. A handler that cancels, as SamlPage does for its app
        // link, therefore also stops a redirect chain.
        if (VirtualView.Navigating(WebNavigationEvent.NewPage, address)) return;
        url = address;
        (status, body) = (0, "");
        // Only addresses starting with http are fetched. Any other address keeps status 0 and an
        // empty body, and still reports success.
        if (address.StartsWith("http"))
        {
            // The client does not follow redirects, so each Location is resolved against the
            // current address and loaded through Navigate. The fetch blocks the UI thread, which a
            // real web view does not.
            var response = http.GetAsync(address).GetAwaiter().GetResult();
            if (response.Headers.Location != null)
            {
                Navigate(new Uri(new Uri(address), response.Headers.Location).ToString());
                return;
            }
            (status, body) = ((int)response.StatusCode, response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
        }
        history.Add(address);
        VirtualView.CanGoBack = history.Count > 1;
        // Status 0 or anything below 400 counts as success. A 404 page is reported to Navigated as
        // Failure, but it still enters history and shows its body.
        VirtualView.Navigated(WebNavigationEvent.NewPage, address, status is 0 or < 400 ? WebNavigationResult.Success : WebNavigationResult.Failure);
    }

    public string Describe()
    {
        // Script and style blocks and all tags become spaces, and runs of whitespace collapse. No
        // script runs, unlike in a real web view.
        var text = Regex.Replace(Regex.Replace(body ?? "", "<(script|style)[^>]*>.*?</\\1>|<[^>]+>", " ", RegexOptions.Singleline), "\\s+", " ").Trim();
        var links = Regex.Matches(body ?? "", "href=\"([^\"]+)\"").Select(m => System.Net.WebUtility.HtmlDecode(m.Groups[1].Value));
        return $"  web {url} ({status}) {text}" + string.Concat(links.Select(l => $"\n    link {l}"));
    }
}
