/*
 * Checks the Offen tab, choosing a place, the floor plan and the Tools tab against a till server
 * started for each test. Buchen stands for another device's booking: it sends two plain-text
 * requests over TCP through Anfrage, and each must be acknowledged. Every booked unit costs 4,20
 * €. Bonieren logs a waiter in and waits for the Offen list to end with its "+" button. Several
 * checks read private static members by reflection (the Offen view model, its last-transfer time,
 * the change event), so renaming those members breaks these tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using AndroidHost;
using JalmeBex.Daten;
using JalmeBex.Pages.BonierenTabs;
using Kasse;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace JalmeBex.Tests
{
    /// <summary>Open places (Offen tab), choosing a place, the floor plan and the Tools tab.</summary>
    public class PlacesTests : IDisposable
    {
        KasseServer kasse = KasseServer.Start();
        public void Dispose() => kasse.Stop();

        /// <summary>Device with the till's master data, the waiter logged in, on the Bonieren page.</summary>
        HostDevice Bonieren(string kellner, string passwort)
        {
            var geraet = AppHarness.StartWithTill(kasse, kellner, passwort);
            // "]\n[+]" is the end of a list dump followed by the "+" button, which means the Offen
            // list is built.
            geraet.RunAndWaitFor("tap Bonieren", "]\n[+]");
            return geraet;
        }



        /// <summary>Another device books one article on a place of the till (Wo 1 table, 2 room, 3 guest).</summary>
        void Buchen(int bediener, double tisch, int wo, int menge = 1)
        {
            // The waiter, place, kind of place and quantity are filled into the record; the price
            // stays 4,20, so a quantity of 2 shows as 8,40 €.
            Anfrage($"V2_BonierArtikel;0;ZWEI;3;Bier 0,5l;;4,20;False;1;1;0;1;{bediener};{tisch};0;{wo};{menge};0;0;1;1;0;0;0;0;0;0;0;0;");
            Anfrage("V2_BoniereArtikel2;0;ZWEI;");
        }

        void Anfrage(string text)
        {
            // Opens a new connection for each request to the till's port on localhost; using
            // closes it afterwards.
            using var client = new TcpClient("127.0.0.1", kasse.Port);
            var stream = client.GetStream();
            // Each request is one line ending in CR LF.
            stream.Write(Encoding.UTF8.GetBytes(text + "\r\n"));
            // The single reply line must contain the ASCII ACK character (U+0006).
            Assert.Contains("\u0006", new StreamReader(stream).ReadLine());
        }

        [Fact]
        public void OffenTabListsReloadsReadsInBackgroundWarnsAndOpensAPlace()
        {
            // Books table 5 twice, which gives 8,40 €, then room 101 and guest 1.
            Buchen(4, 5, 1, 2);
            Buchen(2, 101, 2);
            Buchen(2, 1, 3);
            var geraet = Bonieren("Chef", "1234");
            Assert.Contains("[0] Tisch 5 |  (5) | 8,40 € | [Rechnung]", geraet.RunAndWaitFor("tap Tische", "Tisch 5"));
            Assert.Contains("[0] Zimmer 101 |  (101) | 4,20 €", geraet.RunAndWaitFor("tap Zimmer", "[0] Zimmer 101 |  (101) | 4,20 €"));
            Assert.Contains("[0] Familie Huber |  (1) | 4,20 €", geraet.RunAndWaitFor("tap Gäste", "[0] Familie Huber |  (1) | 4,20 €"));
            geraet.RunAndWaitFor("tap Tische", "[0] Tisch 5");

            // neu laden, then the background reading (every 15 s by default)
            Buchen(1, 11, 1);
            Assert.Contains("Kamin |  (11)", geraet.RunAndWaitFor("tap neu laden", "Kamin"));
            Buchen(1, 12, 1);
            // Waits 20 s, longer than the default 15 s interval, so the background read must bring
            // Stammtisch without a tap.
            Assert.Contains("Stammtisch |  (12)", geraet.WaitFor("Stammtisch", 20));

            // warning colours: the till is gone and the last read lies back (orange after 1,5, red after 2 minutes)
            var offen = typeof(TabOffen).GetField("MeinBinding", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            var letzte = offen.GetType().GetField("LetzteUebertragung", BindingFlags.Instance | BindingFlags.NonPublic);
            // Sleeps 1,5 s before reading, so the colour follows the time set just before.
            Color Farbe() { Thread.Sleep(1500); return ((VM_BonierenOffen)offen).HintergrundFarbeTischliste; }
            Assert.Equal(Color.White, Farbe());
            kasse.Stop();
            // 100 s ago is past the 90 s limit, so the colour turns orange.
            letzte.SetValue(offen, DateTime.Now.AddSeconds(-100));
            Assert.Equal(Color.FromHex("#FBC51D"), Farbe());
            // 130 s ago is past the 120 s limit, so the colour turns red.
            letzte.SetValue(offen, DateTime.Now.AddSeconds(-130));
            Assert.Equal(Color.FromHex("#EC6B58"), Farbe());
            kasse.Neustart();
            geraet.RunAndWaitFor("tap neu laden", "Stammtisch");
            // A successful reload sets the colour back to white.
            Assert.Equal(Color.White, Farbe());

            // "+": a number below 1 is refused, a typed number becomes the place to order on
            Assert.StartsWith("== Tische", geraet.RunAndWaitFor("tap +", "== Tische"));
            geraet.Run("type Suche 0");
            // Table 0 is refused and the Tische page stays.
            Assert.StartsWith("== Tische", geraet.Run("tap OK"));
            // Typing the number filters the list to the matching place.
            Assert.Contains("[0] Stammtisch |  (12)\n[neu laden]", geraet.Run("type Suche 12"));
            Assert.Contains("*Bonieren*", geraet.RunAndWaitFor("tap OK", "Stammtisch (12)"));

            // a room from the list: search filters it, "neu laden" reloads the rooms from the till
            geraet.RunAndWaitFor("tab Offen", "]\n[+]");
            geraet.Run("tap Zimmer");
            // The device's stored rooms are deleted, so the "+" list is empty until reloaded.
            UiThread.Ausfuehren(() => SelbevikDatabase.DeleteAll("StammZimmer"));
            Assert.Contains("Liste TGZListView:\n[neu laden]", geraet.Run("tap +"));
            geraet.Run("type Suche suite");
            // The lower-case "suite" still matches "Suite 201".
            Assert.Contains("Liste TGZListView:\n  [0] Suite 201 |  (201)\n[neu laden]", geraet.RunAndWaitFor("tap neu laden", "Suite 201"));
            Assert.Contains("*Bonieren*", geraet.RunAndWaitFor("row TGZListView 0", "*Bonieren*"));
        }

        [Fact]
        public void TableRulesRefuseByRevierzwangAndRangesAndAskBeforeTakingOver()
        {
            Buchen(4, 5, 1);
            var geraet = Bonieren("Chef", "1234");

            // the till's V2_Stammdaten: no Revierzwang, ask before taking over
            geraet.Run("tap Tische");
            geraet.Run("tap +");
            geraet.Run("type Suche 5");
            // Waiter 4 booked table 5, so Chef is asked before taking it over.
            Assert.Contains("!! Tischanmeldung: Der Tisch 5 wird bereits von Bediener 4 benutzt!", geraet.RunAndWaitFor("tap OK", "!!"));
            // Answering "nein" keeps Chef on the Offen tab.
            Assert.Contains("*Offen*", geraet.Run("answer nein"));

            UiThread.Ausfuehren(() =>
            {
                var stamm = SelbevikDatabase.GetStammDaten();
                // RevierZwag is set in the device's stored master data on the UI thread.
                stamm.RevierZwag = true;
                SelbevikDatabase.SetStammDaten(stamm);
            });
            // With the flag set, the taken table is refused outright, with no question.
            Assert.Contains("!! Tischanmeldung: Revierzwang [OK]", geraet.RunAndWaitFor("row OffenListView 0", "!!"));
            Assert.Contains("*Offen*", geraet.Run("answer OK"));

            // Bernd serves tables 1..20 only
            geraet.Run("tab Tools");
            geraet.Run("tap Hauptmenü");
            geraet.LogIn("Bernd", "22");
            geraet.RunAndWaitFor("tap Bonieren", "]\n[+]");
            geraet.Run("tap +");
            geraet.Run("type Suche 21");
            // Table 21 lies outside Bernd's range.
            Assert.Contains("!! Tischanmeldung: Reviergrenzen [OK]", geraet.RunAndWaitFor("tap OK", "!!"));
        }

        [Fact]
        public void FloorPlanShowsPlacesSwitchesRoomsOrdersAndOpensTheBill()
        {
            Buchen(4, 21, 1);
            Buchen(3, 3, 1);
            Buchen(2, 101, 2);
            var geraet = Bonieren("Bernd", "22");
            Assert.Contains("Picker PickerBewegungsart: >normale Bonierung<\n", geraet.Run("tab Tools"));
            // Choosing a standard room makes the Offen tab show that room's plan.
            geraet.Run("pick PickerStandardraum Gastraum");
            var schirm = geraet.RunAndWaitFor("tab Offen", "[Tischplan schließen]");
            // Tisch 3 carries 4,20 € from its booking by waiter 3.
            Assert.Contains("Tisch 1\nTisch 2\nTisch 3\n 4,20 €\nFenster\nFamilie Huber\nZimmer 101\nAnna\nzur Terrasse\n[Rechnung]\n[Tischplan schließen]", schirm);

            // Terrasse 1 is Clara's and outside Bernd's tables: greyed with her name, not tappable
            Assert.Contains("Terrasse 1\nClara\nTerrasse 2\nzum Gastraum", geraet.Run("tap zur Terrasse"));
            Assert.Contains("ist nicht aktiv", geraet.Run("tap Terrasse 1"));
            geraet.Run("tap zum Gastraum");
            // Tapping a free table of Bernd's opens ordering on it.
            Assert.Contains("*Bonieren*", geraet.RunAndWaitFor("tap Tisch 2", "Tisch 2 (2)"));

            geraet.RunAndWaitFor("tab Offen", "[Tischplan schließen]");
            geraet.Run("tap Rechnung");
            // In Rechnung mode, tapping a place opens its bill.
            Assert.Contains("Liste RechnungListView", geraet.RunAndWaitFor("tap Tisch 3", "RechnungListView"));
            geraet.RunAndWaitFor("back", "[Tischplan schließen]");

            // the back key leaves the plan too: it follows the open places no more
            var plan = UiThread.Ausfuehren(() => Bildschirm.Seiten(Application.Current.MainPage).Last());
            Assert.Contains("*Offen*", geraet.Run("back"));
            // TischZimmerGastOffenCangedEvent is a private static event; the plan page must not be
            // among its targets once left.
            var folgen = (Delegate)typeof(VM_BonierenOffen).GetField("TischZimmerGastOffenCangedEvent", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            // A null event counts as having no targets.
            Assert.DoesNotContain(plan, folgen?.GetInvocationList().Select(d => d.Target) ?? Enumerable.Empty<object>());
            geraet.Run("tab Bonieren");
            // Going through the tabs brings the plan back; it is closed so the test ends on the
            // list.
            geraet.RunAndWaitFor("tab Offen", "[Tischplan schließen]");
            geraet.Run("tap Tischplan schließen");
        }

        [Fact]
        public void ToolsTabSetsPriceLevelMovementTypeStornoPrinterRoomAndReturnsToTheMenu()
        {
            // Chef may switch to the price levels 2 and 3, not to 1
            kasse.Stop();
            string datei = Path.Combine(kasse.DatenOrdner, "Stammdaten.txt");
            // The change affects a single field of Chef's record in the till's data; the test then
            // expects Preis 1 to be missing from the picker.
            File.WriteAllText(datei, File.ReadAllText(datei).Replace("1;Chef;1234;0;1;1;1;1;1;1;1;1;1;0;0;0;1;", "1;Chef;1234;0;1;1;1;1;1;1;1;1;1;0;0;0;0;"));
            kasse = KasseServer.Start(0, kasse.DatenOrdner);
            // Table 5 is booked after the restart so the STORNO checks have a row.
            Buchen(1, 5, 1);
            var geraet = Bonieren("Chef", "1234");
            geraet.Run("tab Tools");
            Assert.Contains("Preisebene (P2)", geraet.Run("pick PickerPreisebene Preis 2"));

            // a special movement type goes to ordering (no place), which takes price level 2
            var schirm = geraet.Run("pick PickerBewegungsart Personal");
            Assert.Contains("*Bonieren*", schirm);
            Assert.Contains("Personal\nP2 Chef", schirm);
            geraet.Run("tap Getränke");
            // Personal is ordered at P2: Cola costs 3,00 €.
            Assert.Contains("3,00 € | Personal | Cola", geraet.Run("tap Cola"));

            // STORNO without a place goes to the Offen tab, whose rows then offer STORNO
            Assert.Contains("Preisebene (P2)\nPicker PickerPreisebene: Vorgabe durch Kasse | >Preis 2< | Preis 3", geraet.Run("tab Tools"));
            // STORNO switches the Offen rows' button from Rechnung to STORNO.
            geraet.Run("tap STORNO");
            Assert.Contains("[0] Tisch 5 |  (5) | 4,20 € | [STORNO]", geraet.RunAndWaitFor("tap Tische", "[STORNO]"));
            geraet.Run("tab Tools");
            // Tapping STORNO again switches the rows back to Rechnung.
            Assert.Contains("[0] Tisch 5 |  (5) | 4,20 € | [Rechnung]", geraet.RunAndWaitFor("tap STORNO", "[Rechnung]"));

            geraet.Run("tab Tools");
            geraet.Run("pick PickerRechnungsdrucker Terrasse");
            geraet.Run("pick PickerSortiergruppe Hauptgang");
            Assert.Equal("Hauptgang", Global.GlobaleSortierGruppe.Bezeichnung);
            Assert.Contains("Picker PickerStandardraum: keinen Tischplan verwenden | Gastraum | >Terrasse<", geraet.Run("pick PickerStandardraum Terrasse"));
            // Printer and room are stored by number; Terrasse is 2 for both.
            Assert.Equal(2, SelbevikDatabase.GetStammDaten().RechnungDruckerNummer);
            Assert.Equal(2, SelbevikDatabase.GetStammDaten().StandardRaumNummer);
            geraet.Run("pick PickerPreisebene 0");
            Assert.StartsWith("== JalmeBex", geraet.Run("tap Hauptmenü"));

            // the till has printer and room Terrasse no more: after the transfer the first of each is taken
            kasse.Stop();
            // Replace removes every matching line, so both the printer and the room named Terrasse
            // go.
            File.WriteAllText(datei, File.ReadAllText(datei).Replace("2;Terrasse;\n", ""));
            // The till restarts on the port used so far, with the edited data.
            kasse = KasseServer.Start(kasse.Port, kasse.DatenOrdner);
            // The changed lists reach the device only through a transfer.
            geraet.TransferMasterData();
            geraet.LogIn("Chef", "1234");
            geraet.RunAndWaitFor("tap Bonieren", "]\n[+]");
            schirm = geraet.Run("tab Tools");
            Assert.Contains("Picker PickerRechnungsdrucker: >Theke<\n", schirm);
            // The room falls back to "keinen Tischplan verwenden".
            Assert.Contains("Picker PickerStandardraum: >keinen Tischplan verwenden< | Gastraum\n", schirm);
        }
    }
}
