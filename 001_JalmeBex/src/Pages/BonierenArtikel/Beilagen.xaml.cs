/*
 * Lets the user pick side items from one group for an article and returns the choice to the
 * caller. The caller sets ArtikelZurBeilage and BeilagenGruppe first, and OnAppearing passes both
 * to the view model, which loads the listed items. Plus and Minus change counts through the view
 * model. On disappearing, the selection and the displayed price are copied into the public fields
 * and SeiteOffen turns false, so the caller reads the result after that.
 */
using JalmeBex.Models;
using JalmeBex.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalmeBex.Pages.BonierenArtikel
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Beilagen : ContentPage
    {
        double width;
        double height;

        public StammArtikel ArtikelZurBeilage;
        public List<StammBeilagen> BeilagenAusgesucht;
        /// <summary>
        /// Stays true from construction until OnDisappearing runs.
        /// </summary>
        public bool SeiteOffen = true;
        public StammBeilagenGruppe BeilagenGruppe = new StammBeilagenGruppe();
        VM_BonierenArtikelBeilagen MeinBinding = new VM_BonierenArtikelBeilagen();

        public Beilagen()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            Title = BeilagenGruppe.Bezeichnung;
            MeinBinding.BeilagenGruppe = BeilagenGruppe;
            MeinBinding.ArtikelZurBeilage = ArtikelZurBeilage;
            MeinBinding.BeilagenRaussuchen();
            BindingContext = MeinBinding;

            BeilagenView.ItemsSource = MeinBinding.BeilagenAusgesucht;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // ToList copies the view model's collection into a new list, so the result does not
            // follow later changes to that collection.
            BeilagenAusgesucht = MeinBinding.BeilagenAusgesucht.ToList();
            ArtikelZurBeilage = MeinBinding.ArtikelZurBeilage;
            ArtikelZurBeilage.PreisBonieren = MeinBinding.PreisAnzeigen;

            SeiteOffen = false;
        }

        protected override bool OnBackButtonPressed()
        {
            if (MeinBinding.BeilagenMinimumErreicht == false)
            {
                // Returning true consumes the back press, keeping the page open until the view
                // model reports that the minimum of side items is met.
                return (true);
            }
            else
            {
                return (base.OnBackButtonPressed());
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Comparing with the stored size redoes the layout only when the size actually
            // changes.
            if (width != this.width || height != this.height)
            {
                this.width = width;
                this.height = height;

                if (width > height)
                {
                    Content.Margin = new Thickness(0, 0, 0, 0);
                    ColContent.Width = new GridLength(4, GridUnitType.Star);
                }
                else
                {
                    Content.Margin = new Thickness(0, 0, 0, 0);
                    ColContent.Width = new GridLength(500, GridUnitType.Star);
                }
            }
        }

        private void Plus_Clicked(object sender, EventArgs e)
        {
            // Each button's binding context is its row's StammBeilagen item.
            StammBeilagen b = (StammBeilagen)((Button)sender).BindingContext;

            MeinBinding.Plus(b);

            BeilagenView.SelectedItem = null;
        }

        private void Minus_Clicked(object sender, EventArgs e)
        {
            StammBeilagen b = (StammBeilagen)((Button)sender).BindingContext;

            MeinBinding.Minus(b);

            BeilagenView.SelectedItem = null;
        }

        private async void OK_Button_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
    }
}
