/*
 * Checks a server XML file for a newer app version and, on request, downloads the APK and hands it
 * to the platform's update routine. The constructor picks the XML address from a stored setting
 * and starts the check on a background task. The check reads the first Version entry, compares it
 * with the running version and updates the labels and the update button on the main thread. The
 * update button clears the update folder and starts the download on the shared WebClient, which
 * reports progress and completion through events. While the download runs, back navigation is
 * blocked and the stop button cancels it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;
using JalmeBex.Models;
using JalmeBex.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalmeBex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StammDaten_UpdateApp : ContentPage
    {
        /// <summary>
        /// One instance serves both the download and btnStop, so CancelAsync reaches the download
        /// that UpdateApp started.
        /// </summary>
        WebClient webClient = new WebClient();

        string URL_VersionInfo_XML = string.Empty;
        /// <summary>
        /// True from the start of UpdateApp until DownloadFileCompleted fires; OnBackButtonPressed
        /// reads it to block leaving the page.
        /// </summary>
        bool APK_wird_geladen;
        /// <summary>
        /// Set only after the version file was parsed without error, from its first Version entry.
        /// </summary>
        Uri URL_APK;
        public StammDaten_UpdateApp()
        {
            InitializeComponent();
            // The Balance flag of the stored master data decides which of the two servers supplies
            // the version file.
            if (Daten.SelbevikDatabase.GetStammDaten().Balance)
            {
                URL_VersionInfo_XML = @"http://update-alt.example/VersionInfo.xml";
            }
            else
            {
                URL_VersionInfo_XML = @"http://www.update-server.example/Update/VersionInfo.xml";
            }
            progVerlauf.Progress = 0;

            // Runs on the thread pool so the constructor returns at once; every UI change inside
            // is marshalled back with BeginInvokeOnMainThread.
            Task.Run(() => NeueVersionVerfuegbar());
        }
        protected override bool OnBackButtonPressed()
        {
            if (APK_wird_geladen)
            {
                // Returning true consumes the back press, so the page cannot be left mid-download.
                return true;
            }
            else
            {
                return base.OnBackButtonPressed();
            }
        }

        private async void NeueVersionVerfuegbar()
        {
            XDocument VersionInfoXml = new XDocument();
            List<VersionInfo> VersionGelesen = new List<VersionInfo>();
            // Turns false when the request or the XML parse fails, which skips the version
            // evaluation entirely.
            bool DateiGefunden = true;

            //Datei vom Webserver holen
            try
            {
                HttpClient httpClient = new HttpClient();
                VersionInfoXml = XDocument.Parse(await httpClient.GetStringAsync(URL_VersionInfo_XML));
            }
            catch (Exception)
            {
                DateiGefunden = false;
                Device.BeginInvokeOnMainThread(() =>
                {
                    Title = "Server nicht erreicht";
                    labVersion.Text = "Der Server konnte nicht erreicht werden";
                    labInfo.Text = "Bitte stellen Sie sicher, dass das Gerät mit dem Internet verbunden ist."
                                + "\n\n" + string.Empty;
                });
            }

            if (DateiGefunden)
            {
                try
                {
                    // A missing child element, a non-numeric number or an empty list at the [0]
                    // access below all throw inside this try and end in the error message instead
                    // of a crash.
                    VersionGelesen = VersionInfoXml.Descendants("Version").Select(Versionitem => new VersionInfo
                    {
                        VersionMajor = Convert.ToInt16(Versionitem.Element("VersionMajor").Value),
                        VersionMinor = Convert.ToInt16(Versionitem.Element("VersionMinor").Value),
                        VersionBuild = Convert.ToInt16(Versionitem.Element("VersionRevision").Value),
                        Datum = Versionitem.Element("Datum").Value,
                        APK_Pfad = Versionitem.Element("APK_Pfad").Value,
                        InfoText = Versionitem.Element("InfoText").Value
                    }).ToList();
                    URL_APK = new Uri(VersionGelesen[0].APK_Pfad);
                }
                catch (Exception ex)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Title = "Versionsdatei fehlerhaft";
                        labVersion.Text = "Die Versionsdatei auf dem Server konnte nicht gelesen werden";
                        labInfo.Text = ex.Message;
                    });
                    return;
                }

                await Task.Delay(1);
                // Example: major 2, minor 5, build 7 gives "2.05.007"; Version parses each part as
                // an integer, so this compares as 2.5.7.
                string VersionNeuTxt = $"{VersionGelesen[0].VersionMajor}.{VersionGelesen[0].VersionMinor:00}.{VersionGelesen[0].VersionBuild:000}";
                Version VersionNeu = new Version(VersionNeuTxt);
                // A positive result means the server version is newer; equal or older versions
                // keep the update button hidden.
                int ErgebnisVergleich = VersionNeu.CompareTo(Definitionen.VersionAktuell);
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (ErgebnisVergleich > 0)
                    {
                        //Update verfügbar
                        Title = "Update verfügbar";
                        labVersion.Text = "Version " + VersionNeuTxt;
                        labInfo.Text = VersionGelesen[0].InfoText;
                        btnUpdate.IsVisible = true;
                    }
                    else
                    {
                        //aktuell läuft schon die aktuelle Version
                        Title = "Version ist aktuell";
                        labVersion.Text = "Ihre Version von Selbevik Funkbonieren ist aktuell.";
                        labInfo.Text = $"Version auf dem Server: {VersionNeuTxt}\n" +
                                       $"Ihre Version: {Definitionen.VersionAktuellTxt}\n";
                        btnUpdate.IsVisible = false;
                    }
                });
            }
        }

        void UpdateApp()
        {
            APK_wird_geladen = true;
            btnUpdate.IsVisible = false;
            btnStop.IsVisible = true;
            NavigationPage.SetHasBackButton(this, false);

            //Dateien im Ordner löschen
            try
            {
                // Clears old downloads first; any deletion error is swallowed so the download
                // still starts.
                foreach (string file in System.IO.Directory.GetFiles(DependencyService.Get<IHarwareDevice>().UpdateAppPath()))
                    System.IO.File.Delete(file);
            }
            catch
            {
            }

            // Removing before adding keeps exactly one subscription per handler, so repeated
            // update clicks do not run the completion, and with it the install, more than once.
            webClient.DownloadProgressChanged -= WebClient_DownloadProgressChanged;
            webClient.DownloadFileCompleted -= WebClient_DownloadFileCompleted;
            webClient.DownloadProgressChanged += WebClient_DownloadProgressChanged;
            webClient.DownloadFileCompleted += WebClient_DownloadFileCompleted;

            string outputFile = System.IO.Path.Combine(DependencyService.Get<IHarwareDevice>().UpdateAppPath(), "eu.alvifen.JalmeBexbonieren.apk");
            // Returns immediately; the result arrives only through DownloadFileCompleted.
            webClient.DownloadFileAsync(URL_APK, outputFile);
        }

        private void WebClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // ProgressBar expects 0 to 1, so 45 percent becomes 0.45.
            double Prozent = e.ProgressPercentage;
            Device.BeginInvokeOnMainThread(() => { progVerlauf.Progress = Prozent / 100; });
        }
        private void WebClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // Buttons and back navigation are restored for every outcome: an error resets the bar
            // to 0, a cancel leaves it where it stopped, and only a successful download starts the
            // update.
            APK_wird_geladen = false;
            btnUpdate.IsVisible = true;
            btnStop.IsVisible = false;
            Console.WriteLine(e.UserState);
            NavigationPage.SetHasBackButton(this, true);
            if (e.Error != null)
            { 
                progVerlauf.Progress = 0; 
            }
            else if (e.Cancelled) 
            {  
            }
            else
            {
                //Update starten
                DependencyService.Get<IHarwareDevice>().UpdateApp();
            }
        }

        private void btnUpdate_Clicked(object sender, EventArgs e)
        {
            UpdateApp();
        }

        private void btnStop_Clicked(object sender, EventArgs e)
        {
            // Cancelling still raises DownloadFileCompleted with Cancelled set, which restores the
            // buttons.
            webClient.CancelAsync();
        }
    }
}
