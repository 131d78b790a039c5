/*
 * A Xamarin.Forms page for picking a table, guest or room entry, chosen by the number passed to
 * the constructor. The choice goes back through the static view model MeinBinding before the page
 * pops itself. A tapped list item or a typed number sets TextAngemeldet and TischAngemeldet on
 * that view model.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using JalmeBex.Models;
using JalmeBex.Klassen;
using JalmeBex.ViewModels;

namespace JalmeBex.Pages
    {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BonierenTischGastZimmer : ContentPage
    {
        /// <summary>
        /// Being static, the view model outlives the page and is replaced whenever a new page is
        /// constructed.
        /// </summary>
        public static VM_BonierenTischGastZimmer MeinBinding;
        private int MeinTischGastZimmer;
        public BonierenTischGastZimmer(int TischGastZimmer)
        {
            InitializeComponent();
            MeinTischGastZimmer = TischGastZimmer;

            MeinBinding = new VM_BonierenTischGastZimmer(TischGastZimmer);
            this.BindingContext = MeinBinding;

            TGZListView.ItemsSource = MeinBinding.TGZAnzeigen;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            new Hardware().SetToolbarBackIconIfNeeded(this);

            // Only kind 1 offers typed numeric entry with the OK button and a focused search
            // field; other kinds choose from the list alone.
            if (MeinTischGastZimmer == 1)
                {
                Suche.Keyboard = Keyboard.Numeric;
                OK_Button.IsVisible = true;
                Suche.Focus();
                }
            else
                OK_Button.IsVisible = false;
        }

        protected override void OnDisappearing()
        {
            // This is set on every disappearance, including back navigation without any choice.
            MeinBinding.EingabeBeendet = true;
            base.OnDisappearing();
        }

        private void TGZListItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
                {
                if (e.Item != null)
                    {
                    ((ListView)sender).SelectedItem = null;
                    Models.BonierenTischGastZimmer b = (Models.BonierenTischGastZimmer)e.Item;
                    MeinBinding.TextAngemeldet = b.Bezeichnung;
                    MeinBinding.TischAngemeldet = b.Nr;
                    Navigation.PopAsync();
                    }
                }
            catch 
                (Exception)
                {
                }
        }

        private void OK_Button_Clicked(object sender, EventArgs e)
        {
            // Empty text clears the choice and pops the page; the parse below then fails, so
            // nothing further changes.
            if (Suche.Text == String.Empty)
                {
                MeinBinding.TischAngemeldet = 0;
                Navigation.PopAsync();
                }
            double Nummer = 0;
            if (double.TryParse(Suche.Text, out Nummer))
                {
                // For example, "12" takes its text from Definitionen.WoText(12, kind) and closes
                // the page. "0" clears the choice and refocuses the field. Non-numeric text
                // changes nothing.
                if (Nummer >= 1)
                    {
                    MeinBinding.TextAngemeldet = Definitionen.WoText(Nummer, MeinTischGastZimmer);
                    MeinBinding.TischAngemeldet = Nummer;
                    Navigation.PopAsync();
                    }
                else
                    {
                    MeinBinding.TextAngemeldet = string.Empty;
                    MeinBinding.TischAngemeldet = 0;
                    Suche.Focus();
                    }
                }
        }
        
        }
    }
