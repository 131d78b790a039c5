// Stand-in for the Android device: starts the app the way Android does (creates MainActivity and
// runs its OnCreate on the UI thread) and is its screen and fingers in text. The device console
// (Program.cs) and the tests drive it with the same commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using JalmeBex.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace AndroidHost
{
    public class HostDevice
    {
        readonly List<string> ausgabe = new List<string>();

        /// <summary>True once the app ended its process.</summary>
        public bool Ended { get; private set; }

        /// <summary>What the device printed (package installer, process end, errors).</summary>
        public string Output { get { lock (ausgabe) return string.Join("\n", ausgabe); } }

        /// <summary>Starts the app with its data in the given folder (the app's home on the device).</summary>
        public static HostDevice Start(string dataFolder, Action processEnd = null)
        {
            var deutsch = new CultureInfo("de-DE");
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = deutsch;
            CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = deutsch;
            Directory.CreateDirectory(dataFolder);
            Environment.SetEnvironmentVariable("HOME", dataFolder);
            // The app's own folder exists on the device.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify));

            var geraet = new HostDevice();
            Android.OS.Host.Ausgabe = text => { lock (geraet.ausgabe) geraet.ausgabe.Add(text); Console.WriteLine(text); };
            Android.OS.Host.ProzessEnde = () => { geraet.Ended = true; processEnd?.Invoke(); };
            UiThread.Fehler = e => Android.OS.Host.Ausgabe("[Ausnahme] " + e);
            UiThread.Starten();
            UiThread.Ausfuehren(() => new MainActivity().Erstellen(null));
            geraet.Settle();
            return geraet;
        }

        /// <summary>Runs one console command and returns the screen after it.</summary>
        public string Run(string command)
        {
            var teile = command.Trim().Split(new[] { ' ' }, 2);
            string befehl = teile[0], rest = teile.Length > 1 ? teile[1].Trim() : string.Empty;
            string antwort = null;
            if (befehl == "wait")
                Thread.Sleep((int)(double.Parse(rest.Replace(',', '.'), CultureInfo.InvariantCulture) * 1000));
            else if (befehl != "show")
                antwort = UiThread.Ausfuehren(() => Ausfuehren(befehl, rest));
            Settle();
            return (antwort == null ? string.Empty : antwort + "\n") + Screen();
        }

        /// <summary>The screen as text: the page chain, the visible views, an open alert.</summary>
        public string Screen()
        {
            return UiThread.Ausfuehren(() =>
            {
                Bildschirm.Aktualisieren();
                var text = new StringBuilder();
                var kette = Bildschirm.Seiten(Bildschirm.Anwendung.MainPage);
                text.AppendLine("== " + string.Join(" > ", kette.Where(s => !(s is NavigationPage)).Select(Titel)));
                var sichtbare = Sichtbare(kette.Last());
                foreach (var element in sichtbare)
                {
                    var zeile = Zeile(element, sichtbare);
                    if (zeile != null) text.AppendLine(zeile);
                }
                var meldung = OffeneMeldung();
                if (meldung != null)
                    text.AppendLine($"!! {meldung.Title}: {meldung.Message} [{meldung.Accept}] [{meldung.Cancel}]".Replace(" []", string.Empty));
                return text.ToString().TrimEnd();
            });
        }

        void Settle()
        {
            UiThread.Abwarten();
            UiThread.Ausfuehren(Bildschirm.Aktualisieren);
            UiThread.Abwarten(50);
        }

        static string Titel(Page seite)
        {
            if (seite is TabbedPage tabs)
                return $"{tabs.Title} [{string.Join(" | ", tabs.Children.Select(k => k == tabs.CurrentPage ? "*" + k.Title + "*" : k.Title))}]";
            return seite.Title;
        }

        static Xamarin.Forms.Internals.AlertArguments OffeneMeldung()
        {
            Bildschirm.Meldungen.RemoveAll(m => m.Result.Task.IsCompleted);
            return Bildschirm.Meldungen.FirstOrDefault();
        }

        /// <summary>The visible elements of a page in drawing order (later ones lie on top).</summary>
        static List<Element> Sichtbare(Element wurzel)
        {
            var liste = new List<Element>();
            void Gehe(Element e)
            {
                if (e is VisualElement v && !v.IsVisible) return;
                liste.Add(e);
                if (e is ListView || e is Picker) return;
                foreach (var kind in ((IElementController)e).LogicalChildren)
                    if (!(kind is Page) || e is Page && !(e is IPageContainer<Page>)) Gehe(kind);
            }
            Gehe(wurzel);
            return liste;
        }

        /// <summary>A view without x:Name is named #n, its place among the views of its kind.</summary>
        static string Name(Element e, List<Element> alle) =>
            " " + (string.IsNullOrEmpty(e.StyleId) ? "#" + alle.Where(x => x.GetType() == e.GetType()).ToList().IndexOf(e) : e.StyleId);

        static string Zeile(Element e, List<Element> alle)
        {
            string Name(Element x) => HostDevice.Name(x, alle);
            switch (e)
            {
                case Label l:
                    var text = l.Text ?? l.FormattedText?.ToString();
                    return string.IsNullOrWhiteSpace(text) ? null : text;
                case Button b:
                    if (string.IsNullOrEmpty(b.Text)) return null;
                    return $"[{b.Text}]" + (b.IsEnabled ? string.Empty : " (aus)");
                case Entry en:
                    return $"Entry{Name(e)}: \"{en.Text}\"" + (string.IsNullOrEmpty(en.Text) && en.Placeholder != null ? $" ({en.Placeholder})" : string.Empty);
                case Editor ed:
                    return $"Editor{Name(e)}: \"{ed.Text}\"";
                case Picker p:
                    return $"Picker{Name(e)}: " + string.Join(" | ", p.Items.Select((t, i) => i == p.SelectedIndex ? ">" + t + "<" : t));
                case Switch s:
                    return $"Switch{Name(e)}: " + (s.IsToggled ? "an" : "aus");
                case Slider sl:
                    return $"Slider{Name(e)}: {sl.Value}";
                case Stepper st:
                    return $"Stepper{Name(e)}: {st.Value}";
                case ProgressBar pb:
                    return $"Fortschritt{Name(e)}: {pb.Progress:0.00}";
                case ListView lv:
                    var zeilen = lv.TemplatedItems.ToList().Select((zelle, i) => $"  [{i}] " + string.Join(" | ", ZellenTexte(zelle)));
                    return $"Liste{Name(e)}:" + string.Concat(zeilen.Select(z => "\n" + z));
            }
            return null;
        }

        static IEnumerable<string> ZellenTexte(Cell zelle)
        {
            if (zelle is TextCell tc) return new[] { tc.Text, tc.Detail }.Where(t => !string.IsNullOrEmpty(t));
            if (zelle is ViewCell vc && vc.View != null)
            {
                var sichtbare = Sichtbare(vc.View);
                return sichtbare.Select(e => Zeile(e, sichtbare)).Where(t => t != null);
            }
            return Enumerable.Empty<string>();
        }

        string Ausfuehren(string befehl, string rest)
        {
            var app = Bildschirm.Anwendung;
            var seite = Bildschirm.Seiten(app.MainPage).Last();
            var elemente = Sichtbare(seite);
            T Benannt<T>(string name) where T : Element =>
                elemente.OfType<T>().FirstOrDefault(x => Name(x, elemente) == " " + name || (x as Entry)?.Placeholder == name)
                ?? throw new ArgumentException($"kein {typeof(T).Name} '{name}' auf dem Schirm");
            var teile = rest.Split(new[] { ' ' }, 2);
            string zweites = teile.Length > 1 ? teile[1] : string.Empty;

            var meldung = OffeneMeldung();
            if (meldung != null && befehl != "answer")
                return "(eine Meldung ist offen: answer ...)";
            try
            {
                switch (befehl)
                {
                    case "tap": return Tippen(elemente, rest);
                    case "type":
                        var eingabe = Benannt<InputView>(teile[0]);
                        if (!eingabe.IsEnabled || Gesperrt(eingabe)) return "(gesperrt)";
                        eingabe.Text = zweites;
                        return null;
                    case "pick":
                        var picker = Benannt<Picker>(teile[0]);
                        picker.SelectedIndex = int.TryParse(zweites, out int index) ? index : picker.Items.IndexOf(zweites);
                        return null;
                    case "toggle": var schalter = Benannt<Switch>(rest); schalter.IsToggled = !schalter.IsToggled; return null;
                    case "set":
                        double wert = double.Parse(zweites.Replace('.', ','), CultureInfo.GetCultureInfo("de-DE"));
                        var element = Benannt<VisualElement>(teile[0]);
                        if (element is Slider sl) sl.Value = wert; else ((Stepper)element).Value = wert;
                        return null;
                    case "row":
                        var zeile = rest.Split(' ');
                        Benannt<ListView>(zeile[0]).NotifyRowTapped(int.Parse(zeile[1]), null);
                        return null;
                    case "rowtap":
                        var z = rest.Split(' ');
                        var zelle = (ViewCell)Benannt<ListView>(z[0]).TemplatedItems[int.Parse(z[1])];
                        var tippbare = Sichtbare(zelle.View).OfType<View>().Where(Tippbar).ToList();
                        return Druecken(tippbare[int.Parse(z[2])]);
                    case "tab":
                        var tabs = Bildschirm.Seiten(app.MainPage).OfType<TabbedPage>().Last();
                        tabs.CurrentPage = int.TryParse(rest, out int nr) ? tabs.Children[nr] : tabs.Children.First(k => k.Title == rest);
                        return null;
                    case "back":
                        var oben = app.MainPage.Navigation.ModalStack.LastOrDefault() ?? app.MainPage;
                        oben.SendBackButtonPressed();
                        return null;
                    case "answer":
                        if (meldung == null) return "(keine Meldung offen)";
                        if (rest != meldung.Accept && rest != meldung.Cancel) return $"(die Meldung hat keinen Knopf '{rest}')";
                        meldung.SetResult(rest == meldung.Accept);
                        return null;
                    case "rotate": Bildschirm.Drehen(); return null;
                }
                return $"(unbekannter Befehl '{befehl}')";
            }
            catch (Exception e) when (e is ArgumentException || e is InvalidOperationException || e is FormatException || e is IndexOutOfRangeException || e is InvalidCastException)
            {
                return "(" + e.Message + ")";
            }
        }

        static bool Tippbar(View v) => v is Button || v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        /// <summary>A disabled layout takes the touches of its children, as on Android.</summary>
        static bool Gesperrt(Element e)
        {
            for (var p = e.Parent as VisualElement; p != null; p = p.Parent as VisualElement)
                if (!p.IsEnabled) return true;
            return false;
        }

        /// <summary>A touch on what shows that text: the topmost tappable view over its middle.</summary>
        static string Tippen(List<Element> elemente, string text)
        {
            var ziel = elemente.OfType<View>().FirstOrDefault(v => Text(v) == text || v.StyleId == text)
                ?? elemente.OfType<View>().FirstOrDefault(v => Text(v)?.Contains(text) == true);
            if (ziel == null) return $"(nichts zeigt '{text}')";
            var rahmen = Absolut(ziel);
            View getroffen = Tippbar(ziel) ? ziel : null;
            if (rahmen.Width > 0 && rahmen.Height > 0)
            {
                var mitte = rahmen.Center;
                getroffen = elemente.OfType<View>().Where(Tippbar).LastOrDefault(v => Absolut(v).Contains(mitte)) ?? getroffen;
            }
            return getroffen == null ? $"('{text}' lässt sich nicht antippen)" : Druecken(getroffen);
        }

        static string Druecken(View v)
        {
            if (Gesperrt(v)) return "(gesperrt)";
            if (v is Button b)
            {
                if (!b.IsEnabled) return $"([{b.Text}] ist nicht aktiv)";
                b.SendClicked();
                return null;
            }
            foreach (var tipp in v.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                tipp.SendTapped(v);
            return null;
        }

        static string Text(View v) => (v as Label)?.Text ?? (v as Button)?.Text;

        static Rectangle Absolut(VisualElement v)
        {
            double x = v.X, y = v.Y;
            for (var p = v.Parent as VisualElement; p != null && !(p is Page); p = p.Parent as VisualElement)
            {
                x += p.X;
                y += p.Y;
                if (p is ScrollView sv) { x -= sv.ScrollX; y -= sv.ScrollY; }
            }
            return new Rectangle(x, y, v.Width, v.Height);
        }
    }
}
