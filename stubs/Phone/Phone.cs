// Stand-in for the Android phone that hosts the app: it starts the app as Android would, from
// MauiProgram.CreateMauiApp(), runs its UI code on one UI thread, gives the window, the shell and
// each page a minimal handler, answers alerts, sends the app's requests for its server hosts to the
// server address, and shows the screen as text. Nothing is drawn.
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using CommunityToolkit.Maui.Views;
using DordeNex;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;

namespace Phone
{
    public sealed class Phone
    {
        static readonly UiThread ui = new();
        static readonly List<Exception> crashes = new();
        readonly List<string> alerts = new();
        readonly Dictionary<CollectionView, (object? Source, List<View> Rows)> rows = new();
        Window? window;
        Shell? shell;
        View? flyoutFooter;
        MauiContext? context;

        public Action<string> Print { get; set; } = Console.WriteLine;

        /// <summary>
        /// Alerts shown since the phone started, as "Title: Message".
        /// </summary>
        public IReadOnlyList<string> Alerts { get { lock (alerts) return alerts.ToList(); } }

        /// <summary>
        /// Exceptions that escaped the app's UI code since the phone started; each would end the app
        /// on Android.
        /// </summary>
        public IReadOnlyList<Exception> Crashes { get { lock (crashes) return crashes.ToList(); } }

        public Page? CurrentPage => shell?.CurrentPage;

        static Phone()
        {
            DispatcherProvider.SetCurrent(ui);
            DiagnosticListener.AllListeners.Subscribe(new Network());
        }

        /// <summary>
        /// Sends every request for the app's server hosts to this address, path and query kept.
        /// </summary>
        public static Uri Server { get => Network.Server; set => Network.Server = value; }

        /// <summary>
        /// Starts the app as Android does and waits until it has settled.
        /// </summary>
        public void Start()
        {
            Device.CurrentPage = () => CurrentPage;
            Device.Print = line => Print(line);
            lock (crashes) crashes.Clear();
            ui.Invoke(() =>
            {
                var mauiApp = MauiProgram.CreateMauiApp();
                context = new MauiContext(new PhoneServices(mauiApp.Services, ShowAlert));
                var app = mauiApp.Services.GetRequiredService<IApplication>();
                window = (Window)app.CreateWindow(new ActivationState(context));
                shell = (Shell)window.Page!;
                shell.DescendantAdded += (_, e) => { if (e.Element is Page page) Attach(page); };
                shell.Navigated += (_, _) => shell.FlyoutIsPresented = false;
                Attach(window, new WindowHandler());
                Attach(shell);
                var content = shell.CurrentItem.CurrentItem.CurrentItem;
                Attach(((IShellContentController)content).GetOrCreateContent());
                ((IWindow)window).Created();
                ((IWindow)window).Activated();
            });
            Settle();
        }

        void Attach(Page page)
        {
            if (page.Handler == null)
                Attach(page, new PageHandler());
        }

        void Attach(Element element, IElementHandler handler)
        {
            handler.SetMauiContext(context!);
            element.Handler = handler;
        }

        Task<bool> ShowAlert(Page page, AlertArguments alert)
        {
            var text = $"{alert.Title}: {alert.Message}";
            lock (alerts) alerts.Add(text);
            Print($"alert {text} [{alert.Cancel}]");
            // No one answers the alert here. It returns at once, true when it has an accept button
            // and false otherwise, as if accept were always chosen.
            return Task.FromResult(alert.Accept != null);
        }

        /// <summary>
        /// Runs one command line and returns the screen once the app has settled. Returns null for
        /// quit.
        /// </summary>
        public string? Run(string line)
        {
            var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return Screen();
            string Rest(int from) => string.Join(' ', words.Skip(from));
            switch (words[0])
            {
                case "quit":
                    return null;
                case "show":
                    break;
                case "wait":
                    Thread.Sleep(TimeSpan.FromSeconds(double.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture)));
                    break;
                case "wifi":
                    Device.Online = words[1] == "on";
                    break;
                case "gps":
                    Device.Gps = words[1] == "off" ? null : new Location(double.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture), double.Parse(words[2], System.Globalization.CultureInfo.InvariantCulture));
                    break;
                case "camera":
                    Device.CameraFile = words[1] == "none" ? null : Rest(1);
                    break;
                case "permissions":
                    Device.PermissionsGranted = words[1] == "on";
                    break;
                case "tap":
                    bool counted = words.Length > 2 && int.TryParse(words[^1], out _);
                    Act(() => Tap(counted ? string.Join(' ', words[1..^1]) : Rest(1), counted ? int.Parse(words[^1]) : 1));
                    break;
                case "type":
                    Act(() => Named<InputView>(words[1]).Text = Rest(2));
                    break;
                case "pick":
                    Act(() => Named<Picker>(words[1]).SelectedItem = Rest(2));
                    break;
                case "date":
                    Act(() => Named<DatePicker>(words[1]).Date = DateTime.ParseExact(words[2], "yyyy-MM-dd", null));
                    break;
                case "menu":
                    Act(() => Menu(Rest(1)));
                    break;
                case "back":
                    Act(() => { if (!((IWindow)window!).BackButtonClicked()) Print("back: the app was closed"); });
                    break;
                default:
                    Print("unknown command: " + words[0]);
                    return Screen();
            }
            Settle();
            return Screen();
        }

        void Act(Action action)
        {
            try
            {
                ui.Invoke(action);
            }
            catch (Exception e) when (e is InvalidOperationException or KeyNotFoundException or FormatException or IndexOutOfRangeException)
            {
                Print(e.Message);
            }
        }

        /// <summary>
        /// Waits until the UI thread and the network have been idle for a while, or 30 seconds.
        /// </summary>
        public void Settle()
        {
            var quiet = Stopwatch.StartNew();
            var limit = Stopwatch.StartNew();
            while (limit.Elapsed < TimeSpan.FromSeconds(30))
            {
                if (!ui.Idle || Network.InFlight > 0)
                    quiet.Restart();
                else if (quiet.ElapsedMilliseconds > 600)
                    return;
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Waits until the condition, read on the UI thread, holds, or the timeout passes.
        /// </summary>
        public bool WaitFor(Func<Phone, bool> condition, int seconds = 30)
        {
            var limit = Stopwatch.StartNew();
            while (limit.Elapsed < TimeSpan.FromSeconds(seconds))
            {
                if (ui.Invoke(() => condition(this)))
                {
                    Settle();
                    return true;
                }
                Thread.Sleep(50);
            }
            return false;
        }

        T Named<T>(string name) where T : Element =>
            Controls().Select(c => c.Element).OfType<T>().FirstOrDefault(e => NameOf(e) == name)
            ?? throw new KeyNotFoundException($"no {typeof(T).Name} named {name}");

        void Tap(string text, int n)
        {
            var target = Controls().Where(c => (c.Element is Button || c.Tappable) && (c.Text == text || NameOf(c.Element) == text)).Skip(n - 1).FirstOrDefault().Element
                ?? throw new KeyNotFoundException($"nothing to tap with the text \"{text}\"");
            if (target is Button button)
            {
                // A phone would ignore a tap on a disabled button. Here the command reports it
                // instead, and Clicked is not sent.
                if (!button.IsEnabled)
                    throw new InvalidOperationException($"\"{text}\" is disabled");
                ((IButtonController)button).SendClicked();
                return;
            }
            var tap = ((View)target).GestureRecognizers.OfType<TapGestureRecognizer>().First();
            typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(tap, new object?[] { target, null });
        }

        void Menu(string title)
        {
            var item = MenuItems().FirstOrDefault(m => m.Text == title) ?? throw new KeyNotFoundException("no menu item " + title);
            shell.FlyoutIsPresented = false;
            ((IMenuItemController)item).Activate();
        }

        /// <summary>
        /// The shell's menu items, which it keeps in its items as MenuShellItems.
        /// </summary>
        IEnumerable<MenuItem> MenuItems() => shell!.Items
            .Select(item => item.GetType().GetProperty("MenuItem", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)?.GetValue(item))
            .OfType<MenuItem>();

        static string? NameOf(Element element)
        {
            for (var e = (Element?)element; e != null; e = e.Parent)
            {
                var field = e.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic).FirstOrDefault(f => ReferenceEquals(f.GetValue(e), element));
                if (field != null)
                    return field.Name;
            }
            return null;
        }

        /// <summary>
        /// The visible controls of the screen in reading order: the current page, its open popup and
        /// the flyout when it is open.
        /// </summary>
        List<(Element Element, string? Text, bool Tappable)> Controls()
        {
            var found = new List<(Element, string?, bool)>();
            var page = CurrentPage;
            if (page == null)
                return found;
            Walk(page, found);
            if (page.OpenPopup() is Popup popup)
                Walk(popup, found);
            if (shell!.FlyoutIsPresented)
            {
                flyoutFooter ??= (View)shell.FlyoutFooterTemplate.CreateContent();
                Walk(flyoutFooter, found);
            }
            return found;
        }

        void Walk(Element element, List<(Element, string?, bool)> found)
        {
            if (element is VisualElement { IsVisible: false })
                return;
            bool tappable = element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
            string? text = element switch
            {
                Button b => b.Text,
                Label l => l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(s => s.Text)) : l.Text,
                _ => null,
            };
            found.Add((element, text, tappable));
            if (element is CollectionView list)
            {
                foreach (var row in Rows(list))
                    Walk(row, found);
                return;
            }
            foreach (var child in ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>())
                Walk(child, found);
        }

        /// <summary>
        /// A list's rows, made from its item template for each item as a list view would.
        /// </summary>
        List<View> Rows(CollectionView list)
        {
            // Rows are made for every item at once and are remade only when ItemsSource is
            // replaced by another object. A CollectionView instead creates rows as they scroll
            // into view and follows the changes an observable collection announces.
            if (rows.TryGetValue(list, out var made) && ReferenceEquals(made.Source, list.ItemsSource))
                return made.Rows;
            var items = list.ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>();
            var views = items.Select(item =>
            {
                var row = (View)list.ItemTemplate.CreateContent();
                row.BindingContext = item;
                return row;
            }).ToList();
            rows[list] = (list.ItemsSource, views);
            return views;
        }

        /// <summary>
        /// The screen as text: the page's class and title, then what a user would read on it.
        /// </summary>
        public string Screen() => ui.Invoke(() =>
        {
            var page = CurrentPage;
            if (page == null)
                return "(no page)";
            var screen = new StringBuilder($"== {page.GetType().Name} \"{page.Title}\"\n");
            foreach (var (element, text, tappable) in Controls())
            {
                string? name = NameOf(element);
                string? line = element switch
                {
                    Popup p => "popup " + p.GetType().Name,
                    Button b => $"button \"{b.Text}\"" + (b.IsEnabled ? "" : " (disabled)"),
                    Label when !string.IsNullOrEmpty(text) => $"label \"{text}\"" + (tappable ? " (tap)" : ""),
                    InputView input => $"entry {name}: \"{input.Text}\"",
                    Picker picker => $"picker {name}: {picker.SelectedItem ?? "(none)"}",
                    DatePicker date => $"date {name}: {date.Date:yyyy-MM-dd}",
                    Image image when name != null => $"image {name}: {Describe(image.Source)}" + (tappable ? " (tap)" : ""),
                    Plugin.Maui.Calendar.Controls.Calendar calendar => "calendar: " + string.Join(", ",
                        calendar.Events.OrderBy(e => e.Key).Select(e => $"{e.Key:yyyy-MM-dd} {string.Join("", e.Value.Cast<DordeNex.Class.CalendarEvent>().Select(c => c.EventText))}")),
                    View row when rows.Values.Any(r => r.Rows.Contains(row)) => "row:",
                    _ => null,
                };
                if (line != null)
                    screen.AppendLine(line);
            }
            if (shell!.FlyoutIsPresented)
            {
                screen.AppendLine("flyout: " + string.Join(" | ", MenuItems().Select(m => m.Text)));
            }
            return screen.ToString().TrimEnd();
        });

        static string Describe(ImageSource? source) => source switch
        {
            UriImageSource uri => uri.Uri?.ToString() ?? "",
            FileImageSource file => file.File,
            StreamImageSource => "(captured image)",
            _ => "(none)",
        };

        /// <summary>
        /// The app's services, with the platform's alert added under MAUI's own key.
        /// </summary>
        sealed class PhoneServices : IServiceProvider, IKeyedServiceProvider
        {
            const string AlertKey = "Microsoft.Maui.Controls.DisplayAlert";
            readonly IServiceProvider services;
            readonly Func<Page, AlertArguments, Task<bool>> alert;

            public PhoneServices(IServiceProvider services, Func<Page, AlertArguments, Task<bool>> alert)
            {
                this.services = services;
                this.alert = alert;
            }

            public object? GetService(Type serviceType) => services.GetService(serviceType);

            public object? GetKeyedService(Type serviceType, object? serviceKey) =>
                Equals(serviceKey, AlertKey) && serviceType == alert.GetType() ? alert : (services as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey);

            public object GetRequiredKeyedService(Type serviceType, object? serviceKey) =>
                GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException("No service for " + serviceType);
        }

        /// <summary>
        /// Both handlers here have empty mappers and plain objects as platform views, so property
        /// changes reach no native control.
        /// </summary>
        sealed class WindowHandler : ElementHandler<IWindow, object>, IWindowHandler
        {
            public WindowHandler() : base(new PropertyMapper<IWindow, WindowHandler>()) { }
            protected override object CreatePlatformElement() => new();
        }

        sealed class PageHandler : ViewHandler<IView, object>
        {
            public PageHandler() : base(new PropertyMapper<IView, PageHandler>()) { }
            protected override object CreatePlatformView() => new();
        }

        /// <summary>
        /// The phone's network: requests for the app's server hosts go to the server address.
        /// </summary>
        sealed class Network : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object?>>
        {
            static readonly string[] Hosts = { "api.fieldportal.example", "cdn.fieldportal.example", "api.payroll.example" };
            static int inFlight;
            public static Uri Server = new("http://127.0.0.1:5080");
            public static int InFlight => Volatile.Read(ref inFlight);

            public void OnNext(DiagnosticListener listener)
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                    listener.Subscribe(this);
            }

            public void OnNext(KeyValuePair<string, object?> e)
            {
                var request = e.Value?.GetType().GetProperty("Request")?.GetValue(e.Value) as HttpRequestMessage;
                if (e.Key == "System.Net.Http.HttpRequestOut.Start" && request?.RequestUri is Uri uri && Hosts.Contains(uri.Host))
                {
                    request.RequestUri = new UriBuilder(uri) { Scheme = Server.Scheme, Host = Server.Host, Port = Server.Port }.Uri;
                    request.Options.Set(new HttpRequestOptionsKey<bool>("phone"), true);
                    Interlocked.Increment(ref inFlight);
                }
                else if (e.Key == "System.Net.Http.HttpRequestOut.Stop" && request != null && request.Options.TryGetValue(new HttpRequestOptionsKey<bool>("phone"), out _))
                {
                    Interlocked.Decrement(ref inFlight);
                }
            }

            public void OnCompleted() { }
            public void OnError(Exception error) { }
        }

        /// <summary>
        /// The phone's UI thread: one thread runs all the app's UI work and its continuations.
        /// </summary>
        sealed class UiThread : SynchronizationContext, IDispatcher, IDispatcherProvider
        {
            readonly BlockingCollection<Action> queue = new();
            readonly Thread thread;
            int busy;

            public UiThread()
            {
                thread = new Thread(() =>
                {
                    SetSynchronizationContext(this);
                    foreach (var action in queue.GetConsumingEnumerable())
                    {
                        try
                        {
                            action();
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("app error: " + e);
                            lock (crashes) crashes.Add(e);
                        }
                        finally
                        {
                            Interlocked.Decrement(ref busy);
                        }
                    }
                }) { IsBackground = true, Name = "UI" };
                thread.Start();
            }

            public bool Idle => Volatile.Read(ref busy) == 0;

            public T Invoke<T>(Func<T> function)
            {
                if (!IsDispatchRequired)
                    return function();
                var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
                Dispatch(() =>
                {
                    try { done.SetResult(function()); }
                    catch (Exception e) { done.SetException(e); }
                });
                return done.Task.GetAwaiter().GetResult();
            }

            public void Invoke(Action action) => Invoke(() => { action(); return 0; });

            public override void Post(SendOrPostCallback d, object? state) => Dispatch(() => d(state));
            public override void Send(SendOrPostCallback d, object? state) => Invoke(() => d(state));
            public override SynchronizationContext CreateCopy() => this;

            public bool IsDispatchRequired => Thread.CurrentThread != thread;

            public bool Dispatch(Action action)
            {
                Interlocked.Increment(ref busy);
                queue.Add(action);
                return true;
            }

            public bool DispatchDelayed(TimeSpan delay, Action action)
            {
                Interlocked.Increment(ref busy);
                Task.Delay(delay).ContinueWith(_ => { Dispatch(action); Interlocked.Decrement(ref busy); });
                return true;
            }

            public IDispatcherTimer CreateTimer() => new Timer(this);
            public IDispatcher GetForCurrentThread() => this;

            sealed class Timer : IDispatcherTimer
            {
                readonly UiThread ui;
                System.Threading.Timer? timer;
                public Timer(UiThread ui) => this.ui = ui;
                public TimeSpan Interval { get; set; }
                public bool IsRepeating { get; set; } = true;
                public bool IsRunning => timer != null;
                public event EventHandler? Tick;

                public void Start()
                {
                    timer ??= new System.Threading.Timer(_ => ui.Dispatch(() =>
                    {
                        if (!IsRepeating) Stop();
                        Tick?.Invoke(this, EventArgs.Empty);
                    }), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
                }

                public void Stop()
                {
                    timer?.Dispose();
                    timer = null;
                }
            }
        }
    }
}
