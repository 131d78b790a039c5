/*
 * Lets the user pick a waiter from the list loaded from the database and log in with that waiter's
 * password. The login is stored in Global only in OnDisappearing, and only when the page was not
 * cancelled and the password still matches. The OK button closes the page only on a correct
 * password. The cancel and back buttons set the Abbrechen flag before leaving. The layout switches
 * between landscape and portrait on resize.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using JalmeBex.Daten;
using JalmeBex.Models;

namespace JalmeBex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BedienerAnmeldung : ContentPage
    {
        double width;
        double height;
        /// <summary>
        /// Set to true by the back and cancel buttons and to false by OK, then read by
        /// OnDisappearing to decide whether to log in.
        /// </summary>
        bool Abbrechen;

        /// <summary>
        /// The field initializer runs before the constructor body, so the list exists when it
        /// becomes the BindingContext.
        /// </summary>
        List<StammKellner> MeineBediener =  SelbevikDatabase.GetStammKellnerAlle();

        public BedienerAnmeldung ()
        {
            InitializeComponent();
            this.BindingContext = MeineBediener;
            PickerBediener.SelectedIndex = 0;
		}

        protected override void OnDisappearing()
        {
            // Leaving through OK pops the page, which lands here, so the password is checked a
            // second time before the login is stored.
            if(!Abbrechen && PasswortOK())
            {
                Global.GlobKellnerAngemeldet = (StammKellner)PickerBediener.SelectedItem;
            }
            base.OnDisappearing();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Only recomputes the layout when the size has actually changed.
            if (width != this.width || height != this.height)
            {
                this.width = width;
                this.height = height;

                    // For example, 800 by 480 counts as landscape and gets a top margin of 50 and
                    // a star weight of 2. Portrait gets no margin and a weight of 20.
                    if (width > height)
                    {
                        Content.Margin = new Thickness(0, 50, 0, 0);
                        ColContent.Width = new GridLength(2, GridUnitType.Star);
                    }
                else
                    {
                        Content.Margin = new Thickness(0, 0, 0, 0);
                        ColContent.Width = new GridLength(20, GridUnitType.Star);
                    }
            }
        }

        protected override bool OnBackButtonPressed()
        {
			Abbrechen = true;
           return base.OnBackButtonPressed();
        }

        async void OKButtonClicked(object sender, EventArgs e)
        {
            Abbrechen = false;
            // A wrong password keeps the page open and puts the cursor back in the password field.
            if(PasswortOK())
                     await Navigation.PopAsync();
            else
                     PasswortEntry.Focus();
        }

        async void AbbrechenButtonClicked(object sender, EventArgs e)
        {
			Abbrechen = true;
			await Navigation.PopAsync();
		}

        void PickerBedienerSelChanged(object sender, EventArgs e)
        {
            PasswortEntry.Focus();
        }

        bool PasswortOK()
        {
            bool bResult = false;

            StammKellner K = (StammKellner)PickerBediener.SelectedItem;
            if (K == null) return false;
            // When the stored password is empty, any input is accepted, including an empty field.
            if (K.Passwort != string.Empty)
            {
                if (K.Passwort == PasswortEntry.Text) bResult = true;
            }
            else bResult = true;

            return bResult;
        }
    }
}
