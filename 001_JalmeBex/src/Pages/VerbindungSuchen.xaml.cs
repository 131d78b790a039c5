/*
 * Shows an animated waiting page that keeps looping until a cancel flag is set, then removes
 * itself from navigation and sets a shared static cancel flag. The constructor clears that static
 * flag, OnAppearing starts the loop on the main thread, and the back button is blocked.
 */
using System;
using System.Threading.Tasks;
using JalmeBex.Funk;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalmeBex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VerbindungSuchen : ContentPage
    {
        /// <summary>
        /// Polled between animation steps, so setting it true stops the loop only after the running
        /// one-second step completes.
        /// </summary>
        public bool SuchenAbbrechen = false;

        #region Init

        public VerbindungSuchen()
        {
            // Cleared so a cancellation left over from an earlier page does not count for this
            // one.
            FunkStatischeHelfer.ZurAntenneHaltenAbgebrochen = false;

            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Lets the page finish appearing before the animation starts.
            await Task.Yield();
            await Task.Delay(200);

            Device.BeginInvokeOnMainThread(async () =>
            {
                await AnimationStartenAsync();
            });
        }

        #endregion

        protected override bool OnBackButtonPressed()
        {
            // Returning true swallows the back press, so the page leaves only through the loop
            // ending.
            return true;
        }

        #region Buttons

        private async Task<bool> AnimationStartenAsync()
        {
            try
            {
                while (SuchenAbbrechen == false)
                {
                    await Task.WhenAll(Animation.FadeTo(0.5, 1000), Animation.RotateTo(25, 1000));
                    if (SuchenAbbrechen == true)
                        break;

                    await Task.WhenAll(Animation.FadeTo(0.1, 1000), Animation.RotateTo(50, 1000));
                    if (SuchenAbbrechen == true)
                        break;

                    await Task.Delay(100);

                    await Task.WhenAll(Animation.FadeTo(0.5, 1000), Animation.RotateTo(-25, 1000));
                    if (SuchenAbbrechen == true)
                        break;

                    await Task.WhenAll(Animation.FadeTo(1, 1000), Animation.RotateTo(-50, 1000));
                    await Task.Delay(100);
                }
            }
            catch (Exception)
            {
                // A failed animation ends the search the same way a cancel does.
                SuchenAbbrechen = true;
            }

            try
            {
                Application.Current.MainPage.Navigation.RemovePage(this);

                // Set only after the page is removed; if RemovePage throws, the method returns
                // false and the flag stays false.
                FunkStatischeHelfer.ZurAntenneHaltenAbgebrochen = true;

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion

        private void Abbrechen_Clicked(object sender, EventArgs e)
        {
            SuchenAbbrechen = true;

            // Disabled because the page closes only once the current animation step finishes.
            Btn_Abbrechen.IsEnabled = false;
            Btn_Abbrechen.Text = "wird abgebrochen ...";
        }
    }
}
