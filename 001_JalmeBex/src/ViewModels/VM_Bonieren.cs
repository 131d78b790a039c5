/*
 * View model of the ordering tab. It holds the articles shown before ordering, the waiter number
 * and the target place as a number plus Wo type code. Only BedienerText and WerWoText raise
 * PropertyChanged, and only when their value actually changes. Additions to and removals from
 * ArtikelAnzeigen reach bindings through the observable collection, but assigning a new collection
 * or changing the numeric properties notifies nobody.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

using JalmeBex.Models;

namespace JalmeBex
{
    /// <summary>
    /// Bonieren-Tab: die Liste der Artikel vor dem Bonieren, der Bediener und der Platz
    /// (Tisch, Zimmer oder Gast), auf den boniert wird.
    /// </summary>
    public class VM_Bonieren : INotifyPropertyChanged
    {
        private string _BedienerText = string.Empty;
        private string _WerWoText = string.Empty;

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<StammArtikel> ArtikelAnzeigen { get; set; } = new ObservableCollection<StammArtikel>();
        public int Bediener { get; set; }
        /// <summary>
        /// Target place number, paired with WerWoWo for the kind of place.
        /// </summary>
        public double WerWoTisch { get; set; }
        /// <summary>
        /// Kind of place as a Wo code: 1 table, 2 room, 3 guest, the same codes used by the
        /// transfer page and the open-places list.
        /// </summary>
        public int WerWoWo { get; set; }

        public string BedienerText
        {
            get { return _BedienerText; }
            set
            {
                // The equality check keeps identical assignments from triggering redundant UI
                // updates.
                if (value != _BedienerText)
                {
                    _BedienerText = value;
                    NotifyPropertyChanged("BedienerText");
                }
            }
        }
        public string WerWoText
        {
            get { return _WerWoText; }
            set
            {
                if (value != _WerWoText)
                {
                    _WerWoText = value;
                    NotifyPropertyChanged("WerWoText");
                }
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
