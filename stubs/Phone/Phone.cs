// Stand-in for the phone: the Xamarin.Forms platform without a renderer. It queues main-thread work
// on one thread that the start pumps, sends the lifecycle events a renderer would (start, sleep,
// resume, appearing and disappearing as pages are pushed or popped), and stands for the screen: it
// prints a line for each page shown and each alert, and answers the alerts as the user does.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PhoneStandIn
{
    /// <summary>An alert as the user sees it; the user's answer is true for the accept button.</summary>
    public class Alert
    {
        public string Title, Message, Accept, Cancel;

        public override string ToString() => $"{Title} | {Message} | [{Accept}] [{Cancel}]";
    }

    public static class Phone
    {
        private static readonly ConcurrentQueue<Action> mainQueue = new ConcurrentQueue<Action>();
        private static readonly object subscriber = new object();
        private static Thread mainThread;
        private static Application app;

        /// <summary>Every alert shown, in order.</summary>
        public static List<Alert> Alerts { get; } = new List<Alert>();

        /// <summary>The user's answer to an alert (accept = true); by default the accept button.</summary>
        public static Func<Alert, bool> Answer { get; set; } = alert => alert.Accept != null;

        /// <summary>The user's answer when the app asks for a runtime permission.</summary>
        public static bool GrantsPermission { get; set; } = true;

        /// <summary>The page on top of the navigation stack.</summary>
        public static Page Page => (app?.MainPage as NavigationPage)?.CurrentPage ?? app?.MainPage;

        /// <summary>Installs the platform; call on the thread that will pump, before the App is made.</summary>
        public static void Init()
        {
            mainThread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext());
            Device.PlatformServices = new PlatformServices();
            Device.Info = new PhoneDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (page, args) =>
                ShowAlert(args.Title, args.Message, args.Accept, args.Cancel).ContinueWith(t => args.SetResult(t.Result)));
        }

        /// <summary>What the renderer does with a new application: start it and show its main page.</summary>
        public static void Show(Application application)
        {
            app = application;
            app.SendStart();
            Page root = app.MainPage;
            root.IsPlatformEnabled = true;
            if (root is NavigationPage nav)
            {
                nav.Pushed += (s, e) =>
                {
                    var stack = nav.Navigation.NavigationStack;
                    if (stack.Count > 1)
                        stack[stack.Count - 2].SendDisappearing();
                    Appear(e.Page);
                };
                nav.Popped += (s, e) =>
                {
                    e.Page.SendDisappearing();
                    Appear(nav.CurrentPage);
                };
            }
            Page.IsPlatformEnabled = true;
            root.SendAppearing();
            Print("page", Describe(Page));
        }

        private static void Appear(Page page)
        {
            page.IsPlatformEnabled = true;
            page.SendAppearing();
            Print("page", Describe(page));
        }

        private static string Describe(Page page) => page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? "" : " \"" + page.Title + "\"");

        public static Task<bool> ShowAlert(string title, string message, string accept, string cancel)
        {
            var alert = new Alert { Title = title, Message = message, Accept = accept, Cancel = cancel };
            lock (Alerts)
                Alerts.Add(alert);
            Print("alert", alert.ToString());
            var answer = new TaskCompletionSource<bool>();
            BeginInvokeOnMainThread(() => answer.SetResult(Answer(alert)));
            return answer.Task;
        }

        /// <summary>The phone going to the background and coming back.</summary>
        public static void Sleep() => app.SendSleep();

        public static void Resume() => app.SendResume();

        /// <summary>The hardware Back button.</summary>
        public static void Back() => app.MainPage.SendBackButtonPressed();

        public static void BeginInvokeOnMainThread(Action action) => mainQueue.Enqueue(action);

        /// <summary>Runs the main-thread work queued so far; an exception in it is the app's and is thrown.</summary>
        public static void Pump()
        {
            if (Thread.CurrentThread != mainThread)
                throw new InvalidOperationException("Pump runs on the main thread");
            int count = mainQueue.Count;
            while (count-- > 0 && mainQueue.TryDequeue(out Action action))
                action();
        }

        /// <summary>Pumps until the condition holds (true) or the time is up (false).</summary>
        public static bool RunUntil(Func<bool> condition, TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            while (true)
            {
                Pump();
                if (condition())
                    return true;
                if (DateTime.UtcNow > end)
                    return false;
                Thread.Sleep(10);
            }
        }

        public static void Print(string kind, string text) => Console.WriteLine($"[{kind}] {text}");

        private class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => BeginInvokeOnMainThread(() => d(state));
        }

        private class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        private class PhoneDeviceInfo : Xamarin.Forms.Internals.DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 2340);

            public override Size ScaledScreenSize => new Size(360, 780);

            public override double ScalingFactor => 3;
        }

        private class PlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => false;

            public string RuntimePlatform => Device.Android;

            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action) => Phone.BeginInvokeOnMainThread(action);

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: case NamedSize.Caption: return 12;
                    case NamedSize.Medium: case NamedSize.Header: return 14;
                    case NamedSize.Large: return 18;
                    case NamedSize.Title: return 24;
                    default: return 16;
                }
            }

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => Phone.BeginInvokeOnMainThread(() =>
                {
                    if (!callback())
                        timer.Dispose();
                }), null, interval, interval);
            }

            public Ticker CreateTicker() => throw new NotSupportedException("no animations on this phone");

            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));

            public Color GetNamedColor(string name) => Color.Default;

            public string GetHash(string input) => throw new NotSupportedException();

            public string GetMD5Hash(string input) => throw new NotSupportedException();

            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();

            public IIsolatedStorageFile GetUserStoreForApplication() => null;

            public void OpenUriAction(Uri uri) => Print("browser", uri.ToString());

            public void QuitApplication() => Print("phone", "application quit");
        }
    }
}
