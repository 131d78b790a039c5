/*
 * View model for choosing side dishes for one article. The caller sets BeilagenGruppe and
 * ArtikelZurBeilage, then calls BeilagenRaussuchen, which loads the group's side dishes from the
 * database and computes the totals. Plus and Minus change the selection state stored on each
 * StammBeilagen object (0 neutral, 1 with, 2 without) and recompute. Berechnen derives each dish's
 * price change, their sum, a warning colour, the displayed price and whether the article's minimum
 * number of selected dishes is reached.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;

using JalmeBex.Daten;
using JalmeBex.Models;

namespace JalmeBex.ViewModels
{
    /// <summary>
    /// Beilagen-Seite: die Beilagen der Gruppe eines Artikels werden mit (PlusPreis) oder ohne
    /// (MinusPreis) gewählt; die Summe der Änderungen kommt zum Artikelpreis dazu.
    /// </summary>
    public class VM_BonierenArtikelBeilagen : INotifyPropertyChanged
    {
        /// <summary>
        /// Base price captured when the side dishes are loaded. Every recalculation adds to it, so
        /// repeated changes do not accumulate.
        /// </summary>
        private double ArtikelPreis;
        private double _PreisAnzeigen;
        private double _SummeUmgebucht;
        private Color _UmgebuchtFarbe = Color.Default;
        private bool _BeilagenMinimumErreicht;

        public event PropertyChangedEventHandler PropertyChanged;

        public StammBeilagenGruppe BeilagenGruppe { get; set; }
        public StammArtikel ArtikelZurBeilage { get; set; }
        public ObservableCollection<StammBeilagen> BeilagenAusgesucht { get; set; } = new ObservableCollection<StammBeilagen>();

        public double PreisAnzeigen
        {
            get { return _PreisAnzeigen; }
            set
            {
                if (value != _PreisAnzeigen)
                {
                    _PreisAnzeigen = value;
                    NotifyPropertyChanged("PreisAnzeigen");
                }
            }
        }
        public double SummeUmgebucht
        {
            get { return _SummeUmgebucht; }
            set
            {
                if (value != _SummeUmgebucht)
                {
                    _SummeUmgebucht = value;
                    NotifyPropertyChanged("SummeUmgebucht");
                }
            }
        }
        public Color UmgebuchtFarbe
        {
            get { return _UmgebuchtFarbe; }
            set
            {
                if (value != _UmgebuchtFarbe)
                {
                    _UmgebuchtFarbe = value;
                    NotifyPropertyChanged("UmgebuchtFarbe");
                }
            }
        }
        public bool BeilagenMinimumErreicht
        {
            get { return _BeilagenMinimumErreicht; }
            set
            {
                if (value != _BeilagenMinimumErreicht)
                {
                    _BeilagenMinimumErreicht = value;
                    NotifyPropertyChanged("BeilagenMinimumErreicht");
                }
            }
        }

        public void BeilagenRaussuchen()
        {
            ArtikelPreis = ArtikelZurBeilage.PreisBonieren;
            // Assigning a new collection raises no PropertyChanged for BeilagenAusgesucht.
            BeilagenAusgesucht = new ObservableCollection<StammBeilagen>(SelbevikDatabase.GetBeilagenZuGruppe(BeilagenGruppe.Nr));
            Berechnen();
        }

        /// <summary>
        /// Rechte Hälfte: ohne wird neutral, sonst mit, solange das Limit (0 = keins) nicht erreicht ist.
        /// </summary>
        public void Plus(StammBeilagen b)
        {
            // A dish marked "without" only returns to neutral. Example: with BeilagenLimit 2 and
            // two dishes already "with", a neutral third dish stays 0.
            if (b.Ausgesucht == 2)
                b.Ausgesucht = 0;
            else if (ArtikelZurBeilage.BeilagenLimit == 0 || BeilagenAusgesucht.Count(i => i.Ausgesucht == 1) < ArtikelZurBeilage.BeilagenLimit)
                b.Ausgesucht = 1;
            Berechnen();
        }

        /// <summary>
        /// Linke Hälfte: mit wird neutral, sonst ohne.
        /// </summary>
        public void Minus(StammBeilagen b)
        {
            // 1 becomes 0, and both 0 and 2 become 2, so repeated taps keep a dish at "without".
            b.Ausgesucht = (b.Ausgesucht == 1) ? 0 : 2;
            Berechnen();
        }

        private void Berechnen()
        {
            foreach (StammBeilagen b in BeilagenAusgesucht)
            {
                // PlusPreis adds to the price and MinusPreis is subtracted. Neutral dishes
                // contribute 0.
                b.PreisAenderung = (b.Ausgesucht == 1) ? b.PlusPreis : (b.Ausgesucht == 2) ? -b.MinusPreis : 0;
            }
            // Example: article 10.00, one dish "with" at +1.50, two "without" at 2.00 each. The
            // sum is -2.50 and the displayed price is 7.50, or 10.00 when the group's
            // SummeNichKleinerNull is set.
            SummeUmgebucht = BeilagenAusgesucht.Sum(i => i.PreisAenderung);
            UmgebuchtFarbe = (SummeUmgebucht < 0) ? (Color)Application.Current.Resources["Selbevik_Rot"] : Color.Default;
            // Bei SummeNichKleinerNull senken abgewählte Beilagen den Preis nicht
            PreisAnzeigen = ArtikelPreis + ((BeilagenGruppe.SummeNichKleinerNull && SummeUmgebucht < 0) ? 0 : SummeUmgebucht);
            // Only "with" dishes count toward the minimum. A minimum of 0 is always reached.
            BeilagenMinimumErreicht = BeilagenAusgesucht.Count(i => i.Ausgesucht == 1) >= ArtikelZurBeilage.BeilagenMinimum;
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
