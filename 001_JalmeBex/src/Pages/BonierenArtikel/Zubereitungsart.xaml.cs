/*
 * Lists the non-empty preparation texts Zub0 to Zub9 of the article it is given. A tap writes the
 * chosen text into that same article's ZubereitungsText and then navigates back. The constructor
 * sets ZubereitungsText to Zub0 first, so leaving without a tap keeps Zub0. SeiteOffen becomes
 * false once the page disappears. The content column's width changes with orientation.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalmeBex.Pages.BonierenArtikel
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Zubereitungsart : ContentPage
    {
        /// <summary>
        /// The last allocated size is cached so layout is redone only when the size changes. It
        /// starts at 0, so the first real allocation always applies.
        /// </summary>
        private double width = 0;
        private double height = 0;
        /// <summary>
        /// This holds the caller's article reference, so the selection made here is written onto
        /// that same object.
        /// </summary>
        public Models.StammArtikel Artikel = null;
        public Boolean SeiteOffen = true;
        private List<string> ZubereitungAlle = new List<string>();

        public Zubereitungsart(Models.StammArtikel ArtikelZubereitung)
        {
            InitializeComponent();
            this.Artikel = ArtikelZubereitung;
            // Zub0 is the default result if no row is tapped.
            this.Artikel.ZubereitungsText = ArtikelZubereitung.Zub0;
            this.Title = "Zubereitung - " + this.Artikel.ArtText;

            this.ZubereitungAlle.Clear();
            // Empty slots are skipped and order is kept. For example, Zub0 "A", Zub1 "" and Zub2
            // "B" give the rows A, B.
            if (this.Artikel.Zub0 != string.Empty) { this.ZubereitungAlle.Add(this.Artikel.Zub0); }
            if (this.Artikel.Zub1 != string.Empty) { this.ZubereitungAlle.Add(this.Artikel.Zub1); }
            if (this.Artikel.Zub2 != string.Empty) { this.ZubereitungAlle.Add(this.Artikel.Zub2); }
            if (this.Artikel.Zub3 != string.Empty) { this.ZubereitungAlle.Add(this.Artikel.Zub3); }
            if (this.Artikel.Zub4 != string.Empty) { this.ZubereitungAlle.Add(this.Artikel.Zub4); }
            if (this.Artikel.Zub5 != string.Empty) { this.ZubereitungAlle.Add(this.Artikel.Zub5); }
            if (this.Artikel.Zub6 != string.Empty) { this.ZubereitungAlle.Add(this.Artikel.Zub6); }
            if (this.Artikel.Zub7 != string.Empty) { this.ZubereitungAlle.Add(this.Artikel.Zub7); }
            if (this.Artikel.Zub8 != string.Empty) { this.ZubereitungAlle.Add(this.Artikel.Zub8); }
            if (this.Artikel.Zub9 != string.Empty) { this.ZubereitungAlle.Add(this.Artikel.Zub9); }

            this.ZubListView.ItemsSource = this.ZubereitungAlle;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // This runs on every appearance, not only the first.
            new Klassen.Hardware().SetToolbarBackIconIfNeeded(this);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            this.SeiteOffen = false;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // OnSizeAllocated can fire repeatedly with an unchanged size, and this check skips
            // those calls.
            if (width != this.width || height != this.height)
            {
                this.width = width; this.height = height;

                // A square size counts as portrait. Star weights are relative to the grid's other
                // columns, which stay unchanged here, so 20 gives this column a larger share than
                // 4.
                if (width > height)         // Landscape
                {
                    this.Content.Margin = new Thickness(0, 0, 0, 0);
                    this.ColContent.Width = new GridLength(4, GridUnitType.Star);
                }
                else                        // Portrait
                {
                    this.Content.Margin = new Thickness(0, 0, 0, 0);
                    this.ColContent.Width = new GridLength(20, GridUnitType.Star);
                }
            }
        }

        private void ZubListItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // A null item ends the handler without changing ZubereitungsText.
                if (e.Item == null) return;
                ((ListView)sender).SelectedItem = null; // de-select the row

                // The cast holds because ItemsSource contains only strings.
                this.Artikel.ZubereitungsText = (string)e.Item;
                Navigation.PopAsync();
            }
            catch (Exception)
            {
            }
        }
    }
}
