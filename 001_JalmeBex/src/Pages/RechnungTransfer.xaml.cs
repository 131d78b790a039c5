/*
 * Page that moves items of an open bill from one table, room or guest to another place. The
 * constructor lists the items that will move, shows the source and amount, and offers target types
 * according to the logged-in waiter's rights. Uebertragen sends the full item list, the target and
 * the global bill printer number to the register. On success it closes the page; on failure it
 * shows the register's message. SeiteOffen is cleared on every exit shown here: back button,
 * cancel and a successful transfer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using JalmeBex.Models;

namespace JalmeBex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RechnungTransfer : ContentPage
    {
        public bool SeiteOffen = true;
        private double VonTisch;
        private int VonWo;
        private List<DatenTisch> ArtikelTransfer;
        /// <summary>
        /// Filled in the same order as the picker items, so the picker's selected index selects the
        /// matching Wo number here.
        /// </summary>
        private List<NachWo> NachWoListe = new List<NachWo>();

        public RechnungTransfer(double Tisch, int Wo, double Betrag, List<DatenTisch> Artikel)
        {
            InitializeComponent();
            VonTisch = Tisch;
            VonWo = Wo;
            ArtikelTransfer = Artikel;

            // Die Kasse überträgt die ausgewählten Mengen, ohne Auswahl alles
            bool Ausgewaehlt = Artikel.Any(Pos => Pos.SelMenge != 0);
            // Example: A has Menge 3 and SelMenge 0, B has Menge 2 and SelMenge 1. Because a
            // selection exists, only "1x B" is listed. Without any selection, "3x A" and "2x B"
            // are listed. Rows that are not articles never appear.
            TransferListView.ItemsSource = Artikel.Where(Pos => Pos.IsArtikel && (!Ausgewaehlt || Pos.SelMenge != 0))
                .Select(Pos => String.Format("{0}x {1}", Ausgewaehlt ? Pos.SelMenge : Pos.Menge, Pos.ArtText)).ToList();
            // Amount is formatted as currency in the current culture, after the source place text.
            labSumme.Text = String.Format("{0} {1:C}", Definitionen.WoText(Tisch, Wo), Betrag);

            // Ziel nach den Rechten des Kellners
            NachWoListe.Add(new NachWo { Nummer = 1, Bezeichnung = "Tisch" });
            // Tisch is always offered. Zimmer and Gast appear only with the waiter's rights, and
            // their numbers 1 to 3 are the Wo codes sent to the register.
            if (Global.GlobKellnerAngemeldet.Zimmer) NachWoListe.Add(new NachWo { Nummer = 2, Bezeichnung = "Zimmer" });
            if (Global.GlobKellnerAngemeldet.Gast) NachWoListe.Add(new NachWo { Nummer = 3, Bezeichnung = "Gast" });
            foreach (NachWo Eintrag in NachWoListe)
            {
                PickerNachWo.Items.Add(Eintrag.Bezeichnung);
            }
            // Defaults to Tisch, which is always the first entry.
            PickerNachWo.SelectedIndex = 0;
        }

        protected override bool OnBackButtonPressed()
        {
            SeiteOffen = false;
            return base.OnBackButtonPressed();
        }

        async void AbbrechenClicked(object sender, EventArgs e)
        {
            SeiteOffen = false;
            await Navigation.PopAsync();
        }

        async void UebertragenClicked(object sender, EventArgs e)
        {
            // If the entry cannot be parsed, NachTisch is 0 and that value is sent.
            double.TryParse(EntryNach.Text, out double NachTisch);

            // Disabled while the transfer is awaited so a second tap cannot send it twice. It is
            // re-enabled only on failure, because success leaves the page.
            UebertragenButton.IsEnabled = false;
            try
            {
                JalmeBex.Funk.Uebertragen FNK = new JalmeBex.Funk.Uebertragen();
                // A refused transfer arrives as an exception whose message uses '|' as line
                // separator. The catch shows that message with the separators turned into line
                // breaks.
                await FNK.Transfer(VonTisch, VonWo, NachTisch, NachWoListe[PickerNachWo.SelectedIndex].Nummer, Global.GlobalerRechnungsDrucker.Nr, ArtikelTransfer);
                SeiteOffen = false;
                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                // Meldung der Kasse
                await DisplayAlert("Transfer", ex.Message.Replace("|", "\n"), "OK");
                // Allows another attempt after the message is dismissed.
                UebertragenButton.IsEnabled = true;
            }
        }
    }
}
