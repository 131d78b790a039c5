/*
 * Edits the server master data: the StammServer record is loaded when the page object is created,
 * bound to the view, and written back through SelbevikDatabase when the page disappears or before
 * a connection test. Typing in the server entry turns separator characters into dots and clears
 * the last test result. The test button locks itself while an async version query runs, then shows
 * either the server version or the exception message. Size changes switch the margin and column
 * width between landscape and portrait.
 */
using System;
using System.Net.NetworkInformation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using JalmeBex.Klassen;
using JalmeBex.Daten;
using JalmeBex.Models;
using System.Threading.Tasks;
using JalmeBex.Services;
using JalmeBex.Funk;

namespace JalmeBex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StammDaten_Funk : ContentPage
    {
        double width;
        double height;
        /// <summary>
        /// The field initializer runs before the constructor body, so the record already exists
        /// when BindingContext is set.
        /// </summary>
        StammServer MeineStammDaten = SelbevikDatabase.GetStammDatenServer();

        public StammDaten_Funk()
        {
            InitializeComponent();
            new Hardware().SetToolbarBackIconIfNeeded(this);
            labIP_Device.Text = DependencyService.Get<INetzwerkInfo>().GetIPAddresses();
            BindingContext = MeineStammDaten;
        }

        protected override void OnDisappearing()
        {
            SelbevikDatabase.SetStammDatenServer(MeineStammDaten);
            base.OnDisappearing();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Layout only changes when the size actually differs from the last stored one.
            if (width != this.width || height != this.height)
            {
                this.width = width;
                this.height = height;

                if (width > height)
                {
                    Content.Margin = new Thickness(0, 50, 0, 0);
                    ColContent.Width = new GridLength(2, GridUnitType.Star);

                }
                else
                {
                    Content.Margin = new Thickness(0, 0, 0, 0);
                    ColContent.Width = new GridLength(500, GridUnitType.Star);
                }
            }
        }

        private void Selbevik_Server_Changed(object sender, TextChangedEventArgs e)
        {
            string text = e.NewTextValue.Replace(",", ".");
            text = text.Replace(":", ".");
            text = text.Replace("#", ".");
            text = text.Replace(";", ".");
            text = text.Replace("*", ".");
            text = text.Replace("+", ".");
            text = text.Replace("-", ".");
            text = text.Replace("/", ".");
            ((Entry)sender).Text = text;

            panVerbindungInfo.IsVisible = false;
            imgAntwort.Source = "";
            labAntwort.Text = "";
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            // A click while a test is still running is ignored.
            if (butTestServer.IsEnabled == false) return;

            butTestServer.IsEnabled = false;

            panVerbindungInfo.IsVisible = true;
            labAntwort.IsVisible = false;
            imgAntwort.IsVisible = false;
            labAntwort.Text = "Verbinden ...";
            imgAntwort.Source = "";
            labAntwort.IsVisible = true;

            try
            {
                SelbevikDatabase.SetStammDatenServer(MeineStammDaten);

                Task<string> AntwortVersion = new Uebertragen().GetSelbevikVersionAsync();

                // A failed query throws at the await and lands in the catch. Commas in the version
                // become dots, newlines are dropped, and the time prints like 9:05:07.
                labAntwort.Text = $"Verbindung OK - {DateTime.Now:H:mm:ss}\nSelbevik Server Version: {(await AntwortVersion).Replace(",", ".").Replace(Environment.NewLine, "")} ";

                imgAntwort.IsVisible = true;
                imgAntwort.Source = "ja.png";
            }
            catch (Exception ex)
            {
                labAntwort.Text = "Abfrage Selbevik Server\n" + ex.Message;
                imgAntwort.IsVisible = true;
                imgAntwort.Source = "nein.png";
            }

            // Runs after both success and failure, because the catch does not return.
            butTestServer.IsEnabled = true;
        }
    }
}
