/*
 * Drives the app on the host device against a till server started for each test, and checks three
 * things: the device screen text, the till's printed output (Ausgabe) and the open places read
 * back over the till protocol. xUnit creates a new BillTests for every test, so the field
 * initializer gives each test its own till and Dispose stops it. Each test first books lines on
 * the till over raw TCP with Bonieren, then starts the device with Starten and opens the bill page
 * through Rechnung. Warten and Bereit exist because the app's buttons stay off while a till
 * request runs, so a plain tap could hit a disabled button.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using AndroidHost;
using JalmeBex.Daten;
using JalmeBex.Models;
using JalmeBex.Pages;
using Kasse;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using Xunit.Abstractions;

namespace JalmeBex.Tests
{
    /// <summary>
    /// Bill, payment, sum screen, storno and transfer against the till stand-in.
    /// The lines are booked on the till by a second device (raw protocol); the bill page opens from
    /// the Offen tab's "Rechnung"/"STORNO" button.
    /// </summary>
    public class BillTests : IDisposable
    {
        /// <summary>
        /// A new till for every test instance; Dispose stops it, so no bookings carry over between
        /// tests.
        /// </summary>
        readonly KasseServer kasse = KasseServer.Start();
        readonly ITestOutputHelper aus;
        public BillTests(ITestOutputHelper aus) { this.aus = aus; }
        public void Dispose() => kasse.Stop();

        /// <summary>
        /// The flag is written into the local master data after StartWithTill has transferred the
        /// till's master data and logged Chef in. It runs on the UI thread through
        /// UiThread.Ausfuehren. With unbarFragen true, the first test's Rechnung tap opens the
        /// payment page before the bill is printed.
        /// </summary>
        HostDevice Starten(bool unbarFragen = false)
        {
            var geraet = AppHarness.StartWithTill(kasse, "Chef", "1234");
            UiThread.Ausfuehren(() =>
            {
                var daten = SelbevikDatabase.GetStammDaten();
                daten.RechnungUnbareSummenNachfragen = unbarFragen;
                SelbevikDatabase.SetStammDaten(daten);
            });
            return geraet;
        }

        /// <summary>
        /// Each request uses its own connection: one line written, one reply line read. AutoFlush
        /// sends the line before ReadLine blocks, and disposing the client closes the connection
        /// after the reply.
        /// </summary>
        string Anfrage(string zeile)
        {
            using var client = new TcpClient("127.0.0.1", kasse.Port);
            var strom = client.GetStream();
            new StreamWriter(strom) { AutoFlush = true }.WriteLine(zeile);
            return new StreamReader(strom).ReadLine();
        }

        /// <summary>One round on a table, booked by another device.</summary>
        void Bonieren(double tisch, params (int Menge, int ArtNr, string Text, string Preis)[] zeilen)
        {
            // Each line is one request, with table, article number, text, price and quantity
            // placed into fixed fields; the closing V2_BoniereArtikel2 request follows all lines
            // of the round.
            foreach (var z in zeilen)
                Anfrage($"V2_BonierArtikel;0;T;{z.ArtNr};{z.Text};;{z.Preis};False;1;1;0;1;1;{tisch};0;1;{z.Menge};0;0;1;1;0;0;0;0;False;0;0;0;");
            Anfrage("V2_BoniereArtikel2;0;T;");
        }

        /// <summary>The open places on the till: "Nummer;Wo;Bezeichnung;Betrag" each.</summary>
        string Offen() => string.Join(" ", Enumerable.Range(1, int.Parse(Anfrage("V2_TischOffenAnzahl;0;;")))
            .Select(i => string.Join(";", Anfrage($"V2_TischOffen;{i};;").Split(';').Skip(1))));

        /// <summary>The bill (or storno) page of a place, opened by its button in the Offen tab's list.</summary>
        string Rechnung(HostDevice geraet, double tisch, string warten = "[X]\n")
        {
            // From MainPage the ordering page opens with "tap Bonieren"; on any other screen the
            // ordering tabs are assumed to be open already, and only the Offen tab is selected.
            Run(geraet, geraet.Run("show").StartsWith("== JalmeBex\n") ? "tap Bonieren" : "tab Offen");
            // Waits until the list shows the place as "(5) |", for example, and keeps only the
            // list rows (lines starting "  ["), so an index in this list is the row index the
            // rowtap command expects.
            var zeilen = geraet.WaitFor($"({tisch}) |").Split('\n').Where(z => z.StartsWith("  [")).ToList();
            // If the place is missing, FindIndex gives -1 and the tap cannot hit a row, so the
            // following wait returns a screen without the expected text.
            Run(geraet, $"rowtap OffenListView {zeilen.FindIndex(z => z.Contains($"({tisch}) |"))} 0");
            // The default "[X]\n" is what the bill page and the storno page both show; WaitFor
            // returns the last screen even if the text never appears.
            return geraet.WaitFor(warten);
        }

        /// <summary>Runs the commands one after the other; the screen after the last.</summary>
        string Run(HostDevice geraet, params string[] befehle)
        {
            // With no commands, null is returned; otherwise each command is logged together with
            // the screen it produced.
            string schirm = null;
            foreach (var befehl in befehle) { schirm = geraet.Run(befehl); aus.WriteLine("> " + befehl + "\n" + schirm); }
            return schirm;
        }

        /// <summary>A command whose outcome comes after a till request: waits for the text.</summary>
        string Warten(HostDevice geraet, string befehl, string text)
        {
            // Only the command is logged, because RunAndWaitFor may send it several times until it
            // acts.
            aus.WriteLine("> " + befehl);
            return geraet.RunAndWaitFor(befehl, text);
        }

        /// <summary>The bill page showing the text and free again (its buttons are off during a till request).</summary>
        static string Bereit(HostDevice geraet, string text)
        {
            // The text alone can show while a till request still runs. Waiting for both buttons as
            // well makes sure the next tap is not dropped.
            geraet.WaitFor(text);
            return geraet.WaitFor("[Tools]\n[Rechnung]");
        }

        [Fact]
        public void BillSelectsQuantitiesPrintsInterimBillAndBillsWithANonCashPartUntilThePlaceIsPaid()
        {
            // Two rounds on table 5: 2 × 4,20 = 8,40 plus 2,90 gives the 11,30 place sum, and each
            // round gets its own "Chef" header row.
            Bonieren(5, (2, 3, "Bier 0,5l", "4,20"));
            Bonieren(5, (1, 5, "Kaffee", "2,90"));
            var geraet = Starten(unbarFragen: true);
            var schirm = Rechnung(geraet, 5);
            Assert.Contains("Tisch 5 11,30 €", schirm);
            Assert.Contains("[0] Chef\n  [1] 0 |  2x | Bier 0,5l | 8,40 €\n  [2] Chef\n  [3] 0 |  1x | Kaffee | 2,90 €", schirm);
            // Column 0 of row 1 selects one of the two beers, so the split sum is one unit price,
            // 4,20.
            Assert.Contains("Summe umgebucht: 4,20 €", Run(geraet, "rowtap RechnungListView 1 0"));

            Run(geraet, "tap Tools", "tap Zwischenrechnung");
            kasse.WaitForPrint("ZWISCHENRECHNUNG Drucker 1 Theke");
            Assert.Contains("   1 x Bier 0,5l                           4,20", kasse.Ausgabe);
            // An interim bill books nothing, so table 5 still stands at 11,3 on the till.
            Assert.Contains("5;1;Tisch 5;11,3", Offen());
            Bereit(geraet, "Summe umgebucht: 4,20 €");

            // the payment page first: 3,00 of the 4,20 as a voucher
            Warten(geraet, "tap Rechnung", "== Summe umgebucht 4,20 €");
            // The non-cash entry starts with the split sum, 4,2. Typing 3 leaves 4,20 − 3,00 =
            // 1,20 as cash.
            Assert.Contains("Entry EntryUnbar1: \"4,2\"", Run(geraet, "pick PickerUnbar1 Gutschein"));
            Run(geraet, "type EntryUnbar1 3");
            Assert.Contains("Bar 1,20 €\nGutschein 3,00 €", Warten(geraet, "tap OK", "Bar 1,20 €\nGutschein 3,00 €"));
            kasse.WaitForPrint("  Bar                                      1,20");
            Assert.Matches("Gutschein +3,00", kasse.Ausgabe);
            Run(geraet, "tap schließen");
            // After the split is paid, the place keeps 11,30 − 4,20 = 7,10, and one beer stays on
            // row 1.
            Assert.Contains("[1] 0 |  1x | Bier 0,5l | 4,20 €", Bereit(geraet, "Tisch 5 7,10 €"));

            // the rest, cash: all rows, then the page closes
            Warten(geraet, "tap Rechnung", "== Rechnungssumme 7,10 €");
            Assert.Contains("Bar 7,10 €", Warten(geraet, "tap OK", "Bar 7,10 €"));
            Assert.Contains("*Offen*", Warten(geraet, "tap schließen", "*Offen*"));
            kasse.WaitForPrint("  Bar                                      7,10");
            // With no open places the count is 0, Enumerable.Range(1, 0) is empty and Offen()
            // returns "".
            Assert.Equal("", Offen());

            // a place paid meanwhile (the list not read again yet)
            UiThread.Ausfuehren(() => { Application.Current.MainPage.Navigation.PushAsync(new RechnungSchreiben(5, 1, "Tisch 5")); });
            // The page opened for a place that has already been paid shows the till's "Keine
            // Daten" answer, and OK leads back to the Offen tab.
            Assert.Contains("!! Rechnung: Keine Daten gefunden [OK]", geraet.WaitFor("Keine Daten"));
            Assert.Contains("*Offen*", Run(geraet, "answer OK"));
        }

        [Fact]
        public void StornoBooksTheSelectedQuantitiesNegativeOnTheTill()
        {
            // Both lines come in one round; without a selection the storno is refused with a
            // prompt.
            Bonieren(5, (2, 3, "Bier 0,5l", "4,20"), (1, 5, "Kaffee", "2,90"));
            var geraet = Starten();
            Warten(geraet, "tap Bonieren", "*Offen*");
            Run(geraet, "tab Tools", "tap STORNO");
            Assert.Contains("[zurück]\n[STORNO]", Rechnung(geraet, 5));
            Assert.Contains("!! STORNO: Bitte Artikel zum Stornieren auswählen. [OK]", Warten(geraet, "tap STORNO", "!! STORNO"));
            Run(geraet, "answer OK", "rowtap RechnungListView 1 0");
            // Storno of one selected beer: the till prints it as −1, the place drops from 11,30 to
            // 11,30 − 4,20 = 7,10, and the STORNO mode in Global is switched off again.
            Assert.Contains("*Offen*", Warten(geraet, "tap STORNO", "*Offen*"));
            Assert.False(Global.Storno);
            kasse.WaitForPrint("  -1 x Bier 0,5l");
            // Offen drops each reply's first field with Skip(1); the trailing semicolon shows the
            // reply ends with an empty field.
            Assert.Equal("5;1;Tisch 5;7,1;", Offen());
        }

        [Fact]
        public void TransferRefusedWithoutTargetMovesTheSelectedLinesToAnotherTableAndTheRestToARoom()
        {
            // Each refused attempt (no target, then the same place 5) is checked to book nothing:
            // no TRANSFER slip is printed and the place stays at 11,3.
            Bonieren(5, (2, 3, "Bier 0,5l", "4,20"), (1, 5, "Kaffee", "2,90"));
            var geraet = Starten();
            Rechnung(geraet, 5);
            Run(geraet, "rowtap RechnungListView 1 0", "tap Tools");
            const string transfer = "== Transfer\nTisch 5 (5) 4,20 €\nListe TransferListView:\n  [0] 1x Bier 0,5l\nPicker PickerNachWo: >Tisch< | Zimmer | Gast";
            Assert.Contains(transfer, Warten(geraet, "tap Transfer", transfer));
            Assert.Contains("!! Transfer: Kein Ziel angegeben. [OK]", Warten(geraet, "tap übertragen", "!! Transfer"));
            Assert.Equal("5;1;Tisch 5;11,3;", Offen());
            Assert.DoesNotContain("TRANSFER", kasse.Ausgabe);
            Run(geraet, "answer OK", "type EntryNach 5");
            Assert.Contains("!! Transfer: Transfer auf den gleichen Platz nicht möglich. [OK]", Warten(geraet, "tap übertragen", "!! Transfer"));
            Run(geraet, "answer OK", "type EntryNach 7");
            Run(geraet, "tap übertragen");
            // Moving the one selected beer (4,20) to table 7 leaves 11,30 − 4,20 = 7,10 on table
            // 5.
            Assert.Contains("[1] 0 |  1x | Bier 0,5l | 4,20 €", Bereit(geraet, "Tisch 5 7,10 €"));
            kasse.WaitForPrint("von Tisch 5 (5) nach Tisch 7 (7)");
            Assert.Equal("5;1;Tisch 5;7,1; 7;1;Tisch 7;4,2;", Offen());

            // nothing selected: everything moves, to a room
            Run(geraet, "tap Tools");
            Assert.Contains("[0] 1x Bier 0,5l\n  [1] 1x Kaffee", Warten(geraet, "tap Transfer", "[0] 1x Bier 0,5l\n  [1] 1x Kaffee"));
            // With nothing selected, every line of table 5 moves. The room shows 2 in the place
            // kind field, where tables show 1.
            Run(geraet, "pick PickerNachWo Zimmer", "type EntryNach 101");
            Assert.Contains("*Offen*", Warten(geraet, "tap übertragen", "*Offen*"));
            Assert.Equal("7;1;Tisch 7;4,2; 101;2;Zimmer 101;7,1;", Offen());
        }

        [Fact]
        public void AnInfoLineWithoutQuantityAddsNothingToTheSplitSumBeforeAndAfterTheBill()
        {
            // The info line has quantity 0 and price 0, so neither the place sum (2,80 + 2,90 =
            // 5,70) nor the split sum counts it.
            Bonieren(4, (1, 1, "Cola", "2,80"), (1, 5, "Kaffee", "2,90"), (0, 950, "Gang", "0"));
            var geraet = Starten();
            Assert.Contains("[3] 0 |  0x | Gang | 0,00 €", Rechnung(geraet, 4));
            Assert.Contains("Summe umgebucht: 2,80 €", Run(geraet, "rowtap RechnungListView 1 0"));
            Assert.Contains("B A R S U M M E\n2,80 €", Warten(geraet, "tap Rechnung", "B A R S U M M E"));
            Run(geraet, "tap schließen");
            // After the selected Cola (2,80) is paid, 5,70 − 2,80 = 2,90 remains, and no split sum
            // is shown because the selection is gone.
            Assert.DoesNotContain("Summe umgebucht", Bereit(geraet, "Tisch 4 2,90 €"));
        }

        [Fact]
        public void SelectedQuantitiesStayWithinTheirLineAndGiveTheSplitSumAtTheUnitPrice()
        {
            Bonieren(5, (3, 3, "Bier 0,5l", "4,20"), (2, 5, "Kaffee", "2,90"));
            var geraet = Starten();
            Rechnung(geraet, 5);
            // Four taps on column 0 of a 3-beer line stop at the line's quantity of 3, so the
            // split sum is 3 × 4,20 = 12,60.
            var schirm = Run(geraet, "rowtap RechnungListView 1 0", "rowtap RechnungListView 1 0", "rowtap RechnungListView 1 0", "rowtap RechnungListView 1 0");
            Assert.Contains("[1] 3 |  3x | Bier 0,5l | 12,60 €", schirm);
            Assert.Contains("Summe umgebucht: 12,60 €", schirm);
            // Column 1 takes one unit away: 2 beers (8,40) plus 1 coffee (2,90) give 11,30.
            schirm = Run(geraet, "rowtap RechnungListView 1 1", "rowtap RechnungListView 2 0");
            Assert.Contains("Summe umgebucht: 11,30 €", schirm);
            // Two taps down on the coffee (1 → 0, then stays 0) and two on the beer (2 → 0) clear
            // every selection, so the split sum line disappears.
            schirm = Run(geraet, "rowtap RechnungListView 2 1", "rowtap RechnungListView 2 1", "rowtap RechnungListView 1 1", "rowtap RechnungListView 1 1");
            Assert.Contains("[1] 0 |  3x | Bier 0,5l | 12,60 €\n  [2] 0 |  2x | Kaffee | 5,80 €\n[Tools]", schirm);
            Assert.DoesNotContain("Summe umgebucht", schirm);
        }

        [Fact]
        public void NonCashAmountsTypedOnThePaymentPageLeaveTheCashRestOnTheSumScreenAndTheBill()
        {
            Bonieren(5, (2, 3, "Bier 0,5l", "4,20"), (1, 5, "Kaffee", "2,90"));
            var geraet = Starten();
            Rechnung(geraet, 5);
            Run(geraet, "tap Tools");
            Warten(geraet, "tap Bezahlung", "== Rechnungssumme 11,30 €");
            // "x" in the second non-cash entry is not a number; the sum screen then shows only the
            // 5,50 voucher.
            Run(geraet, "pick PickerUnbar1 Gutschein", "type EntryUnbar1 5,5", "pick PickerUnbar2 Gutschein", "type EntryUnbar2 x");
            Run(geraet, "tap OK");
            Assert.Contains("Gutschein\n5,50 €\n[Tools]", Bereit(geraet, "Gutschein\n5,50 €"));
            Run(geraet, "tap Tools");
            Warten(geraet, "tap Bezahlung", "== Rechnungssumme");
            // The reopened payment page still has Gutschein in the second picker, so typing 2
            // alone adds the second voucher.
            Run(geraet, "type EntryUnbar2 2");
            Run(geraet, "tap OK");
            Bereit(geraet, "2,00 €\n[Tools]");
            // The cash rest is 11,30 − 5,50 − 2,00 = 3,80, printed after both vouchers under the
            // 11,30 SUMME.
            Assert.Contains("Bar 3,80 €\nGutschein 5,50 €\nGutschein 2,00 €", Warten(geraet, "tap Rechnung", "Bar 3,80 €"));
            kasse.WaitForPrint("  Bar                                      3,80");
            Assert.Matches("SUMME +11,30\n.*Gutschein +5,50\n.*Gutschein +2,00\n  Bar", kasse.Ausgabe);
            Assert.Contains("*Offen*", Warten(geraet, "tap schließen", "*Offen*"));
        }
    }
}
