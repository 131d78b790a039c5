/*
 * Describes a side dish as a SQLite-net row, grouped by NrGruppe. Ausgesucht is a three-state
 * selection that sets LinkeFarbe and RechteFarbe from application resources. Those two colour
 * properties raise PropertyChanged, so a view can show the state. BeilagenNummerAufBon and
 * PreisAenderung are public fields rather than properties and raise no notifications.
 */
using SQLite;
using Xamarin.Forms;
using System.ComponentModel;

namespace JalmeBex.Models
{
    public class StammBeilagen : FelderInAllenTabellen, INotifyPropertyChanged
    {
        private int _Ausgesucht;
        /// <summary>
        /// Indexes NrGruppe to speed lookups by group; the index does not enforce uniqueness.
        /// </summary>
        [Indexed]
        public int NrGruppe { get; set; }
        public int Nr { get; set; }
        public string Bezeichnung { get; set; } = string.Empty;
        public double PlusPreis { get; set; }
        public double MinusPreis { get; set; }

        public int BeilagenNummerAufBon = 0;
        public double PreisAenderung = 0;


        /// <summary>
        /// Anything outside 0 to 2 becomes 0, so stepping from 2 to 3 wraps back to neutral, and -1
        /// also gives neutral. The colours are: 0 gives blue left and green right, 1 gives both
        /// green, 2 gives both blue. Ausgesucht itself raises no PropertyChanged; only the colour
        /// setters do, and they fire even when the colour is unchanged.
        /// </summary>
        [Ignore]
        public int Ausgesucht
        {
            get { return _Ausgesucht; }
            set
            {
                _Ausgesucht = value;
                if (_Ausgesucht < 0)
                    _Ausgesucht = 0;
                if (_Ausgesucht > 2)
                    _Ausgesucht = 0;
                switch (_Ausgesucht)
                {
                    case 0: // Neutral 
                        LinkeFarbe = (Color)Application.Current.Resources["Selbevik_Blau"];
                        RechteFarbe = (Color)Application.Current.Resources["Selbevik_Gruen"];

                        break;
                    case 1: // Ausgewählt
                        LinkeFarbe = (Color)Application.Current.Resources["Selbevik_Gruen"];
                        RechteFarbe = (Color)Application.Current.Resources["Selbevik_Gruen"];
                        break;
                    case 2: // Deselektiert
                        LinkeFarbe = (Color)Application.Current.Resources["Selbevik_Blau"];
                        RechteFarbe = (Color)Application.Current.Resources["Selbevik_Blau"];
                        break;
                }

            }
        }
        /// <summary>
        /// Read from the application resources when the object is constructed. Every instance,
        /// including rows built by SQLite-net, therefore needs Application.Current with
        /// Selbevik_Blau and Selbevik_Gruen defined.
        /// </summary>
        private Color _LinkeFarbe = (Color)Application.Current.Resources["Selbevik_Blau"];
        [Ignore]
        public Color LinkeFarbe
        {
            get { return _LinkeFarbe; }
            set
            {
                _LinkeFarbe = value;
                OnPropertyChanged("LinkeFarbe");
            }
        }
        /// <summary>
        /// Starts green to match LinkeFarbe's blue, so a new instance already shows the neutral
        /// pair before Ausgesucht is set.
        /// </summary>
        private Color _RechteFarbe = (Color)Application.Current.Resources["Selbevik_Gruen"];
        [Ignore]
        public Color RechteFarbe
        {
            get { return _RechteFarbe; }
            set
            {
                _RechteFarbe = value;
                OnPropertyChanged("RechteFarbe");
            }
        }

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
