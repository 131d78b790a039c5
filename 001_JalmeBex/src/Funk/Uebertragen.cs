/*
 * Downloads reference data from a server into the local database and sends ordering, invoice and
 * transfer commands back to it, all over one text protocol. Every request goes through
 * AnfrageAnServerAsync, which joins a command name, a number and an argument string with
 * semicolons, ends the line with a newline and hands it to AsynchronousClient. Replies are either
 * semicolon-separated records, split on the delimiter field, or status texts that are tested for
 * the ACK or NAK character. Table downloads first ask for a count, clear the local table, then
 * fetch records 1..N by index and store each one. GetAlleStammdatenAsync runs all of these in a
 * fixed order, reports progress through a shared info-text object, and on any error wipes every
 * table it fills. When asked to, the request funnel keeps retrying and shows a VerbindungSuchen
 * page that the user can cancel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xamarin.Forms;

using JalmeBex.Pages;
using JalmeBex.Funk;

using JalmeBex.Models;
using JalmeBex.Daten;

namespace JalmeBex.Funk
{
    /// <summary>
    /// Apart from the static waiting page, an instance holds only the connection fields used by
    /// VerbindenAsync; the public methods keep no state between calls and can be used on a fresh
    /// instance.
    /// </summary>
    public class Uebertragen
    {

        /// <summary>
        /// Replies are checked with Contains on this character rather than by equality, so text
        /// around it, such as a count or a message, still counts as a positive answer.
        /// </summary>
        private const char ACK = (char)6;
        /// <summary>
        /// A reply containing this character is treated as a refusal; some callers strip it and
        /// show the remaining text as the error message.
        /// </summary>
        private const char NAK = (char)21;

        /// <summary>
        /// Static, so the page pushed by one request can be signalled by the same or a later call;
        /// it holds the page pushed most recently.
        /// </summary>
        private static VerbindungSuchen VerbindungWartenAnzeigen;

        /// <summary>
        /// Filled by VerbindenAsync; the socket is created only while this field is null and is
        /// reused for later connect attempts.
        /// </summary>
        private Socket clientSocket;
        private IPEndPoint ipEndpoint;
        private IPAddress ipAddress;
        /// <summary>
        /// Loaded from the database on the first VerbindenAsync call; while it is non-null the IP
        /// and port are not read again, so database changes reach only new instances.
        /// </summary>
        private StammServer FunkStammDaten { get; set; }

        private const int AnzeigenAlle = 1;

        /// <summary>
        /// Field separator for splitting replies; requests are built with the literal ";" string,
        /// which must stay the same character.
        /// </summary>
        private const char delimiter = ';';

        long TestCounter;

        /// <summary>
        /// Opens a blocking TCP connection to the address stored in the server record. It returns
        /// true on success and reports every failure as an exception, so the bool carries no extra
        /// information.
        /// </summary>
        private async Task<bool> VerbindenAsync()
        {
            // Marks in the shared helper that a connection attempt is under way, before any step
            // that can throw.
            FunkStatischeHelfer.VerbindenLauft = true;
            if (FunkStammDaten == null)
            {
                // Runs once per instance, because the block is skipped when the record is already
                // cached.
                FunkStammDaten = await SelbevikDatabase.GetStammDatenServerAsync();

                try
                {
                    ipAddress = IPAddress.Parse(FunkStammDaten.IP);
                    ipEndpoint = new IPEndPoint(IPAddress.Parse(FunkStammDaten.IP), int.Parse(FunkStammDaten.Port));
                }
                catch (Exception ex)
                {
                    // Only the message is kept, so callers receive a plain Exception without the
                    // original type or stack trace.
                    throw new Exception(string.Format("Eine Ausnahme wurde abgefangen:{0}{1}", Environment.NewLine, ex.Message));
                }
            }

            try
            {
                if (clientSocket == null)
                {
                    // IPv4 stream socket over TCP; the 2000 ms timeouts apply to blocking send and
                    // receive calls made on it.
                    clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    clientSocket.ReceiveTimeout = 2000;
                    clientSocket.SendTimeout = 2000;
                }
                // Socket.Connect blocks until it connects or throws; the polling loop after it is
                // an extra guard in case Connected is still false.
                clientSocket.Connect(ipEndpoint);
                DateTime StartZeit = DateTime.Now;
                while (!clientSocket.Connected)
                {
                    // Whole elapsed seconds are compared, checked every 100 ms, so the loop gives
                    // up after about 4 s, roughly 40 polls.
                    if ((DateTime.Now - StartZeit).Seconds >= 4)
                    {
                        throw new Exception(string.Format("Verbindung zu {1}:{2} konnte nicht hergestellt werden.{0}Timeout der Verbindung.", Environment.NewLine, ipEndpoint.Address, ipEndpoint.Port));
                    }
                    await Task.Delay(100);
                }
            }
            catch (Exception ex)
            {
                // Cleanup errors are swallowed so that the exception reported is the one from the
                // connect attempt, not one from Shutdown or Close.
                try
                {
                    if (clientSocket.Connected)
                    {
                        clientSocket.Shutdown(SocketShutdown.Both);
                    }
                    clientSocket.Close();
                }
                catch (Exception )
                {
                }
                throw new Exception(string.Format("Eine Ausnahme wurde abgefangen:{0}{1}\n[{2}:{3}]", Environment.NewLine, ex.Message, FunkStammDaten.IP, FunkStammDaten.Port));
            }

            return (true);
        }

        /// <summary>
        /// Short form: number 0, empty argument, and a single attempt without the waiting page.
        /// </summary>
        private async Task<string> AnfrageAnServerAsync(string AnfrageKommando)
        { 
            return (await AnfrageAnServerAsync(AnfrageKommando, 0, string.Empty, false));
        }
        /// <summary>
        /// Short form for record requests by index; for example ("V2_Zimmer", 4) asks for the
        /// fourth room with an empty argument and a single attempt.
        /// </summary>
        private async Task<string> AnfrageAnServerAsync(string AnfrageKommando, int AnfrageNummer)
        {
            return (await AnfrageAnServerAsync(AnfrageKommando, AnfrageNummer, string.Empty, false));
        }
        /// <summary>
        /// Central request funnel. With VerbindenSuchenAnzeigen false it makes one attempt and
        /// throws when there is no answer; with true it retries every few hundred milliseconds,
        /// shows the waiting page after the first failure and returns only once a non-empty reply
        /// arrives or the user cancels.
        /// </summary>
        private async Task<string> AnfrageAnServerAsync(string AnfrageKommando,int AnfrageNummer,string AnfrageString, bool VerbindenSuchenAnzeigen)
        {
            string Antwort = string.Empty;
            // Example: ("V2_Gast", 3, "", false) sends "V2_Gast;3;;" plus Environment.NewLine.
            // Arguments that already end in ";" produce a doubled ";;" before the newline.
            AnfrageKommando = AnfrageKommando + ";" + AnfrageNummer.ToString() + ";" + AnfrageString + ";" + Environment.NewLine;

            if (VerbindenSuchenAnzeigen == true)
            {
                bool VerbindungWartenAnzeigeAmSchirm = false;
                // An empty string stands for no answer, so this loop is left only by a reply or by
                // the cancel exception below.
                while (Antwort == string.Empty)
                {
                    try
                    {
                            // Client exceptions are swallowed on purpose: a failed attempt counts
                            // the same as an empty reply and is simply retried.
                            Antwort = await AsynchronousClient.AnfrageAnKasseAsync(AnfrageKommando);
                    }
                    catch (Exception )
                    {
                       
                    }

                    //Wenn keine Antwort erhalten wird , Warten anzeigen .
                    //bei Abbrechen exception

                    if (Antwort == string.Empty)
                    {
                        // The page is pushed only on the first empty reply of this call; later
                        // retries leave it alone.
                        if (VerbindungWartenAnzeigeAmSchirm == false)
                        {
                            VerbindungWartenAnzeigeAmSchirm = true;

                            // The cancel flag is cleared before the page appears, so a cancel left
                            // over from an earlier wait does not abort this one at once.
                            FunkStatischeHelfer.ZurAntenneHaltenAbgebrochen = false;

                                // Short pauses before and after queuing the navigation give the
                                // main thread time to start it before the next retry.
                                await Task.Delay(100);
                                try
                                {
                                    // Navigation has to run on the UI thread;
                                    // BeginInvokeOnMainThread only queues the lambda and returns,
                                    // so this loop keeps retrying while the page opens.
                                    Device.BeginInvokeOnMainThread(async () =>
                                    {
                                        try
                                        {
                                            await Task.Delay(100);
                                        }
                                        catch (Exception)
                                        {

                                        }

                                        // Kept in the static field so the success branch below can
                                        // signal this page instance.
                                        VerbindungWartenAnzeigen = new VerbindungSuchen();
                                        await Application.Current.MainPage.Navigation.PushAsync(VerbindungWartenAnzeigen);

                                    try
                                        {
                                            await Task.Delay(500);
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    });
                                }
                                catch (Exception)
                                {

                                }
                                await Task.Delay(100);
                        }

                        // Checked on every empty reply once the page is up: a true
                        // ZurAntenneHaltenAbgebrochen ends the wait with an "abgebrochen"
                        // exception that propagates to the caller.
                        if ((VerbindungWartenAnzeigeAmSchirm == true) && (FunkStatischeHelfer.ZurAntenneHaltenAbgebrochen == true))
                        {
                            throw new Exception("abgebrochen");
                        }

                        // Adds a 100 ms pause between attempts; on the first failure the two 100
                        // ms pauses around the page push come on top.
                        await Task.Delay(100);
                    }
                }

                //Antwort empfangen , jetzt noch ggf unser Warten schließen
                if (VerbindungWartenAnzeigeAmSchirm == true)
                {
                    // The page is only told through SuchenAbbrechen that a reply arrived; this
                    // method does not pop it itself. The flag is set on the UI thread like the
                    // push.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        VerbindungWartenAnzeigen.SuchenAbbrechen = true;
                    });
                }

                // The reply is returned raw, including any ACK or NAK character and trailing line
                // break; each caller strips or tolerates these itself.
                return Antwort;
            }
            else
            {
                // Single attempt: an empty reply becomes "Keine Verbindung zum Server." and client
                // exceptions reach the caller.
                try
                {
                    Antwort = await AsynchronousClient.AnfrageAnKasseAsync(AnfrageKommando);
                    if (Antwort == string.Empty)
                    {
                        throw new Exception("Keine Verbindung zum Server.");
                    }
                }
                catch (Exception ex2)
                {
                    throw ex2;
                }
                return Antwort;
            }
        }

        /// <summary>
        /// Sends the version command with its trailing spaces exactly as written, because those
        /// spaces are part of the command text. A leading "B" in the reply sets the device's
        /// Balance flag and is removed; for example "B5.2" gives Balance true and returns "5.2",
        /// while "5.2" gives Balance false.
        /// </summary>
        public async Task<string> GetSelbevikVersionALTAsync(bool VerbindenSuchenAnzeigen)
        {
            string Volltext = string.Empty;

            try
            {
                Volltext = await AnfrageAnServerAsync("Version              ", 0, string.Empty, VerbindenSuchenAnzeigen);

                // The device record is read, changed and written back on every call, so Balance
                // always reflects the latest reply.
                StammDatenDevice MeinStammdatenDevice = SelbevikDatabase.GetStammDaten();
                if (Volltext.Substring(0, 1) == "B")
                {
                    //zuerst muss das B entfernt werden aber auch das Balance Flag gespeichert werden!
                    MeinStammdatenDevice.Balance = true;
                    Volltext = Volltext.Substring(1);
                }
                else
                {
                    MeinStammdatenDevice.Balance = false;
                }
                SelbevikDatabase.SetStammDaten(MeinStammdatenDevice);
            }
            catch (Exception ex)
            {
                // Rewrapping keeps only the message; callers see a plain Exception.
                throw new Exception(ex.Message);
            }

            return (Volltext);
        }
        /// <summary>
        /// Single attempt without the waiting page; the raw reply is returned, trailing line break
        /// included.
        /// </summary>
        public async Task<string> GetSelbevikVersionAsync()
        {
            string Antwort = string.Empty;

            try
            {
                Antwort = await AnfrageAnServerAsync("V2_Version");
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

            return (Antwort);
        }
        /// <summary>
        /// Same pattern as GetSelbevikVersionAsync, only with a different command.
        /// </summary>
        public async Task<string> GetSelbevikVersionErlaubtAsync()
        {
            string Antwort = string.Empty;

            try
            {
                Antwort = await AnfrageAnServerAsync("V2_VersionErlaubt");
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

            return (Antwort);
        }
        /// <summary>
        /// Returns the price level as text. The method rejects a NAK reply, strips CR and LF,
        /// allows at most two characters, maps -1 to 1 and accepts only 1 to 10. Examples: "3\r\n"
        /// gives "3"; "-1" gives "1"; "0" and "11" fail the range check; "100" fails the length
        /// check before parsing.
        /// </summary>
        public async Task<string> GetPreisebeneAsync()
        {
            string Antwort = string.Empty;

            // V2_PreisEbene

            try
            {
                Antwort = await AnfrageAnServerAsync("V2_Preisebene");

                if (Antwort.Contains(NAK.ToString()) == true)
                {
                    throw new Exception("negative Antwort von Server");
                }
                Antwort = Antwort.Replace("\n", string.Empty);
                Antwort = Antwort.Replace("\r", string.Empty);
                // Two characters are enough for "10" and "-1"; longer texts are rejected before
                // int.Parse, and non-numeric text such as "ab" fails inside int.Parse.
                if (Antwort.Length > 2)
                {
                    throw new Exception("ungültige Antwort von Server");
                }

                int PreiseEbeneValue = int.Parse(Antwort);

                // The value -1 is replaced by level 1, and the returned text is updated with it,
                // so callers never receive "-1".
                if (PreiseEbeneValue == -1)
                {
                    PreiseEbeneValue = 1;
                    Antwort = "1";
                }

                if ((PreiseEbeneValue < 1) || (PreiseEbeneValue > 10))
                {
                    throw new Exception(string.Format("ungültige Preisebene von Server: P{0}", PreiseEbeneValue));
                }


            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

            return (Antwort);
        }
        /// <summary>
        /// Sends this device's serial number as the argument of V2_SerNr and returns true when the
        /// reply contains ACK; any error, including a cancel on the waiting page, comes back as an
        /// exception carrying only the original message.
        /// </summary>
        public async Task<bool> SN_PruefenAsync(bool WartenAufVerbindungAnzeigen) 
        {
            bool AntwortISTPositiv = false;

            try
            {
                string SN_Geraet = SelbevikDatabase.GetSN_Geraet();

                string Antwort = await AnfrageAnServerAsync("V2_SerNr",0,SN_Geraet, WartenAufVerbindungAnzeigen);

                if (Antwort.Contains(ACK.ToString()) == true)
                {
                    AntwortISTPositiv = true;
                }
                else
                {
                    AntwortISTPositiv = false;
                }

            }
            catch (Exception ex)
            {
                AntwortISTPositiv = false;
                throw new Exception(ex.Message);
            }

            return (AntwortISTPositiv);
        }

        /// <summary>
        /// Full download of reference data. Every request uses the waiting page, so a missing
        /// server blocks here until it answers or the user cancels. Most sections ask for a count,
        /// delete the local table, then fetch records 1..N and store each one. Some sections use a
        /// fixed number of slots instead.
        /// </summary>
        public async Task GetAlleStammdatenAsync()
        {
            string Volltext = string.Empty;
            string[] Einzelteile;
            // Kept as double so that i / AnzahlUebertragen is a floating-point division; for
            // record 3 of 8, Verlauf becomes 0.375 instead of the 0 an integer division would
            // give.
            double AnzahlUebertragen;
            try
            {
                // A shared static object; the header names the current section, InfoText names the
                // current record and Verlauf is the fraction from 0 to 1.
                Definitionen MeinInfoText = StammDaten_Uebertragen.MeinInfoText;

                MeinInfoText.InfoTextHeader = "Verbindung testen ...";
                MeinInfoText.InfoText = string.Empty;

                // The reply is discarded; this request only waits until the server answers before
                // any local table is touched.
                Volltext = await AnfrageAnServerAsync("V2_Version", 0, string.Empty, true);

                // This instance is used for SetTabelleAsync inserts, while deletes go through the
                // static helpers.
                SelbevikDatabase Datenbank = new SelbevikDatabase();

                MeinInfoText.InfoTextHeader = "Bediener übertragen ...";


                Volltext = await AnfrageAnServerAsync("V2_KellnerAnzahl", 0, string.Empty, true);
                // double.Parse uses the device's current culture and accepts leading and trailing
                // white space, so a reply such as "12\r\n" parses as 12.
                AnzahlUebertragen = double.Parse(Volltext);

                // A zero count aborts the whole download, and the catch block below then wipes all
                // downloaded tables.
                if (AnzahlUebertragen == 0)
                {
                    throw new Exception("Bitte zuerst in den Stammdaten der Kasse Bediener für Funk markieren!");
                }

                SelbevikDatabase.DelStammKellnerAlle();

                // A placeholder with number -1 is stored first and made the logged-in Kellner, so
                // after a download nobody stays logged in under an old record.
                StammKellner AbmeldeKellner = new StammKellner();
                AbmeldeKellner.AnzeigeName = "";
                AbmeldeKellner.Name = "abmelden ...";
                AbmeldeKellner.Nummer = -1;
                AbmeldeKellner.Stammdaten = true;
                AbmeldeKellner.StammdatenFunk = false;
                AbmeldeKellner.StammdatenGeraet = false;
                AbmeldeKellner.Bonieren = false;
                AbmeldeKellner.JalmeBexBeenden = false;

                if (AnzahlUebertragen > 0)
                {
                    SelbevikDatabase.SetStammKellner(AbmeldeKellner);
                    Global.GlobKellnerAngemeldet = AbmeldeKellner;

                }

                // Kellner records are numbered from 1; the field positions below must match the
                // server's record layout exactly.
                for (int i = 1; i <= AnzahlUebertragen; i++)
                {
                    Volltext = await AnfrageAnServerAsync("V2_KellnerNr", i, string.Empty, true);

                    Einzelteile = Volltext.Split(delimiter);

                    // Field 1 holds the name, shown as progress text and used both as Name and as
                    // AnzeigeName.
                    MeinInfoText.InfoText = Einzelteile[1];
                    MeinInfoText.Verlauf = (i / AnzahlUebertragen);

                    StammKellner KellnerTmp = new StammKellner();
                    // A missing field throws IndexOutOfRangeException and a non-numeric one throws
                    // FormatException; either ends the download and triggers the wipe in the catch
                    // block.
                    KellnerTmp.Nummer = int.Parse(Einzelteile[0]);
                    KellnerTmp.Name = Einzelteile[1];
                    KellnerTmp.AnzeigeName = Einzelteile[1];
                    KellnerTmp.Passwort = Einzelteile[2];
                    KellnerTmp.VorgabeTisch = int.Parse(Einzelteile[3]);
                    KellnerTmp.Storno = Einzelteile[4].Equals("1");
                    KellnerTmp.Rechnung = Einzelteile[5].Equals("1");
                    KellnerTmp.ZWRechnung = Einzelteile[6].Equals("1");
                    KellnerTmp.Transfer = Einzelteile[7].Equals("1");
                    KellnerTmp.Zimmer = Einzelteile[8].Equals("1");
                    KellnerTmp.Gast = Einzelteile[9].Equals("1");
                    KellnerTmp.RechWiederholen = Einzelteile[10].Equals("1");
                    KellnerTmp.TischReaktivieren = Einzelteile[11].Equals("1");
                    KellnerTmp.PreiseUmschalten = Einzelteile[12].Equals("1");
                    KellnerTmp.Pr2 = Einzelteile[14].Equals("1");
                    KellnerTmp.Pr3 = Einzelteile[15].Equals("1");
                    KellnerTmp.Preis1Umschalten = Einzelteile[16].Equals("1");
                    KellnerTmp.Preis2Umschalten = Einzelteile[17].Equals("1");
                    KellnerTmp.Preis3Umschalten = Einzelteile[18].Equals("1");
                    KellnerTmp.Preis4Umschalten = Einzelteile[19].Equals("1");
                    KellnerTmp.Preis5Umschalten = Einzelteile[20].Equals("1");
                    KellnerTmp.Preis6Umschalten = Einzelteile[21].Equals("1");
                    KellnerTmp.Preis7Umschalten = Einzelteile[22].Equals("1");
                    KellnerTmp.Preis8Umschalten = Einzelteile[23].Equals("1");
                    KellnerTmp.Preis9Umschalten = Einzelteile[24].Equals("1");
                    KellnerTmp.Preis10Umschalten = Einzelteile[25].Equals("1");
                    KellnerTmp.PreiseUeberschreiben = Einzelteile[26].Equals("1");
                    KellnerTmp.BWArt = int.Parse(Einzelteile[27]);
                    KellnerTmp.BW0 = Einzelteile[28].Equals("1");
                    KellnerTmp.BW1 = Einzelteile[29].Equals("1");
                    KellnerTmp.BW2 = Einzelteile[30].Equals("1");
                    KellnerTmp.BW3 = Einzelteile[31].Equals("1");
                    KellnerTmp.BW4 = Einzelteile[32].Equals("1");
                    KellnerTmp.BW5 = Einzelteile[33].Equals("1");
                    KellnerTmp.BW6 = Einzelteile[34].Equals("1");
                    KellnerTmp.BW7 = Einzelteile[35].Equals("1");
                    KellnerTmp.BW8 = Einzelteile[36].Equals("1");
                    KellnerTmp.BW9 = Einzelteile[37].Equals("1");
                    KellnerTmp.BW10 = Einzelteile[38].Equals("1");
                    KellnerTmp.BW11 = Einzelteile[39].Equals("1");
                    KellnerTmp.BW12 = Einzelteile[40].Equals("1");
                    KellnerTmp.BW13 = Einzelteile[41].Equals("1");
                    KellnerTmp.BW14 = Einzelteile[42].Equals("1");
                    KellnerTmp.BW15 = Einzelteile[43].Equals("1");
                    KellnerTmp.BW16 = Einzelteile[44].Equals("1");
                    KellnerTmp.BW17 = Einzelteile[45].Equals("1");
                    KellnerTmp.BW18 = Einzelteile[46].Equals("1");
                    KellnerTmp.BW19 = Einzelteile[47].Equals("1");
                    KellnerTmp.BW20 = Einzelteile[48].Equals("1");
                    KellnerTmp.KellnerReviere = Einzelteile[49].Equals("1");
                    KellnerTmp.RevMin1 = int.Parse(Einzelteile[50]);
                    KellnerTmp.RevMin2 = int.Parse(Einzelteile[51]);
                    KellnerTmp.RevMin3 = int.Parse(Einzelteile[52]);
                    KellnerTmp.RevMin4 = int.Parse(Einzelteile[53]);
                    KellnerTmp.RevMin5 = int.Parse(Einzelteile[54]);
                    KellnerTmp.RevMin6 = int.Parse(Einzelteile[55]);
                    KellnerTmp.RevMax1 = int.Parse(Einzelteile[56]);
                    KellnerTmp.RevMax2 = int.Parse(Einzelteile[57]);
                    KellnerTmp.RevMax3 = int.Parse(Einzelteile[58]);
                    KellnerTmp.RevMax4 = int.Parse(Einzelteile[59]);
                    KellnerTmp.RevMax5 = int.Parse(Einzelteile[60]);
                    KellnerTmp.RevMax6 = int.Parse(Einzelteile[61]);
                    // Stammdaten is set to true for every downloaded Kellner and is not taken from
                    // the reply.
                    KellnerTmp.Stammdaten = true;
                    KellnerTmp.StammdatenFunk = Einzelteile[62].Equals("1");
                    KellnerTmp.StammdatenGeraet = Einzelteile[62].Equals("1");
                    KellnerTmp.JalmeBexBeenden = Einzelteile[63].Equals("1");

                    await Datenbank.SetTabelleAsync(KellnerTmp);

                }

                MeinInfoText.InfoTextHeader = "Hauptasten übertragen ...";


                // Main keys use a fixed count: the loop requests indexes 0 to 80, 81 keys in all,
                // and progress runs from 0/80 to 80/80 = 1.0.
                SelbevikDatabase.DelStammTastenHauptAlle();

                AnzahlUebertragen = 80;
                MeinInfoText.InfoText = string.Empty;

                for (int i = 0; i <= AnzahlUebertragen; i++)
                {
                    Volltext = await AnfrageAnServerAsync("V2_HauptTasten", i, string.Empty, true);

                    Einzelteile = Volltext.Split(delimiter);

                    MeinInfoText.Verlauf = (i / AnzahlUebertragen);

                    // Nummer comes from the loop index, not from the reply, so key i is stored as
                    // number i.
                    StammTastenHaupt HauptTasteTmp = new StammTastenHaupt()
                    {
                        Nummer = i,
                        Sichtbar = Einzelteile[0].Equals("1"),
                        Beschriftung = Einzelteile[1] + Environment.NewLine + Einzelteile[2] + Environment.NewLine + Einzelteile[3],
                        TasteBackColor = int.Parse(Einzelteile[4]),
                        TasteForeColor = int.Parse(Einzelteile[5])
                    };

                    await Datenbank.SetTabelleAsync(HauptTasteTmp);
                }

                MeinInfoText.InfoTextHeader = "Tasten übertragen ...";


                // Ordinary keys use the server's count and are numbered from 1, but the stored
                // Nummer comes from field 0 of each record.
                Volltext = await AnfrageAnServerAsync("V2_TastenAnzahl", 0, string.Empty, true);
                AnzahlUebertragen = double.Parse(Volltext);

                SelbevikDatabase.DelStammTastenAlle();

                for (int i = 1; i <= AnzahlUebertragen; i++)
                {
                    Volltext = await AnfrageAnServerAsync("V2_Tasten", i, string.Empty, true);

                    Einzelteile = Volltext.Split(delimiter);

                    MeinInfoText.InfoText = Einzelteile[1];

                    MeinInfoText.Verlauf = (i / AnzahlUebertragen);

                    // Fourteen fields, 0 to 13: number, caption, size, visibility, four font
                    // flags, two colours, article number and type, and the order lock.
                    StammTasten TastenTmp = new StammTasten()
                    {
                        Nummer = int.Parse(Einzelteile[0]),
                        Beschriftung = Einzelteile[1],
                        Breite = int.Parse(Einzelteile[2]),
                        Hoehe = int.Parse(Einzelteile[3]),
                        Sichtbar = Einzelteile[4].Equals("1"),
                        FBold = Einzelteile[5].Equals("1"),
                        FItalic = Einzelteile[6].Equals("1"),
                        FStrike = Einzelteile[7].Equals("1"),
                        FUnderline = Einzelteile[8].Equals("1"),
                        TasteBackColor = int.Parse(Einzelteile[9]),
                        TasteForeColor = int.Parse(Einzelteile[10]),
                        ArtNr = int.Parse(Einzelteile[11]),
                        ArtType = int.Parse(Einzelteile[12]),
                        Bonsperre = Einzelteile[13].Equals("1")
                    };

                    await Datenbank.SetTabelleAsync(TastenTmp);
                }

                MeinInfoText.InfoTextHeader = "Schnelltasten übertragen ...";


                // This value is used only as the progress divisor. The loop below asks for indexes
                // 0 to 21, so progress reaches 21 / 21 = 1.0 at the end.
                AnzahlUebertragen = 21; // immer 21

                // This and later tables are cleared by table name through DeleteAll, whereas the
                // earlier sections used dedicated delete helpers.
                SelbevikDatabase.DeleteAll("StammSchnellTasten");

                // Index 0 is included, so 22 quick keys are requested whatever the server holds.
                for (int i = 0; i <= 21; i++)
                {
                    Volltext = await AnfrageAnServerAsync("V2_SchnellTasten", i, string.Empty, true);

                    Einzelteile = Volltext.Split(delimiter);

                    MeinInfoText.InfoText = Einzelteile[1];

                    MeinInfoText.Verlauf = (i / AnzahlUebertragen);

                    // Same 14-field layout as the ordinary keys above.
                    StammSchnellTasten SchnelltastenTmp = new StammSchnellTasten()
                    {
                        Nummer = int.Parse(Einzelteile[0]),
                        Beschriftung = Einzelteile[1],
                        Breite = int.Parse(Einzelteile[2]),
                        Hoehe = int.Parse(Einzelteile[3]),
                        Sichtbar = Einzelteile[4].Equals("1"),
                        FBold = Einzelteile[5].Equals("1"),
                        FItalic = Einzelteile[6].Equals("1"),
                        FStrike = Einzelteile[7].Equals("1"),
                        FUnderline = Einzelteile[8].Equals("1"),
                        TasteBackColor = int.Parse(Einzelteile[9]),
                        TasteForeColor = int.Parse(Einzelteile[10]),
                        ArtNr = int.Parse(Einzelteile[11]),
                        ArtType = int.Parse(Einzelteile[12]),
                        Bonsperre = Einzelteile[13].Equals("1")
                    };

                    await Datenbank.SetTabelleAsync(SchnelltastenTmp);
                }

                MeinInfoText.InfoTextHeader = "Artikel übertragen ...";


                // Articles follow the count-then-index pattern with 41 fields per record, 0 to 40.
                Volltext = await AnfrageAnServerAsync("V2_ArtAnzahl", 0, string.Empty, true);
                AnzahlUebertragen = double.Parse(Volltext);

                SelbevikDatabase.DeleteAll("StammArtikel");

                for (int i = 1; i <= AnzahlUebertragen; i++)
                {
                    Volltext = await AnfrageAnServerAsync("V2_Artikel", i, string.Empty, true);

                    Einzelteile = Volltext.Split(delimiter);

                    MeinInfoText.InfoText = Einzelteile[1];

                    MeinInfoText.Verlauf = (i / AnzahlUebertragen);

                    StammArtikel ArtikelTmp = new StammArtikel()
                    {
                        Nr = int.Parse(Einzelteile[0]),
                        ArtText = Einzelteile[1],
                        ArtPreis1 = double.Parse(Einzelteile[2]),
                        ArtPreis2 = double.Parse(Einzelteile[3]),
                        ArtPreis3 = double.Parse(Einzelteile[4]),
                        ArtPreis4 = double.Parse(Einzelteile[5]),
                        ArtPreis5 = double.Parse(Einzelteile[6]),
                        ArtPreis6 = double.Parse(Einzelteile[7]),
                        ArtPreis7 = double.Parse(Einzelteile[8]),
                        ArtPreis8 = double.Parse(Einzelteile[9]),
                        ArtPreis9 = double.Parse(Einzelteile[10]),
                        ArtPreis10 = double.Parse(Einzelteile[11]),
                        ArtWG = int.Parse(Einzelteile[12]),
                        ArtDrucker1 = int.Parse(Einzelteile[13]),
                        ArtDrucker2 = int.Parse(Einzelteile[14]),
                        FreiPreis = Einzelteile[15].Equals("1"),
                        FreiText = Einzelteile[16].Equals("1"),
                        ServierReihenfolge = int.Parse(Einzelteile[17]),
                        ZubereitungsArten = Einzelteile[18].Equals("1"),
                        Zub0 = Einzelteile[19],
                        Zub1 = Einzelteile[20],
                        Zub2 = Einzelteile[21],
                        Zub3 = Einzelteile[22],
                        Zub4 = Einzelteile[23],
                        Zub5 = Einzelteile[24],
                        Zub6 = Einzelteile[25],
                        Zub7 = Einzelteile[26],
                        Zub8 = Einzelteile[27],
                        Zub9 = Einzelteile[28],
                        SortierGruppe = int.Parse(Einzelteile[29]),
                        BeilagenGruppe = int.Parse(Einzelteile[30]),
                        Kredit = Einzelteile[31].Equals("1"),
                        SchankArt = Einzelteile[32].Equals("1"),
                        Lager = Einzelteile[33].Equals("1"),
                        DurchlaufendeNummer = Einzelteile[34].Equals("1"),
                        Scanner1 = Einzelteile[35],
                        Scanner2 = Einzelteile[36],
                        BonierSperre = Einzelteile[37].Equals("1"),
                        GewichtsEingabe = Einzelteile[38].Equals("1"),
                        BeilagenLimit = int.Parse(Einzelteile[39]),
                        BeilagenMinimum = int.Parse(Einzelteile[40])
                    };

                    await Datenbank.SetTabelleAsync(ArtikelTmp);
                }

                MeinInfoText.InfoTextHeader = "VorabArtikel übertragen ...";

                Volltext = await AnfrageAnServerAsync("V2_VorabArtikelAnzahl", 0, string.Empty, true);
                AnzahlUebertragen = double.Parse(Volltext);

                // Vorab articles carry 11 fields: number, text, a text-position flag and eight
                // factors and offsets, each parsed as double.
                SelbevikDatabase.DeleteAll("StammVorabArt");

                for (int i = 1; i <= AnzahlUebertragen; i++)
                {
                    Volltext = await AnfrageAnServerAsync("V2_VorabArtikel", i, string.Empty, true);

                    Einzelteile = Volltext.Split(delimiter);

                    MeinInfoText.InfoText = Einzelteile[1];

                    MeinInfoText.Verlauf = (i / AnzahlUebertragen);

                    StammVorabArt VorabartikelTmp = new StammVorabArt()
                    {
                        ArtNr = int.Parse(Einzelteile[0]),
                        Text = Einzelteile[1],
                        TxtHinten = Einzelteile[2].Equals("1"),
                        Mal = double.Parse(Einzelteile[3]),
                        Dividiert = double.Parse(Einzelteile[4]),
                        Plus = double.Parse(Einzelteile[5]),
                        Minus = double.Parse(Einzelteile[6]),
                        LagerMal = double.Parse(Einzelteile[7]),
                        LagerDividiert = double.Parse(Einzelteile[8]),
                        LagerPlus = double.Parse(Einzelteile[9]),
                        LagerMinus = double.Parse(Einzelteile[10])
                    };

                    await Datenbank.SetTabelleAsync(VorabartikelTmp);
                }

                MeinInfoText.InfoTextHeader = "BonInfoArtikel übertragen ...";


                Volltext = await AnfrageAnServerAsync("V2_BonInfoAnzahl", 0, string.Empty, true);
                AnzahlUebertragen = double.Parse(Volltext);

                // Each BonInfo record has three fields: number, label and a flag for entering a
                // number.
                SelbevikDatabase.DeleteAll("StammBonInfoArt");

                for (int i = 1; i <= AnzahlUebertragen; i++)
                {
                    Volltext = await AnfrageAnServerAsync("V2_BonInfoArtikel", i, string.Empty, true);

                    Einzelteile = Volltext.Split(delimiter);

                    MeinInfoText.InfoText = Einzelteile[1];

                    MeinInfoText.Verlauf = (i / AnzahlUebertragen);

                    StammBonInfoArt BonInfoArtikelTmp = new StammBonInfoArt()
                    {
                        Nr = int.Parse(Einzelteile[0]),
                        Bezeichnung = Einzelteile[1],
                        ZahlEingeben = Einzelteile[2].Equals("1")

                    };

                    await Datenbank.SetTabelleAsync(BonInfoArtikelTmp);
                }


                MeinInfoText.InfoTextHeader = "Beilagengruppen übertragen ...";


                Volltext = await AnfrageAnServerAsync("V2_BeilGruppenAnzahl", 0, string.Empty, true);
                AnzahlUebertragen = double.Parse(Volltext);

                // Side-dish groups carry three fields: number, label and a flag for the sum not
                // going below zero.
                SelbevikDatabase.DeleteAll("StammBeilagenGruppe");

                for (int i = 1; i <= AnzahlUebertragen; i++)
                {
                    Volltext = await AnfrageAnServerAsync("V2_BeilGruppen", i, string.Empty, true);

                    Einzelteile = Volltext.Split(delimiter);

                    MeinInfoText.InfoText = Einzelteile[1];

                    MeinInfoText.Verlauf = (i / AnzahlUebertragen);

                    StammBeilagenGruppe BeilagenGruppenTmp = new StammBeilagenGruppe()
                    {
                        Nr = int.Parse(Einzelteile[0]),
                        Bezeichnung = Einzelteile[1],
                        SummeNichKleinerNull = Einzelteile[2].Equals("1")

                    };

                    await Datenbank.SetTabelleAsync(BeilagenGruppenTmp);
                }

                MeinInfoText.InfoTextHeader = "Beilagen übertragen ...";


                Volltext = await AnfrageAnServerAsync("V2_BeilagenAnzahl", 0, string.Empty, true);
                AnzahlUebertragen = double.Parse(Volltext);

                // Side dishes carry the group number first and their own number second, so the
                // name is in field 2, which is also the progress text.
                SelbevikDatabase.DeleteAll("StammBeilagen");

                for (int i = 1; i <= AnzahlUebertragen; i++)
                {
                    Volltext = await AnfrageAnServerAsync("V2_Beilagen", i, string.Empty, true);

                    Einzelteile = Volltext.Split(delimiter);

                    MeinInfoText.InfoText = Einzelteile[2];

                    MeinInfoText.Verlauf = (i / AnzahlUebertragen);

                    StammBeilagen BeilagenTmp = new StammBeilagen()
                    {
                        NrGruppe = int.Parse(Einzelteile[0]),
                        Nr = int.Parse(Einzelteile[1]),
                        Bezeichnung = Einzelteile[2],
                        PlusPreis = double.Parse(Einzelteile[3]),
                        MinusPreis = double.Parse(Einzelteile[4])
                    };

                    await Datenbank.SetTabelleAsync(BeilagenTmp);
                }



                MeinInfoText.InfoTextHeader = "Sortiergruppen übertragen ...";


                Volltext = await AnfrageAnServerAsync("V2_SortiergruppenAnzahl", 0, string.Empty, true);
                AnzahlUebertragen = double.Parse(Volltext);

                SelbevikDatabase.DeleteAll("StammSortierGruppe");

                // A default entry with number -1 is stored before the server's records, so it
                // exists even when the server reports zero sort groups.
                StammSortierGruppe StandardSortierung = new StammSortierGruppe()
                {
                    Nr = -1,
                    Sortierung = -1,
                    Bezeichnung = "standard Sortierung"
                };

                await Datenbank.SetTabelleAsync(StandardSortierung);

                for (int i = 1; i <= AnzahlUebertragen; i++)
                {
                    Volltext = await AnfrageAnServerAsync("V2_Sortiergruppe", i, string.Empty, true);

                    Einzelteile = Volltext.Split(delimiter);

                    // The label is in field 2; fields 0 and 1 are the group number and its sort
                    // position.
                    MeinInfoText.InfoText = Einzelteile[2];

                    MeinInfoText.Verlauf = (i / AnzahlUebertragen);

                    StammSortierGruppe SortierungTmp = new StammSortierGruppe()
                    {
                        Nr = int.Parse(Einzelteile[0]),
                        Sortierung = int.Parse(Einzelteile[1]),
                        Bezeichnung = Einzelteile[2]
                    };

                    await Datenbank.SetTabelleAsync(SortierungTmp);
                }

                MeinInfoText.InfoTextHeader = "Gäste übertragen ...";


                Volltext = await AnfrageAnServerAsync("V2_GastAnzahl", 0, string.Empty, true);
                AnzahlUebertragen = double.Parse(Volltext);

                // Guests carry three mandatory fields and an optional fourth one.
                SelbevikDatabase.DeleteAll("StammGaeste");

                for (int i = 1; i <= AnzahlUebertragen; i++)
                {
                    Volltext = await AnfrageAnServerAsync("V2_Gast", i, string.Empty, true);

                    Einzelteile = Volltext.Split(delimiter);

                    MeinInfoText.InfoText = Einzelteile[1];

                    MeinInfoText.Verlauf = (i / AnzahlUebertragen);

                    StammGaeste GaesteTmp = new StammGaeste()
                    {
                        Nr = int.Parse(Einzelteile[0]),
                        Name = Einzelteile[1],
                        Preisebene = int.Parse(Einzelteile[2])
                    };

                    // The card number is read only when the record has more than three fields; for
                    // "7;Meier;2" it keeps its default value.
                    if (Einzelteile.Length > 3)
                    {
                        GaesteTmp.KundenKarteNummer = double.Parse(Einzelteile[3]); //CardNo
                    }

                    await Datenbank.SetTabelleAsync(GaesteTmp);
                }

                MeinInfoText.InfoTextHeader = "Zimmer übertragen ...";


                Volltext = await AnfrageAnServerAsync("V2_ZimmerAnzahl", 0, string.Empty, true);
                AnzahlUebertragen = double.Parse(Volltext);

                // Room numbers are parsed as double, unlike most other numbers here, which are
                // int.
                SelbevikDatabase.DeleteAll("StammZimmer");

                for (int i = 1; i <= AnzahlUebertragen; i++)
                {
                    Volltext = await AnfrageAnServerAsync("V2_Zimmer", i, string.Empty, true);

                    Einzelteile = Volltext.Split(delimiter);

                    MeinInfoText.InfoText = Einzelteile[1];

                    MeinInfoText.Verlauf = (i / AnzahlUebertragen);

                    StammZimmer ZimmerTmp = new StammZimmer()
                    {
                        Nr = double.Parse(Einzelteile[0]),
                        Bezeichnung = Einzelteile[1]
                    };

                    await Datenbank.SetTabelleAsync(ZimmerTmp);
                }

                MeinInfoText.InfoTextHeader = "Tische übertragen ...";


                Volltext = await AnfrageAnServerAsync("V2_TischeAnzahl", 0, string.Empty, true);
                AnzahlUebertragen = double.Parse(Volltext);

                // Uses the same commands as TischeUebertragen, but with the waiting page and
                // progress reporting.
                SelbevikDatabase.DeleteAll("StammTische");

                for (int i = 1; i <= AnzahlUebertragen; i++)
                {
                    Volltext = await AnfrageAnServerAsync("V2_StammTische", i, string.Empty, true);

                    Einzelteile = Volltext.Split(delimiter);

                    MeinInfoText.InfoText = Einzelteile[1];

                    MeinInfoText.Verlauf = (i / AnzahlUebertragen);

                    StammTische TischeTmp = new StammTische()
                    {
                        Nr = int.Parse(Einzelteile[0]),
                        Bezeichnung = Einzelteile[1]
                    };

                    await Datenbank.SetTabelleAsync(TischeTmp);
                }

                MeinInfoText.InfoTextHeader = "Rechnungsdrucker übertragen ...";


                Volltext = await AnfrageAnServerAsync("V2_RechnungdruckerAnzahl", 0, string.Empty, true);
                AnzahlUebertragen = double.Parse(Volltext);

                // As with the Kellner section, zero invoice printers aborts the download and wipes
                // the local tables.
                if (AnzahlUebertragen == 0)
                {
                    throw new Exception("Bitte zuerst in den Stammdaten der Kasse Rechnungsdrucker für Funk markieren!");
                }

                SelbevikDatabase.DeleteAll("StammRechnungsDrucker");

                for (int i = 1; i <= AnzahlUebertragen; i++)
                {
                    Volltext = await AnfrageAnServerAsync("V2_Rechnungdrucker", i, string.Empty, true);

                    Einzelteile = Volltext.Split(delimiter);

                    MeinInfoText.InfoText = Einzelteile[1];

                    MeinInfoText.Verlauf = (i / AnzahlUebertragen);

                    StammRechnungsDrucker RechnungsdruckerTmp = new StammRechnungsDrucker()
                    {
                        Nr = int.Parse(Einzelteile[0]),
                        Bezeichnung = Einzelteile[1]
                    };

                    await Datenbank.SetTabelleAsync(RechnungsdruckerTmp);
                }

                MeinInfoText.InfoTextHeader = "Bewegungsarten übertragen ...";


                // Movement types use 20 fixed slots; Nr is the slot index and only field 0, the
                // label, is stored.
                SelbevikDatabase.DeleteAll("StammBewegungsarten");

                for (int i = 1; i <= 20; i++)
                {
                    Volltext = await AnfrageAnServerAsync("V2_Bewegungsarten", i, string.Empty, true);

                    Einzelteile = Volltext.Split(delimiter);

                    // An empty label is shown as "-" in the progress text but stored as empty.
                    MeinInfoText.InfoText = Einzelteile[0] == string.Empty ? "-" : Einzelteile[0];

                    MeinInfoText.Verlauf = (i / 20d);

                    StammBewegungsarten BewegungTmp = new StammBewegungsarten()
                    {
                        Nr = i,
                        Bezeichnung = Einzelteile[0]
                    };

                    await Datenbank.SetTabelleAsync(BewegungTmp);
                }

                MeinInfoText.InfoTextHeader = "Unbare Bezahlungen übertragen ...";


                SelbevikDatabase.DeleteAll("StammUnbar");

                // There are 10 payment slots, so progress divides by 10 and ends at 1.0.
                for (int i = 1; i <= 10; i++)
                {
                    // The payment slots are requested without asking the server for a count first.
                    Volltext = await AnfrageAnServerAsync("V2_StammUnbar", i, string.Empty, true);

                    Einzelteile = Volltext.Split(delimiter);

                    MeinInfoText.InfoText = Einzelteile[1];

                    MeinInfoText.Verlauf = (i / 10d);

                    StammUnbar UnbarTmp = new StammUnbar()
                    {
                        Nr = int.Parse(Einzelteile[0]),
                        Bezeichnung = Einzelteile[1],
                        Karte = int.Parse(Einzelteile[2]),
                        ZahlungAufZiel = Einzelteile[2].Equals("1")
                    };

                    await Datenbank.SetTabelleAsync(UnbarTmp);
                }

                MeinInfoText.InfoTextHeader = "Tischplan Raum übertragen ...";


                Volltext = await AnfrageAnServerAsync("V2_TischPlanRaumAnzahl", 0, string.Empty, true);
                AnzahlUebertragen = double.Parse(Volltext);

                SelbevikDatabase.DeleteAll("StammTischPlanRaum");

                // A "no table plan" entry with number -1 is stored before the rooms, so it exists
                // even when the server reports no rooms.
                StammTischPlanRaum KeinRaumTmp = new StammTischPlanRaum()
                {
                    Nr = -1,
                    Name = "keinen Tischplan verwenden"
                };

                await Datenbank.SetTabelleAsync(KeinRaumTmp);

                for (int i = 1; i <= AnzahlUebertragen; i++)
                {
                    Volltext = await AnfrageAnServerAsync("V2_TischPlanRaum", i, string.Empty, true);

                    Einzelteile = Volltext.Split(delimiter);

                    MeinInfoText.InfoText = Einzelteile[1];

                    MeinInfoText.Verlauf = (i / AnzahlUebertragen);

                    StammTischPlanRaum RaumTmp = new StammTischPlanRaum()
                    {
                        Nr = int.Parse(Einzelteile[0]),
                        Name = Einzelteile[1]
                    };

                    await Datenbank.SetTabelleAsync(RaumTmp);
                }

                MeinInfoText.InfoTextHeader = "Tischplan übertragen ...";


                Volltext = await AnfrageAnServerAsync("V2_TischPlanAnzahl", 0, string.Empty, true);
                AnzahlUebertragen = double.Parse(Volltext);

                SelbevikDatabase.DeleteAll("StammTischPlan");

                for (int i = 1; i <= AnzahlUebertragen; i++)
                {
                    Volltext = await AnfrageAnServerAsync("V2_TischPlan", i, string.Empty, true);

                    Einzelteile = Volltext.Split(delimiter);

                    // Field 8, the caption, is shown as progress; a record carries ten fields,
                    // ending with the shape number.
                    MeinInfoText.InfoText = Einzelteile[8];

                    MeinInfoText.Verlauf = (i / AnzahlUebertragen);

                    StammTischPlan PlanTmp = new StammTischPlan()
                    {
                        RaumNr = int.Parse(Einzelteile[0]),
                        Left = int.Parse(Einzelteile[1]),
                        Top = int.Parse(Einzelteile[2]),
                        Height = int.Parse(Einzelteile[3]),
                        Width = int.Parse(Einzelteile[4]),
                        Type = int.Parse(Einzelteile[5]),
                        Farbe = int.Parse(Einzelteile[6]),
                        TischNr = double.Parse(Einzelteile[7]),
                        Beschriftung = Einzelteile[8],
                        Shape = int.Parse(Einzelteile[9])
                    };

                    await Datenbank.SetTabelleAsync(PlanTmp);
                }

                MeinInfoText.InfoTextHeader = "Hauttasten immer offen übertragen ...";

                // The table is cleared first; the index-0 probe below decides whether anything is
                // downloaded.
                SelbevikDatabase.DeleteAll("StammHauptTastenImmerOffen");

                Volltext = await AnfrageAnServerAsync("V2_HaupTastenImmerOffen", 0, string.Empty, true);
                // A NAK reply to the probe leaves this table empty and the download continues.
                // Otherwise slots 0 to 9 are requested, so slot 0 is asked for twice.
                if (!Volltext.Contains(NAK.ToString()))
                {
                    for (int i = 0; i <= 9; i++)
                    {
                        Volltext = await AnfrageAnServerAsync("V2_HaupTastenImmerOffen", i, string.Empty, true);

                        StammHauptTastenImmerOffen HauptTastenImmerOffen = new StammHauptTastenImmerOffen()
                        {
                            TasteNummer = i,
                            HauptTasteNummer = int.Parse(Volltext)
                        };

                        await Datenbank.SetTabelleAsync(HauptTastenImmerOffen);
                    }

                }

                MeinInfoText.InfoTextHeader = "Stammdaten übertragen ...";
                // The last step merges three flags from one record into the device's own record;
                // its other fields are kept.
                Volltext = await AnfrageAnServerAsync("V2_Stammdaten", 0, string.Empty, true);

                Einzelteile = Volltext.Split(delimiter);

                StammDatenDevice TmpStammdatenDevice = SelbevikDatabase.GetStammDaten();

                TmpStammdatenDevice.RevierZwag = Einzelteile[0].Equals("1");
                TmpStammdatenDevice.TischZwang = Einzelteile[1].Equals("1");
                TmpStammdatenDevice.TischVonAnderenKellnerBelegtFragen = Einzelteile[2].Equals("1");

                SelbevikDatabase.SetStammDaten(TmpStammdatenDevice);
            }
            catch (Exception ex)
            {
                // Reached by any error, including "abgebrochen" from a cancelled waiting page. All
                // tables filled above are emptied and only the logout placeholder is left, here
                // with StammdatenFunk true. The device record from the last step is not reset.
                SelbevikDatabase.DeleteAll("StammKellner");
                StammKellner AbmeldeKellner = new StammKellner();
                AbmeldeKellner.AnzeigeName = "";
                AbmeldeKellner.Name = "abmelden ...";
                AbmeldeKellner.Nummer = -1;
                AbmeldeKellner.Stammdaten = true;
                AbmeldeKellner.StammdatenFunk = true;
                AbmeldeKellner.StammdatenGeraet = false;
                AbmeldeKellner.Bonieren = false;
                AbmeldeKellner.JalmeBexBeenden = false;

                SelbevikDatabase.SetStammKellner(AbmeldeKellner);

                SelbevikDatabase.DeleteAll("StammTastenHaupt");
                SelbevikDatabase.DeleteAll("StammTasten");
                SelbevikDatabase.DeleteAll("StammSchnellTasten");
                SelbevikDatabase.DeleteAll("StammArtikel");
                SelbevikDatabase.DeleteAll("StammGaeste");
                SelbevikDatabase.DeleteAll("StammZimmer");
                SelbevikDatabase.DeleteAll("StammTische");
                SelbevikDatabase.DeleteAll("StammVorabArt");
                SelbevikDatabase.DeleteAll("StammBonInfoArt");
                SelbevikDatabase.DeleteAll("StammBeilagenGruppe");
                SelbevikDatabase.DeleteAll("StammBeilagen");
                SelbevikDatabase.DeleteAll("StammSortierGruppe");
                SelbevikDatabase.DeleteAll("StammRechnungsDrucker");
                SelbevikDatabase.DeleteAll("StammBewegungsarten");
                SelbevikDatabase.DeleteAll("StammUnbar");
                SelbevikDatabase.DeleteAll("StammTischPlanRaum");
                SelbevikDatabase.DeleteAll("StammTischPlan");
                SelbevikDatabase.DeleteAll("StammHauptTastenImmerOffen");

                // Only the message is passed on to the caller.
                throw new Exception(ex.Message);
            }
        }


        /// <summary>
        /// Refreshes only the tables table, making single attempts with no waiting page and no
        /// progress reporting. Any error gives false instead of an exception. The table is deleted
        /// after the count arrives, so a failure while fetching records leaves it partly filled.
        /// </summary>
        public async Task<bool> TischeUebertragen()
        {
            try
            {
                string Volltext;
                string[] Einzelteile;
                double AnzahlUebertragen;

                SelbevikDatabase Datenbank = new SelbevikDatabase();

                Volltext = await AnfrageAnServerAsync("V2_TischeAnzahl");
                AnzahlUebertragen = double.Parse(Volltext);

                SelbevikDatabase.DeleteAll("StammTische");

                for (int i = 1; i <= AnzahlUebertragen; i++)
                {
                    Volltext = await AnfrageAnServerAsync("V2_StammTische", i);

                    Einzelteile = Volltext.Split(delimiter);

                    StammTische TischeTmp = new StammTische()
                    {
                        Nr = int.Parse(Einzelteile[0]),
                        Bezeichnung = Einzelteile[1]
                    };

                    await Datenbank.SetTabelleAsync(TischeTmp);
                }
            }
            catch (Exception)
            {
                return (false);
            }
            return (true);
        }
        /// <summary>
        /// Same pattern as TischeUebertragen for rooms, with room numbers parsed as double.
        /// </summary>
        public async Task<bool> ZimmerUebertragen()
        {
            try
            {
                string Volltext;
                string[] Einzelteile;
                double AnzahlUebertragen;

                SelbevikDatabase Datenbank = new SelbevikDatabase();

                Volltext = await AnfrageAnServerAsync("V2_ZimmerAnzahl");
                AnzahlUebertragen = double.Parse(Volltext);

                SelbevikDatabase.DeleteAll("StammZimmer");

                for (int i = 1; i <= AnzahlUebertragen; i++)
                {
                    Volltext = await AnfrageAnServerAsync("V2_Zimmer", i);

                    Einzelteile = Volltext.Split(delimiter);

                    StammZimmer ZimmerTmp = new StammZimmer()
                    {
                        Nr = double.Parse(Einzelteile[0]),
                        Bezeichnung = Einzelteile[1]
                    };

                    await Datenbank.SetTabelleAsync(ZimmerTmp);
                }
            }
            catch (Exception)
            {
                return (false);
            }
            return (true);
        }
        /// <summary>
        /// Same pattern for guests, including the optional card number in field 3.
        /// </summary>
        public async Task<bool> GaesteUebertragen()
        {
            try
            {
                string Volltext;
                string[] Einzelteile;
                double AnzahlUebertragen;

                SelbevikDatabase Datenbank = new SelbevikDatabase();

                Volltext = await AnfrageAnServerAsync("V2_GastAnzahl");
                AnzahlUebertragen = double.Parse(Volltext);

                SelbevikDatabase.DeleteAll("StammGaeste");

                for (int i = 1; i <= AnzahlUebertragen; i++)
                {
                    Volltext = await AnfrageAnServerAsync("V2_Gast", i);

                    Einzelteile = Volltext.Split(delimiter);

                    StammGaeste GaesteTmp = new StammGaeste()
                    {
                        Nr = int.Parse(Einzelteile[0]),
                        Name = Einzelteile[1],
                        Preisebene = int.Parse(Einzelteile[2])
                    };

                    if (Einzelteile.Length > 3)
                    {
                        GaesteTmp.KundenKarteNummer = double.Parse(Einzelteile[3]); //CardNo
                    }

                    await Datenbank.SetTabelleAsync(GaesteTmp);
                }
            }
            catch (Exception)
            {
                return (false);
            }
            return (true);
        }

        /// <summary>
        /// Rebuilds the static list of open tables from the server: bediener, table number, Wo,
        /// label and amount per record. The list is cleared before the records are fetched, so an
        /// error leaves it partly filled, and the error is rethrown with only its message.
        /// </summary>
        public async Task<bool> TischeOffenLesen()
        {
            string Antwort = string.Empty;
            try
            {
                Antwort = await AnfrageAnServerAsync("V2_TischOffenAnzahl");

                int maxTische = int.Parse(Antwort);
                VM_BonierenOffen.TischOffenAlle.Clear();
                string[] Einzelteile;
                for (int i = 1; i <= maxTische; i++)
                {
                    Antwort = await AnfrageAnServerAsync("V2_TischOffen", i);

                    Einzelteile = Antwort.Split(delimiter);

                    TischOffen tisch = new TischOffen();
                    tisch.Bediener = int.Parse(Einzelteile[0]);
                    tisch.Nummer = double.Parse(Einzelteile[1]);
                    tisch.Wo = int.Parse(Einzelteile[2]);
                    tisch.Bezeichnung = Einzelteile[3];
                    tisch.Betrag = double.Parse(Einzelteile[4]);

                    VM_BonierenOffen.TischOffenAlle.Add(tisch);
                }

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return (true);
        }
        /// <summary>
        /// Refreshes the static list of blocked article numbers. A NAK reply clears it. Otherwise
        /// all numbers are first collected in a local list, and the shared list is replaced only
        /// after every request succeeded, so a failure part-way keeps the previous list and returns
        /// false.
        /// </summary>
        public async Task<bool> GestperrteArtikelUebertragen()
        {
            try
            {
                string Antwort = string.Empty;
                double AnzahlGesperrteArtikel;
                Antwort = await AnfrageAnServerAsync("V2_GespArtikelAnzahl");
                if (!Antwort.Contains(NAK.ToString()))
                {
                    AnzahlGesperrteArtikel = double.Parse(Antwort);
                    List<int> GesperrteArtikelUebertragen = new List<int>();
                    string[] Einzelteile = null;
                    GesperrteArtikelUebertragen.Clear();
                    for (int i = 1; i <= AnzahlGesperrteArtikel; i++)
                    {
                        Antwort = await AnfrageAnServerAsync("V2_Art_gesperrt", i);
                        Einzelteile = Antwort.Split(delimiter);
                        GesperrteArtikelUebertragen.Add(int.Parse(Einzelteile[0]));
                    }

                    Definitionen.GesperrteArtikel.Clear();
                    foreach (int Nummer in GesperrteArtikelUebertragen)
                    {
                        Definitionen.GesperrteArtikel.Add(Nummer);
                    }
                }
                else
                {
                    Definitionen.GesperrteArtikel.Clear();
                }
            }
            catch (Exception)
            {
                return (false);
            }
            return (true);
        }

        /*Befehle*/

        public async Task<bool> BoniereArtikelUebertragen(StammArtikel ArtikelZuBonieren)
        {
            // Sends one article order with V2_BonierArtikel, using a waiting page. The argument
            // has 27 semicolon-terminated fields, starting with the device serial number and the
            // article data. Two fixed values are included: "False" in field 6 and "0" for the
            // room. Doubles are formatted with the current culture and bools as "True" or "False".
            // The method returns true on ACK and throws with the server's text otherwise.
            bool FehlerMeldungDurchKasse = false;
            try
            {
                string SN = SelbevikDatabase.GetSN_Geraet();

                string AnfrageKommando = string.Empty;
                AnfrageKommando = AnfrageKommando + SN + ";";
                AnfrageKommando = AnfrageKommando + ArtikelZuBonieren.Nr.ToString() + ";";            //Artikelnummer
                AnfrageKommando = AnfrageKommando + ArtikelZuBonieren.ArtText + ";";
                AnfrageKommando = AnfrageKommando + ArtikelZuBonieren.ZubereitungsText + ";";
                AnfrageKommando = AnfrageKommando + ArtikelZuBonieren.PreisBonieren.ToString() + ";"; //Preis bonieren
                AnfrageKommando = AnfrageKommando + "False;";            //Foceprice
                AnfrageKommando = AnfrageKommando + ArtikelZuBonieren.ArtWG.ToString() + ";"; //Warengruppe des Artikels
                AnfrageKommando = AnfrageKommando + ArtikelZuBonieren.ArtDrucker1.ToString() + ";"; //Drucker für den Artikel
                AnfrageKommando = AnfrageKommando + ArtikelZuBonieren.ArtDrucker2.ToString() + ";"; //Drucker für den Artikel
                AnfrageKommando = AnfrageKommando + ArtikelZuBonieren.PreisEbene.ToString() + ";";    //Preisebenennummer
                AnfrageKommando = AnfrageKommando + ArtikelZuBonieren.Bediener.ToString() + ";";  //Bediener
                AnfrageKommando = AnfrageKommando + ArtikelZuBonieren.Tisch.ToString() + ";";     //Tischnummer
                AnfrageKommando = AnfrageKommando + "0;"; //Zimmernummer
                AnfrageKommando = AnfrageKommando + ArtikelZuBonieren.Wo.ToString() + ";";        //Wo
                AnfrageKommando = AnfrageKommando + ArtikelZuBonieren.Menge.ToString() + ";";        //Menge

                AnfrageKommando = AnfrageKommando + ArtikelZuBonieren.Bewegungsart.ToString() + ";";//Bewegungsart);
                AnfrageKommando = AnfrageKommando + ArtikelZuBonieren.Lager.ToString() + ";";        //lager posgroup;
                AnfrageKommando = AnfrageKommando + ArtikelZuBonieren.LagerMal.ToString() + ";";        //lager mal
                AnfrageKommando = AnfrageKommando + ArtikelZuBonieren.LagerDiv.ToString() + ";";        //lager dividiert
                AnfrageKommando = AnfrageKommando + ArtikelZuBonieren.LagerPlus.ToString() + ";";        //lager plus
                AnfrageKommando = AnfrageKommando + ArtikelZuBonieren.LagerMinus.ToString() + ";";        //lager minus
                AnfrageKommando = AnfrageKommando + ArtikelZuBonieren.BeilagenNummer.ToString() + ";";        //BeilagenNummer
                AnfrageKommando = AnfrageKommando + ArtikelZuBonieren.DurchlaufendeNummer.ToString() + ";";        //DurchlaufendeNummer
                AnfrageKommando = AnfrageKommando + ArtikelZuBonieren.BonInfoArt.ToString() + ";";        //BonInfoArt
                AnfrageKommando = AnfrageKommando + ArtikelZuBonieren.SortierGruppe.ToString() + ";";        //Sortiergruppe
                AnfrageKommando = AnfrageKommando + ArtikelZuBonieren.Kredit.ToString() + ";";        //Kredit
                AnfrageKommando = AnfrageKommando + ArtikelZuBonieren.SchankArt.ToString() + ";";        //Schankart

                string Antwort = await AnfrageAnServerAsync("V2_BonierArtikel", 0, AnfrageKommando, true);
                if (Antwort.Contains(ACK.ToString()) == true)
                {
                    //vorher auf ACK prüfung zusätzlich können Rückmeldungen übermittelt werden!
                    return (true);
                }
                else
                {
                    FehlerMeldungDurchKasse = true;
                    // The NAK character is removed and each "|" becomes a line break, so a refusal
                    // reading NAK plus "Tisch belegt|Bitte warten" turns into a two-line message.
                    Antwort = Antwort.Replace(NAK.ToString(), String.Empty);
                    Antwort = Antwort.Replace("|", "\n");
                    throw new Exception(Antwort);
                }
            }
            catch (Exception)
            {
                // A bare throw rethrows with the original stack trace, so the caller sees the
                // server's message or the cancel exception unchanged.
                throw;
            }
        }
        /// <summary>
        /// Sends one side dish with four fields: serial, number on the receipt, label and price
        /// change. A missing ACK and any exception, including a cancel, both give false, so callers
        /// get no error text.
        /// </summary>
        public async Task<bool> BoniereBeilagenUebertragen(StammBeilagen BeilagenZuBonieren)
        {
            try
            {
                string SN = SelbevikDatabase.GetSN_Geraet();
                string AnfrageKommando = string.Empty;
                AnfrageKommando = AnfrageKommando + SN + ";";
                AnfrageKommando = AnfrageKommando + BeilagenZuBonieren.BeilagenNummerAufBon.ToString() + ";";            //Artikelnummer
                AnfrageKommando = AnfrageKommando + BeilagenZuBonieren.Bezeichnung + ";";
                AnfrageKommando = AnfrageKommando + BeilagenZuBonieren.PreisAenderung.ToString() + ";"; //Preis bonieren

                string Antwort = await AnfrageAnServerAsync("V2_BonierBeilagen", 0, AnfrageKommando, true);
                if (Antwort.Contains(ACK.ToString()) == true)
                {
                    //vorher auf ACK prüfung zusätzlich können Rückmeldungen übermittelt werden!
                    return (true);
                }
                else
                {
                    return (false);
                }
            }
            catch (Exception)
            {
                return (false);
            }
        }

        /// <summary>
        /// Sends only the serial number with V2_BoniereArtikel2 and reports whether the reply
        /// contains ACK; errors and cancels give false.
        /// </summary>
        public async Task<bool> BoniereBefehl()
        {
            try
            {
                string SN = SelbevikDatabase.GetSN_Geraet();
                string Antwort = await AnfrageAnServerAsync("V2_BoniereArtikel2", 0, SN, true);
                if (Antwort.Contains(ACK.ToString()) == true)
                {
                    return (true);
                }
                else
                {
                    return (false);
                }
            }
            catch (Exception)
            {
                return (false);
            }
        }
        /// <summary>
        /// Sends the same request as BoniereBefehl, V2_BoniereArtikel2 with the serial number, and
        /// maps the reply the same way.
        /// </summary>
        public async Task<bool> BoniereBeilagenBefehl()
        {
            try
            {
                string SN = SelbevikDatabase.GetSN_Geraet();
                string Antwort = await AnfrageAnServerAsync("V2_BoniereArtikel2", 0, SN, true);
                if (Antwort.Contains(ACK.ToString()) == true)
                {
                    return (true);
                }
                else
                {
                    return (false);
                }
            }
            catch (Exception)
            {
                return (false);
            }
        }

        /// <summary>
        /// Fetches the items booked on a table. The first reply must contain ACK and carry the
        /// count after its first character, for example ACK followed by "5\r\n" gives 5. The items
        /// are then requested 1..N with the serial number as argument. Any error or refusal returns
        /// an empty list, so callers cannot tell a failure from an empty table.
        /// </summary>
        public async Task<List<DatenTisch>> ArtikelZuTischRaussuchen(double Tisch, int Wo)
        {
            List<DatenTisch> AlleArtikelAufTisch = new List<DatenTisch>();

            try
            {
                double AnzahlUebertragen = 0;
                string SN_Geraet = SelbevikDatabase.GetSN_Geraet();
                string Ergebnis;
                string AnfrageKommando = string.Empty;
                // Table numbers are doubles, so ToString follows the current culture; 12 becomes
                // "12", and 12.5 becomes "12,5" under a German culture.
                AnfrageKommando = AnfrageKommando + Tisch.ToString() + ";";
                AnfrageKommando = AnfrageKommando + Wo.ToString() + ";";
                AnfrageKommando = AnfrageKommando + SN_Geraet + ";";

                Ergebnis = await AnfrageAnServerAsync("V2_ArtikelTisch", 0, AnfrageKommando, true);

                if (Ergebnis.Contains(ACK.ToString()) == true)
                {
                    // Substring(1) assumes the ACK is the first character and that the rest is the
                    // count; the count is parsed leniently and may carry a trailing line break.
                    AnzahlUebertragen = double.Parse(Ergebnis.Substring(1));
                }
                else
                {
                    // On refusal the first character, expected to be NAK, is dropped and the rest
                    // becomes the message; the catch below turns this into an empty list.
                    throw new Exception(Ergebnis.Substring(1));
                }

                for (int i = 1; i <= AnzahlUebertragen; i++)
                {
                    Ergebnis = await AnfrageAnServerAsync("V2_ArtikelTischSenden", i, SN_Geraet, true);

                    string[] Einzelteile = Ergebnis.Split(delimiter);

                    DatenTisch AlleArtikelEinzeln = new DatenTisch()
                    {
                        Nummer = i,
                        SelMenge = 0,
                        Menge = int.Parse(Einzelteile[0]),
                        Preis = double.Parse(Einzelteile[1]),
                        ArtText = Einzelteile[2],
                        ArtWG = int.Parse(Einzelteile[3]),
                        ArtNr = int.Parse(Einzelteile[4]),
                        Datum = DateTime.Parse(Einzelteile[5]),
                        BeilagenNummer = int.Parse(Einzelteile[6])
                    };

                    // A row with quantity -1 and price 0 is a date separator rather than an
                    // article, and the two flags tell the view which kind to show.
                    if ((AlleArtikelEinzeln.Menge == -1) && (AlleArtikelEinzeln.Preis == 0))
                    {
                        AlleArtikelEinzeln.IsDatumAnzeige = true;
                        AlleArtikelEinzeln.IsArtikel = false;
                    }
                    else
                    {
                        AlleArtikelEinzeln.IsDatumAnzeige = false;
                        AlleArtikelEinzeln.IsArtikel = true;
                    }

                    AlleArtikelAufTisch.Add(AlleArtikelEinzeln);
                }
            }
            catch (Exception)
            {
                AlleArtikelAufTisch.Clear();
                return (AlleArtikelAufTisch);
            }
            return (AlleArtikelAufTisch);
        }

        /// <summary>
        /// Sends the current item selection before an invoice or transfer. The server-side
        /// selection is reset first, then one request per row with a non-zero SelMenge sends
        /// "position;quantity;serial;". The first reply without ACK stops the loop and throws with
        /// the server's text.
        /// </summary>
        private async Task<bool> SelMengeUebertragen(List<DatenTisch> ArtikelListe)
        {
            try
            {
                string SN_Geraet = SelbevikDatabase.GetSN_Geraet();
                string Ergebnis;
                string AnfrageKommando = string.Empty;

                // The argument ends in ";", so the line sent reads
                // "V2_Rech_SelMenge_NULL;0;serial;;" plus a newline.
                Ergebnis = await AnfrageAnServerAsync("V2_Rech_SelMenge_NULL", 0, SN_Geraet + ";", true);
                if (Ergebnis.Contains(ACK.ToString()) == false)
                {
                    throw new Exception(Ergebnis.Substring(1));
                }

                // The query is deferred: Count() and the foreach each walk the list again, which
                // is harmless for an in-memory list that is not changed in between.
                var Query =
                from Sel in ArtikelListe
                where (Sel.SelMenge != 0)
                select Sel;

                if (Query.Count() != 0)
                {
                    foreach (var Pos in Query)
                    {
                        AnfrageKommando = string.Empty;
                        AnfrageKommando = AnfrageKommando + Pos.Nummer.ToString() + ";";
                        AnfrageKommando = AnfrageKommando + Pos.SelMenge.ToString() + ";";
                        AnfrageKommando = AnfrageKommando + SN_Geraet + ";";
                        Ergebnis = await AnfrageAnServerAsync("V2_Rech_SelMenge", 0, AnfrageKommando, true);
                        if (Ergebnis.Contains(ACK.ToString()) == false)
                        {
                            throw new Exception(Ergebnis.Substring(1));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw (ex);
            }
            return (true);
        }

        /// <summary>
        /// Writes an invoice for a table. The selected quantities go out first, then 14 fields:
        /// bediener, table, Wo, the interim flag, two fixed "False" values, serial, printer and two
        /// cashless payment lines. The invoice command itself is a single attempt without the
        /// waiting page, and a reply without ACK throws with the server's text.
        /// </summary>
        public async Task<bool> RechnungSchreiben(double Tisch, int Wo, int RechnungsDruckerNr, bool ZwischenRechnung,
            int DetUnbar1, int DetUnbar2, double DetUnbarBetrag1, double DetUnbarBetrag2, string DetUnbarText1, string DetUnbarText2,
            List<DatenTisch> ArtikelZuRechnung)
        {
            try
            {
                string SN_Geraet = SelbevikDatabase.GetSN_Geraet();
                string Ergebnis;
                string AnfrageKommando = string.Empty;
                // Uses the number of the logged-in Kellner; right after a full download that is
                // the placeholder with number -1.
                int Bediener = Global.GlobKellnerAngemeldet.Nummer;

                // Must precede the invoice command, because the server bills the selection sent
                // here; if sending it fails, the exception skips the invoice entirely.
                await SelMengeUebertragen(ArtikelZuRechnung);
                bool EP = false;

                AnfrageKommando = AnfrageKommando + Bediener.ToString() + ";";
                AnfrageKommando = AnfrageKommando + Tisch.ToString() + ";";
                AnfrageKommando = AnfrageKommando + Wo.ToString() + ";";
                AnfrageKommando = AnfrageKommando + ZwischenRechnung.ToString() + ";";
                AnfrageKommando = AnfrageKommando + EP.ToString() + ";";
                AnfrageKommando = AnfrageKommando + SN_Geraet + ";";
                AnfrageKommando = AnfrageKommando + RechnungsDruckerNr.ToString() + ";";
                AnfrageKommando = AnfrageKommando + "False;";
                AnfrageKommando = AnfrageKommando + DetUnbar1.ToString() + ";";//DetUnbar;
                AnfrageKommando = AnfrageKommando + DetUnbar2.ToString() + ";";//DetUnbar2;
                AnfrageKommando = AnfrageKommando + DetUnbarBetrag1.ToString() + ";";
                AnfrageKommando = AnfrageKommando + DetUnbarBetrag2.ToString() + ";";
                AnfrageKommando = AnfrageKommando + DetUnbarText1 + ";";
                AnfrageKommando = AnfrageKommando + DetUnbarText2 + ";";

                // Single attempt, so a missing server gives "Keine Verbindung zum Server." at once
                // instead of showing the waiting page.
                Ergebnis = await AnfrageAnServerAsync("V2_RechnungSchreiben", 0, AnfrageKommando, false);
                if (Ergebnis.Contains(ACK.ToString()) == false)
                {
                    throw new Exception(Ergebnis.Substring(1));
                }

                return (true);
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        /// <summary>
        /// Moves the selected items from one table to another. The selection is sent first, then
        /// bediener, source and target table with Wo, serial and printer go out as one line without
        /// the waiting page. A reply without ACK throws with the server's text.
        /// </summary>
        public async Task<bool> Transfer(double VonTisch,int VonWo,
            double NachTisch,int NachWo,int RechnungsDruckerNr,
            List<DatenTisch> ArtikelTransfer)
        {
            try
            {
                string SN_Geraet = SelbevikDatabase.GetSN_Geraet();
                string Ergebnis;
                string AnfrageKommando = string.Empty;
                int Bediener = Global.GlobKellnerAngemeldet.Nummer;

                await SelMengeUebertragen(ArtikelTransfer);

                AnfrageKommando = AnfrageKommando + Bediener.ToString() + ";";
                AnfrageKommando = AnfrageKommando + VonTisch.ToString() + ";";
                AnfrageKommando = AnfrageKommando + VonWo.ToString() + ";";
                AnfrageKommando = AnfrageKommando + NachTisch.ToString() + ";";
                AnfrageKommando = AnfrageKommando + NachWo.ToString() + ";";
                AnfrageKommando = AnfrageKommando + SN_Geraet + ";";
                // The printer number has no trailing ";", because AnfrageAnServerAsync appends
                // one; the line ends "...;2;" plus a newline for printer 2.
                AnfrageKommando = AnfrageKommando + RechnungsDruckerNr.ToString();

                Ergebnis = await AnfrageAnServerAsync("V2_Transfer", 0, AnfrageKommando, false);
                if (Ergebnis.Contains(ACK.ToString()) == false)
                {
                    throw new Exception(Ergebnis.Substring(1));
                }

                return (true);
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }
    }
}
