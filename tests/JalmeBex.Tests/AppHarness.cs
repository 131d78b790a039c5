using System;
using System.IO;
using System.Reflection;
using System.Threading;
using AndroidHost;
using JalmeBex;
using JalmeBex.Daten;
using JalmeBex.Models;
using Xamarin.Forms.Platform.Android;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JalmeBex.Tests
{
    /// <summary>
    /// Starts the app from MainActivity on the stand-in device, each time as on a new device: its
    /// own data folder, and the app's static state as a new process would have it.
    /// </summary>
    public static class AppHarness
    {
        public static HostDevice Start(Action<string> beforeStart = null)
        {
            string ordner = Path.Combine(Path.GetTempPath(), "jalmebex-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(ordner);
            ResetStatics();
            Environment.SetEnvironmentVariable("HOME", ordner);
            Directory.CreateDirectory(Path.Combine(ordner, "Documents"));
            // the platform services and the app's DependencyService types, as MainActivity has them
            Xamarin.Forms.DependencyService.Register<JalmeBex.Droid.FileHelper>();
            Xamarin.Forms.Forms.Init(null, null);
            new SelbevikDatabase();
            // the till setting points at this machine (a closed port until a test sets its till)
            SelbevikDatabase.SetStammDatenServer(new StammServer { IP = "127.0.0.1", Port = "1" });
            beforeStart?.Invoke(ordner);
            return HostDevice.Start(ordner);
        }

        /// <summary>
        /// A device set to the till stand-in, its serial registered by the till's operator, the
        /// till's master data transferred and the waiter logged in: on MainPage.
        /// </summary>
        public static HostDevice StartWithTill(Kasse.KasseServer kasse, string waiter, string password)
        {
            var geraet = Start();
            UiThread.Ausfuehren(() =>
            {
                var server = SelbevikDatabase.GetStammDatenServer();
                server.IP = "127.0.0.1";
                server.Port = kasse.Port.ToString();
                SelbevikDatabase.SetStammDatenServer(server);
                kasse.SeriennummerEintragen(SelbevikDatabase.GetSN_Geraet());
            });
            geraet.TransferMasterData();
            geraet.LogIn(waiter, password);
            return geraet;
        }

        /// <summary>From MainPage: the till's master data transferred ("Stammdaten übertragen"); back on MainPage.</summary>
        public static void TransferMasterData(this HostDevice device)
        {
            device.RunAndWaitFor("tap Stammdaten", "== Stammdaten\n");
            const string uebertragen = "Alle Stammdaten wurden übertragen.\n[OK]";
            Assert.Contains(uebertragen, device.RunAndWaitFor("tap Stammdaten übertragen ...", uebertragen, 30));
            device.RunAndWaitFor("tap OK", "== Stammdaten\n");
            device.RunAndWaitFor("back", "== JalmeBex\n");
        }

        /// <summary>Logs the waiter in on MainPage; back on MainPage.</summary>
        public static void LogIn(this HostDevice device, string waiter, string password)
        {
            device.RunAndWaitFor("tap Bediener anmelden", "PickerBediener");
            device.Run("pick PickerBediener " + waiter);
            device.Run("type PasswortEntry " + password);
            Assert.Contains(waiter, device.RunAndWaitFor("tap OK", "== JalmeBex\n"));
        }

        /// <summary>Stores waiters in the device's local store (before the app starts).</summary>
        public static void StoreWaiters(params StammKellner[] kellner)
        {
            foreach (var k in kellner)
                SelbevikDatabase.SetStammKellner(k);
        }

        /// <summary>Polls the screen until it shows the text, or returns the last screen.</summary>
        public static string WaitFor(this HostDevice device, string text, int seconds = 20)
        {
            var ende = DateTime.Now.AddSeconds(seconds);
            string schirm = device.Run("show");
            while (!schirm.Contains(text) && DateTime.Now < ende)
            {
                Thread.Sleep(100);
                schirm = device.Run("show");
            }
            return schirm;
        }

        /// <summary>
        /// Runs the command, again while it cannot act (what it taps is off or not shown yet, as
        /// while the app waits for the till), and waits until the screen shows the text.
        /// </summary>
        public static string RunAndWaitFor(this HostDevice device, string command, string text, int seconds = 20)
        {
            var ende = DateTime.Now.AddSeconds(seconds);
            while (!device.Run(command).StartsWith("== ") && DateTime.Now < ende)
                Thread.Sleep(200);
            return device.WaitFor(text, seconds);
        }

        /// <summary>Waits until the till has printed the text (its answer comes before its slip).</summary>
        public static void WaitForPrint(this Kasse.KasseServer kasse, string text)
        {
            for (int i = 0; i < 200 && !kasse.Ausgabe.Contains(text); i++) Thread.Sleep(100);
            Assert.Contains(text, kasse.Ausgabe);
        }

        static void ResetStatics()
        {
            SelbevikDatabase.Connection?.Close();
            SelbevikDatabase.Connection = null;
            SetStatic(typeof(SelbevikDatabase), "ConnectionAsync", null);
            Global.GlobKellnerAngemeldet = new StammKellner();
            // a waiting-screen loop left by a failed test ends
            SetStatic(typeof(Global).Assembly.GetType("JalmeBex.Funk.FunkStatischeHelfer"), "ZurAntenneHaltenAbgebrochen", true);
            SetStatic(typeof(Global), "_GlobalerRechnungsDrucker", null);
            SetStatic(typeof(Global), "_GlobalerStandardRaum", null);
            Definitionen.GesperrteArtikel.Clear();
            Global.Storno = false;
            Global.GlobalePreisebene = Global.GlobalePreisebeneVorgabeDurchKasse = 1;
            Global.GlobalePreisebeneUeberschrieben = false;
            Global.GlobaleBewegungsart = null;
            Global.GlobaleSortierGruppe = null;
            JalmeBex.Pages.BonierenTabs.TabBonieren.MeinBinding = null;
            VM_BonierenOffen.TischOffenAlle.Clear();
            // the Offen tab's shared view model as a new process creates it; the old one's timer reads no more
            var offen = typeof(JalmeBex.Pages.BonierenTabs.TabOffen).GetField("MeinBinding", BindingFlags.Static | BindingFlags.NonPublic);
            if (Bildschirm.Anwendung != null && offen.GetValue(null) is VM_BonierenOffen alt)
            {
                alt.AlleTimerStop = true;
                offen.SetValue(null, new VM_BonierenOffen { AlleTimerStop = true });
            }
        }

        public static void SetStatic(Type typ, string name, object wert)
        {
            const BindingFlags flags = BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;
            var feld = typ.GetField(name, flags);
            if (feld != null) feld.SetValue(null, wert);
            else typ.GetProperty(name, flags).SetValue(null, wert);
        }
    }
}
