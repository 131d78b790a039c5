/*
 * Tests the till settings page, the master data transfer and the waiting screen shown while the
 * till is down. Every test starts its own till and device and stops its tills itself, since the
 * class has no Dispose. Adresse writes the till address straight into the local store, so only the
 * first test enters it on the settings page.
 */
using JalmeBex.Daten;
using JalmeBex.Models;
using Kasse;
using Xunit;

namespace JalmeBex.Tests
{
    public class KasseTests
    {
        static void Adresse(KasseServer kasse)
        {
            StammServer server = SelbevikDatabase.GetStammDatenServer();
            server.IP = "127.0.0.1";
            server.Port = kasse.Port.ToString();
            SelbevikDatabase.SetStammDatenServer(server);
        }

        [Fact]
        public void TillSettingsTestShowsTheVersionOrTheErrorAndKeepTheAddress()
        {
            // TEST shows the till's version while it runs and "Keine Verbindung" after Stop. The
            // typed address is kept either way, as the reopened page shows.
            var kasse = KasseServer.Start();
            var geraet = AppHarness.Start();
            geraet.Run("tap Stammdaten");
            geraet.Run("tap W-LAN Einstellungen");
            geraet.Run("type txtIP_Asresse 127.0.0.1");
            geraet.Run("type txtPort " + kasse.Port);
            geraet.Run("tap TEST");
            Assert.Contains("Selbevik Server Version: 4.12", geraet.WaitFor("Selbevik Server Version"));

            kasse.Stop();
            geraet.Run("tap TEST");
            Assert.Contains("Abfrage Selbevik Server\nKeine Verbindung zum Server.", geraet.WaitFor("Abfrage Selbevik Server"));

            geraet.Run("back");
            var schirm = geraet.Run("tap W-LAN Einstellungen");
            Assert.Contains("Entry txtIP_Asresse: \"127.0.0.1\"", schirm);
            Assert.Contains($"Entry txtPort: \"{kasse.Port}\"", schirm);
        }

        [Fact]
        public void MasterDataTransferNeedsTheRegisteredSerialAndAWaiterForTheHandheld()
        {
            var kasse = KasseServer.Start();
            var geraet = AppHarness.Start();
            Adresse(kasse);
            string sn = SelbevikDatabase.GetSN_Geraet();
            geraet.Run("tap Stammdaten");
            geraet.Run("tap Stammdaten übertragen ...");
            // The transfer is refused until the till's operator registers this serial; the till
            // also logs the refused serial.
            Assert.Contains("Bitte tragen Sie die folgende Seriennummer in den Stammdaten ein:\n " + sn, geraet.WaitFor("[OK]"));
            Assert.Contains("Seriennummer nicht eingetragen: " + sn, kasse.Ausgabe);

            kasse.SeriennummerEintragen(sn);
            geraet.Run("tap OK");
            geraet.Run("tap Stammdaten übertragen ...");
            Assert.Contains("Alle Stammdaten wurden übertragen.\n[OK]", geraet.WaitFor("[OK]"));
            geraet.Run("tap OK");
            geraet.Run("back");
            Assert.Contains("Picker PickerBediener: >abmelden ...< | Chef | Anna | Bernd | Clara", geraet.Run("tap Bediener anmelden"));

            // eine Kasse ohne Bediener für Funk
            kasse.Stop();
            // A second till on the same port and data folder, so the address stored on the device
            // still reaches it, but with a master data file that has no waiters marked for radio.
            var ohneKellner = KasseServer.Start(kasse.Port, kasse.DatenOrdner, "StammdatenOhneKellner.txt");
            // Closes the waiter dialog that was left open by the picker check above.
            geraet.Run("tap abbrechen");
            geraet.Run("tap Stammdaten");
            geraet.Run("tap Stammdaten übertragen ...");
            Assert.Contains("Bitte zuerst in den Stammdaten der Kasse Bediener für Funk markieren!", geraet.WaitFor("[OK]"));
            geraet.Run("tap OK");
            geraet.Run("back");
            // After this transfer the picker holds only "abmelden ...", so the earlier waiters are
            // no longer offered.
            Assert.Contains("Picker PickerBediener: >abmelden ...<\n", geraet.Run("tap Bediener anmelden"));
            ohneKellner.Stop();
        }

        [Fact]
        public void WaitingScreenShowsWhileTheTillIsDownCancelEndsTheRequestAndARestartLetsItGoOn()
        {
            var kasse = KasseServer.Start();
            var geraet = AppHarness.Start();
            Adresse(kasse);
            // The serial is registered before the till stops. The transfer completing after
            // Neustart shows that the registration still counts.
            kasse.SeriennummerEintragen(SelbevikDatabase.GetSN_Geraet());
            kasse.Stop();
            geraet.Run("tap Stammdaten");
            geraet.Run("tap Stammdaten übertragen ...");
            Assert.Contains("Keine Verbindung zum Server\nBitte das Gerät in Richtung Antenne halten.\n[abbrechen]", geraet.WaitFor("[abbrechen]"));
            geraet.Run("tap abbrechen");
            Assert.Contains("Problem bei der Übertragung der Stammdaten.\nabgebrochen\n[OK]", geraet.WaitFor("[OK]"));

            geraet.Run("tap OK");
            geraet.Run("tap Stammdaten übertragen ...");
            geraet.WaitFor("[abbrechen]");
            // The transfer waits on the waiting screen until the till is back, then completes
            // without another tap.
            kasse.Neustart();
            Assert.Contains("Alle Stammdaten wurden übertragen.\n[OK]", geraet.WaitFor("[OK]", 20));
            kasse.Stop();
        }
    }
}
