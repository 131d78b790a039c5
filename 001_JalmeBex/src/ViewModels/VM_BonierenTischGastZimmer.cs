/*
 * Lets the user pick a table, room or guest from local master data. The type is fixed per instance
 * by the constructor: 2 rooms, 3 guests, any other value tables. The full list is loaded from the
 * database and narrowed into TGZAnzeigen by SuchText on every change. RefreshCommand first has the
 * register transfer just that type into the database, colours the background red if the transfer
 * reports failure, then reloads the local data. Within this class the selection results
 * EingabeBeendet, TextAngemeldet and TischAngemeldet are only initialised; WoAngemeldet starts as
 * the chosen type.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

using JalmeBex.Daten;
using JalmeBex.Funk;
using JalmeBex.Models;

namespace JalmeBex.ViewModels
{
    /// <summary>
    /// Auswahl eines Tisches (1), Zimmers (2) oder Gastes (3) aus den lokalen Stammdaten. Das
    /// Ergebnis steht in TischAngemeldet, TextAngemeldet und WoAngemeldet, sobald EingabeBeendet.
    /// </summary>
    public class VM_BonierenTischGastZimmer : INotifyPropertyChanged
    {
        /// <summary>
        /// Type code fixed at construction. Header, Laden and the refresh command all treat any
        /// value other than 2 or 3 as tables.
        /// </summary>
        private int TischGastZimmer;
        /// <summary>
        /// Complete unfiltered list for the type. Filtern copies the matching entries into
        /// TGZAnzeigen.
        /// </summary>
        private List<Models.BonierenTischGastZimmer> TGZAlle = new List<Models.BonierenTischGastZimmer>();
        private string _SuchText = string.Empty;
        private bool _ManuelleUebertragungMoeglich = true;
        private Color _HintergrundFarbeTischliste = Color.White;

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<Models.BonierenTischGastZimmer> TGZAnzeigen { get; set; } = new ObservableCollection<Models.BonierenTischGastZimmer>();
        public ICommand RefreshCommand { get; private set; }
        public bool EingabeBeendet { get; set; }
        public string TextAngemeldet { get; set; } = string.Empty;
        public double TischAngemeldet { get; set; }
        public int WoAngemeldet { get; set; }

        public VM_BonierenTischGastZimmer(int TischGastZimmer)
        {
            this.TischGastZimmer = TischGastZimmer;
            // Preset so the chosen kind of place is available as the result's Wo code.
            WoAngemeldet = TischGastZimmer;
            RefreshCommand = new Command(async () =>
            {
                // Nur die gewählte Art neu von der Kasse holen
                ManuelleUebertragungMoeglich = false;
                // Result of the register transfer. Only false changes the background colour.
                bool Ok;
                if (TischGastZimmer == 2)
                    Ok = await new Uebertragen().ZimmerUebertragen();
                else if (TischGastZimmer == 3)
                    Ok = await new Uebertragen().GaesteUebertragen();
                else
                    Ok = await new Uebertragen().TischeUebertragen();
                // The red colour stays until a later refresh succeeds.
                HintergrundFarbeTischliste = Ok ? Color.White : (Color)Application.Current.Resources["Selbevik_Rot"];
                // Reloads from the database whether or not the transfer worked, so previously
                // stored entries are still listed.
                Laden();
                ManuelleUebertragungMoeglich = true;
            });
            // The initial list comes from the local database only; the register is not contacted.
            Laden();
        }

        public string Header
        {
            get
            {
                switch (TischGastZimmer)
                {
                    case 2:
                        return "Zimmer";
                    case 3:
                        return "Gäste";
                    default:
                        return "Tische";
                }
            }
        }
        public string SuchText
        {
            get { return _SuchText; }
            set
            {
                if (value != _SuchText)
                {
                    _SuchText = value;
                    NotifyPropertyChanged("SuchText");
                    // Each change of the search text filters the list again at once.
                    Filtern();
                }
            }
        }
        public bool ManuelleUebertragungMoeglich
        {
            get { return _ManuelleUebertragungMoeglich; }
            set
            {
                if (value != _ManuelleUebertragungMoeglich)
                {
                    _ManuelleUebertragungMoeglich = value;
                    NotifyPropertyChanged("ManuelleUebertragungMoeglich");
                }
            }
        }
        public Color HintergrundFarbeTischliste
        {
            get { return _HintergrundFarbeTischliste; }
            set
            {
                if (value != _HintergrundFarbeTischliste)
                {
                    _HintergrundFarbeTischliste = value;
                    NotifyPropertyChanged("HintergrundFarbeTischliste");
                }
            }
        }

        private void Laden()
        {
            // Rooms and tables use Bezeichnung as the display text; guests use Name.
            if (TischGastZimmer == 2)
                TGZAlle = SelbevikDatabase.GetItems<StammZimmer>().Select(z => new Models.BonierenTischGastZimmer() { Nr = z.Nr, Bezeichnung = z.Bezeichnung }).ToList();
            else if (TischGastZimmer == 3)
                TGZAlle = SelbevikDatabase.GetItems<StammGaeste>().Select(g => new Models.BonierenTischGastZimmer() { Nr = g.Nr, Bezeichnung = g.Name }).ToList();
            else
                TGZAlle = SelbevikDatabase.GetItems<StammTische>().Select(t => new Models.BonierenTischGastZimmer() { Nr = t.Nr, Bezeichnung = t.Bezeichnung }).ToList();
            // The current search text is reapplied to the freshly loaded list.
            Filtern();
        }

        // Suche in Bezeichnung und Nummer
        private void Filtern()
        {
            // Both sides are lowercased, so the match ignores case. An empty or null search
            // matches every entry, because Contains("") is true. Example: "12" matches Nr 12, Nr
            // 112 and a Bezeichnung such as "Raum 12".
            string Suche = (_SuchText ?? string.Empty).ToLower();
            TGZAnzeigen.Clear();
            foreach (Models.BonierenTischGastZimmer Eintrag in TGZAlle.Where(e => e.Bezeichnung.ToLower().Contains(Suche) || e.Nr.ToString().Contains(Suche)))
            {
                TGZAnzeigen.Add(Eintrag);
            }
        }

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
