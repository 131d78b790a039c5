// Stand-in für die Kasse des Restaurants (Selbevik-Kassenserver): TCP-Server auf 127.0.0.1 nach
// shared/KASSE.md. Stammdaten aus einer eigenen Datei (ein Abschnitt je Kommando, je Zeile ein
// Datensatz wie auf der Leitung), eingetragene Seriennummern in Seriennummern.txt daneben,
// offene Plätze, gehaltene Zeilen und Auswahlmengen im Speicher. Bons und Rechnungen gehen auf
// die Ausgabe (Konsole und Ausgabe).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Kasse
{
    public class KasseServer
    {
        const char ACK = (char)6;
        const char NAK = (char)21;
        static readonly CultureInfo De = CultureInfo.GetCultureInfo("de-DE");

        // Zähl-Kommando -> Abschnitt
        static readonly Dictionary<string, string> Anzahlen = new Dictionary<string, string>
        {
            ["V2_KellnerAnzahl"] = "V2_KellnerNr", ["V2_TastenAnzahl"] = "V2_Tasten", ["V2_ArtAnzahl"] = "V2_Artikel",
            ["V2_VorabArtikelAnzahl"] = "V2_VorabArtikel", ["V2_BonInfoAnzahl"] = "V2_BonInfoArtikel",
            ["V2_BeilGruppenAnzahl"] = "V2_BeilGruppen", ["V2_BeilagenAnzahl"] = "V2_Beilagen",
            ["V2_SortiergruppenAnzahl"] = "V2_Sortiergruppe", ["V2_GastAnzahl"] = "V2_Gast", ["V2_ZimmerAnzahl"] = "V2_Zimmer",
            ["V2_TischeAnzahl"] = "V2_StammTische", ["V2_RechnungdruckerAnzahl"] = "V2_Rechnungdrucker",
            ["V2_TischPlanRaumAnzahl"] = "V2_TischPlanRaum", ["V2_TischPlanAnzahl"] = "V2_TischPlan",
            ["V2_GespArtikelAnzahl"] = "V2_Art_gesperrt"
        };
        // Abschnitte mit Index ab 0, Abschnitte mit einem Wert
        static readonly string[] AbNull = { "V2_HauptTasten", "V2_SchnellTasten", "V2_HaupTastenImmerOffen" };
        static readonly string[] EinWert = { "Version", "V2_Version", "V2_VersionErlaubt", "V2_Preisebene", "V2_Stammdaten" };

        class Zeile
        {
            public int Menge;
            public double Preis; // Zeilensumme
            public string ArtText = "";
            public int ArtWG, ArtNr, BeilagenNummer;
            public DateTime Datum;
            public bool IstDatum;
            // nur für gehaltene Zeilen
            public double Tisch;
            public int Wo, Bediener, Bewegungsart, Drucker1, Drucker2;
            public List<Zeile> Beilagen = new List<Zeile>();
        }

        class Platz
        {
            public double Nummer;
            public int Wo, Bediener;
            public List<Zeile> Zeilen = new List<Zeile>();
        }

        public int Port;
        public string DatenOrdner;
        readonly string DatenDatei;
        readonly StringBuilder ausgabe = new StringBuilder();
        /// <summary>Alles, was die Kasse bisher gedruckt hat.</summary>
        public string Ausgabe { get { lock (ausgabe) return ausgabe.ToString(); } }

        readonly Dictionary<string, List<string>> Stammdaten = new Dictionary<string, List<string>>();
        readonly object Sperre = new object();
        TcpListener Listener;
        readonly List<TcpClient> Verbindungen = new List<TcpClient>();

        readonly List<Platz> Plaetze = new List<Platz>();
        readonly Dictionary<string, List<Zeile>> Gehalten = new Dictionary<string, List<Zeile>>();
        // je Gerät: gewählter Platz, seine Zeilen wie gesendet und die Auswahlmengen
        readonly Dictionary<string, Platz> GewaehlterPlatz = new Dictionary<string, Platz>();
        readonly Dictionary<string, List<Zeile>> GesendeteZeilen = new Dictionary<string, List<Zeile>>();
        readonly Dictionary<string, Dictionary<Zeile, int>> Auswahl = new Dictionary<string, Dictionary<Zeile, int>>();

        KasseServer(string datenOrdner, string datenDatei)
        {
            DatenOrdner = datenOrdner;
            DatenDatei = Path.Combine(datenOrdner, datenDatei);
            List<string> abschnitt = null;
            foreach (string zeile in File.ReadAllLines(DatenDatei, Encoding.UTF8))
            {
                if (zeile.StartsWith("#") || zeile.Trim() == "") continue;
                if (zeile.StartsWith("[") && zeile.EndsWith("]"))
                    Stammdaten[zeile.Substring(1, zeile.Length - 2)] = abschnitt = new List<string>();
                else
                    abschnitt.Add(zeile);
            }
        }

        /// <summary>
        /// Startet die Kasse auf 127.0.0.1 (Port 0 = freier Port). Ohne Datenordner: ein neuer
        /// Ordner mit einer Kopie der mitgelieferten Stammdaten und ohne eingetragene Seriennummer.
        /// </summary>
        public static KasseServer Start(int port = 0, string datenOrdner = null, string datenDatei = "Stammdaten.txt")
        {
            if (datenOrdner == null)
            {
                datenOrdner = Path.Combine(Path.GetTempPath(), "Kasse-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(datenOrdner);
                foreach (string datei in Directory.GetFiles(Path.Combine(Path.GetDirectoryName(typeof(KasseServer).Assembly.Location), "Daten"), "Stammdaten*.txt"))
                    File.Copy(datei, Path.Combine(datenOrdner, Path.GetFileName(datei)));
            }
            KasseServer kasse = new KasseServer(datenOrdner, datenDatei);
            kasse.Port = port;
            kasse.Neustart();
            kasse.Drucken($"Kasse läuft auf 127.0.0.1:{kasse.Port}\nStammdaten: {kasse.DatenDatei}\nSeriennummern: {kasse.SeriennummernDatei}");
            return kasse;
        }

        /// <summary>Nimmt nach Stop wieder Verbindungen an (gleicher Port, Speicher bleibt).</summary>
        public void Neustart()
        {
            Listener = new TcpListener(IPAddress.Loopback, Port);
            Listener.Start();
            Port = ((IPEndPoint)Listener.LocalEndpoint).Port;
            TcpListener listener = Listener;
            new Thread(() => Annehmen(listener)) { IsBackground = true }.Start();
        }

        /// <summary>Schließt den Port und alle Verbindungen.</summary>
        public void Stop()
        {
            Listener.Stop();
            lock (Verbindungen)
            {
                foreach (TcpClient client in Verbindungen) client.Close();
                Verbindungen.Clear();
            }
        }

        string SeriennummernDatei => Path.Combine(DatenOrdner, "Seriennummern.txt");

        /// <summary>Der Kassenbediener trägt eine Geräte-Seriennummer in Seriennummern.txt ein.</summary>
        public void SeriennummerEintragen(string seriennummer)
        {
            File.AppendAllText(SeriennummernDatei, seriennummer + Environment.NewLine);
            Drucken($"Seriennummer eingetragen: {seriennummer}");
        }

        void Drucken(string text)
        {
            lock (ausgabe) ausgabe.AppendLine(text);
            Console.WriteLine(text);
        }

        void Annehmen(TcpListener listener)
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    lock (Verbindungen) Verbindungen.Add(client);
                    new Thread(() => Bedienen(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
                // Listener gestoppt
            }
        }

        void Bedienen(TcpClient client)
        {
            try
            {
                using NetworkStream stream = client.GetStream();
                StreamReader leser = new StreamReader(stream, new UTF8Encoding(false));
                string anfrage;
                while ((anfrage = leser.ReadLine()) != null)
                {
                    string antwort;
                    lock (Sperre) antwort = Antworten(anfrage);
                    byte[] daten = Encoding.UTF8.GetBytes(antwort + "\r\n");
                    stream.Write(daten, 0, daten.Length);
                }
            }
            catch (Exception)
            {
                // Verbindung abgebrochen
            }
            lock (Verbindungen) Verbindungen.Remove(client);
            client.Close();
        }

        string Antworten(string anfrage)
        {
            string[] f = anfrage.Split(';');
            string kommando = f[0].Trim();
            int nummer = f.Length > 1 && int.TryParse(f[1], out int n) ? n : 0;
            string[] p = f.Skip(2).ToArray();
            try
            {
                switch (kommando)
                {
                    case "V2_SerNr": return SerNr(p[0]);
                    case "V2_TischOffenAnzahl": return OffenePlaetze().Count.ToString();
                    case "V2_TischOffen": return TischOffen(OffenePlaetze()[nummer - 1]);
                    case "V2_BonierArtikel": return BonierArtikel(p);
                    case "V2_BonierBeilagen": return BonierBeilagen(p);
                    case "V2_BoniereArtikel2": return BoniereArtikel2(p[0]);
                    case "V2_ArtikelTisch": return ArtikelTisch(Zahl(p[0]), int.Parse(p[1]), p[2]);
                    case "V2_ArtikelTischSenden": return ZeileSenden(GesendeteZeilen[p[0]][nummer - 1]);
                    case "V2_Rech_SelMenge_NULL": Auswahl[p[0]] = new Dictionary<Zeile, int>(); return ACK.ToString();
                    case "V2_Rech_SelMenge": return SelMenge(int.Parse(p[0]), int.Parse(p[1]), p[2]);
                    case "V2_RechnungSchreiben": return RechnungSchreiben(p);
                    case "V2_Transfer": return Transfer(p);
                }
                if (Anzahlen.TryGetValue(kommando, out string abschnitt))
                    return (Stammdaten.TryGetValue(abschnitt, out List<string> liste) ? liste.Count : 0).ToString();
                if (Stammdaten.TryGetValue(kommando, out List<string> saetze))
                {
                    int index = EinWert.Contains(kommando) ? 0 : AbNull.Contains(kommando) ? nummer : nummer - 1;
                    if (index < 0 || index >= saetze.Count) return NAK + $"Datensatz {kommando} {nummer} nicht vorhanden";
                    return saetze[index];
                }
                return NAK + "unbekanntes Kommando: " + kommando;
            }
            catch (Exception ex)
            {
                return NAK + "Anfrage nicht möglich|" + kommando + " " + nummer + ": " + ex.Message;
            }
        }

        static double Zahl(string text) => double.Parse(text, De);
        static string Text(double zahl) => zahl.ToString(De);
        static string Betrag(double zahl) => zahl.ToString("0.00", De);

        string SerNr(string seriennummer)
        {
            bool eingetragen = File.Exists(SeriennummernDatei)
                && File.ReadAllLines(SeriennummernDatei).Any(z => z.Trim() == seriennummer);
            if (eingetragen) return ACK.ToString();
            Drucken($"Seriennummer nicht eingetragen: {seriennummer}");
            return NAK + "Seriennummer nicht eingetragen";
        }

        // Feld aus dem Datensatz eines Abschnitts, dessen Feld 0 die Nummer ist
        string Name(string abschnitt, double nummer, int feld)
        {
            if (!Stammdaten.TryGetValue(abschnitt, out List<string> saetze)) return null;
            return saetze.Select(s => s.Split(';')).FirstOrDefault(s => double.TryParse(s[0], NumberStyles.Float, De, out double nr) && nr == nummer)?[feld];
        }

        string PlatzName(double nummer, int wo)
        {
            switch (wo)
            {
                case 2: return Name("V2_Zimmer", nummer, 1) ?? $"Zimmer {Text(nummer)}";
                case 3: return Name("V2_Gast", nummer, 1) ?? $"Gast {Text(nummer)}";
                default: return Name("V2_StammTische", nummer, 1) ?? $"Tisch {Text(nummer)}";
            }
        }

        string BedienerName(int bediener) => Name("V2_KellnerNr", bediener, 1) ?? $"Bediener {bediener}";

        List<Platz> OffenePlaetze() => Plaetze.Where(pl => pl.Zeilen.Any(z => !z.IstDatum)).OrderBy(pl => pl.Wo).ThenBy(pl => pl.Nummer).ToList();

        string TischOffen(Platz platz)
        {
            double summe = platz.Zeilen.Sum(z => z.Preis);
            return $"{platz.Bediener};{Text(platz.Nummer)};{platz.Wo};{PlatzName(platz.Nummer, platz.Wo)};{Text(Math.Round(summe, 2))};";
        }

        Platz PlatzHolen(double nummer, int wo, int bediener)
        {
            Platz platz = Plaetze.FirstOrDefault(pl => pl.Nummer == nummer && pl.Wo == wo);
            if (platz == null)
            {
                platz = new Platz { Nummer = nummer, Wo = wo, Bediener = bediener };
                Plaetze.Add(platz);
            }
            return platz;
        }

        // p: SN, ArtNr, ArtText, ZubereitungsText, Preis, False, ArtWG, Drucker1, Drucker2, PreisEbene, Bediener,
        //    Tisch, 0, Wo, Menge, Bewegungsart, Lager, LagerMal, LagerDiv, LagerPlus, LagerMinus, BeilagenNummer, ...
        string BonierArtikel(string[] p)
        {
            int artNr = int.Parse(p[1]);
            if (Stammdaten.TryGetValue("V2_Art_gesperrt", out List<string> gesperrt) && gesperrt.Any(s => s.Split(';')[0] == artNr.ToString()))
                return NAK + $"Artikel {artNr} {p[2]} ist gesperrt!|Bitte einen anderen Artikel wählen.";

            int menge = int.Parse(p[14]);
            Zeile zeile = new Zeile
            {
                ArtNr = artNr,
                ArtText = p[3] == "" ? p[2] : p[2] + " " + p[3],
                Menge = menge,
                Preis = Math.Round(Zahl(p[4]) * menge, 2),
                ArtWG = int.Parse(p[6]),
                Drucker1 = int.Parse(p[7]),
                Drucker2 = int.Parse(p[8]),
                Bediener = int.Parse(p[10]),
                Tisch = Zahl(p[11]),
                Wo = int.Parse(p[13]),
                Bewegungsart = int.Parse(p[15]),
                BeilagenNummer = int.Parse(p[21])
            };
            if (!Gehalten.ContainsKey(p[0])) Gehalten[p[0]] = new List<Zeile>();
            Gehalten[p[0]].Add(zeile);
            return ACK.ToString();
        }

        // p: SN, BeilagenNummerAufBon, Bezeichnung, PreisAenderung
        string BonierBeilagen(string[] p)
        {
            if (!Gehalten.TryGetValue(p[0], out List<Zeile> zeilen) || zeilen.Count == 0)
                return NAK + "Keine Artikelzeile zur Beilage";
            Zeile artikel = zeilen.Last();
            artikel.Beilagen.Add(new Zeile
            {
                ArtText = p[2],
                Menge = artikel.Menge,
                // die Preisänderung steckt schon im Preis der Artikelzeile
                Preis = 0,
                ArtWG = artikel.ArtWG,
                BeilagenNummer = int.Parse(p[1])
            });
            return ACK.ToString();
        }

        string BoniereArtikel2(string sn)
        {
            if (!Gehalten.TryGetValue(sn, out List<Zeile> zeilen) || zeilen.Count == 0)
                return NAK + "Keine Artikel zum Bonieren";
            Gehalten.Remove(sn);
            DateTime jetzt = DateTime.Now;

            // je Platz eine Runde: Datumszeile, dann die Zeilen mit ihren Beilagen
            foreach (var runde in zeilen.Where(z => z.Bewegungsart == 0).GroupBy(z => (z.Tisch, z.Wo)))
            {
                Platz platz = PlatzHolen(runde.Key.Tisch, runde.Key.Wo, runde.First().Bediener);
                platz.Bediener = runde.First().Bediener;
                platz.Zeilen.Add(new Zeile { Menge = -1, Preis = 0, ArtText = BedienerName(platz.Bediener), Datum = jetzt, IstDatum = true });
                foreach (Zeile zeile in runde)
                {
                    zeile.Datum = jetzt;
                    platz.Zeilen.Add(zeile);
                    foreach (Zeile beilage in zeile.Beilagen)
                    {
                        beilage.Datum = jetzt;
                        platz.Zeilen.Add(beilage);
                    }
                }
            }

            // Bons je Artikeldrucker
            foreach (int drucker in zeilen.SelectMany(z => new[] { z.Drucker1, z.Drucker2 }).Where(d => d != 0).Distinct().OrderBy(d => d))
            {
                StringBuilder bon = new StringBuilder();
                foreach (var ziel in zeilen.Where(z => z.Drucker1 == drucker || z.Drucker2 == drucker).GroupBy(z => (z.Tisch, z.Wo, z.Bewegungsart)))
                {
                    Zeile erste = ziel.First();
                    string wohin = erste.Bewegungsart != 0
                        ? "Bewegungsart " + (Stammdaten["V2_Bewegungsarten"].ElementAtOrDefault(erste.Bewegungsart - 1)?.Split(';')[0] ?? erste.Bewegungsart.ToString())
                        : $"{PlatzName(erste.Tisch, erste.Wo)} ({Text(erste.Tisch)})";
                    bon.AppendLine($"===== BON Drucker {drucker} ===== {jetzt:dd.MM.yyyy HH:mm}");
                    bon.AppendLine($"{wohin}   Bediener: {BedienerName(erste.Bediener)}");
                    foreach (Zeile zeile in ziel)
                    {
                        bon.AppendLine($"{zeile.Menge,4} x {zeile.ArtText}");
                        foreach (Zeile beilage in zeile.Beilagen) bon.AppendLine($"       {beilage.ArtText}");
                    }
                }
                Drucken(bon.ToString().TrimEnd());
            }
            return ACK.ToString();
        }

        string ArtikelTisch(double tisch, int wo, string sn)
        {
            Platz platz = Plaetze.FirstOrDefault(pl => pl.Nummer == tisch && pl.Wo == wo && pl.Zeilen.Any(z => !z.IstDatum));
            if (platz == null)
                return NAK + $"{PlatzName(tisch, wo)} ({Text(tisch)}) hat keine offenen Artikel.";
            GewaehlterPlatz[sn] = platz;
            GesendeteZeilen[sn] = platz.Zeilen.ToList();
            Auswahl[sn] = new Dictionary<Zeile, int>();
            return ACK + platz.Zeilen.Count.ToString();
        }

        static string ZeileSenden(Zeile z) =>
            $"{z.Menge};{Text(z.Preis)};{z.ArtText};{z.ArtWG};{z.ArtNr};{z.Datum.ToString(De)};{z.BeilagenNummer};";

        string SelMenge(int nummer, int menge, string sn)
        {
            Zeile zeile = GesendeteZeilen[sn][nummer - 1];
            if (zeile.IstDatum || menge < 0 || menge > zeile.Menge)
                return NAK + "Ungültige Auswahlmenge";
            Auswahl[sn][zeile] = menge;
            return ACK.ToString();
        }

        // Ausgewählte Mengen des Geräts auf dem Platz (alle Zeilen, wenn nichts ausgewählt ist)
        List<(Zeile Zeile, int Menge)> Ausgewaehlt(Platz platz, string sn)
        {
            List<(Zeile, int)> liste = new List<(Zeile, int)>();
            if (GewaehlterPlatz.TryGetValue(sn, out Platz gewaehlt) && gewaehlt == platz && Auswahl.TryGetValue(sn, out var auswahl))
                liste = auswahl.Where(a => a.Value > 0 && platz.Zeilen.Contains(a.Key)).Select(a => (a.Key, a.Value)).ToList();
            if (liste.Count == 0)
                liste = platz.Zeilen.Where(z => !z.IstDatum).Select(z => (z, z.Menge)).ToList();
            return liste;
        }

        // nimmt die Mengen vom Platz und gibt die abgenommenen Zeilen zurück
        List<Zeile> Abnehmen(Platz platz, List<(Zeile Zeile, int Menge)> liste)
        {
            List<Zeile> weg = new List<Zeile>();
            foreach (var (zeile, menge) in liste)
            {
                double preis = zeile.Menge == menge ? zeile.Preis : Math.Round(zeile.Preis / zeile.Menge * menge, 2);
                weg.Add(new Zeile { Menge = menge, Preis = preis, ArtText = zeile.ArtText, ArtWG = zeile.ArtWG, ArtNr = zeile.ArtNr, BeilagenNummer = zeile.BeilagenNummer, Datum = zeile.Datum });
                zeile.Menge -= menge;
                zeile.Preis = Math.Round(zeile.Preis - preis, 2);
                if (zeile.Menge == 0) platz.Zeilen.Remove(zeile);
            }
            // Datumszeilen ohne Artikel danach entfallen
            for (int i = platz.Zeilen.Count - 1; i >= 0; i--)
                if (platz.Zeilen[i].IstDatum && (i == platz.Zeilen.Count - 1 || platz.Zeilen[i + 1].IstDatum))
                    platz.Zeilen.RemoveAt(i);
            if (platz.Zeilen.Count == 0) Plaetze.Remove(platz);
            return weg;
        }

        // p: Bediener, Tisch, Wo, ZwischenRechnung, EP, SN, DruckerNr, False, DetUnbar1, DetUnbar2,
        //    DetUnbarBetrag1, DetUnbarBetrag2, DetUnbarText1, DetUnbarText2
        string RechnungSchreiben(string[] p)
        {
            int bediener = int.Parse(p[0]);
            double tisch = Zahl(p[1]);
            int wo = int.Parse(p[2]);
            bool zwischen = bool.Parse(p[3]);
            string sn = p[5];
            int drucker = int.Parse(p[6]);
            Platz platz = Plaetze.FirstOrDefault(pl => pl.Nummer == tisch && pl.Wo == wo);
            if (platz == null)
                return NAK + $"{PlatzName(tisch, wo)} ({Text(tisch)}) hat keine offenen Artikel.";

            var liste = Ausgewaehlt(platz, sn);
            List<Zeile> posten = zwischen
                ? liste.Select(a => new Zeile { Menge = a.Menge, ArtText = a.Zeile.ArtText, Preis = a.Zeile.Menge == a.Menge ? a.Zeile.Preis : Math.Round(a.Zeile.Preis / a.Zeile.Menge * a.Menge, 2) }).ToList()
                : Abnehmen(platz, liste);
            Auswahl.Remove(sn);

            StringBuilder rechnung = new StringBuilder();
            rechnung.AppendLine($"===== {(zwischen ? "ZWISCHENRECHNUNG" : "RECHNUNG")} Drucker {drucker} {Name("V2_Rechnungdrucker", drucker, 1)} ===== {DateTime.Now:dd.MM.yyyy HH:mm}");
            rechnung.AppendLine($"{PlatzName(tisch, wo)} ({Text(tisch)})   Bediener: {BedienerName(bediener)}");
            foreach (Zeile z in posten) rechnung.AppendLine($"{z.Menge,4} x {z.ArtText,-30}{Betrag(z.Preis),10}");
            double summe = Math.Round(posten.Sum(z => z.Preis), 2);
            rechnung.AppendLine($"SUMME{Betrag(summe),42}");
            double bar = summe;
            for (int i = 0; i < 2; i++)
            {
                int unbar = int.Parse(p[8 + i]);
                double unbarBetrag = Zahl(p[10 + i]);
                if (unbar == 0 && unbarBetrag == 0) continue;
                string text = Name("V2_StammUnbar", unbar, 1) ?? "";
                if (p[12 + i] != "") text = (text + " " + p[12 + i]).Trim();
                rechnung.AppendLine($"  {text,-35}{Betrag(unbarBetrag),10}");
                bar = Math.Round(bar - unbarBetrag, 2);
            }
            if (!zwischen) rechnung.AppendLine($"  {"Bar",-35}{Betrag(bar),10}");
            Drucken(rechnung.ToString().TrimEnd());
            return ACK.ToString();
        }

        // p: Bediener, VonTisch, VonWo, NachTisch, NachWo, SN, DruckerNr
        string Transfer(string[] p)
        {
            int bediener = int.Parse(p[0]);
            double vonTisch = Zahl(p[1]), nachTisch = Zahl(p[3]);
            int vonWo = int.Parse(p[2]), nachWo = int.Parse(p[4]);
            string sn = p[5];
            Platz von = Plaetze.FirstOrDefault(pl => pl.Nummer == vonTisch && pl.Wo == vonWo);
            if (von == null)
                return NAK + $"{PlatzName(vonTisch, vonWo)} ({Text(vonTisch)}) hat keine offenen Artikel.";
            if (vonTisch == nachTisch && vonWo == nachWo)
                return NAK + "Transfer auf den gleichen Platz nicht möglich.";
            if (nachTisch < 1)
                return NAK + "Kein Ziel angegeben.";

            List<Zeile> zeilen = Abnehmen(von, Ausgewaehlt(von, sn));
            Auswahl.Remove(sn);
            Platz nach = PlatzHolen(nachTisch, nachWo, bediener);
            DateTime jetzt = DateTime.Now;
            nach.Zeilen.Add(new Zeile { Menge = -1, Preis = 0, ArtText = BedienerName(bediener), Datum = jetzt, IstDatum = true });
            nach.Zeilen.AddRange(zeilen);

            StringBuilder beleg = new StringBuilder();
            beleg.AppendLine($"===== TRANSFER Drucker {p[6]} ===== {jetzt:dd.MM.yyyy HH:mm}");
            beleg.AppendLine($"von {PlatzName(vonTisch, vonWo)} ({Text(vonTisch)}) nach {PlatzName(nachTisch, nachWo)} ({Text(nachTisch)})   Bediener: {BedienerName(bediener)}");
            foreach (Zeile z in zeilen) beleg.AppendLine($"{z.Menge,4} x {z.ArtText,-30}{Betrag(z.Preis),10}");
            Drucken(beleg.ToString().TrimEnd());
            return ACK.ToString();
        }
    }
}
