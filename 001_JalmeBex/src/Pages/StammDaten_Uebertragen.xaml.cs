/*
 * Shows a page that runs a one-time background transfer of master data the first time it appears.
 * The transfer checks the cash register server's version against a minimum, then the device serial
 * number, and only if both pass fetches all master data. Each outcome is reported through a static
 * Definitionen object bound as the page's BindingContext. While the OK button is hidden, the back
 * button is swallowed; when the transfer ends, the OK button appears and pops the page. Margins
 * and column width switch between landscape and portrait layouts.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalmeBex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StammDaten_Uebertragen : ContentPage
    {
        /// <summary>
        /// Static, so every instance of this page shares the same object and its values survive
        /// between visits, which is why OnAppearing resets them before starting.
        /// </summary>
        public static Definitionen MeinInfoText = new Definitionen()
        {
        };

        /// <summary>
        /// Last allocated size; starting at 0 makes the first nonzero allocation always apply a
        /// layout.
        /// </summary>
        double width = 0;
        double height = 0;

        /// <summary>
        /// OnAppearing can fire again when the user returns to this page, so this flag starts the
        /// transfer at most once per page instance.
        /// </summary>
        bool UeberTragenGestartet = false;

        public StammDaten_Uebertragen()
        {
            InitializeComponent();

            BindingContext = MeinInfoText;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (!UeberTragenGestartet)
            {
                UeberTragenGestartet = true;

                MeinInfoText.InfoTextHeader = "Stammdaten übertragen";
                MeinInfoText.InfoText = string.Empty;
                MeinInfoText.Verlauf = 0;

                // The task is discarded, not awaited, so any exception must be handled inside
                // StammdatenUebertragenAsync, which catches them itself.
                _ = Task.Run(() => StammdatenUebertragenAsync());
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height); //must be called

            // Layout is redone only when the size actually changes, since this override can be
            // called repeatedly with the same values.
            if (width != this.width || height != this.height)
            {
                this.width = width;
                this.height = height;

                //Für abgesetzten Hintergrund.
                if (width > height)
                {
                    // Landscape (for example 800 by 400) gets a 50-unit top margin and star weight
                    // 4 for the content column; portrait uses no margin and weight 20.
                    Content.Margin = new Thickness(0, 50, 0, 0);
                    ColContent.Width = new GridLength(4, GridUnitType.Star);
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
            // Returning true consumes the back press, so the page cannot be left while the OK
            // button is hidden.
            if (!OKButton.IsVisible)
            {
                return true;
            }
            return base.OnBackButtonPressed();
        }

        private async Task StammdatenUebertragenAsync()
        {
            try
            {
                MeinInfoText.InfoTextHeader = "Stammdaten übertragen";
                MeinInfoText.InfoText = string.Empty;
                MeinInfoText.Verlauf = 0;
                await Task.Delay(500);

                Funk.Uebertragen fnk = new Funk.Uebertragen();

                //Kassenversion.
                bool VersionSelbevikTelefonIstOk = false;
                var VersionSelbevikKasse = Convert.ToDouble(await new Funk.Uebertragen().GetSelbevikVersionALTAsync(true));
                if (VersionSelbevikKasse < Definitionen.MinKassenVersion)
                {
                    VersionSelbevikTelefonIstOk = false;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        MeinInfoText.InfoTextHeader = string.Format("Kassenserver Version zu klein");
                        MeinInfoText.InfoText = string.Format("Sie benötigen mindestens Version {0}.\nBitte führen Sie ein Update durch.", Definitionen.MinKassenVersion);
                    });
                }
                else
                {
                    VersionSelbevikTelefonIstOk = true;
                }

                //SN überprüfen.
                bool SerienNummerGeprueftOrLocal = false;

                if (VersionSelbevikTelefonIstOk)
                {
                    try
                    {
                        // A false result leaves the flag unset and shows the device serial number
                        // the user must enter in the master data.
                        if (!(await fnk.SN_PruefenAsync(true)))
                        {
                            SerienNummerGeprueftOrLocal = false;

                            Device.BeginInvokeOnMainThread(() =>
                            {
                                string SN_Geraet = Daten.SelbevikDatabase.GetSN_Geraet();
                                MeinInfoText.InfoTextHeader = string.Format("Die Seriennummer des Geräts konnte nicht überprüft werden.");
                                MeinInfoText.InfoText = "Bitte tragen Sie die folgende Seriennummer in den Stammdaten ein:\n " + SN_Geraet;
                            });
                        }
                        else
                        {
                            SerienNummerGeprueftOrLocal = true;
                        }
                    }
                    catch (System.Exception ex)
                    {
                        SerienNummerGeprueftOrLocal = false;
                        // Sends the exception on to the outer catch, which displays its message.
                        throw ex;
                    }
                }

                if(SerienNummerGeprueftOrLocal)
                {
                    // Reached only when both checks passed; otherwise the header set by the failed
                    // check stays as the final message.
                    await fnk.GetAlleStammdatenAsync();

                    MeinInfoText.InfoTextHeader = string.Format("Alle Stammdaten wurden übertragen.");
                    MeinInfoText.InfoText = string.Empty;
                }

                await Task.Delay(100);
            }
            catch (Exception ex)
            {
                MeinInfoText.InfoTextHeader = string.Format("Problem bei der Übertragung der Stammdaten.");
                MeinInfoText.InfoText = string.Format("{0}", ex.Message);
                await Task.Delay(100);
            }

            // Runs after both success and failure, on the main thread because it changes visible
            // controls. Showing the OK button also re-enables the back button.
            Device.BeginInvokeOnMainThread(() =>
            {
                ProgressBarVerlauf.IsVisible = false;
                OKButton.IsVisible = true;
            });
        }

        private void OKButtonClicked(object sender, EventArgs e)
        {
            // Returns to the previous page; the pop is not awaited.
            Navigation.PopAsync();
        }



    }

    class TimerExampleState
    {
        public int counter = 0;
        public System.Threading.Timer tmr;
    }

}
