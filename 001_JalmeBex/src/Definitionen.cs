/*
 * Holds app-wide settings: the current version and its text form, two minimum version constants, a
 * shared list of blocked article numbers, and three bindable properties (InfoTextHeader, InfoText,
 * Verlauf). An instance raises PropertyChanged when any of these properties changes, so views
 * bound to it update. The static WoText builds a display label from a number and a kind code by
 * looking the name up through SelbevikDatabase.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using JalmeBex.Models;
using JalmeBex.Daten;
using Xamarin.Forms;
using System.Resources;

namespace JalmeBex
{
    /// <summary>
    /// Globale Festlegungen
    /// </summary>
    public class Definitionen : INotifyPropertyChanged
    {
        public static Version VersionAktuell = new Version("1.13.006");
        /// <summary>
        /// Pads the minor part to two digits and the build part to three. Version("1.13.006")
        /// parses to 1, 13 and 6, which formats back to "1.13.006".
        /// </summary>
        public static string VersionAktuellTxt = string.Format("{0}.{1:00}.{2:000}", VersionAktuell.Major, VersionAktuell.Minor, VersionAktuell.Build);
        public const double MinKassenVersion = 3.11;
        public const double MinKassenErlaubteVersion = 4.000;
        /// <summary>
        /// This list is static and shared by every caller, and it starts empty.
        /// </summary>
        public static List<Int32> GesperrteArtikel = new List<int>();
        private string _InfoTextHeader = string.Empty;
        private string _InfoText = string.Empty;
        private double _Verlauf = 0;

        public event PropertyChangedEventHandler PropertyChanged;


        public string InfoTextHeader
        {
            get { return _InfoTextHeader; }
            set
            {
                // Notifies only when the value really changes, so setting the same value again
                // raises no event and bound views are not refreshed for nothing.
                if (value != _InfoTextHeader)
                {
                    _InfoTextHeader = value;
                    NotifyPropertyChanged("InfoTextHeader");
                }
            }
        }
        public string InfoText
        {
            get { return _InfoText; }
            set
            {
                if (value != _InfoText)
                {
                    _InfoText = value;
                    NotifyPropertyChanged("InfoText");
                }
            }
        }
        public double Verlauf
        {
            get { return _Verlauf; }
            set
            {
                if (value != _Verlauf)
                {
                    _Verlauf = value;
                    NotifyPropertyChanged("Verlauf");
                }
            }
        }

        /// <summary>
        /// Copes with no subscribers: with a null handler, nothing is raised.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }

        }

        /// <summary>
        /// Wo picks the lookup: 1 uses GetTischName, 2 uses GetZimmerName, 3 uses GetGastName, and
        /// any other value falls back to the Tisch label without a lookup. A null name gives a
        /// generic label. For example, Wo=2 and Tisch=12 with no stored name gives "Zimmer 12
        /// (12)". The number is always repeated in brackets.
        /// </summary>
        public static string WoText(double Tisch, int Wo)
        {
            string Bez = string.Empty;
            switch (Wo)
            {
            case 1:
                Bez = SelbevikDatabase.GetTischName(Tisch);
                if (Bez == null)
                    return $"Tisch {Tisch} ({Tisch})";
                else
                    return $"{Bez} ({Tisch})";

            case 2:
                Bez = SelbevikDatabase.GetZimmerName(Tisch);
                if (Bez == null)
                    return $"Zimmer {Tisch} ({Tisch})";
                else
                    return $"{Bez} ({Tisch})";

            case 3:
                Bez = SelbevikDatabase.GetGastName(Tisch);
                if (Bez == null)
                    return $"Gast {Tisch} ({Tisch})";
                else
                    return $"{Bez} ({Tisch})";
            default:
                return $"Tisch {Tisch} ({Tisch})";
            }
        }
    }
}
