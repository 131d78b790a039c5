/*
 * Holds the register's open tables, rooms and guests. The static TischOffenAlle list is shared by
 * all instances, and TischOffenAnzeigen shows the entries whose Wo equals the selected type. Each
 * instance starts a one-second timer on construction. Every tick recolours the list background by
 * the age of the last successful read and, unless AlleTimerStop is set, starts a background read
 * once the configured interval has passed. A read can also be forced by the refresh command.
 * IsRefreshing guards against overlapping reads. After a successful read the static change event
 * receives a copy of the list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

using JalmeBex.Models;
using JalmeBex.Daten;
using JalmeBex.Funk;

namespace JalmeBex
{
    /// <summary>
    /// Offene Tische, Zimmer und Gäste der Kasse für den Tab Offen. Ein Timer liest die Liste im
    /// Hintergrund neu und färbt sie, wenn das letzte erfolgreiche Lesen zu lange her ist.
    /// </summary>
    public class VM_BonierenOffen : INotifyPropertyChanged
    {
        /// <summary>
        /// Alle offenen Plätze der Kasse, gefüllt von Uebertragen.TischeOffenLesen.
        /// </summary>
        public static List<TischOffen> TischOffenAlle = new List<TischOffen>();
        /// <summary>
        /// Raised only after a successful read, with a copy of the list, so handlers do not see
        /// later changes to TischOffenAlle.
        /// </summary>
        public static event EventHandler<List<TischOffen>> TischZimmerGastOffenCangedEvent;

        // Picker-Index der Gerätestammdaten -> Sekunden
        private static readonly int[] HintergrundLadenSekunden = { 0, 15, 30, 45, 60 };
        /// <summary>
        /// Indexed by the device setting TischlisteWarungOrangeNach. For example, index 1 means
        /// orange after 90 seconds without a successful read.
        /// </summary>
        private static readonly int[] WarnungOrangeSekunden = { 60, 90, 120 };
        /// <summary>
        /// Indexed by TischlisteWarungRotNach. For example, index 1 means red after 120 seconds.
        /// </summary>
        private static readonly int[] WarnungRotSekunden = { 90, 120, 150 };

        private int _TischZimmerGast = 1;
        private bool _IsRefreshing = false;
        private bool _ManuelleUebertragungMoeglich = true;
        private Color _HintergrundFarbeTischliste = Color.White;
        /// <summary>
        /// MinValue makes the age enormous, so the list shows red from start until the first
        /// successful read.
        /// </summary>
        private DateTime LetzteUebertragung = DateTime.MinValue;
        /// <summary>
        /// Set on every attempt, not only on success, so a failed read also waits the full interval
        /// before retrying. MinValue makes the first scheduled check due at once.
        /// </summary>
        private DateTime LetzterLeseversuch = DateTime.MinValue;

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<TischOffen> TischOffenAnzeigen { get; set; } = new ObservableCollection<TischOffen>();
        /// <summary>
        /// Suppresses only the timer's reads. Recolouring continues on every tick.
        /// </summary>
        public bool AlleTimerStop { get; set; }
        /// <summary>
        /// Skips the interval check for one read and is cleared when that read starts.
        /// </summary>
        public bool OffenLesenErzwingen { get; set; }
        public ICommand ZeigeTische { get; private set; }
        public ICommand ZeigeZimmer { get; private set; }
        public ICommand ZeigeGaeste { get; private set; }
        public ICommand RefreshCommand { get; private set; }

        public VM_BonierenOffen()
        {
            // Switching the type refilters the cached list through the property setter without
            // contacting the register.
            ZeigeTische = new Command(() => TischZimmerGast = 1);
            ZeigeZimmer = new Command(() => TischZimmerGast = 2);
            ZeigeGaeste = new Command(() => TischZimmerGast = 3);
            // If a read is already running, the call returns at the guard but the flag stays set,
            // so the next timer tick reads at once.
            RefreshCommand = new Command(async () =>
            {
                OffenLesenErzwingen = true;
                await ImHintergrundLesen();
            });

            // Jede Sekunde: Farbe prüfen und, wenn fällig und nicht gestoppt, lesen
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                try
                {
                    FarbeSetzen();
                    if (!AlleTimerStop)
                    {
                        // Not awaited. Overlapping ticks are blocked because IsRefreshing is set
                        // before the first await on the UI thread.
                        _ = ImHintergrundLesen();
                    }
                }
                catch (Exception)
                {
                }
                // Returning true keeps the timer running for as long as the app runs.
                return true;
            });
        }

        /// <summary>
        /// 1 Tische, 2 Zimmer, 3 Gäste (wie Wo der offenen Plätze).
        /// </summary>
        public int TischZimmerGast
        {
            get { return _TischZimmerGast; }
            set
            {
                if (value != _TischZimmerGast)
                {
                    _TischZimmerGast = value;
                    NotifyPropertyChanged("TischZimmerGast");
                    NotifyPropertyChanged("OffenBezeichnung");
                    // Refills the visible list from the static cache for the new type.
                    Anzeigen();
                }
            }
        }
        /// <summary>
        /// Heading text derived from the selected type. The TischZimmerGast setter announces its
        /// change.
        /// </summary>
        public string OffenBezeichnung
        {
            get
            {
                switch (_TischZimmerGast)
                {
                    case 2:
                        return "Offene Zimmer";
                    case 3:
                        return "Offene Gäste";
                    default:
                        return "Offene Tische";
                }
            }
        }
        public bool IsRefreshing
        {
            get { return _IsRefreshing; }
            set
            {
                if (value != _IsRefreshing)
                {
                    _IsRefreshing = value;
                    NotifyPropertyChanged("IsRefreshing");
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

        /// <summary>
        /// Liest die offenen Plätze, wenn OffenLesenErzwingen gesetzt oder die Zeit der
        /// Gerätestammdaten abgelaufen ist; läuft schon ein Lesen, passiert nichts.
        /// </summary>
        public async Task ImHintergrundLesen()
        {
            if (IsRefreshing)
                return;
            if (!OffenLesenErzwingen)
            {
                // Example: setting index 2 means a read at most every 30 seconds, counted from the
                // last attempt. Index 0 disables background reads, but forced reads still run.
                int Sekunden = HintergrundLadenSekunden[SelbevikDatabase.GetStammDaten().TischlisteImHintergrundLaden];
                if (Sekunden == 0 || (DateTime.Now - LetzterLeseversuch).TotalSeconds < Sekunden)
                    return;
            }
            OffenLesenErzwingen = false;
            // Set before awaiting so any other call meanwhile returns at the guard.
            IsRefreshing = true;
            ManuelleUebertragungMoeglich = false;
            LetzterLeseversuch = DateTime.Now;
            try
            {
                // Failures are swallowed. LetzteUebertragung then stays old, and the background
                // ages to orange and red.
                await new Uebertragen().TischeOffenLesen();
                LetzteUebertragung = DateTime.Now;
                TischZimmerGastOffenCangedEvent?.Invoke(this, TischOffenAlle.ToList());
            }
            catch (Exception)
            {
            }
            // Display and colour are refreshed after both success and failure, from whatever list
            // is cached.
            Anzeigen();
            FarbeSetzen();
            IsRefreshing = false;
            ManuelleUebertragungMoeglich = true;
        }

        private void Anzeigen()
        {
            // The same collection instance is cleared and refilled so existing bindings keep
            // working.
            TischOffenAnzeigen.Clear();
            foreach (TischOffen Tisch in TischOffenAlle.Where(t => t.Wo == _TischZimmerGast))
            {
                TischOffenAnzeigen.Add(Tisch);
            }
        }

        private void FarbeSetzen()
        {
            StammDatenDevice StammDev = SelbevikDatabase.GetStammDaten();
            double Alter = (DateTime.Now - LetzteUebertragung).TotalSeconds;
            // Example with both indices at 1: age 100 s is over 90 but not 120, which gives
            // orange, and 130 s gives red. Red is tested first, so it wins.
            if (Alter > WarnungRotSekunden[StammDev.TischlisteWarungRotNach])
                HintergrundFarbeTischliste = (Color)Application.Current.Resources["Selbevik_Rot"];
            else if (Alter > WarnungOrangeSekunden[StammDev.TischlisteWarungOrangeNach])
                HintergrundFarbeTischliste = (Color)Application.Current.Resources["Selbevik_Orange"];
            else
                HintergrundFarbeTischliste = Color.White;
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
