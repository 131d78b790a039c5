/*
 * Keeps app-wide static state for booking: the logged-in StammKellner, price level, movement type,
 * sorting group, storno flag, and a lazily loaded invoice printer and default room.
 * DarfAufTischBoniertWerden combines device master data from SelbevikDatabase, the open-table list
 * from VM_BonierenOffen and the logged-in StammKellner to decide whether a table may be booked.
 * The printer and room properties cache their first lookup and write changes into the first
 * StammDatenDevice record, so that record must exist before either is used. PreisEbeneSetzen reads
 * the current GlobKellnerAngemeldet flags, so it gives the right level only after that property is
 * set.
 */
using System;
using System.ComponentModel;
using System.Linq;

using JalmeBex.Models;
using JalmeBex.Daten;

namespace JalmeBex
{
    public class Global : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts as an empty StammKellner rather than null, so property reads before login do not
        /// throw.
        /// </summary>
        private static StammKellner _KellnerAngemeldet = new StammKellner();

        // Global property
        public static StammKellner GlobKellnerAngemeldet
        {
            get { return _KellnerAngemeldet; }
            // Raises the static GlobalPropertyChanged event with the name "KellnerAngemeldet" and
            // typeof(Global) as the sender.
            set { _KellnerAngemeldet = value; OnGlobalPropertyChanged("KellnerAngemeldet"); }
        }


        /// <summary>
        /// The empty delegate means the event always has a handler, so OnGlobalPropertyChanged can
        /// invoke it without a null check.
        /// </summary>
        private static event PropertyChangedEventHandler GlobalPropertyChanged = delegate { };

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        private static void OnGlobalPropertyChanged(string propertyName)
        {
            GlobalPropertyChanged(typeof(Global), new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each new instance adds its handler to the static event, and that handler stays attached
        /// for as long as the static event lives.
        /// </summary>
        public Global()
        {
            GlobalPropertyChanged += HandleGlobalPropertyChanged;
        }

        private void HandleGlobalPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// The checks run in a fixed order, and the first one that fails decides the result:
        /// Revierzwang, then the StammKellner ranges, then the question about another operator. A
        /// result that only asks for confirmation still has Erlaubt true. Any exception, for
        /// example missing master data, is turned into a refusal carrying the exception message.
        /// </summary>
        public static Antwort_DarfAufTischBoniertWerden DarfAufTischBoniertWerden(double Tisch)
        {
            try
            {
                Antwort_DarfAufTischBoniertWerden antwort = new Antwort_DarfAufTischBoniertWerden();
                antwort.Erlaubt = false;
                antwort.NachfrageErforderlich = false;
                antwort.AntwortText = string.Empty;

                // Only entries with Wo == 1 are used below, so rooms and guests never block a
                // table.
                var tischOffenListe = VM_BonierenOffen.TischOffenAlle;
                var Bediener = Global.GlobKellnerAngemeldet;

                StammDatenDevice StammDev = SelbevikDatabase.GetStammDaten();

                // Bei Revierzwang darf nur auf dem eigenen Tisch boniert werden 
                // ab Version 1.011
                if (StammDev.RevierZwag)
                {
                    // The booking is refused only when an open entry exists for this table and its
                    // Bediener differs from the logged-in Nummer. A table that has no open entry
                    // stays free.
                    var revier = tischOffenListe.Where(num => num.Wo == 1 && num.Nummer == Tisch).OrderBy(num => num.Nummer).FirstOrDefault();
                    if (revier != null && revier.Bediener != Bediener.Nummer)
                    {
                        antwort.Erlaubt = false;
                        antwort.AntwortText = "Revierzwang";
                        return antwort;
                    }
                }

                // Sind in den Kellnerstammdaten Reviere hinterlegt, dürfen nur Objekte boniert werden die in dem Raum liegen
                // Ab Version 1.028
                if (Bediener.KellnerReviere)
                {
                    // The table passes if it lies inside any of the six inclusive RevMin/RevMax
                    // pairs. For example, with ranges 1–20 and 50–60, table 55 passes and table 30
                    // fails.
                    bool RevierErfuellt = false;

                    if (Tisch >= Bediener.RevMin1 && Tisch <= Bediener.RevMax1)
                        RevierErfuellt = true;
                    if (Tisch >= Bediener.RevMin2 && Tisch <= Bediener.RevMax2)
                        RevierErfuellt = true;
                    if (Tisch >= Bediener.RevMin3 && Tisch <= Bediener.RevMax3)
                        RevierErfuellt = true;
                    if (Tisch >= Bediener.RevMin4 && Tisch <= Bediener.RevMax4)
                        RevierErfuellt = true;
                    if (Tisch >= Bediener.RevMin5 && Tisch <= Bediener.RevMax5)
                        RevierErfuellt = true;
                    if (Tisch >= Bediener.RevMin6 && Tisch <= Bediener.RevMax6)
                        RevierErfuellt = true;

                    if (!RevierErfuellt)
                    {
                        antwort.Erlaubt = false;
                        antwort.AntwortText = "Reviergrenzen";
                        return antwort;
                    }
                }


                // Falls ein anderer Kellner bereits auf dem Tisch offen gearbeitet hat eine Frage statt an 
                if (!StammDev.RevierZwag && StammDev.TischVonAnderenKellnerBelegtFragen)
                { 
                    // This runs only without Revierzwang, because with Revierzwang the earlier
                    // check already refused foreign tables. The message names the Bediener of the
                    // first matching entry.
                    var revier = tischOffenListe.Where(num => num.Wo == 1 && num.Nummer == Tisch && num.Bediener != Bediener.Nummer).OrderBy(num => num.Nummer);
                    if (revier != null && revier.Count() > 0)
                    {
                        antwort.Erlaubt = true;
                        antwort.NachfrageErforderlich = true;
                        antwort.AntwortText = String.Format("Der Tisch {0} wird bereits von Bediener {1} benutzt!\nMöchten Sie den Tisch übnernehmen?", Tisch, revier.ToList()[0].Bediener );
                        return antwort;
                    }
                }

                antwort.Erlaubt = true;
                antwort.NachfrageErforderlich = false;
                antwort.AntwortText = string.Empty;
                return antwort;
            }
            catch (Exception e1)
            {
                // NachfrageErforderlich keeps its default value here, and Erlaubt is false.
                return new Antwort_DarfAufTischBoniertWerden() { Erlaubt = false, AntwortText = String.Format("Die Eingabe des Tisches konnte nicht überprüft werden.\n\n{0}", e1.Message) };
            }
        }
        /// <summary>
        /// Describes normal booking with Nr 0, as a ready-made value for GlobaleBewegungsart.
        /// </summary>
        public static StammBewegungsarten GlobaleBewegungsartNormaleBonierung = new StammBewegungsarten() { Nr = 0, Bezeichnung = "normale Bonierung" };

        // Global property
        public static StammRechnungsDrucker GlobalerRechnungsDrucker
        {
            get
            {
                // Loads the printer only on the first read and caches it afterwards. This needs at
                // least one StammDatenDevice record and one StammRechnungsDrucker record, because
                // indexing [0] on an empty list throws.
                if (_GlobalerRechnungsDrucker == null)
                {
                    var Stamm = SelbevikDatabase.GetItems<StammDatenDevice>().ToList()[0];
                    // -1 and 0 both mean that no printer is stored. The first printer is then
                    // chosen and its Nr is saved back, so later starts find a stored number.
                    if (Stamm.RechnungDruckerNummer==-1 || Stamm.RechnungDruckerNummer == 0)
                    {
                        _GlobalerRechnungsDrucker = SelbevikDatabase.GetItems<StammRechnungsDrucker>().ToList()[0];
                        Stamm.RechnungDruckerNummer = _GlobalerRechnungsDrucker.Nr;
                        SelbevikDatabase.SetStammDaten(Stamm);
                    }
                    else
                    {
                        var DruckerListe = SelbevikDatabase.GetItems<StammRechnungsDrucker>().ToList();

                        // If the stored Nr matches no printer, FirstOrDefault yields null, and the
                        // check below falls back to the first printer without saving it.
                        var DruckerGewaehlt = DruckerListe.Where(d => d.Nr == Stamm.RechnungDruckerNummer);
                        if (DruckerGewaehlt == null)
                            _GlobalerRechnungsDrucker = DruckerListe[0];
                        else
                            _GlobalerRechnungsDrucker = DruckerGewaehlt.FirstOrDefault();

                        if (_GlobalerRechnungsDrucker==null)
                            _GlobalerRechnungsDrucker= DruckerListe[0];
                    }

                }
                return _GlobalerRechnungsDrucker; 
            }
            // Persists the new printer's Nr at once, which needs a non-null value and an existing
            // device record.
            set 
            { 
                _GlobalerRechnungsDrucker = value;
                var Stamm = SelbevikDatabase.GetItems<StammDatenDevice>().ToList()[0];
                Stamm.RechnungDruckerNummer = _GlobalerRechnungsDrucker.Nr;
                SelbevikDatabase.SetStammDaten(Stamm);
            }
        }

        public static StammTischPlanRaum GlobalerStandardRaum
        { 
            get
            {
                // Lazily picks the room whose Nr equals StandardRaumNummer, or otherwise the first
                // room. Unlike the printer, this fallback is not written back to the master data.
                if (_GlobalerStandardRaum==null)
                {
                    var Stamm = SelbevikDatabase.GetItems<StammDatenDevice>().ToList()[0];
                        var RaumListe = SelbevikDatabase.GetItems<StammTischPlanRaum>().ToList();

                        var RaumGewaehlt = RaumListe.Where(r=>r.Nr==Stamm.StandardRaumNummer).FirstOrDefault();
                        if (RaumGewaehlt == null)
                            _GlobalerStandardRaum = RaumListe[0];
                        else
                            _GlobalerStandardRaum = RaumGewaehlt;
                }
                return _GlobalerStandardRaum;
            }
            set
            {
                _GlobalerStandardRaum = value;
                var Stamm = SelbevikDatabase.GetItems<StammDatenDevice>().ToList()[0];
                Stamm.StandardRaumNummer = _GlobalerStandardRaum.Nr;
                SelbevikDatabase.SetStammDaten(Stamm);
            }
        }

        /// <summary>
        /// The price level in force, which starts at 1. PreisEbeneSetzen recomputes it unless
        /// GlobalePreisebeneUeberschrieben is true.
        /// </summary>
        public static int GlobalePreisebene { get; set; } = 1;
        public static int GlobalePreisebeneVorgabeDurchKasse { get; set; } = 1;
        public static bool GlobalePreisebeneUeberschrieben { get; set; } = false;
        public static StammBewegungsarten GlobaleBewegungsart { get; set; }
        public static StammSortierGruppe GlobaleSortierGruppe { get; set; } 
        public static bool Storno { get; set; } = false;
        private static StammRechnungsDrucker _GlobalerRechnungsDrucker = null;
        private static StammTischPlanRaum _GlobalerStandardRaum = null;

        /// <summary>
        /// Starts from the level given by the Kasse, and the StammKellner flags override it in
        /// order, so Pr3 wins over Pr2. For example, with a Kasse default of 1 and both flags set,
        /// the result is 3. When the level is marked as overwritten, it stays unchanged. Returns
        /// false only if an exception occurs.
        /// </summary>
        public static bool PreisEbeneSetzen()
        {
            try
            {
                if (!GlobalePreisebeneUeberschrieben)
                {
                    GlobalePreisebene = GlobalePreisebeneVorgabeDurchKasse;
                    if (GlobKellnerAngemeldet.Pr2)
                        GlobalePreisebene = 2;
                    if (GlobKellnerAngemeldet.Pr3)
                        GlobalePreisebene = 3;
                }
            }

            catch (Exception)
            {

                return false;
            }

            return true;
        }
    }
}
