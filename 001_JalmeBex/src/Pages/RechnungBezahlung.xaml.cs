/*
 * Page for choosing up to two payment types and amounts for an invoice. The constructor fills both
 * pickers with "Bar" plus each StammUnbar entry that has card number 0 and a non-empty label. It
 * then binds to the view model taken from RechnungSchreiben.MeinBinding. Picker changes write the
 * chosen record's Nr into that view model, or reset its fields when the lookup throws. SeiteOffen
 * turns false when the page is left by the back button or OK.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using JalmeBex.ViewModels;
using JalmeBex.Daten;
using JalmeBex.Models;
using JalmeBex.CustomRenderers;

namespace JalmeBex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RechnungBezahlung : ContentPage
    {
        /// <summary>
        /// Loaded once when the page is created; both picker handlers look up their selection in it
        /// by Bezeichnung.
        /// </summary>
        private readonly System.Collections.Generic.IEnumerable<StammUnbar> Unbar = SelbevikDatabase.GetItems<StammUnbar>();
        private double width;
        private double height;
        public bool SeiteOffen = true;
        private VM_RechnungSchreiben MeinBinding;
        private double SummeRechnung;

        public RechnungBezahlung()
        {
            InitializeComponent();
            // "Bar" takes index 0 in both pickers, ahead of the database entries, so index 0 means
            // cash in the first handler.
            PickerUnbar1.Items.Add("Bar");
            PickerUnbar2.Items.Add("Bar");
            // Bareinnahmen: alle Unbar Kartennr = 0
            foreach (var item in Unbar.Where(item => item.Karte == 0 && item.Bezeichnung != string.Empty))
            {
                PickerUnbar1.Items.Add(item.Bezeichnung);
                PickerUnbar2.Items.Add(item.Bezeichnung);
            }
            MeinBinding = RechnungSchreiben.MeinBinding;
            BindingContext = MeinBinding;
            // Index 0 is preselected only when the view model holds no text for that payment yet.
            if (MeinBinding.DetUnbarText1 == null) PickerUnbar1.SelectedIndex = 0;
            if (MeinBinding.DetUnbarText2 == null) PickerUnbar2.SelectedIndex = 0;
            // The rebooked sum wins when it is non-zero. For example, RechnungSumme 50 with
            // RechnungSummeUmgebucht 0 gives the title "Rechnungssumme" with 50 as currency, and
            // SummeRechnung becomes 50.
            if (MeinBinding.RechnungSummeUmgebucht == 0)
            {
                Title = String.Format("Rechnungssumme {0:C}", MeinBinding.RechnungSumme);
                SummeRechnung = MeinBinding.RechnungSumme;
            }
            else
            {
                Title = String.Format("Summe umgebucht {0:C}", MeinBinding.RechnungSummeUmgebucht);
                SummeRechnung = MeinBinding.RechnungSummeUmgebucht;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        protected override bool OnBackButtonPressed()
        {
            SeiteOffen = false;
            return base.OnBackButtonPressed();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height); //must be called
            // Layout is redone only when the size really changes, since this override can run
            // repeatedly with the same values.
            if (width != this.width || height != this.height)
            {
                this.width = width;
                this.height = height;

                // Landscape gives the content column star weight 4 and portrait 20; star weights
                // are relative to the grid's other star columns.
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

        private void PickerUnbar1SelChanged(object sender, EventArgs e)
        {
            if (BindingContext == null) return;
            try
            {
                // A null SelectedItem, or no record whose Bezeichnung matches (FirstOrDefault then
                // gives null), throws here and ends in the catch, which zeroes the payment.
                MeinBinding.DetUnbar1 = (Unbar.Where(item => item.Bezeichnung == PickerUnbar1.SelectedItem.ToString()).FirstOrDefault()).Nr;
                // A non-cash choice prefills the amount with SummeRechnung only when the field is
                // empty; index 0 clears it.
                if (PickerUnbar1.SelectedIndex > 0)
                {
                    if (EntryUnbar1.Text == string.Empty) EntryUnbar1.Text = String.Format("{0}", SummeRechnung);
                }
                else
                {
                    EntryUnbar1.Text = string.Empty;
                }
                EntryUnbar1.IsVisible = true;
                EntryUnbar1.Focus();
            }
            catch (Exception) //kein Eintrag gewählt
            {
                MeinBinding.DetUnbar1 = 0;
                MeinBinding.DetUnbarBetrag1 = 0;
                MeinBinding.DetUnbarBetrag1Text = string.Empty;
                EntryUnbar1.IsVisible = false;
            }
        }

        private void PickerUnbar2SelChanged(object sender, EventArgs e)
        {
            if (BindingContext == null) return;
            try
            {
                // Unlike the first picker, no amount is prefilled or cleared here.
                MeinBinding.DetUnbar2 = (Unbar.Where(item => item.Bezeichnung == PickerUnbar2.SelectedItem.ToString()).FirstOrDefault()).Nr;
                EntryUnbar2.IsVisible = true;
                EntryUnbar2.Focus();
            }
            catch (Exception) //kein Eintrag gewählt
            {
                MeinBinding.DetUnbar2 = 0;
                MeinBinding.DetUnbarBetrag2 = 0;
                MeinBinding.DetUnbarBetrag2Text = string.Empty;
                EntryUnbar2.IsVisible = false;
            }
        }

        private void OKButtonClicked(object sender, EventArgs e)
        {
            // Marks the page closed, as the back button does, before returning to the previous
            // page.
            SeiteOffen = false;
            Navigation.PopAsync();
        }
    }
}
