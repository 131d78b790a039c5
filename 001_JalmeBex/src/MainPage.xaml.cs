/*
 * Start page of the app. The constructor opens the database and, when no waiter record exists,
 * creates a placeholder waiter number -1 that may only open master data and radio settings. It
 * then makes waiter -1 the logged-in waiter. Each time the page appears it rebinds to the current
 * waiter, so button availability follows that waiter's rights. Before opening the ordering page,
 * the ordering button asks the register for its price level, applies it, transfers blocked
 * articles and creates the shared ordering view model if it does not exist yet.
 */
using System;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using JalmeBex.Daten;
using JalmeBex.Models;
using JalmeBex.Pages;
using JalmeBex.Services;

namespace JalmeBex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        public MainPage()
        {
            InitializeComponent();

            // Öffnet die Datenbank; alle statischen Zugriffe brauchen die Verbindung.
            new SelbevikDatabase();

            // Ohne Bediener (erster Start oder abgebrochene Übertragung) den Abmelde-Bediener
            // anlegen, damit die Funk-Einstellungen erreichbar sind.
            if (!SelbevikDatabase.GetStammKellnerAlle().Any())
            {
                // Number -1 is the value looked up below, so the page starts with this restricted
                // waiter logged in.
                StammKellner AbmeldeKellner = new StammKellner();
                AbmeldeKellner.AnzeigeName = "";
                AbmeldeKellner.Name = "abmelden ...";
                AbmeldeKellner.Nummer = -1;
                AbmeldeKellner.Stammdaten = true;
                AbmeldeKellner.StammdatenFunk = true;
                AbmeldeKellner.StammdatenGeraet = false;
                AbmeldeKellner.Bonieren = false;
                AbmeldeKellner.JalmeBexBeenden = false;
                SelbevikDatabase.SetStammKellner(AbmeldeKellner);
            }
            // Every construction of this page resets the login to waiter -1. If no record -1
            // exists, the previous global waiter stays.
            Global.GlobKellnerAngemeldet = SelbevikDatabase.GetStammKellner(-1) ?? Global.GlobKellnerAngemeldet;

            // Shows the program's version text on the start page.
            labVersion.Text = Definitionen.VersionAktuellTxt;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Die Knöpfe folgen den Rechten des angemeldeten Bedieners.
            BindingContext = null;
            // Assigning null first forces a rebind even when the same waiter object is set again,
            // so rights changed on that object are read again.
            BindingContext = Global.GlobKellnerAngemeldet;
        }

        private async void BtnAnmelden_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new BedienerAnmeldung());
        }

        private async void BtnBonieren_Clicked(object sender, EventArgs e)
        {
            Funk.Uebertragen FNK = new Funk.Uebertragen();
            // Preisebene der Kasse; antwortet die Kasse nicht, wird nur ohne die Einstellung
            // NurBeiBestehenderVerbindungInsBonieren boniert
            try
            {
                // A reply that is not an integer, such as an empty string, makes int.Parse throw.
                // The catch below handles it.
                Global.GlobalePreisebeneVorgabeDurchKasse = int.Parse(await FNK.GetPreisebeneAsync());
            }
            catch (Exception ex)
            {
                // Only with this device setting does a failed request abort. Otherwise the failure
                // is ignored and the previous price level value stays in effect.
                if (SelbevikDatabase.GetStammDaten().NurBeiBestehenderVerbindungInsBonieren)
                {
                    await DisplayAlert("Bonieren", string.Format("Keine Verbindung zur Kasse.\n{0}", ex.Message), "OK");
                    return;
                }
            }
            // Runs after both a successful reply and a tolerated failure, so the price level is
            // applied before articles are shown.
            Global.PreisEbeneSetzen();
            await FNK.GestperrteArtikelUebertragen();

            // The ordering tab's view model lives in a static field and is created only once.
            // Later visits reuse it together with its article list.
            if (Pages.BonierenTabs.TabBonieren.MeinBinding == null)
            {
                Pages.BonierenTabs.TabBonieren.MeinBinding = new VM_Bonieren();
            }
            await Navigation.PushAsync(new Bonieren());
        }

        private async void BtnStammdaten_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new StammDaten());
        }

        private void BtnBeenden_Clicked(object sender, EventArgs e)
        {
            // Ends the app through the platform-specific hardware service.
            DependencyService.Get<IHarwareDevice>().ShutDownApp();
        }
    }
}
