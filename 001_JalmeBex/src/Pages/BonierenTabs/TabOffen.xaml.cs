/*
 * Lists open tables, guests and rooms from one view model shared by every instance, and sends the
 * user on to the second tab or to a bill page once an entry is chosen. MeinBinding.AlleTimerStop
 * pauses the view model's timers while this page is hidden or a sub-page is open. A chosen entry
 * is handed over by setting WerWoText, WerWoTisch and WerWoWo on TabBonieren.MeinBinding before
 * the tab is switched. Sub-pages are awaited by polling their SeiteOffen or EingabeBeendet flags
 * every 100 ms. When an error occurs, the handed-over entry is cleared and the first tab is shown.
 */
using JalmeBex.Models;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;

namespace JalmeBex.Pages.BonierenTabs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TabOffen : ContentPage
    {
   
        /// <summary>
        /// Starts true, so the first NeuAnzeigen reloads the list. It is reset to false after the
        /// read and set back to true when a bill page closes.
        /// </summary>
        public bool OffenLesenErzwingen = true;
        /// <summary>
        /// Static, so every TabOffen instance and the static TischOffenAlle list work with the same
        /// loaded data.
        /// </summary>
        private static VM_BonierenOffen MeinBinding = new VM_BonierenOffen();
        /// <summary>
        /// Last size seen by OnSizeAllocated; it is compared against each new size so the layout is
        /// only changed when the size really differs.
        /// </summary>
        private double width;
        private double height;
        public TabOffen()
        {
            InitializeComponent();
            // The logged-in waiter's Gast and Zimmer flags decide whether those two controls are
            // shown.
            Gast.IsVisible = Global.GlobKellnerAngemeldet.Gast;
            Zimmer.IsVisible = Global.GlobKellnerAngemeldet.Zimmer;
            this.BindingContext = MeinBinding;
            OffenListView.ItemsSource = MeinBinding.TischOffenAnzeigen;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Timers run only while this tab is visible; OnDisappearing stops them again.
            MeinBinding.AlleTimerStop = false;
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MeinBinding.AlleTimerStop = true;
        }
        public async void NeuAnzeigen()
        {
            try
            {
                // Storno mode colours the heading red. In both branches the ItemsSource is set to
                // null and then reassigned, which makes the ListView rebuild its rows from
                // TischOffenAnzeigen.
                if (Global.Storno)
                {
                    labOffenBezeichnung.TextColor = (Color)Application.Current.Resources["Selbevik_Rot"];
                    OffenListView.ItemsSource = null;
                    OffenListView.ItemsSource = MeinBinding.TischOffenAnzeigen;
                }
                else
                {
                    labOffenBezeichnung.TextColor = Color.Default;
                    OffenListView.ItemsSource = null;
                    OffenListView.ItemsSource = MeinBinding.TischOffenAnzeigen;
                }
            }
            catch (Exception) { }

            try  // Offene Tische neu laden
            {
                // The forced read runs with the timers paused. They are resumed afterwards, and
                // also in the catch block, so a failed read does not leave them stopped.
                if (OffenLesenErzwingen)
                {
                    OffenLesenErzwingen = false;
                    MeinBinding.AlleTimerStop = true;
                    MeinBinding.OffenLesenErzwingen = true;
                    await MeinBinding.ImHintergrundLesen();
                    MeinBinding.AlleTimerStop = false;
                    ((Bonieren)Parent).LetzteSeite = this;
                }
            }
            catch (Exception) { MeinBinding.AlleTimerStop = false; }

            try
            {
                if (Global.GlobalerStandardRaum.Nr >= 0)    // Globaler Standardraum ist geladen
                {
                    // On UWP only, there is an extra 300 ms wait before the refresh check.
                    if (Device.RuntimePlatform == Device.UWP)
                    {
                        await Task.Delay(300);
                    }

                    // Waits for a running refresh to end before taking the snapshot. ToList copies
                    // TischOffenAlle at that moment, so the table plan works on a fixed list.
                    while (MeinBinding.IsRefreshing)
                    {
                        await Task.Delay(100);
                    }

                    TischPlan TischPlanAnzeige = new TischPlan(VM_BonierenOffen.TischOffenAlle.ToList());

                    await Navigation.PushAsync(TischPlanAnzeige,true);

                    // Polls until the table plan closes, keeping the timers enabled for the whole
                    // time it is open.
                    while (TischPlanAnzeige.SeiteOffen)
                    {
                        MeinBinding.AlleTimerStop = false;
                        await Task.Delay(100);
                    }
                    await Task.Delay(100);

                    // A WerWoTisch of 0 means nothing was picked in the plan. The else branch then
                    // only re-enables the timers and skips any reload.
                    if (TischPlanAnzeige.WerWoTisch != 0)
                    {
                        MeinBinding.AlleTimerStop = true;
                        while (MeinBinding.IsRefreshing)
                        {
                            await Task.Delay(100);
                        }
                        // The plan asked for a bill. After the bill page closes, a forced reload
                        // is set and NeuAnzeigen is called again without being awaited, which
                        // reloads the list and, with a standard room loaded, opens the table plan
                        // once more.
                        if (TischPlanAnzeige.RechnungSchreiben)
                        {
                            MeinBinding.AlleTimerStop = true;
                            RechnungSchreiben Rechnung = new RechnungSchreiben(TischPlanAnzeige.WerWoTisch,
                                TischPlanAnzeige.WerWoWo, TischPlanAnzeige.WerWoText);
                            await Navigation.PushAsync(Rechnung, true);
                            while (Rechnung.SeiteOffen)
                            {
                                MeinBinding.AlleTimerStop = true;
                                await Task.Delay(100);
                            }
                            Rechnung = null;
                            MeinBinding.AlleTimerStop = false;
                            OffenLesenErzwingen = true;
                            NeuAnzeigen();
                        }
                        else
                        {
                            // The pick is copied to the ordering view model before switching to
                            // Children[1]. OffenLesenErzwingen is set false, so returning to this
                            // tab does not force a reload.
                            TabBonieren.MeinBinding.WerWoText = TischPlanAnzeige.WerWoText;
                            TabBonieren.MeinBinding.WerWoTisch = TischPlanAnzeige.WerWoTisch;
                            TabBonieren.MeinBinding.WerWoWo = TischPlanAnzeige.WerWoWo;
                            TischPlanAnzeige.BindingContext = null;
                            TischPlanAnzeige = null;
                            TabbedPage tabbedPage = Parent as TabbedPage;
                            tabbedPage.CurrentPage = tabbedPage.Children[1];
                            OffenLesenErzwingen = false;
                        }
                    }
                    else
                    {
                        OffenLesenErzwingen = false;
                        MeinBinding.AlleTimerStop = false;
                    }
                    TischPlanAnzeige = null;
                }
            }
            catch (Exception)
            {
                // wieder auf Bestellung wenn Fehler
                TabBonieren.MeinBinding.WerWoText = string.Empty;
                // Any error in the plan flow clears the handed-over entry and returns to the first
                // tab. The nested try keeps a failing Parent cast from escaping the async void
                // method.
                TabBonieren.MeinBinding.WerWoTisch = 0;
                TabBonieren.MeinBinding.WerWoWo = 0;
                MeinBinding.AlleTimerStop = false;
                try
                {
                    ((Bonieren)Parent).LetzteSeite = this;
                    ((Bonieren)Parent).CurrentPage = ((Bonieren)Parent).Children[0];
                }
                catch (Exception) { }
                return; 
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Landscape gives ColContent a star weight of 4 and portrait a weight of 500. The
            // margin is zero in both cases.
            if (width != this.width || height != this.height)
            {
                this.width = width;
                this.height = height;
                if (width > height)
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
        private async void OffenListItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // A tap waits until no refresh is running, so the tapped item comes from a
                // finished list.
                while (MeinBinding.IsRefreshing)
                {
                    await Task.Delay(100);
                }
                if (e.Item != null)
                {
                    ((ListView)sender).SelectedItem = null;
                    TischOffen ausgesucht = (TischOffen)e.Item;
                    bool Erlaubt = true;
                    // Only entries with Wo == 1 go through TischErlaubt. Any other Wo value is
                    // accepted directly.
                    if (ausgesucht.Wo == 1)
                    {
                        Erlaubt = await TischErlaubt(ausgesucht.Nummer);
                    }
                    if (Erlaubt)
                    {
                        // Timers stop before the switch to the ordering tab. OnAppearing restarts
                        // them when this tab is shown again.
                        MeinBinding.AlleTimerStop = true;
                        TabBonieren.MeinBinding.WerWoText = ausgesucht.Bezeichnung;
                        TabBonieren.MeinBinding.WerWoTisch = ausgesucht.Nummer;
                        TabBonieren.MeinBinding.WerWoWo = ausgesucht.Wo;   // Tisch wird boniert
                        TabbedPage tabbedPage = Parent as TabbedPage;      // Seite wird angezeigt
                        tabbedPage.CurrentPage = tabbedPage.Children[1];
                    }
                }
            }
            catch (Exception)
            {
                // wieder auf Bestellung wenn Fehler
                try
                {
                    // On error the entry is cleared and the first tab is selected, mirroring the
                    // fallback in NeuAnzeigen.
                    TabBonieren.MeinBinding.WerWoText = string.Empty;
                    TabBonieren.MeinBinding.WerWoTisch = 0;
                    TabBonieren.MeinBinding.WerWoWo = 0;
                    TabbedPage tabbedPage = Parent as TabbedPage;
                    tabbedPage.CurrentPage = tabbedPage.Children[0];
                }
                catch (Exception) { }
                return;
            }
        }
        async void ButtonListRechnungClicked(object sender, EventArgs e)
        {
            try
            {
                // The tapped button's BindingContext is the row's TischOffen, so the bill page
                // gets that row's number, Wo and label.
                MeinBinding.AlleTimerStop = true;
                TischOffen TischOff = (TischOffen)(sender as Button).BindingContext;
                if (TischOff != null)
                {
                    RechnungSchreiben Rechnung = new RechnungSchreiben(TischOff.Nummer, TischOff.Wo, TischOff.Bezeichnung);
                    await Navigation.PushAsync(Rechnung,true);
                    // The timers stay stopped until the bill page reports closed. Then a forced
                    // reload runs through NeuAnzeigen.
                    while (Rechnung.SeiteOffen)
                    {
                        await Task.Delay(100);
                    }
                    Rechnung = null;
                    MeinBinding.AlleTimerStop = false;
                    OffenLesenErzwingen = true;
                    NeuAnzeigen();
                }
            }
            catch (Exception exe)
            {
                // The exception text is shown to the user, and the timers are re-enabled so the
                // list keeps refreshing.
                await DisplayAlert("Rechnung", exe.Message, "OK");
                MeinBinding.AlleTimerStop = false;
            }
        }
        private async void Neu_ButtonClickedAsync(object sender, EventArgs e)
        {
            try
            {
                // The entry page receives the view model's TischZimmerGast, and the result is read
                // from that page's own view model once EingabeBeendet is true.
                BonierenTischGastZimmer Tisch_Gast_Zimmer = new BonierenTischGastZimmer( ((VM_BonierenOffen)this.BindingContext).TischZimmerGast );
                await Navigation.PushAsync(Tisch_Gast_Zimmer, true);
                ViewModels.VM_BonierenTischGastZimmer Eingabe = (ViewModels.VM_BonierenTischGastZimmer)Tisch_Gast_Zimmer.BindingContext;

                while (!Eingabe.EingabeBeendet)
                {
                    await Task.Delay(100);
                }
                await Task.Delay(100);
                if (Eingabe != null)
                {
                    // A TischAngemeldet of 0 means nothing was entered, and the page stays on this
                    // tab. A value of Wo 1 needs the same permission check as a tapped row.
                    if (Eingabe.TischAngemeldet != 0)
                    {
                        bool Erlaubt = true;
                        if (Eingabe.WoAngemeldet == 1)
                        {
                            Erlaubt = await TischErlaubt(Eingabe.TischAngemeldet);
                        }
                        if (Erlaubt)
                        {
                            TabBonieren.MeinBinding.WerWoText = Eingabe.TextAngemeldet;
                            TabBonieren.MeinBinding.WerWoTisch = Eingabe.TischAngemeldet;
                            TabBonieren.MeinBinding.WerWoWo = Eingabe.WoAngemeldet;   // Tisch wird boniert
                            TabbedPage tabbedPage = Parent as TabbedPage;      // Seite wird angezeigt
                            tabbedPage.CurrentPage = tabbedPage.Children[1];
                        }
                    }
                    Eingabe = null;
                }
            }
            catch (Exception)
            {
                try
                {
                    // Same fallback as the other handlers: clear the handed-over entry and select
                    // Children[0].
                    TabBonieren.MeinBinding.WerWoText = string.Empty;
                    TabBonieren.MeinBinding.WerWoTisch = 0;
                    TabBonieren.MeinBinding.WerWoWo = 0;
                    TabbedPage tabbedPage = Parent as TabbedPage;      // wieder auf Tisch wenn Fehler
                    tabbedPage.CurrentPage = tabbedPage.Children[0];
                }
                catch (Exception) { }
                return;
            }
        }
        /// <summary>
        /// Returns true only when Global.DarfAufTischBoniertWerden allows the table and any
        /// required confirmation is accepted. For example, Erlaubt true with NachfrageErforderlich
        /// true and the user tapping "nein" gives false. A refusal shows AntwortText and gives
        /// false, and an exception also gives false.
        /// </summary>
        private async Task<bool> TischErlaubt(double TischNummer)
        {
            try
            {
                Antwort_DarfAufTischBoniertWerden Tisch = Global.DarfAufTischBoniertWerden(TischNummer);
                if (!Tisch.Erlaubt)     // Bonieren nicht erlaubt
                {
                    await DisplayAlert("Tischanmeldung", Tisch.AntwortText, "OK");
                    return false;
                }
                else                    // Nachfrage ob Tisch geöffnet oder übernommen werden soll
                {
                    if (Tisch.NachfrageErforderlich)
                    {
                        if (!await DisplayAlert("Tischanmeldung", Tisch.AntwortText, "übernehmen", "nein"))
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
            catch (Exception){ return false; }
        }
    }
}
