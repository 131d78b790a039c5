/*
 * Starts the app without a till and checks the main page, waiter login and quitting.
 * AppHarness.Start takes an optional setup that stores waiters before startup. The rights set on
 * Anna and Chef decide which main-page buttons each test expects.
 */
using JalmeBex.Models;
using Xunit;

namespace JalmeBex.Tests
{
    public class StartTests
    {
        /// <summary>
        /// Anna lacks JalmeBexBeenden, so her main page has no Beenden button.
        /// </summary>
        static readonly StammKellner Anna = new StammKellner { Nummer = 1, Name = "Anna", Passwort = "123", Bonieren = true, Stammdaten = true, StammdatenFunk = true };
        /// <summary>
        /// Chef's password is empty, so OK logs him in without typing one.
        /// </summary>
        static readonly StammKellner Chef = new StammKellner { Nummer = 9, Name = "Chef", Passwort = "", Bonieren = true, JalmeBexBeenden = true };

        [Fact]
        public void StartShowsMainPageWithTheLogOffWaiterAndReachesTheTillSettings()
        {
            var geraet = AppHarness.Start();
            var schirm = geraet.Run("show");
            Assert.Contains("abmelden ...", schirm);
            Assert.Contains("[Bediener anmelden]", schirm);
            Assert.Contains("[Stammdaten]", schirm);
            // The logged-off entry cannot order.
            Assert.DoesNotContain("[Bonieren]", schirm);
            Assert.Contains("[W-LAN Einstellungen]", geraet.Run("tap Stammdaten"));
        }

        [Fact]
        public void LoginRefusesAWrongPasswordAcceptsTheRightOneAndCancelKeepsTheWaiter()
        {
            // Number −1 is the log-off entry, with Bonieren off.
            var geraet = AppHarness.Start(_ => AppHarness.StoreWaiters(new StammKellner { Nummer = -1, Name = "abmelden ...", Stammdaten = true, Bonieren = false }, Anna, Chef));
            geraet.Run("tap Bediener anmelden");
            geraet.Run("pick PickerBediener Anna");
            geraet.Run("type PasswortEntry 999");
            // A wrong password keeps the login page open.
            Assert.StartsWith("== Bediener anmelden", geraet.Run("tap OK"));

            geraet.Run("type PasswortEntry 123");
            var schirm = geraet.Run("tap OK");
            Assert.StartsWith("== JalmeBex", schirm);
            Assert.Contains("Anna", schirm);
            Assert.Contains("[Bonieren]", schirm);
            Assert.DoesNotContain("[Beenden]", schirm);

            geraet.Run("tap Bediener anmelden");
            geraet.Run("pick PickerBediener Chef");
            // Cancelling keeps Anna logged in.
            schirm = geraet.Run("tap abbrechen");
            Assert.Contains("Anna", schirm);
        }

        [Fact]
        public void QuitEndsTheProcessForAWaiterWithTheRight()
        {
            var geraet = AppHarness.Start(_ => AppHarness.StoreWaiters(Chef));
            geraet.Run("tap Bediener anmelden");
            geraet.Run("pick PickerBediener Chef");
            var schirm = geraet.Run("tap OK");
            Assert.Contains("[Beenden]", schirm);
            Assert.False(geraet.Ended);
            geraet.Run("tap Beenden");
            // Beenden ends the process for a waiter with the right.
            Assert.True(geraet.Ended);
        }
    }
}
