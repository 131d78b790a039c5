/*
 * Holds one row of quantity, price, article and date data, with SelMenge as a picked amount kept
 * between zero and Menge; only SelMenge raises PropertyChanged.
 */
using System;
using System.ComponentModel;

namespace JalmeBex.Models
{
    public class DatenTisch : INotifyPropertyChanged
    {
        private int _SelMenge;
        public int Nummer { get; set; }
        /// <summary>
        /// Clamps to Menge first and then to zero: with Menge 3, a value of 5 becomes 3 and -1
        /// becomes 0, and a negative Menge always yields 0. Changing Menge later does not re-clamp
        /// SelMenge.
        /// </summary>
        public int SelMenge
        {
            get { return _SelMenge; }
            set
            {
                _SelMenge = value;
                if (_SelMenge > Menge)
                    _SelMenge = Menge;
                if (_SelMenge < 0)
                    _SelMenge = 0;
                OnPropertyChanged("SelMenge");
            }
        }
        public int Menge { get; set; }
        public double Preis { get; set; }
        public string ArtText { get; set; }
        public int ArtWG { get; set; }
        public int ArtNr { get; set; }
        public DateTime Datum { get; set; }
        public int BeilagenNummer { get; set; }
        public bool IsDatumAnzeige { get; set; }
        public bool IsArtikel { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
