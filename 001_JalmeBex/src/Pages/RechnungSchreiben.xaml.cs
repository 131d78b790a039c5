/*
 * A code-behind page that loads the items booked on one table and place (Tisch, Wo) and lets the
 * user write an interim or final bill for them or move them elsewhere. In cancel mode it instead
 * books the picked quantities back as negative amounts. Loading starts in the constructor and
 * fills the shared view model MeinBinding on the main thread. UI_Ferigegeben acts as a lock that
 * each action clears while it runs and sets again afterwards. Child pages are awaited by polling
 * their SeiteOffen flag every 100 ms, and this page clears its own SeiteOffen on each way out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using JalmeBex.Daten;
using JalmeBex.Klassen;
using JalmeBex.Models;
using JalmeBex.ViewModels;

namespace JalmeBex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RechnungSchreiben : ContentPage
    {
        /// <summary>
        /// Last allocated size, so the layout switch in OnSizeAllocated runs only when the size
        /// really changes; starting at 0 makes the first non-zero allocation run it.
        /// </summary>
        private double width = 0;
        private double height = 0;
        /// <summary>
        /// Static, so each new page replaces the instance and any code reading
        /// RechnungSchreiben.MeinBinding sees the latest page's data.
        /// </summary>
        public static VM_RechnungSchreiben MeinBinding;
        /// <summary>
        /// Cleared before every way this page leaves the stack, so a caller can wait on it the same
        /// way this page waits on its child pages.
        /// </summary>
        public bool SeiteOffen = true;

        /// <summary>
        /// The view model is built with all non-cash payment fields zeroed. The table data is
        /// fetched on a thread pool task that is not awaited, so the page is shown empty and the
        /// same bound collection is filled later.
        /// </summary>
        public RechnungSchreiben(double Tisch, int Wo, string WerWoText)
        {
            InitializeComponent();

            // In cancel mode the tools button becomes a back button and the bill button writes a
            // cancellation instead of a bill.
            if (Global.Storno)
            {
                this.ToolsButton.Text = "zurück";
                this.ToolsButton.BackgroundColor = (Color)Application.Current.Resources["Selbevik_Gruen"];
                this.RechnungButton.Text = "STORNO";
                this.RechnungButton.BackgroundColor = (Color)Application.Current.Resources["Selbevik_Rot"];
            }

            MeinBinding = new VM_RechnungSchreiben
            {
                RechnungTisch = Tisch,
                RechnungWo = Wo,
                RechnungWerWoText = WerWoText,

                // Werte zu Anfang vorbesetzen
                RechnungSumme = 0.00,
                DetUnbar1 = 0,
                DetUnbarBetrag1 = 0.00,
                DetUnbarBetrag1Text = string.Empty,
                DetUnbarText1 = null,
                DetUnbar2 = 0,
                DetUnbarBetrag2 = 0.00,
                DetUnbarBetrag2Text = string.Empty,
                DetUnbarText2 = null,

                RechnungSummeUmgebucht = 0.00,
            };

            // GettischDaten
            Task.Run(() => DatenZuTischLesenStart(MeinBinding.RechnungTisch, MeinBinding.RechnungWo));

            // The binding is set after the load has started, which is harmless because the load
            // only touches DatenTischAnzeigen on the main thread.
            BindingContext = MeinBinding;

            this.RechnungListView.ItemsSource = MeinBinding.DatenTischAnzeigen;

            Hardware MeinHW = new Hardware();
            MeinHW.SetToolbarBackIconIfNeeded(this);
        }

        /// <summary>
        /// Returning true swallows the hardware back press while UI_Ferigegeben is false, that is
        /// during loading or while a bill or cancellation is being written. Otherwise the default
        /// pop happens.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // gesperrt
            if (MeinBinding.UI_Ferigegeben == false)
            {
                return true;
            }
            else
            {
                SeiteOffen = false;
                return false;
            }
        }

        /// <summary>
        /// Unlike the back button, this does not check UI_Ferigegeben.
        /// </summary>
        async void SchließenClicked(object sender, EventArgs e)
        {
            SeiteOffen = false;
            await Navigation.PopAsync();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (width != this.width || height != this.height)
            {
                this.width = width;
                this.height = height;

                // Both widths are star weights, so they are shared out in proportion to the grid's
                // other columns: 4 in landscape and 500 in portrait.
                if (width > height) // Landscape
                {
                    this.Content.Margin = new Thickness(0, 0, 0, 0);
                    ColContent.Width = new GridLength(4, GridUnitType.Star);
                }
                else
                {
                    this.Content.Margin = new Thickness(0, 0, 0, 0);
                    ColContent.Width = new GridLength(500, GridUnitType.Star);
                }
            }
        }

        private void ButtonPlusClicked(object sender, EventArgs e)
        {
            // The tapped button's BindingContext is its row's DatenTisch; any other context ends
            // the handler.
            DatenTisch Eintrag = (sender as Button).BindingContext as DatenTisch;
            if (Eintrag == null) return;

            int Indx = MeinBinding.DatenTischAnzeigen.IndexOf(Eintrag);
            // DatenTisch keeps SelMenge within 0..Menge, so repeated taps pick at most Menge.
            MeinBinding.DatenTischAnzeigen[Indx].SelMenge++;

            SummeUmgebuchtBerechnen();
        }

        private void ButtonMinusClicked(object sender, EventArgs e)
        {
            // Mirrors the plus handler, then rebuilds the partial sum.
            DatenTisch Eintrag = (sender as Button).BindingContext as DatenTisch;
            if (Eintrag == null) return;

            int Indx = MeinBinding.DatenTischAnzeigen.IndexOf(Eintrag);
            // DatenTisch keeps SelMenge at 0 or above, so a pick never goes negative.
            MeinBinding.DatenTischAnzeigen[Indx].SelMenge--;

            SummeUmgebuchtBerechnen();
        }

        /// <summary>
        /// The total is rebuilt from every row on each tap rather than adjusted by one unit price,
        /// so it always matches the stored SelMenge values. Rows with Menge 0 are skipped to avoid
        /// a division by zero.
        /// </summary>
        private void SummeUmgebuchtBerechnen()
        {
            double UmgebuchteSumme = 0.00;
            foreach (DatenTisch Eintrag in MeinBinding.DatenTischAnzeigen)
            {
                // Each line's share is its unit price (Preis / Menge) times the picked count, e.g.
                // Preis 9.00 for Menge 3 with SelMenge 2 adds 6.00.
                if (Eintrag.Menge != 0)
                    UmgebuchteSumme += Eintrag.SelMenge * (Eintrag.Preis / Eintrag.Menge);
            }
            // A non-zero value replaces the full sum as the amount billed or transferred; 0 means
            // nothing is picked.
            MeinBinding.RechnungSummeUmgebucht = UmgebuchteSumme;
        }

        /// <summary>
        /// Runs off the UI thread and marshals every collection and view model change onto the main
        /// thread. Each row's Preis is a line total, so RechnungSumme is their plain sum; for
        /// example, rows of 9.00 and 4.50 give 13.50.
        /// </summary>
        private async Task DatenZuTischLesenStart(double Tisch, int Wo)
        {
            // von der WaKa holen
            JalmeBex.Funk.Uebertragen FNK = new JalmeBex.Funk.Uebertragen();
            List<DatenTisch> AlleArtikelAufTisch = await FNK.ArtikelZuTischRaussuchen(Tisch, Wo);

            Device.BeginInvokeOnMainThread(async() =>
            {
                MeinBinding.DatenTischAnzeigen.Clear();

                // With no rows the page tells the user and removes itself without unlocking the
                // UI.
                if (AlleArtikelAufTisch.Count() == 0)
                {
                    MeinBinding.RechnungSumme = 0.00;
                    await Task.Delay(100);
                    await DisplayAlert("Rechnung", "Keine Daten gefunden", "OK");
                    SeiteOffen = false;
                    // RemovePage takes the page out of the main page's navigation stack directly
                    // instead of popping it.
                    Application.Current.MainPage.Navigation.RemovePage(this);
                    return;
                }
                else
                {
                    double RecSumme = 0.00;

                    foreach (DatenTisch Pos in AlleArtikelAufTisch)
                    {
                        MeinBinding.DatenTischAnzeigen.Add(Pos);
                        RecSumme += Pos.Preis;
                    }
                    MeinBinding.RechnungSumme = RecSumme;
                }

                // UI Freigeben
                MeinBinding.UI_Ferigegeben = true;
            });

            // Queued on the main thread behind the block above, so in cancel mode the UI is
            // unlocked only once the list is filled.
            if (Global.Storno)
            {
                Device.BeginInvokeOnMainThread(() => MeinBinding.UI_Ferigegeben = true);
            }
        }

        /// <summary>
        /// Reloads the table after a bill or transfer, on the caller's context. It also rebuilds
        /// RechnungSummeUmgebucht from whatever SelMenge values the fetch returns. On an empty
        /// result the list is cleared, both sums keep their old values and UI_Ferigegeben stays
        /// false; callers then check the empty list and leave the page.
        /// </summary>
        private async Task DatenZuTischLesen(double Tisch, int Wo)
        {
            // UI sperren
            MeinBinding.UI_Ferigegeben = false;

            // von der WaKa holen
            JalmeBex.Funk.Uebertragen FNK = new JalmeBex.Funk.Uebertragen();
            List<DatenTisch> AlleArtikelAufTisch = await FNK.ArtikelZuTischRaussuchen(Tisch, Wo);

            MeinBinding.DatenTischAnzeigen.Clear();
            if (AlleArtikelAufTisch.Count() != 0)
            {
                double RecSumme = 0.00;
                double ZwSumme = 0.00;
                foreach (DatenTisch Pos in AlleArtikelAufTisch)
                {
                    MeinBinding.DatenTischAnzeigen.Add(Pos);
                    RecSumme += Pos.Preis;
                    if (Pos.Menge != 0)
                        ZwSumme += Pos.SelMenge * (Pos.Preis/Pos.Menge);
                }
                MeinBinding.RechnungSumme = RecSumme;
                MeinBinding.RechnungSummeUmgebucht = ZwSumme;

                // UI freigeben
                MeinBinding.UI_Ferigegeben = true;
            }
        }

        /// <summary>
        /// Sends an interim bill: flag true, with the current non-cash details and a ToList copy of
        /// the rows so later list changes do not affect the call.
        /// </summary>
        private async void ZwichenRechnungButtonClicked(object sender, EventArgs e)
        {
            // UI sperren
            MeinBinding.UI_Ferigegeben = false;
            // Yields once so the lock can reach the UI before the transfer call runs.
            await Task.Delay(1);

            try
            {
                List<DatenTisch> AlleAufTisch = MeinBinding.DatenTischAnzeigen.ToList<DatenTisch>();

                JalmeBex.Funk.Uebertragen FNK = new JalmeBex.Funk.Uebertragen();
                await FNK.RechnungSchreiben(MeinBinding.RechnungTisch, MeinBinding.RechnungWo, Global.GlobalerRechnungsDrucker.Nr, true, MeinBinding.DetUnbar1, MeinBinding.DetUnbar2, MeinBinding.DetUnbarBetrag1, MeinBinding.DetUnbarBetrag2, MeinBinding.DetUnbarText1, MeinBinding.DetUnbarText2, AlleAufTisch);
            }
            catch (Exception ex)
            {
                // An exception with the message "abgebrochen" is dropped silently; any other
                // message is shown. Either way the UI is unlocked below.
                if (ex.Message != "abgebrochen") await DisplayAlert("Zischenrechnung", ex.Message, "OK");
            }

            // UI freigeben
            MeinBinding.UI_Ferigegeben = true;
        }

        /// <summary>
        /// In cancel mode this hands off to StornoSchreiben, which runs without being awaited.
        /// Otherwise it can first ask for non-cash amounts, then writes the final bill (flag
        /// false), shows the billed amount, resets the payment state and reloads the table.
        /// </summary>
        private async void RechnungButtonClicked(object sender, EventArgs e)
        {
            if(Global.Storno)
            {
                StornoSchreiben();
            }
            else
            {
                // UI sperren
                MeinBinding.UI_Ferigegeben = false;
                await Task.Delay(1);

                // The payment page is only shown when the master data setting asks for non-cash
                // sums; the loop below polls its SeiteOffen until it closes.
                if (SelbevikDatabase.GetStammDaten().RechnungUnbareSummenNachfragen == true)
                {
                    // Unbare Beträge festhalten
                    RechnungBezahlung Bezahlung = new RechnungBezahlung();
                    await Navigation.PushAsync(Bezahlung, true);

                    // warten bis zurückgekehrt
                    while (Bezahlung.SeiteOffen == true)
                    {
                        await Task.Delay(100);
                    }
                    // Detaches the closed payment page from its binding and drops the reference.
                    Bezahlung.BindingContext = null;
                    Bezahlung = null;
                }

                try
                {
                    List<DatenTisch> AlleAufTisch = MeinBinding.DatenTischAnzeigen.ToList<DatenTisch>();

                    JalmeBex.Funk.Uebertragen FNK = new JalmeBex.Funk.Uebertragen();
                    await FNK.RechnungSchreiben(MeinBinding.RechnungTisch, MeinBinding.RechnungWo, Global.GlobalerRechnungsDrucker.Nr, false, MeinBinding.DetUnbar1, MeinBinding.DetUnbar2, MeinBinding.DetUnbarBetrag1, MeinBinding.DetUnbarBetrag2, MeinBinding.DetUnbarText1, MeinBinding.DetUnbarText2, AlleAufTisch);

                    // The partial sum wins when set; for example, a full 13.50 with 6.00 picked
                    // shows 6.00.
                    double SummeGesamt = MeinBinding.RechnungSumme;
                    if (MeinBinding.RechnungSummeUmgebucht != 0) SummeGesamt = MeinBinding.RechnungSummeUmgebucht;

                    // Summe anzeigen
                    RechnungSummeAmSchirm SummenAnzeigen = new RechnungSummeAmSchirm(SummeGesamt, MeinBinding.DetUnbarBetrag1, MeinBinding.DetUnbarBetrag2, MeinBinding.DetUnbarText1, MeinBinding.DetUnbarText2);
                    await Navigation.PushAsync(SummenAnzeigen, true);

                    // warten bis zurückgekehrt
                    while (SummenAnzeigen.SeiteOffen == true)
                    {
                        await Task.Delay(100);
                    }

                    // Unbar Daten zurück
                    MeinBinding.DetUnbar1 = 0;
                    // The payment fields go back to the constructor's starting values, so the next
                    // bill starts with no non-cash payment.
                    MeinBinding.DetUnbarBetrag1 = 0.00;
                    MeinBinding.DetUnbarBetrag1Text = string.Empty;
                    MeinBinding.DetUnbarText1 = null;
                    MeinBinding.DetUnbar2 = 0;
                    MeinBinding.DetUnbarBetrag2 = 0.00;
                    MeinBinding.DetUnbarBetrag2Text = string.Empty;
                    MeinBinding.DetUnbarText2 = null;

                    MeinBinding.RechnungSummeUmgebucht = 0.00;

                    // Daten Neu lesen
                    await DatenZuTischLesen(MeinBinding.RechnungTisch, MeinBinding.RechnungWo);

                    // wenn Restlos bezahlt dann exit
                    if (MeinBinding.DatenTischAnzeigen.Count() == 0)
                    {
                        SeiteOffen = false;
                        await Navigation.PopAsync();
                    }
                }
                catch (Exception ex)
                {
                    // Same "abgebrochen" handling as the interim bill.
                    if (ex.Message != "abgebrochen") await DisplayAlert("Rechnung", ex.Message, "OK");
                }

                // UI freigeben
                MeinBinding.UI_Ferigegeben = true;
            }
        }

        /// <summary>
        /// Books every picked row back as a negative quantity. For each one it loads the master
        /// article by ArtNr and overwrites quantity, price, text, group, price level, waiter and
        /// location before sending it. For example, Preis 9.00, Menge 3 and SelMenge 2 send Menge
        /// -2 at PreisBonieren 3.00.
        /// </summary>
        private async void StornoSchreiben()
        {
            // UI sperren
            MeinBinding.UI_Ferigegeben = false;
            await Task.Delay(1);

            try
            {
                JalmeBex.Funk.Uebertragen FNK = new JalmeBex.Funk.Uebertragen();

                // A lazy query, so Count and the loop each run the filter again over the current
                // list.
                IEnumerable<DatenTisch> Artikel = MeinBinding.DatenTischAnzeigen.Where(Sel => Sel.SelMenge != 0);

                if (Artikel.Count() != 0)
                {
                    foreach (DatenTisch Pos in Artikel)
                    {
                        StammArtikel Artikelsatz = SelbevikDatabase.GetStammArtikel(Pos.ArtNr);
                        Artikelsatz.Menge = Pos.SelMenge * -1;
                        Artikelsatz.PreisBonieren = Pos.Preis / Pos.Menge;
                        Artikelsatz.ArtText = Pos.ArtText;
                        Artikelsatz.ArtWG = Pos.ArtWG;
                        Artikelsatz.PreisEbene = Global.GlobalePreisebene;
                        Artikelsatz.Bediener = Global.GlobKellnerAngemeldet.Nummer;
                        Artikelsatz.Tisch = MeinBinding.RechnungTisch;
                        Artikelsatz.Wo = MeinBinding.RechnungWo;
                        Artikelsatz.WerWoText = MeinBinding.RechnungWerWoText;

                        // A failure part-way stops the loop after the articles already sent, and
                        // cancel mode stays on.
                        await FNK.BoniereArtikelUebertragen(Artikelsatz);
                    }
                    // Boniermodus aus
                    await FNK.BoniereBefehl();

                    // Stornomodus aus
                    Global.Storno = false;
                    SeiteOffen = false;
                    // Leaves cancel mode and the page only after all picked rows and the closing
                    // command have been sent.
                    await Navigation.PopAsync();
                }
                else
                {
                    await DisplayAlert("STORNO", "Bitte Artikel zum Stornieren auswählen.", "OK");
                }
            }
            catch (Exception ex)
            {
                // Unlike the bill handlers, every exception message is shown here.
                await DisplayAlert("STORNO", ex.Message, "OK");
            }

            // UI freigeben
            MeinBinding.UI_Ferigegeben = true;
        }

        /// <summary>
        /// In cancel mode this button was relabelled as a back button; otherwise it shows or hides
        /// the tools panel.
        /// </summary>
        private async void ToolsButtonClicked(object sender, EventArgs e)
        {
            if(Global.Storno)
            {
                SeiteOffen = false;
                await Navigation.PopAsync();
            }
            else
            {
                MeinBinding.ToolsVisible = !MeinBinding.ToolsVisible;
            }
        }

        /// <summary>
        /// Opens the payment page and polls until it closes, then hides the tools. No bill is
        /// written and the table is not reloaded here.
        /// </summary>
        private async void BezahlungButtonClicked(object sender, EventArgs e)
        {
            // Unbare Beträge festhalten
            RechnungBezahlung Bezahlung = new RechnungBezahlung();
            await Navigation.PushAsync(Bezahlung, true);

            // warten bis zurückgekehrt
            while (Bezahlung.SeiteOffen == true)
            {
                await Task.Delay(100);
            }
            Bezahlung.BindingContext = null;

            MeinBinding.ToolsVisible = false;
        }

        private async void TransferButtonClicked(object sender, EventArgs e)
        {

            // Picks the amount the same way as the final bill: the partial sum when non-zero, else
            // the full sum.
            double Betrag = MeinBinding.RechnungSumme;
            if (MeinBinding.RechnungSummeUmgebucht != 0) Betrag = MeinBinding.RechnungSummeUmgebucht;

            RechnungTransfer Transfer = new RechnungTransfer(MeinBinding.RechnungTisch, MeinBinding.RechnungWo, Betrag, MeinBinding.DatenTischAnzeigen.ToList<DatenTisch>());
            await Navigation.PushAsync(Transfer, true);

            // warten bis zurückgekehrt
            while (Transfer.SeiteOffen == true)
            {
                await Task.Delay(100);
            }

            MeinBinding.ToolsVisible = false;

            // Unbare Daten zurück
            MeinBinding.DetUnbar1 = 0;
            MeinBinding.DetUnbarBetrag1 = 0.00;
            MeinBinding.DetUnbarBetrag1Text = string.Empty;
            // Here the payment texts are reset to "Bar", where the bill path resets them to null.
            MeinBinding.DetUnbarText1 = "Bar";
            MeinBinding.DetUnbar2 = 0;
            MeinBinding.DetUnbarBetrag2 = 0.00;
            MeinBinding.DetUnbarBetrag2Text = string.Empty;
            MeinBinding.DetUnbarText2 = "Bar";

            MeinBinding.RechnungSummeUmgebucht = 0.00;

            // Daten Neu lesen
            await DatenZuTischLesen(MeinBinding.RechnungTisch, MeinBinding.RechnungWo);

            // wenn Restlos bezahlt dann exit
            if (MeinBinding.DatenTischAnzeigen.Count() == 0)
            {
                SeiteOffen = false;
                await Navigation.PopAsync();
            }
        }
    }
}
