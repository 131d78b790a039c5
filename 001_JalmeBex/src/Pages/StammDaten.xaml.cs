/*
 * Code-behind for a page that binds to Global.GlobKellnerAngemeldet each time it appears, adapts
 * its margin and a column width to the current orientation, and pushes one of three sub-pages from
 * its buttons.
 */
using System;
using JalmeBex.Klassen;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalmeBex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StammDaten : ContentPage
    {
        /// <summary>
        /// Last size seen, starting at 0, so layout is only reworked when the size actually
        /// changes.
        /// </summary>
        private double width;
        private double height;

        public StammDaten()
        {
            InitializeComponent();
            new Hardware().SetToolbarBackIconIfNeeded(this);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Assigned on every appearance, not once in the constructor, so the binding uses
            // whatever object the global holds at that moment.
            BindingContext = Global.GlobKellnerAngemeldet;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (width != this.width || height != this.height)
            {
                this.width = width;
                this.height = height;

                // Landscape, e.g. 800x480, gets a 50 top margin and a 2* column; portrait gets no
                // margin and 20*.
                if (width > height)
                {
                    Content.Margin = new Thickness(0, 50, 0, 0);
                    ColContent.Width = new GridLength(2, GridUnitType.Star);
                }

                else
                {
                    Content.Margin = new Thickness(0, 00, 0, 0);
                    ColContent.Width = new GridLength(20, GridUnitType.Star);
                }
            }
        }

        private async void btnStammdenGeraet_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new StammDaten_Geraet());
        }

        private async void btnStammdenW_LAN_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new StammDaten_Funk());
        }

        private async void BtnStammdenUebertragen_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new StammDaten_Uebertragen());
        }
    }
}
