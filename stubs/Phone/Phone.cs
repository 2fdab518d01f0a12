// Stand-in for the phone and its MAUI platform layer: it does what a platform does for a MAUI app
// (calls MauiProgram.CreateMauiApp, creates the App's window, raises its lifecycle, has Shell create
// the current tab's page) and is used as a person uses a phone: one command a line, the screen
// written back as text.
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Devices.Sensors;

namespace QuaroVio.Phone;

public sealed class Phone : IDisposable
{
    private readonly TextWriter _output;
    private readonly Dictionary<(CollectionView, object), View> _itemViews = new();
    private MainLoop _loop;
    private MauiApp _mauiApp;
    private Window _window;

    public Phone(TextWriter output)
    {
        _output = TextWriter.Synchronized(output);
        Device = new Device(_output);
    }

    public Device Device { get; }

    /// <summary>Exceptions the app let through to the main thread: on a phone, a crash.</summary>
    public List<Exception> Crashes { get; } = new();

    public Shell Shell => (Shell)_window.Page;

    /// <summary>The page on top: a modal page above the shell, else the shell's current page.</summary>
    public Page TopPage => Shell.Navigation.ModalStack.LastOrDefault() ?? Shell.CurrentPage;

    private sealed class PlatformApplication : IPlatformApplication
    {
        public IServiceProvider Services { get; init; }
        public IApplication Application { get; init; }
    }

    /// <summary>The platform's part of a window or page: it holds the app's services and draws nothing.</summary>
    private sealed class HostHandler : IViewHandler
    {
        public HostHandler(IMauiContext context) => MauiContext = context;
        public object PlatformView => null;
        public IElement VirtualView { get; private set; }
        IView IViewHandler.VirtualView => VirtualView as IView;
        public bool HasContainer { get; set; }
        public object ContainerView => null;
        public Size GetDesiredSize(double widthConstraint, double heightConstraint) => Size.Zero;
        public void PlatformArrange(Rect frame) { }
        public IMauiContext MauiContext { get; private set; }
        public void SetMauiContext(IMauiContext mauiContext) => MauiContext = mauiContext;
        public void SetVirtualView(IElement view) => VirtualView = view;
        public void UpdateValue(string property) { }
        public void Invoke(string command, object args = null) { }
        public void DisconnectHandler() { }
    }

    /// <summary>Switches the phone on and starts the app as the platform does.</summary>
    public void Start()
    {
        // The phone is set to Italian.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("it-IT");
        CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo("it-IT");
        // Each start is a launch in a new process: the app's process-wide singletons start afresh.
        foreach (var type in new[] { typeof(QuaroVio.Services.GeolocationBackgroundTask), typeof(QuaroVio.Services.ApiService), typeof(QuaroVio.Services.NavigationDataService) })
            type.GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic)!.SetValue(null, null);
        _loop = new MainLoop(ex =>
        {
            Crashes.Add(ex);
            Console.Error.WriteLine($"crash: {ex}");
        });
        _loop.Install();
        Device.Install();
        _loop.Invoke(() =>
        {
            _mauiApp = MauiProgram.CreateMauiApp();
            var services = _mauiApp.Services;
            var app = services.GetRequiredService<IApplication>();
            IPlatformApplication.Current = new PlatformApplication { Services = services, Application = app };
            var context = new MauiContext(services);
            ((Application)app).Handler = new HostHandler(context);
            _window = (Window)app.CreateWindow(new ActivationState(context));
            _window.Handler = new HostHandler(context);
            // As on a platform, the shell has its handler before the window is created: an alert
            // that App.OnStart asks for then shows.
            GiveHandlers();
            int before = _loop.PendingOperations;
            ((IWindow)_window).Created();
            // App.OnStart awaits the background task, which runs for the whole session.
            _loop.LongRunningOperations = _loop.PendingOperations - before;
            ((IWindow)_window).Activated();
        });
        Settle();
    }

    /// <summary>Lets the main thread run until the app is idle, then shows the current tab's page.</summary>
    private void Settle()
    {
        for (int i = 0; i < 3; i++)
        {
            _loop.WaitIdle();
            bool created = false;
            _loop.Invoke(() =>
            {
                created = GiveHandlers();
                var content = (IShellContentController)Shell.CurrentItem?.CurrentItem?.CurrentItem;
                if (content != null && content.Page == null)
                {
                    content.GetOrCreateContent();
                    created = true;
                }
            });
            if (!created) break;
        }
        _loop.WaitIdle();
    }

    /// <summary>Pages on screen get a handler, as a platform gives them: their alerts then show.</summary>
    private bool GiveHandlers()
    {
        bool given = false;
        foreach (var page in new Page[] { Shell, Shell.CurrentPage }.Concat(Shell.Navigation.NavigationStack).Concat(Shell.Navigation.ModalStack))
        {
            if (page != null && page.Handler == null)
            {
                page.Handler = new HostHandler(_window.Handler.MauiContext);
                given = true;
            }
        }
        return given;
    }

    /// <summary>Runs one command line; returns false for quit.</summary>
    public bool Run(string line)
    {
        var parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0) return true;
        string arg = parts.Length > 1 ? parts[1].Trim() : "";
        switch (parts[0])
        {
            case "screen": _output.Write(Screen()); break;
            case "tab": Tab(arg); break;
            case "tap": Tap(arg); break;
            case "type":
                var typed = arg.Split(' ', 2);
                Type(typed[0], typed.Length > 1 ? typed[1] : "");
                break;
            case "more": More(arg); break;
            case "link": Link(arg); break;
            case "back": Back(); break;
            case "gps":
                if (arg == "off") Device.Position = null;
                else
                {
                    var coords = arg.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                    Device.Position = new Location(double.Parse(coords[0], System.Globalization.CultureInfo.InvariantCulture),
                        double.Parse(coords[1], System.Globalization.CultureInfo.InvariantCulture));
                }
                break;
            case "deny": Allow(arg, false); break;
            case "allow": Allow(arg, true); break;
            case "sleep": Sleep(); break;
            case "resume": Resume(); break;
            case "wait": Wait(int.Parse(arg)); break;
            case "quit": return false;
            default: _output.WriteLine($"unknown command: {parts[0]}"); break;
        }
        return true;
    }

    public void Allow(string what, bool allowed)
    {
        if (what == "location") Device.LocationAllowed = allowed;
        else if (what == "notifications") Device.NotificationsAllowed = allowed;
        else _output.WriteLine($"unknown permission: {what}");
    }

    public void Tab(string title)
    {
        _loop.Invoke(() =>
        {
            var section = Shell.CurrentItem.Items.FirstOrDefault(s => s.Title == title);
            // A modal page covers the tab bar.
            if (Shell.Navigation.ModalStack.Count > 0) _output.WriteLine($"tab covered by {TopPage.GetType().Name}");
            else if (section == null) _output.WriteLine($"no tab: {title}");
            else ((IShellItemController)Shell.CurrentItem).ProposeSection(section);
        });
        Settle();
    }

    public void Tap(string target)
    {
        _loop.Invoke(() =>
        {
            var view = Find(target);
            while (view != null && !IsTappable(view))
                view = view.Parent as View;
            if (view == null)
            {
                _output.WriteLine($"nothing to tap: {target}");
                return;
            }
            if (view is IButton button)
            {
                button.Clicked();
                return;
            }
            var send = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)!;
            foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                send.Invoke(tap, new object[] { view, null });
        });
        Settle();
    }

    private static bool IsTappable(View view) =>
        view is IButton || view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

    public void Type(string name, string text)
    {
        _loop.Invoke(() =>
        {
            switch (Find(name))
            {
                case InputView input: input.Text = text; break;
                default: _output.WriteLine($"nothing to type into: {name}"); break;
            }
        });
        Settle();
    }

    /// <summary>Scrolls a list to its end: the list with that x:Name, else the first list after that text.</summary>
    public void More(string target)
    {
        _loop.Invoke(() =>
        {
            var visible = Visible(TopPage).ToList();
            var list = visible.OfType<CollectionView>().FirstOrDefault(v => v.StyleId == target)
                ?? visible.SkipWhile(v => !Shows(v, target)).OfType<CollectionView>().FirstOrDefault();
            if (list == null) _output.WriteLine($"no list: {target}");
            else list.SendRemainingItemsThresholdReached();
        });
        Settle();
    }

    /// <summary>Follows a link inside the web view on screen.</summary>
    public void Link(string url)
    {
        _loop.Invoke(() =>
        {
            var webView = Visible(TopPage).OfType<WebView>().FirstOrDefault();
            if (webView == null)
            {
                _output.WriteLine("no web view");
                return;
            }
            var args = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url);
            ((IWebViewController)webView).SendNavigating(args);
            if (!args.Cancel)
                webView.Source = new UrlWebViewSource { Url = url };
        });
        Settle();
    }

    /// <summary>The back button: closes the top modal page, else pops the top pushed page.</summary>
    public void Back()
    {
        _loop.Invoke(async () =>
        {
            if (Shell.Navigation.ModalStack.Count > 0)
                await Shell.Navigation.PopModalAsync();
            else if (Shell.CurrentPage.Navigation.NavigationStack.Count > 1)
                await Shell.CurrentPage.Navigation.PopAsync();
        });
        Settle();
    }

    /// <summary>Pushes a page the app would open itself, for a test that can't reach it by taps.</summary>
    public void Push(Func<Page> create)
    {
        _loop.Invoke(() => Shell.CurrentPage.Navigation.PushAsync(create()));
        Settle();
    }

    public void Sleep()
    {
        _loop.Invoke(() => ((IWindow)_window).Stopped());
        Settle();
    }

    public void Resume()
    {
        _loop.Invoke(() => ((IWindow)_window).Resumed());
        Settle();
    }

    /// <summary>Lets time pass with the app running.</summary>
    public void Wait(int milliseconds)
    {
        Thread.Sleep(milliseconds);
        Settle();
    }

    /// <summary>The page on top, its Title, then each visible text one a line.</summary>
    public string Screen()
    {
        var lines = new List<string>();
        _loop.Invoke(() =>
        {
            var page = TopPage;
            lines.Add($"page: {page.GetType().Name}: {page.Title}");
            foreach (var view in Visible(page))
            {
                var text = Text(view);
                string name = string.IsNullOrEmpty(view.StyleId) || view.StyleId.StartsWith("__") ? "" : $"[{view.StyleId}]";
                text = text == null ? null : Regex.Replace(text, @"\s*\n\s*", " ");
                if (text != null || name != "")
                    lines.Add(string.Join(" ", new[] { name, text }.Where(s => !string.IsNullOrEmpty(s))));
            }
        });
        return string.Join(Environment.NewLine, lines) + Environment.NewLine;
    }

    private bool Shows(Element view, string text)
    {
        var shown = Text(view);
        return shown != null && shown.Contains(text, StringComparison.Ordinal);
    }

    /// <summary>The visible view with that x:Name, else the first showing exactly that text, else containing it.</summary>
    private View Find(string target)
    {
        var visible = Visible(TopPage).OfType<View>().ToList();
        return visible.FirstOrDefault(v => v.StyleId == target)
            ?? visible.FirstOrDefault(v => Text(v)?.Trim() == target)
            ?? visible.FirstOrDefault(v => Shows(v, target));
    }

    private static string Text(Element view)
    {
        switch (view)
        {
            case Label label:
                return label.FormattedText?.ToString() ?? label.Text;
            case Button button:
                return button.Text;
            case InputView input:
                return string.IsNullOrEmpty(input.Text) ? $"({input.Placeholder})" : input.Text;
            case Image image:
                return Source(image.Source);
            case ImageButton imageButton:
                return Source(imageButton.Source);
            case WebView webView:
                return webView.Source switch
                {
                    HtmlWebViewSource html => Regex.Replace(html.Html ?? "", @"\s+", " ").Trim(),
                    UrlWebViewSource url => url.Url,
                    _ => null
                };
            default:
                return null;
        }
    }

    private static string Source(ImageSource source) => source switch
    {
        FileImageSource file => file.File,
        UriImageSource uri => uri.Uri?.ToString(),
        null => null,
        _ => source.ToString()
    };

    /// <summary>Every visible element under the root, in order; lists show their items.</summary>
    private IEnumerable<Element> Visible(Element root)
    {
        if (root is VisualElement visual && !visual.IsVisible)
            yield break;
        yield return root;
        IEnumerable<Element> children = root is CollectionView list
            ? ItemViews(list)
            : ((IVisualTreeElement)root).GetVisualChildren().OfType<Element>();
        foreach (var child in children.ToList())
            foreach (var element in Visible(child))
                yield return element;
    }

    /// <summary>The views of a list's items, made from its ItemTemplate with the item as BindingContext.</summary>
    private IEnumerable<Element> ItemViews(CollectionView list)
    {
        if (list.ItemsSource == null || list.ItemTemplate == null)
            yield break;
        foreach (var item in list.ItemsSource.Cast<object>().ToList())
        {
            if (!_itemViews.TryGetValue((list, item), out var view))
            {
                var template = list.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, list) : list.ItemTemplate;
                view = (View)template.CreateContent();
                view.Parent = list;
                view.BindingContext = item;
                _itemViews[(list, item)] = view;
            }
            yield return view;
        }
    }

    public void Dispose()
    {
        try
        {
            _mauiApp?.Services.GetService<QuaroVio.Services.IBackgroundTask>()?.StopAsync();
        }
        finally
        {
            _loop?.Dispose();
        }
    }
}
