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
            geraet.Run("tap Stammdaten");
            geraet.Run("tap Stammdaten übertragen ...");
            Assert.Contains("Alle Stammdaten wurden übertragen.\n[OK]", geraet.WaitFor("Alle Stammdaten wurden übertragen.\n[OK]", 30));
            geraet.Run("tap OK");
            geraet.WaitFor("== Stammdaten\n");
            geraet.Run("back");
            geraet.WaitFor("== JalmeBex\n");
            geraet.Run("tap Bediener anmelden");
            geraet.Run("pick PickerBediener " + waiter);
            geraet.Run("type PasswortEntry " + password);
            geraet.Run("tap OK");
            return geraet;
        }

        /// <summary>Stores waiters in the device's local store (before the app starts).</summary>
        public static void StoreWaiters(params StammKellner[] kellner)
        {
            foreach (var k in kellner)
                SelbevikDatabase.SetStammKellner(k);
        }

        /// <summary>Polls the screen until it shows the text, or returns the last screen.</summary>
        public static string WaitFor(this HostDevice device, string text, int seconds = 10)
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
