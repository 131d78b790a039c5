/*
 * Shows one article for booking, with an editable price, a sort-group picker and an optional list
 * of side dishes, and writes the user's choices back onto the same article object. The constructor
 * loads the sort groups from the database and binds the page to the article through the static
 * field. The OK button, the immediate-cancel button and the page disappearing all end the page and
 * clear SeiteOffen; the OK button and OnDisappearing also copy the price text into PreisBonieren.
 */
using JalmeBex.Daten;
using JalmeBex.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalmeBex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BonierenArtikelDetails : ContentPage
    {
        public StammArtikel ArtikelAnzeigen;
        public bool SofortStorno = false;
        /// <summary>
        /// Because this field is static, every instance shares it, and constructing a new page
        /// replaces it.
        /// </summary>
        static StammArtikel MeinBinding;
        public bool SeiteOffen = true;

        public BonierenArtikelDetails(StammArtikel Artikel, List<StammBeilagen> Beilagen)
        {
            InitializeComponent();
            SofortStorno = false;
            ArtikelAnzeigen = Artikel;
            MeinBinding = Artikel;
            BindingContext = MeinBinding;

            PreisEntry.Text = string.Format("{0}", Artikel.PreisBonieren);
            // The price can be edited only when the logged-in waiter has the price-override right.
            PreisEntry.IsEnabled = Global.GlobKellnerAngemeldet.PreiseUeberschreiben;

            var tmpSortGruppen = SelbevikDatabase.GetItems<StammSortierGruppe>().ToList();

            PickerSortiergruppe.ItemsSource = tmpSortGruppen;
            // If no group has the article's Sortierung, FirstOrDefault gives null, and the check
            // below falls back to the first entry.
            var SortGruppe = tmpSortGruppen.Where(G => G.Sortierung == Artikel.SortierGruppe);

            if (SortGruppe == null)
            {
                PickerSortiergruppe.SelectedIndex = 0;
            }
            else PickerSortiergruppe.SelectedItem = SortGruppe.FirstOrDefault();

            if (PickerSortiergruppe.SelectedItem == null)
            {
                PickerSortiergruppe.SelectedIndex = 0;
            }


            // The side-dish frame is shown only for a non-empty list.
            if (Beilagen == null)
            {
                this.frmBeilagen.IsVisible = false;
            }
            else
            {
                if (Beilagen.Count == 0)
                {
                    this.frmBeilagen.IsVisible = false;
                }
                else
                {
                    this.frmBeilagen.IsVisible = true;
                    this.ListBeilagen.ItemsSource = Beilagen;
                }
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning false leaves back navigation to the default handling, so OnDisappearing
            // still applies the price.
            return false;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            try
            {
                ArtikelAnzeigen = MeinBinding;
                double p = 0;

                // TryParse uses the current culture only as a gate; the value itself is parsed
                // invariantly after commas become dots. "3,50" becomes "3.50" and gives 3.5.
                // "1.234,5" can pass the gate but becomes "1.234.5", which throws, so the catch
                // keeps the old price.
                if (double.TryParse(PreisEntry.Text, out p))
                {
                    ArtikelAnzeigen.PreisBonieren = double.Parse(PreisEntry.Text.Replace(',', '.'),
                        NumberStyles.AllowDecimalPoint,
                        CultureInfo.InvariantCulture);
                }
                else
                {
                    // alten Wert behalten
                    ArtikelAnzeigen.PreisBonieren = ArtikelAnzeigen.PreisBonieren;
                }
            }
            catch
            {
                // alten Wert behalten
                ArtikelAnzeigen.PreisBonieren = ArtikelAnzeigen.PreisBonieren;
            }

            SeiteOffen = false;
        }

        private void PickerSortiergruppeSelChanged(object sender, EventArgs e)
        {
            // The selected group's Sortierung is copied onto the bound article.
            if (MeinBinding.SortierGruppe != ((StammSortierGruppe)PickerSortiergruppe.SelectedItem).Sortierung)
            {
                MeinBinding.SortierGruppe = ((StammSortierGruppe)PickerSortiergruppe.SelectedItem).Sortierung;
            }
        }


        private async void btnSofortStornoClicked(object sender, EventArgs e)
        {
            // Only this button sets SofortStorno. Popping the page still runs OnDisappearing,
            // which applies the price text.
            SofortStorno = true;
            SeiteOffen = false;
            await this.Navigation.PopAsync();
        }


        private async void btnOKClicked(object sender, EventArgs e)
        {
            ArtikelAnzeigen = MeinBinding;
            try
            {
                double p = 0;

                if (double.TryParse(PreisEntry.Text, out p))
                {
                    ArtikelAnzeigen.PreisBonieren = double.Parse(PreisEntry.Text.Replace(',', '.'),
                        NumberStyles.AllowDecimalPoint,
                        CultureInfo.InvariantCulture);
                }
                else
                {
                    // alten Wert behalten
                    ArtikelAnzeigen.PreisBonieren = ArtikelAnzeigen.PreisBonieren;
                }
            }
            catch
            {
                // alten Wert behalten
                ArtikelAnzeigen.PreisBonieren = ArtikelAnzeigen.PreisBonieren;
            }
            SeiteOffen = false;

            // Popping the page triggers OnDisappearing, which parses the price a second time with
            // the same result.
            await this.Navigation.PopAsync();
        }

        private void ListBeilagenItemTapped(object sender, ItemTappedEventArgs e)
        {
            var list = (ListView)sender;
            // Clearing the selection removes the highlight and lets the same side dish be tapped
            // again.
            list.SelectedItem = null;
        }
    }
}
