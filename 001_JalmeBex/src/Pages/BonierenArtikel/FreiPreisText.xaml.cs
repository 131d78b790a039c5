/*
 * Lets the user edit the price and text of a single article, writing the results back to the
 * shared Artikel object when the page closes. OnAppearing snapshots the current price, fills both
 * entries and enables each one only if the article allows a free price or free text.
 * OnDisappearing parses the price, falls back to the snapshot if parsing fails, and copies the
 * text back unconditionally. The OK button only pops the page, so the write-back happens through
 * OnDisappearing.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Xml.Serialization;

using JalmeBex.Models;
using JalmeBex.Klassen;
using System.Globalization;


namespace JalmeBex.Pages.BonierenArtikel
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FreiPreisText : ContentPage
    {
        private double width;
        private double height;

        /// <summary>
        /// Must be assigned before the page appears, since OnAppearing dereferences it without a
        /// null check.
        /// </summary>
        public StammArtikel Artikel;

        public bool SeiteOffen = true;

        /// <summary>
        /// Snapshot taken in OnAppearing so that an unparsable entry restores the price the article
        /// had before editing.
        /// </summary>
        private double OriginalPreis;

        public FreiPreisText()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            new Hardware().SetToolbarBackIconIfNeeded(this);

            this.OriginalPreis = this.Artikel.PreisBonieren;

            this.Title = Artikel.ArtText;

            PreisEntry.Text = string.Format("{0}", Artikel.PreisBonieren);
            PreisEntry.Focus();
            PreisEntry.IsEnabled = Artikel.FreiPreis;

            TextEntry.Text = Artikel.ArtText;
            TextEntry.IsEnabled = Artikel.FreiText;
            if (Artikel.BonInfoArt)

            {
                this.TextEntry.IsVisible = false;
            }
            else
            {
                this.TextEntry.IsVisible = true;
            }
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            try
            {
                double preis = 0.0;
                // The current-culture TryParse only decides whether to attempt the invariant parse
                // below; its result is discarded.
                bool pars = double.TryParse(PreisEntry.Text, out preis);
                if (pars)
                {
                    // Commas become dots, so "12,50" parses as 12.5; "1.234,5" becomes "1.234.5"
                    // and "-5" has a sign that AllowDecimalPoint rejects, so both throw and land
                    // in the catch.
                    Artikel.PreisBonieren = double.Parse(PreisEntry.Text.Replace(',', '.'), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture);
                }
                else
                {
                    Artikel.PreisBonieren = this.OriginalPreis;
                }
            }
            catch
            {
                Artikel.PreisBonieren = this.OriginalPreis;
            }
            Artikel.ArtText = TextEntry.Text;
            this.SeiteOffen = false;
        }
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Layout is only recalculated when the size actually changes, because the method can
            // be called repeatedly with the same values.
            if (width != this.width || height != this.height)
            {
                this.width = width;
                this.height = height;

                // Landscape gives the content column 4 star units and portrait 20, relative to the
                // grid's other columns.
                if (width > height)
                {
                    Content.Margin = new Thickness(0, 0, 0, 0);
                    ColContent.Width = new GridLength(4, GridUnitType.Star);
                }
                else
                {
                    Content.Margin = new Thickness(0, 0, 0, 0);
                    ColContent.Width = new GridLength(20, GridUnitType.Star);
                }
            }
        }

        async void OKButtonClicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
        private void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            Entry entry = (Entry)sender;
            // wegen Xamarin-Bug wird die Zeichenbegrenzung für den Entry nicht eingehalten
            if (entry.Text.Length > 100)
            {
                // Auf die einfache Art wird die recursion von OnEntryTextChanged bei der Zuweisung  entry.Text = e.OldTextValue; blockiert.
                entry.TextChanged -= OnEntryTextChanged;
                // Restores the previous value as soon as the text exceeds 100 characters.
                entry.Text = e.OldTextValue;
                entry.TextChanged += OnEntryTextChanged;

            }
        }

    }
}
