// Stand-in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android), headless: one UI
// thread with a queue, the platform services Forms needs, and the screen that shows the app's pages
// (appearing/disappearing, alerts, layout at the screen size). On a real build the platform package
// takes its place.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init(Context activity, Bundle bundle)
        {
            Device.PlatformServices = new PlatformServices();
            Device.Info = Bildschirm.Info;
            // Always phone here, whereas the platform's Init chooses phone or tablet from the
            // device's screen width.
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        /// <summary>
        /// Empty here; the platform activity's OnCreate does the activity's setup.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState) { }

        protected void LoadApplication(Application application) => Bildschirm.Laden(application);
    }

    /// <summary>The UI thread: one thread working off a queue; async code resumes on it.</summary>
    public static class UiThread
    {
        static readonly BlockingCollection<(Action Arbeit, bool Hintergrund)> Warteschlange = new BlockingCollection<(Action, bool)>();
        static Thread thread;
        static long letzteArbeit = Stopwatch.GetTimestamp();
        public static Action<Exception> Fehler = e => Host.Ausgabe?.Invoke("[Ausnahme] " + e);

        public static bool IstUiThread => Thread.CurrentThread == thread;

        public static void Starten()
        {
            if (thread != null) return;
            thread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new Kontext());
                foreach (var (arbeit, hintergrund) in Warteschlange.GetConsumingEnumerable())
                {
                    try { arbeit(); }
                    catch (Exception e) { Fehler(e); }
                    if (!hintergrund) Interlocked.Exchange(ref letzteArbeit, Stopwatch.GetTimestamp());
                }
            }) { IsBackground = true, Name = "UI" };
            thread.Start();
        }

        public static void Post(Action arbeit, bool hintergrund = false)
        {
            if (!hintergrund) Interlocked.Exchange(ref letzteArbeit, Stopwatch.GetTimestamp());
            Warteschlange.Add((arbeit, hintergrund));
        }

        /// <summary>Runs the work on the UI thread and waits for it.</summary>
        public static T Ausfuehren<T>(Func<T> arbeit, bool hintergrund = false)
        {
            if (IstUiThread) return arbeit();
            var fertig = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() => { try { fertig.SetResult(arbeit()); } catch (Exception e) { fertig.SetException(e); } }, hintergrund);
            return fertig.Task.GetAwaiter().GetResult();
        }

        public static void Ausfuehren(Action arbeit) => Ausfuehren(() => { arbeit(); return true; });

        /// <summary>Waits until the UI thread had no work (but animation frames) for the quiet time.</summary>
        public static void Abwarten(int ruhigMs = 150, int hoechstensMs = 1500)
        {
            var ende = Stopwatch.GetTimestamp() + hoechstensMs * Stopwatch.Frequency / 1000;
            while (Stopwatch.GetTimestamp() < ende)
            {
                Ausfuehren(() => true, true);
                var ruhig = (Stopwatch.GetTimestamp() - Interlocked.Read(ref letzteArbeit)) * 1000 / Stopwatch.Frequency;
                if (ruhig >= ruhigMs && Warteschlange.Count == 0) return;
                Thread.Sleep(20);
            }
        }

        class Kontext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => UiThread.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => Ausfuehren(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }
    }

    class PlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => !UiThread.IstUiThread;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// Always light, whereas on a device the theme follows the system's night mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => UiThread.Post(action);
        public Ticker CreateTicker() => new Takt();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        /// <summary>
        /// Both hashes give the string's hash code in hex, not the MD5 digest the platform's
        /// GetMD5Hash computes, and string hash codes differ from one process start to the next.
        /// </summary>
        public string GetHash(string input) => input.GetHashCode().ToString("x");
        public string GetMD5Hash(string input) => GetHash(input);
        public Color GetNamedColor(string name) => Color.Default;
        /// <summary>
        /// Returns an empty stream for any URI instead of downloading it.
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Task.FromResult<Stream>(new MemoryStream());
        /// <summary>
        /// Throws, while the platform returns the app's isolated storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        /// <summary>
        /// Prints the link instead of opening it in another app as the platform does.
        /// </summary>
        public void OpenUriAction(Uri uri) => Host.Ausgabe?.Invoke("[Link] " + uri);
        public void QuitApplication() => Process.KillProcess(Process.MyPid());

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Title: return 24;
                case NamedSize.Header: return 96;
                default: return 14;
            }
        }

        /// <summary>Text views measure by their text, everything else takes a finger's size.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // An estimate instead of a measured native view: a Label "Summe" asks for 8 × 5 + 16 =
            // 56 wide and 20 high, a Button with the same text for 40 high, both cut to the
            // constraints.
            string text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as InputView)?.Placeholder;
            double breite = text == null ? 40 : 8 * text.Length + 16;
            double hoehe = view is Label ? 20 : 40;
            if (view is ListView || view is Image)
            {
                breite = double.IsInfinity(widthConstraint) ? 320 : widthConstraint;
                hoehe = double.IsInfinity(heightConstraint) ? 200 : heightConstraint;
            }
            return new SizeRequest(new Size(Math.Min(breite, widthConstraint), Math.Min(hoehe, heightConstraint)));
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => UiThread.Post(() =>
            {
                if (!callback()) timer.Dispose();
                else timer.Change(interval, Timeout.InfiniteTimeSpan);
            }, true), null, interval, Timeout.InfiniteTimeSpan);
        }
    }

    /// <summary>Animation frames, 60 a second, on the UI thread.</summary>
    class Takt : Ticker
    {
        Timer timer;
        protected override void EnableTimer() => timer = new Timer(_ => UiThread.Post(() => SendSignals(), true), null, 16, 16);
        protected override void DisableTimer() => timer?.Dispose();
    }

    class SystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// Empty, while the platform fills this dictionary with the Device.Styles entries, so those
        /// style keys find nothing here.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    class GeraetInfo : DeviceInfo
    {
        /// <summary>
        /// A fixed 400 × 720 screen at scale 1, whereas the platform reads the display's real
        /// metrics.
        /// </summary>
        public Size Groesse = new Size(400, 720);
        public override Size PixelScreenSize => Groesse;
        public override Size ScaledScreenSize => Groesse;
        public override double ScalingFactor => 1;
    }

    /// <summary>The screen: shows the application's pages at the screen size.</summary>
    public static class Bildschirm
    {
        internal static readonly GeraetInfo Info = new GeraetInfo();
        static readonly HashSet<Element> Beobachtet = new HashSet<Element>();
        static readonly Dictionary<MultiPage<Page>, Page> AktuelleSeite = new Dictionary<MultiPage<Page>, Page>();

        public static Application Anwendung { get; private set; }
        public static List<AlertArguments> Meldungen { get; } = new List<AlertArguments>();
        public static Size Groesse => Info.Groesse;

        internal static void Laden(Application anwendung)
        {
            Anwendung = anwendung;
            Beobachtet.Clear();
            AktuelleSeite.Clear();
            Meldungen.Clear();
            MessagingCenter.Unsubscribe<Page, AlertArguments>(Info, Page.AlertSignalName);
            // only this start's pages: an alert of an earlier start's page is not on this screen
            MessagingCenter.Subscribe<Page, AlertArguments>(Info, Page.AlertSignalName, (seite, meldung) =>
            {
                if (Wurzel(seite) is Application app && app != Anwendung) return;
                Meldungen.Add(meldung);
            });
            Aktualisieren();
            anwendung.MainPage.SendAppearing();
            Aktualisieren();
        }

        static Element Wurzel(Element e)
        {
            while (e.Parent != null) e = e.Parent;
            return e;
        }

        /// <summary>Portrait to landscape and back.</summary>
        public static void Drehen()
        {
            Info.Groesse = new Size(Info.Groesse.Height, Info.Groesse.Width);
            Info.CurrentOrientation = Info.Groesse.Width > Info.Groesse.Height ? DeviceOrientation.Landscape : DeviceOrientation.Portrait;
            Aktualisieren();
        }

        /// <summary>Gives every element of the shown pages its platform, follows page changes, lays out.</summary>
        public static void Aktualisieren()
        {
            var wurzel = Anwendung?.MainPage;
            if (wurzel == null) return;
            Einschalten(wurzel);
            if (wurzel.Bounds.Size != Info.Groesse)
                wurzel.Layout(new Rectangle(Point.Zero, Info.Groesse));
            else
                wurzel.ForceLayout();
            foreach (var seite in Seiten(wurzel))
                seite.ForceLayout();
        }

        /// <summary>The chain of pages on screen, outermost first.</summary>
        public static List<Page> Seiten(Page wurzel)
        {
            var kette = new List<Page>();
            for (var seite = wurzel; seite != null; seite = (seite as IPageContainer<Page>)?.CurrentPage)
                kette.Add(seite);
            return kette;
        }

        static void Einschalten(Element element)
        {
            if (element is VisualElement visuell && !visuell.IsPlatformEnabled)
                visuell.IsPlatformEnabled = true;
            if (Beobachtet.Add(element))
            {
                if (element is NavigationPage navigation)
                {
                    navigation.Pushed += (s, e) => Wechsel(navigation, e.Page);
                    navigation.Popped += (s, e) => { e.Page.SendDisappearing(); navigation.CurrentPage?.SendAppearing(); };
                    navigation.PoppedToRoot += (s, e) => { foreach (var p in ((PoppedToRootEventArgs)e).PoppedPages) p.SendDisappearing(); navigation.CurrentPage?.SendAppearing(); };
                }
                if (element is MultiPage<Page> mehrfach)
                {
                    AktuelleSeite[mehrfach] = mehrfach.CurrentPage;
                    mehrfach.CurrentPageChanged += (s, e) =>
                    {
                        AktuelleSeite.TryGetValue(mehrfach, out var alt);
                        AktuelleSeite[mehrfach] = mehrfach.CurrentPage;
                        alt?.SendDisappearing();
                        mehrfach.CurrentPage?.SendAppearing();
                    };
                }
            }
            foreach (var kind in ((IElementController)element).LogicalChildren.ToList())
                Einschalten(kind);
            if (element is ListView liste)
                foreach (var zelle in liste.TemplatedItems.ToList())
                    Einschalten(zelle);
        }

        static void Wechsel(NavigationPage navigation, Page neu)
        {
            var stapel = navigation.Navigation.NavigationStack;
            if (stapel.Count > 1) stapel[stapel.Count - 2].SendDisappearing();
            Einschalten(neu);
            neu.SendAppearing();
        }
    }
}
