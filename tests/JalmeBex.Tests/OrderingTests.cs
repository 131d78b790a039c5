/*
 * Drives the app on a host device through text commands and checks ordering against a running till
 * server. xUnit creates a new instance of the class for each test, so every test gets its own till
 * from the field initializer, and Dispose stops it. Geraet logs a waiter in with the till's master
 * data. Bonieren opens the ordering page and waits for its Offen tab. Tisch picks a table through
 * the "+" search and returns the Bonieren tab. Screens come back as text dumps, so assertions
 * match list rows and dialog lines; a few steps act on the UI thread or on static data directly.
 */
using System;
using System.IO;
using System.Linq;
using AndroidHost;
using JalmeBex.Daten;
using JalmeBex.Pages.BonierenTabs;
using Kasse;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace JalmeBex.Tests
{
    /// <summary>Ordering and the rules it rests on, against the till stand-in and its master data.</summary>
    public class OrderingTests : IDisposable
    {
        /// <summary>
        /// Tests that stop and restart the till assign the new server to this field, so Dispose
        /// stops whichever till is current.
        /// </summary>
        KasseServer kasse = KasseServer.Start();
        public void Dispose() => kasse.Stop();

        /// <summary>The device with the till's master data, the waiter logged in.</summary>
        HostDevice Geraet(string bediener = "Anna", string passwort = "") => AppHarness.StartWithTill(kasse, bediener, passwort);

        static void Bonieren(HostDevice geraet)
        {
            // Waits until the Offen marker is on screen, so later commands do not run before the
            // ordering page is built.
            Assert.Contains("*Offen*", geraet.RunAndWaitFor("tap Bonieren", "*Offen*"));
        }

        /// <summary>A table chosen on the Offen tab's "+" page by its number.</summary>
        static string Tisch(HostDevice geraet, double tisch, string text)
        {
            geraet.Run("tab Offen");
            geraet.RunAndWaitFor("tap +", "Entry Suche");
            geraet.Run("type Suche " + tisch);
            // OK counts as done only once the given label appears, so callers pass the exact text,
            // such as "Stammtisch (12)" for table 12.
            Assert.Contains(text, geraet.RunAndWaitFor("tap OK", text));
            // Returns the Bonieren tab's dump so callers can assert that the table prompt has
            // gone.
            return geraet.Run("tab Bonieren");
        }

        [Fact]
        public void WaiterOrdersForATableAndTheTillPrintsTheSlip()
        {
            var geraet = Geraet("Chef", "1234");
            Bonieren(geraet);
            Assert.Contains("Bitte Tisch, Gast oder Zimmer anmelden.", geraet.Run("tab Bonieren"));
            Assert.DoesNotContain("Bitte Tisch", Tisch(geraet, 12, "Stammtisch (12)"));

            geraet.Run("tap Getränke");
            geraet.Run("tap Cola");
            // rowtap takes a row and a zone; zone 0 is the "+" zone, which brings Cola to a
            // quantity of 2.
            geraet.Run("rowtap ListArtikel 0 0");
            geraet.Run("tap Wasser");
            // Zone 1, the minus zone, is tapped on Wasser's row; the list checked below still
            // shows 1 Wasser.
            geraet.Run("rowtap ListArtikel 1 1");
            geraet.Run("tap Close");
            geraet.Run("tap Speisen");
            geraet.Run("tap Schnitzel");
            geraet.Run("rowtap BeilagenView 0 1");
            geraet.Run("tap OK");
            geraet.Run("tap Steak");
            // Row 1 of ZubListView adds "medium", which shows on the Steak row and on the slip.
            geraet.Run("row ZubListView 1");
            geraet.Run("tap Fisch (100 g)");
            // The weight is 2,5 and the row later reads 11,25 €, which is 2,5 × 4,50 €.
            geraet.Run("type GewichtEntry 2,5");
            // a page over the weight page and back: the total stays weight times the unit price
            UiThread.Ausfuehren(() => Application.Current.MainPage.Navigation.PushAsync(new ContentPage()));
            geraet.Run("back");
            // The same weight is typed again after the return; the row must still read 11,25 € and
            // not a multiplied value.
            geraet.Run("type GewichtEntry 2,5");
            geraet.Run("tap OK");
            geraet.Run("tap Diverses");
            geraet.Run("type PreisEntry 3,50");
            geraet.Run("type TextEntry Brotkorb");
            geraet.Run("tap OK");
            geraet.Run("tap Gang");
            // Gang reuses PreisEntry for its number, which shows as "Gang | 2".
            geraet.Run("type PreisEntry 2");
            geraet.Run("tap OK");
            // Zone 2 opens the menu of row 3 (Steak), where the price is set to 22,00 €.
            geraet.Run("rowtap ListArtikel 3 2");
            geraet.Run("type PreisEntry 22");
            geraet.Run("tap OK");
            // At this point row 5 is Brotkorb, after Cola, Wasser, Schnitzel, Steak and Fisch.
            // Sofortstorno removes it, so Gang moves up to row 5.
            geraet.Run("rowtap ListArtikel 5 2");
            geraet.Run("tap löschen (Sofortstorno)");
            // Kaffee is ordered between two rotations; the list must survive both orientation
            // changes.
            geraet.Run("rotate");
            var schirm = geraet.Run("tap Kaffee");
            geraet.Run("rotate");
            Assert.Contains("Liste ListArtikel:\n" +
                "  [0] 2 | x  | 2,80 € | Stammtisch (12) | Cola\n" +
                "  [1] 1 | x  | 2,50 € | Stammtisch (12) | Wasser\n" +
                "  [2] 1 | x  | 14,50 € | Stammtisch (12) | Schnitzel\n" +
                "  [3] 1 | x  | 22,00 € | Stammtisch (12) | Steak | medium\n" +
                "  [4] 1 | x  | 11,25 € | Stammtisch (12) | Fisch\n" +
                "  [5] Gang | 2\n" +
                "  [6] 1 | x  | 2,90 € | Stammtisch (12) | Kaffee\n", schirm);

            // a row's tap zones lie side by side: + on the left, - in the middle, the menu on the right
            var zonen = UiThread.Ausfuehren(() =>
            {
                var zeile = (Grid)((ViewCell)Bildschirm.Seiten(Application.Current.MainPage).Last().FindByName<ListView>("ListArtikel").TemplatedItems[0]).View;
                // A fixed 400 × 60 layout gives the zones real bounds without a screen.
                zeile.Layout(new Rectangle(0, 0, 400, 60));
                return ((StackLayout)zeile.Children.Last()).Children.Select(zone => zone.Bounds).ToList();
            });
            // The bounds are joined into the failure message so a wrong arrangement can be seen.
            Assert.True(zonen[0].Right <= zonen[1].Left && zonen[1].Right <= zonen[2].Left && zonen[2].Right == 400, string.Join(" ", zonen));

            // Sending the order empties the list down to its Close button.
            Assert.Contains("Liste ListArtikel:\n[Close]", geraet.RunAndWaitFor("tap bonieren", "Liste ListArtikel:\n[Close]"));
            // Both late lines are awaited before Ausgabe is read, so the whole slip has arrived.
            kasse.WaitForPrint("1 x Fisch");
            kasse.WaitForPrint("1 x Kaffee");
            // Carriage returns are stripped so the expected text can use "\n" alone.
            string bon = kasse.Ausgabe.Replace("\r", "");
            // Kaffee prints with the drinks even though it was ordered after Gang.
            Assert.Contains("Stammtisch (12)   Bediener: Chef\n   2 x Cola\n   1 x Wasser\n   1 x Kaffee", bon);
            Assert.Contains("   1 x Schnitzel\n       Pommes\n   1 x Steak medium\n   1 x Fisch", bon);
            Assert.DoesNotContain("Brotkorb", bon);
            geraet.Run("tab Offen");
            // 58,75 € = 2 × 2,80 + 2,50 + 14,50 + 22,00 + 11,25 + 2,90. The deleted Brotkorb is
            // not counted.
            Assert.Contains("Stammtisch |  (12) | 58,75 €", geraet.WaitFor("58,75 €"));
        }

        [Fact]
        public void PriceLevelComesFromTheTillUnlessTheWaiterHasHisOwnAndWithoutTheTillNoOrdering()
        {
            // The till is stopped before its master data file is edited, so the restart reads the
            // changed price level.
            kasse.Stop();
            string datei = Path.Combine(kasse.DatenOrdner, "Stammdaten.txt");
            File.WriteAllText(datei, File.ReadAllText(datei).Replace("[V2_Preisebene]\n1", "[V2_Preisebene]\n3"));
            // Restarts on the same data folder.
            kasse = KasseServer.Start(0, kasse.DatenOrdner);
            var geraet = Geraet();
            Bonieren(geraet);
            Tisch(geraet, 1, "Tisch 1");
            geraet.Run("tap Getränke");
            var schirm = geraet.Run("tap Cola");
            // Anna has no level of her own, so the till's level 3 applies: Cola costs 3,20 €
            // instead of the 2,80 € seen in the other tests.
            Assert.Contains("P3 Anna", schirm);
            Assert.Contains("3,20 € | Tisch 1 (1) | Cola", schirm);
            geraet.Run("tab Tools");
            geraet.Run("tap Hauptmenü");

            kasse.Stop();
            geraet.LogIn("Clara", "333");
            // With the till stopped, opening Bonieren is refused with a dialog.
            Assert.Contains("!! Bonieren: Keine Verbindung zur Kasse.", geraet.RunAndWaitFor("tap Bonieren", "!! Bonieren"));
            // Answering the dialog leads back to the main page.
            Assert.StartsWith("== JalmeBex", geraet.Run("answer OK"));

            kasse.Neustart();
            Bonieren(geraet);
            Tisch(geraet, 1, "Tisch 1");
            geraet.Run("rowtap ListArtikel 0 2");
            // Row 0 is removed first, so the check below concerns the Cola ordered under Clara.
            geraet.Run("tap löschen (Sofortstorno)");
            geraet.Run("tap Getränke");
            schirm = geraet.Run("tap Cola");
            // Clara's own level P2 wins over the till's level 3, giving 3,00 €.
            Assert.Contains("P2 Clara", schirm);
            Assert.Contains("3,00 € | Tisch 1 (1) | Cola", schirm);
        }

        [Fact]
        public void PreArticleChangesOnlyTheNextArticleByItsFactorsAndText()
        {
            var geraet = Geraet();
            Bonieren(geraet);
            Tisch(geraet, 1, "Tisch 1");
            geraet.Run("tap Getränke");
            // The pre-article "groß" acts on the next article only.
            geraet.Run("tap groß");
            geraet.Run("tap Bier 0,5l");
            geraet.Run("tap zum Mitnehmen");
            geraet.Run("tap Kaffee");
            var schirm = geraet.Run("tap Cola");
            // Under "groß", Bier costs 6,80 € and the pre-article's text comes before the name.
            Assert.Contains("[0] 1 | x  | 6,80 € | Tisch 1 (1) | groß Bier 0,5l", schirm);
            // "zum Mitnehmen" follows Kaffee and its text is added after the name. The price is
            // 2,40 € against the 2,90 € of a plain Kaffee.
            Assert.Contains("[1] 1 | x  | 2,40 € | Tisch 1 (1) | Kaffee zum Mitnehmen", schirm);
            // The next Cola is back to the plain 2,80 €, so no pre-article carries over.
            Assert.Contains("[2] 1 | x  | 2,80 € | Tisch 1 (1) | Cola", schirm);
        }

        [Fact]
        public void SidesKeepMinimumAndLimitAndChangeThePriceNotBelowTheArticle()
        {
            var geraet = Geraet();
            Bonieren(geraet);
            Tisch(geraet, 1, "Tisch 1");
            geraet.Run("tap Speisen");
            // OK is disabled until the minimum number of sides is chosen.
            Assert.Contains("[OK] (aus)", geraet.Run("tap Schnitzel"));
            // The back key leaves the sides page open.
            Assert.StartsWith("== Beilagen Schnitzel", geraet.Run("back"));
            // A side with −0,50 € leaves the total at the article's 14,50 € and not at 14,00 €.
            Assert.Contains("14,50 €\n-0,50 €", geraet.Run("rowtap BeilagenView 4 0"));
            geraet.Run("rowtap BeilagenView 2 1");
            geraet.Run("rowtap BeilagenView 0 1");
            var schirm = geraet.Run("rowtap BeilagenView 3 1");
            // 15,50 € is 14,50 € plus the sides' 1,00 €.
            Assert.Contains("15,50 €\n1,00 €", schirm);
            Assert.DoesNotContain("(aus)", schirm);
            Assert.Contains("[0] 1 | x  | 15,50 € | Tisch 1 (1) | Schnitzel", geraet.Run("tap OK"));
            schirm = geraet.Run("rowtap ListArtikel 0 2");
            // The row's menu lists the kept sides, the "ohne" one included.
            Assert.Contains("[0] mit | Pommes\n  [1] mit | Salat\n  [2] ohne | ohne Sauce\n[OK]", schirm);
        }

        [Fact]
        public void BlockedArticlesCannotBeOrdered()
        {
            var geraet = Geraet();
            Bonieren(geraet);
            Tisch(geraet, 1, "Tisch 1");
            geraet.Run("tap Speisen");
            // Tagesgericht is shown as not active here.
            Assert.Contains("([] ist nicht aktiv)", geraet.Run("tap Tagesgericht"));
            // A blocked article raises a dialog on tap.
            Assert.Contains("!! Bonieren: Salat ist gesperrt.", geraet.Run("tap Salat"));
            geraet.Run("answer OK");

            // the till blocks Tagesgericht, the device's list has gone stale: the till refuses
            UiThread.Ausfuehren(() => Definitionen.GesperrteArtikel[0] = 999);
            geraet.Run("tap Close");
            geraet.Run("tap Getränke");
            geraet.Run("tap Close");
            geraet.Run("tap Speisen");
            // This time the device takes the article; the refusal comes only when sending.
            geraet.Run("tap Tagesgericht");
            var schirm = geraet.RunAndWaitFor("tap bonieren", "!! Bonieren");
            Assert.Contains("!! Bonieren: Artikel 15 Tagesgericht ist gesperrt!", schirm);
            // After the refusal the row stays in the list, unsent.
            Assert.Contains("[0] 1 | x  | 11,90 € | Tisch 1 (1) | Tagesgericht", geraet.Run("answer OK"));
            // The till printed nothing.
            Assert.DoesNotContain("BON", kasse.Ausgabe);
        }
    }
}
