/*
 * Lets the user enter a weight for an article and books the article at its unit price times that
 * weight. The unit price is taken from Artikel.PreisBonieren when the page first appears. Each
 * keystroke shows the resulting total. On leaving, the total is written back into
 * Artikel.PreisBonieren, or 0 if the input is invalid, not positive or unparsable. Artikel must be
 * set before the page appears, and SeiteOffen links the two lifecycle handlers so the already
 * multiplied value is never taken as the unit price.
 */
namespace JalmeBex.Pages.BonierenArtikel
{
    using System;
    using System.Globalization;
    using JalmeBex.Models;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Gewicht : ContentPage
    {
        private double width;
        private double height;
        /// <summary>
        /// Must be set before the page appears, since OnAppearing reads it without a null check.
        /// </summary>
        public StammArtikel Artikel;
        private double OriginalPreis;
        public bool SeiteOffen = true;

        public Gewicht()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Klassen.Hardware geraet = new Klassen.Hardware();
            geraet.SetToolbarBackIconIfNeeded(this);
            // Kept so every total is computed from the unit price. Only the first appearing takes
            // it: PreisBonieren is overwritten with the total on leaving, so when the page comes
            // back it already holds that total.
            if (SeiteOffen)
                OriginalPreis = Artikel.PreisBonieren;
            Title = "Gewichtseingabe";
            ArtikelLabel.Text = Artikel.ArtText;
            ArtikelPreisLabel.Text = string.Format("{0:C}", OriginalPreis);
            GewichtEntry.Text = string.Empty;
            GewichtEntry.Focus();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            try
            {
                double d;
                // The text is first checked with the current culture, then parsed again with the
                // invariant culture after commas are turned into points. For example, a unit price
                // of 2.50 and the entry "1,5" give 2.50 × 1.5 = 3.75. If the invariant parse
                // throws, the catch books 0.
                bool parseStatus = double.TryParse(GewichtEntry.Text, out d);
                if (parseStatus == true)
                {
                    if (d > 0)
                    {
                        Artikel.PreisBonieren = OriginalPreis * double.Parse(GewichtEntry.Text.Replace(',', '.'), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        Artikel.PreisBonieren = 0;
                    }
                }
                else
                {
                    Artikel.PreisBonieren = 0;
                }
            }
            catch
            {
                Artikel.PreisBonieren = 0;
            }
            SeiteOffen = false;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // The body runs only when the size actually changes, because the layout calls this
            // method repeatedly with the same values.
            if (width != this.width || height != this.height)
            {
                this.width = width;
                this.height = height;


                // Landscape gives the content column 4 star units and portrait gives it 20,
                // relative to the grid's other star columns.
                if (width > height)
                {
                    Content.Margin = new Thickness(0, 0, 0, 0);
                    ColContent.Width = new GridLength(4, GridUnitType.Star);
                    return;
                }
                else
                {
                    Content.Margin = new Thickness(0, 0, 0, 0);
                    ColContent.Width = new GridLength(20, GridUnitType.Star);
                    return;
                }
            }
        }

        private async void OKButtonClicked(object sender, EventArgs e)
        {
            // Popping the page triggers OnDisappearing, which books the total into the article.
            await Navigation.PopAsync();
        }

        private void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                double d;
                double summe = 0;
                bool parseStatus = Double.TryParse(GewichtEntry.Text, out d);
                if (parseStatus == true)
                {
                    summe = OriginalPreis * double.Parse(GewichtEntry.Text.Replace(',', '.'), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture);
                }
                else
                {
                    summe = 0;
                }
                // With only AllowDecimalPoint, a sign or grouping character makes the invariant
                // parse throw, so the catch leaves the label showing its previous text.
                ArtikelPreisLabel.Text = string.Format("Artikelpreis: {0:C}", summe);
            }
            catch
            { }
        }
    }
}
