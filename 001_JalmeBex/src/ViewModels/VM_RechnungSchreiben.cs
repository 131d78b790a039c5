/*
 * Holds the state of a table's bill screen for data binding: the open and rebooked sums, two
 * non-cash amounts typed as text, and UI flags. Each notifying setter raises PropertyChanged only
 * when the value differs. It also raises PropertyChanged for the read-only properties derived from
 * that value (Header, SummenAnzeigen, UI_Gesperrt), since those have no setter of their own to
 * announce a change. The text inputs DetUnbarBetrag1Text and DetUnbarBetrag2Text are parsed into
 * the numeric amounts, so a view binds the text while the numbers follow from it.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using JalmeBex.Models;

namespace JalmeBex.ViewModels
{
    /// <summary>
    /// Rechnung, Bezahlung und Transfer eines Tisches
    /// </summary>
    public class VM_RechnungSchreiben : INotifyPropertyChanged
    {
        private double _RechnungSumme = 0;
        private double _RechnungSummeUmgebucht = 0;
        private double _DetUnbarBetrag1 = 0;
        private double _DetUnbarBetrag2 = 0;
        private string _DetUnbarBetrag1Text = string.Empty;
        private string _DetUnbarBetrag2Text = string.Empty;
        /// <summary>
        /// Unlike the two amount texts, which start empty, these two start as null until something
        /// sets them.
        /// </summary>
        private string _DetUnbarText1;
        private string _DetUnbarText2;
        private bool _UI_Ferigegeben = false;
        private bool _ToolsVisible = false;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// These auto-properties raise no PropertyChanged, so a bound view only sees the value
        /// present when it first reads them.
        /// </summary>
        public double RechnungTisch { get; set; }
        public int RechnungWo { get; set; }
        public string RechnungWerWoText { get; set; }
        public int DetUnbar1 { get; set; }
        public int DetUnbar2 { get; set; }
        public ObservableCollection<DatenTisch> DatenTischAnzeigen { get; set; } = new ObservableCollection<DatenTisch>();

        /// <summary>
        /// Kopfzeile: Tisch und offene Summe
        /// </summary>
        public string Header
        {
            // Formats with the current culture's currency; for example RechnungWerWoText "Tisch 4"
            // and a sum of 12.5 under de-DE give "Tisch 4 12,50 €". The text part refreshes only
            // when RechnungSumme announces a change, because RechnungWerWoText notifies nothing
            // itself.
            get { return string.Format("{0} {1:C}", RechnungWerWoText, RechnungSumme); }
        }
        public double RechnungSumme
        {
            get { return _RechnungSumme; }
            set
            {
                // Exact double comparison: assigning the same value raises nothing, while any
                // other value raises both events, even one that differs only by floating-point
                // rounding.
                if (value != _RechnungSumme)
                {
                    _RechnungSumme = value;
                    NotifyPropertyChanged("RechnungSumme");
                    // Header is computed from the sum, so it is announced here; without this a
                    // bound header keeps showing the old amount.
                    NotifyPropertyChanged("Header");
                }
            }
        }
        public double RechnungSummeUmgebucht
        {
            get { return _RechnungSummeUmgebucht; }
            set
            {
                if (value != _RechnungSummeUmgebucht)
                {
                    _RechnungSummeUmgebucht = value;
                    NotifyPropertyChanged("RechnungSummeUmgebucht");
                    // SummenAnzeigen is derived from this amount and the two non-cash amounts, so
                    // each of the three setters announces it.
                    NotifyPropertyChanged("SummenAnzeigen");
                }
            }
        }
        public double DetUnbarBetrag1
        {
            get { return _DetUnbarBetrag1; }
            set
            {
                if (value != _DetUnbarBetrag1)
                {
                    _DetUnbarBetrag1 = value;
                    NotifyPropertyChanged("DetUnbarBetrag1");
                    NotifyPropertyChanged("SummenAnzeigen");
                }
            }
        }
        public double DetUnbarBetrag2
        {
            get { return _DetUnbarBetrag2; }
            set
            {
                if (value != _DetUnbarBetrag2)
                {
                    _DetUnbarBetrag2 = value;
                    NotifyPropertyChanged("DetUnbarBetrag2");
                    NotifyPropertyChanged("SummenAnzeigen");
                }
            }
        }
        /// <summary>
        /// Eingabe der Bezahlseite; der Betrag geht nach DetUnbarBetrag1, nicht lesbar = 0
        /// </summary>
        public string DetUnbarBetrag1Text
        {
            get { return _DetUnbarBetrag1Text; }
            set
            {
                if (value != _DetUnbarBetrag1Text)
                {
                    _DetUnbarBetrag1Text = value;
                    NotifyPropertyChanged("DetUnbarBetrag1Text");
                    // TryParse uses the current culture and leaves Betrag at 0 when the text is
                    // empty or unreadable, so clearing the field also clears the amount. Under
                    // de-DE "12,50" gives 12.5, while "12.50" reads the dot as a thousands
                    // separator and gives 1250.
                    double.TryParse(value, out double Betrag);
                    // The text is stored first and the amount follows from it; setting
                    // DetUnbarBetrag1 directly does not rewrite this text.
                    DetUnbarBetrag1 = Betrag;
                }
            }
        }
        public string DetUnbarBetrag2Text
        {
            get { return _DetUnbarBetrag2Text; }
            set
            {
                if (value != _DetUnbarBetrag2Text)
                {
                    _DetUnbarBetrag2Text = value;
                    NotifyPropertyChanged("DetUnbarBetrag2Text");
                    // Same rule as for the first amount: empty or unreadable text gives 0.
                    double.TryParse(value, out double Betrag);
                    DetUnbarBetrag2 = Betrag;
                }
            }
        }
        public string DetUnbarText1
        {
            get { return _DetUnbarText1; }
            set
            {
                if (value != _DetUnbarText1)
                {
                    _DetUnbarText1 = value;
                    NotifyPropertyChanged("DetUnbarText1");
                }
            }
        }
        public string DetUnbarText2
        {
            get { return _DetUnbarText2; }
            set
            {
                if (value != _DetUnbarText2)
                {
                    _DetUnbarText2 = value;
                    NotifyPropertyChanged("DetUnbarText2");
                }
            }
        }
        /// <summary>
        /// Summenrahmen nur wenn umgebucht oder unbar bezahlt wird
        /// </summary>
        public bool SummenAnzeigen
        {
            // True as soon as any of the three is non-zero, negative values included; for example
            // 0, 0 and -5 still show the frame.
            get { return RechnungSummeUmgebucht != 0 || DetUnbarBetrag1 != 0 || DetUnbarBetrag2 != 0; }
        }
        public bool UI_Ferigegeben
        {
            get { return _UI_Ferigegeben; }
            set
            {
                if (value != _UI_Ferigegeben)
                {
                    _UI_Ferigegeben = value;
                    NotifyPropertyChanged("UI_Ferigegeben");
                    // UI_Gesperrt is always the negation of this flag, so every change here
                    // changes it too.
                    NotifyPropertyChanged("UI_Gesperrt");
                }
            }
        }
        public bool UI_Gesperrt
        {
            get { return !UI_Ferigegeben; }
        }
        public bool ToolsVisible
        {
            get { return _ToolsVisible; }
            set
            {
                if (value != _ToolsVisible)
                {
                    _ToolsVisible = value;
                    NotifyPropertyChanged("ToolsVisible");
                }
            }
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            // With no subscriber the event field is null and nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
