/*
 * Shows an invoice total split into a cash part and up to two non-cash parts, writing the same
 * amounts to a cashier label set and a customer-facing label set. Closing the page clears
 * SeiteOffen before popping it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using JalmeBex.Daten;

namespace JalmeBex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RechnungSummeAmSchirm : ContentPage
    {
        /// <summary>
        /// Starts true and is cleared only in SchließenClicked, so other code holding the page can
        /// tell whether it is still shown.
        /// </summary>
        public bool SeiteOffen = true;

        public RechnungSummeAmSchirm(double Summe, double DetUnbarBetrag1, double DetUnbarBetrag2, string DetUnbarText1, string DetUnbarText2)
        {
            InitializeComponent();

            // When the master-data flag is set, the customer frame's rotation is reset to 0;
            // otherwise it keeps the rotation the XAML gives it.
            if (SelbevikDatabase.GetStammDaten().RechnungSummenanzeigeNichtDerhen)
                frmKunde.Rotation = 0;

            // Cash is the remainder after the non-cash parts: for example, Summe 50 with non-cash
            // amounts 20 and 0 gives Bar 30. The result goes negative if the non-cash amounts
            // exceed the total.
            double BarSumme = Summe - DetUnbarBetrag1 - DetUnbarBetrag2;
            labBarSumme.Text = string.Format("Bar {0:C}", BarSumme);
            labBarSummeKunde.Text = string.Format("{0:C}", BarSumme);

            // A non-cash line appears only for a nonzero amount, so negative amounts are shown
            // too.
            if (DetUnbarBetrag1 != 0)
            {
                labUnbarSumme1.Text = string.Format("{0} {1:C}", DetUnbarText1, DetUnbarBetrag1);
                labUnbarSumme1.IsVisible = true;

                labUnbarSumme1Kunde.Text = string.Format("{0} {1:C}", DetUnbarText1, DetUnbarBetrag1);
                labUnbarSumme1Kunde.IsVisible = true;

                // Both blocks set the same margin, so it does not matter if one or both apply.
                labBarSummeKunde.Margin = new Thickness(0, 0, 0, 20);
            }

            if (DetUnbarBetrag2 != 0)
            {
                labUnbarSumme2.Text = string.Format("{0} {1:C}", DetUnbarText2, DetUnbarBetrag2);
                labUnbarSumme2.IsVisible = true;

                labUnbarSumme2Kunde.Text = string.Format("{0} {1:C}", DetUnbarText2, DetUnbarBetrag2);
                labUnbarSumme2Kunde.IsVisible = true;

                labBarSummeKunde.Margin = new Thickness(0, 0, 0, 20);
            }
        }



        #region BUTTONS
        async void SchließenClicked(object sender, System.EventArgs e)
        {
            SeiteOffen = false;
            // The flag is already false while the pop is awaited.
            await Navigation.PopAsync();
        }
        #endregion
    }
}
