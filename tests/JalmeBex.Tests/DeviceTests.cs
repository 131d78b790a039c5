/*
 * Checks the device settings page and the app update check. Each test logs Chef in on a device
 * whose master data comes from a fresh till. For the update check, an update server process is
 * started, and its local port becomes the process-wide HTTP proxy, so the app's requests to the
 * update host reach it. Dispose kills any server process still running and stops the till.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using AndroidHost;
using JalmeBex.Daten;
using JalmeBex.Models;
using Kasse;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace JalmeBex.Tests
{
    public class DeviceTests : IDisposable
    {
        /// <summary>
        /// The script is found five directories above the test build output, so it depends on that
        /// output layout.
        /// </summary>
        static readonly string Skript = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/UpdateServer/update_server.py"));
        readonly List<Process> server = new List<Process>();
        KasseServer kasse;

        [Fact]
        public void DevicePageShowsTheDeviceKeepsChangedSettingsAndTheOrderingTabUsesThem()
        {
            var geraet = MitStammdatenDerKasse();
            geraet.Run("tap Stammdaten");
            var schirm = geraet.Run("tap Gerät");
            // The serial is read on the UI thread, as the local store is used elsewhere in these
            // tests.
            Assert.Contains(UiThread.Ausfuehren(() => SelbevikDatabase.GetSN_Geraet()), schirm);
            Assert.Contains("Android 13", schirm);
            Assert.Contains("JalmeBex-Host Stand-in", schirm);
            Assert.Contains(DependencyService.Get<IFileHelper>().GetLocalFilePath("SelbevikDB.db3"), schirm);

            foreach (var befehl in new[] { "set sliderTasten 150", "set StepperHaupReihen 2", "set sliderTischPlan 80", "toggle #4", "toggle #5", "toggle #6" })
                geraet.Run(befehl);
            geraet.Run("back");
            schirm = geraet.Run("tap Gerät");
            // The page is reopened after "back", so these values come from the store and not from
            // the still-open page.
            foreach (var zeile in new[] { "Slider sliderTasten: 150", "Stepper StepperHaupReihen: 2", "Slider sliderTischPlan: 80", "Switch #4: an", "Switch #5: an", "Switch #6: an" })
                Assert.Contains(zeile, schirm);

            geraet.Run("back");
            geraet.Run("back");
            // Opening the ordering page waits for the till, hence RunAndWaitFor until the Offen
            // tab shows.
            geraet.RunAndWaitFor("tap Bonieren", "*Offen*");
            Assert.Contains("[Bon &\nRech]", geraet.Run("tab Bonieren"));
            // Tasten 150 % hoch (70 * 1,5), 2 Reihen Haupttasten: 20 Tasten aus Beschriftung und Knopf
            var getraenke = UiThread.Ausfuehren(() => Beschriftung(Bildschirm.Seiten(Bildschirm.Anwendung.MainPage).Last(), "Getränke"));
            Assert.Equal(105, getraenke.HeightRequest);
            Assert.Equal(40, ((Grid)getraenke.Parent).Children.Count);
        }

        [Fact]
        public void UpdateOffersANewerVersionHandsItsApkToTheInstallerAndTellsSameVersionOrNoServer()
        {
            var geraet = MitStammdatenDerKasse();
            geraet.Run("tap Stammdaten");
            geraet.Run("tap Gerät");

            // Version 1.14.000 counts as newer and 1.13.006 as current against the installed app;
            // "1.x.000" cannot be read.
            var neuer = UpdateServer("1.14.000");
            geraet.Run("tap Nach Upadte suchen");
            var schirm = geraet.WaitFor("Update verfügbar");
            Assert.Contains("Version 1.14.000", schirm);
            Assert.Contains("Neue Version von Selbevik Funkbonieren", schirm);
            geraet.Run("tap Update laden und installieren");
            // Polls the host output for up to about 10 s until the download has been handed to the
            // package installer.
            for (int i = 0; i < 100 && !geraet.Output.Contains("[Paketinstaller]"); i++)
                Thread.Sleep(100);
            Assert.Contains("Fortschritt progVerlauf: 1,00", geraet.Run("show"));
            // The downloaded file's path is taken from the installer's log line; its size must
            // match the 3500000 bytes the server sent.
            var apk = Regex.Match(geraet.Output, @"\[Paketinstaller\] android.intent.action.VIEW file://(\S+) \(application/vnd.android.package-archive\)").Groups[1].Value;
            Assert.Equal(3500000, new FileInfo(apk).Length);
            Assert.Contains("GET http://www.update-server.example/Update/eu.alvifen.JalmeBexbonieren.apk -> 200", Stop(neuer));

            geraet.Run("back");
            var gleich = UpdateServer("1.13.006");
            geraet.Run("tap Nach Upadte suchen");
            Assert.Contains("Version auf dem Server: 1.13.006", geraet.WaitFor("Version ist aktuell"));
            Stop(gleich);

            geraet.Run("back");
            var fehlerhaft = UpdateServer("1.x.000");
            geraet.Run("tap Nach Upadte suchen");
            Assert.Contains("Die Versionsdatei auf dem Server konnte nicht gelesen werden", geraet.WaitFor("Versionsdatei fehlerhaft"));
            Stop(fehlerhaft);

            geraet.Run("back");
            geraet.Run("tap Nach Upadte suchen");
            // The last server was killed but its port is still the proxy, so the connection is
            // refused and the app reports the server as unreachable.
            Assert.Contains("Der Server konnte nicht erreicht werden", geraet.WaitFor("Server nicht erreicht"));
        }

        /// <summary>The device set to the till stand-in, its master data transferred, Chef (all rights) logged in.</summary>
        HostDevice MitStammdatenDerKasse()
        {
            kasse = KasseServer.Start();
            return AppHarness.StartWithTill(kasse, "Chef", "1234");
        }

        /// <summary>
        /// Depth-first search over LogicalChildren: returns the first Label whose text starts with
        /// the given text, or null if there is none.
        /// </summary>
        static Label Beschriftung(Element e, string text) => e is Label l && l.Text?.StartsWith(text) == true ? l
            : ((IElementController)e).LogicalChildren.Select(k => Beschriftung(k, text)).FirstOrDefault(k => k != null);

        /// <summary>Starts the update server stand-in with the version it offers and makes it the process' proxy.</summary>
        Process UpdateServer(string version)
        {
            // Port 0 lets the script choose a port; its first output line carries the address that
            // the port is parsed from.
            var p = Process.Start(new ProcessStartInfo("python3", $"\"{Skript}\" --port 0 --version {version}") { RedirectStandardOutput = true });
            server.Add(p);
            int port = int.Parse(Regex.Match(p.StandardOutput.ReadLine(), @"127\.0\.0\.1:(\d+)").Groups[1].Value);
            // Both proxy defaults are set, so requests through HttpClient and through WebRequest
            // both reach this server.
            HttpClient.DefaultProxy = WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", port);
            return p;
        }

        /// <summary>Stops the server (its port stays the proxy, now refused) and returns its log.</summary>
        static string Stop(Process p)
        {
            // After Kill, ReadToEnd returns the buffered output until the pipe closes, including
            // the request log.
            p.Kill();
            return p.StandardOutput.ReadToEnd();
        }

        public void Dispose()
        {
            foreach (var p in server)
                if (!p.HasExited) p.Kill();
            kasse?.Stop();
        }
    }
}
