#pragma warning disable CS0612 // Typ oder Element ist veraltet

using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using JalmeBex.Daten;

namespace JalmeBex.Pages.BonierenTabs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TabTools : ContentPage
    {
        double width;             // width before OnSizeAllocated
        double height;             // height before OnSizeAllocated

        public TabTools()
        {
            // Zeichne Bildschirm
            this.InitializeComponent();

            // Printer and room are matched by Nr against the new lists so the global reference is
            // the same instance the picker holds; SelectedItem in NeuAnzeigen then finds it. With
            // no match (the till no longer has it) the first of the list is taken.
            List<Models.StammRechnungsDrucker> ListeDrucker = SelbevikDatabase.GetItems<Models.StammRechnungsDrucker>().ToList<Models.StammRechnungsDrucker>();
            this.PickerRechnungsdrucker.ItemsSource = ListeDrucker; // Gibt es mehrere Kassen dann in Picker laden

            // Lade globalen Drucker
            Global.GlobalerRechnungsDrucker = ListeDrucker.Where(r => r.Nr == Global.GlobalerRechnungsDrucker.Nr).FirstOrDefault() ?? ListeDrucker.FirstOrDefault(); // GLOBALER DRUCKER

            // Lade die Bereiche für die Asuwahl
            List<Models.StammTischPlanRaum> ListeRaeume = SelbevikDatabase.GetItems<Models.StammTischPlanRaum>().ToList<Models.StammTischPlanRaum>();
            this.PickerStandardraum.ItemsSource = ListeRaeume; // Lade Räume in Picker 

            // Lade globalen Räume in Picker
            Global.GlobalerStandardRaum = ListeRaeume.Where(r => r.Nr == Global.GlobalerStandardRaum.Nr).FirstOrDefault() ?? ListeRaeume.FirstOrDefault(); // GLOBALER RAUM

            // Lade die Beweungsartan für die Asuwahl
            List<Models.StammBewegungsarten> ListeBewegungsArten = SelbevikDatabase.GetItems<Models.StammBewegungsarten>().ToList<Models.StammBewegungsarten>();

            // Kellner kann nur definierte Bewegungsarten aufrufen
            List<Models.StammBewegungsarten> ListeVerfuegbarerBewegungsArten = new List<Models.StammBewegungsarten>();
            if (Global.GlobKellnerAngemeldet.BW0)
                ListeVerfuegbarerBewegungsArten.Add(Global.GlobaleBewegungsartNormaleBonierung);
            if (Global.GlobKellnerAngemeldet.BW1)
                ListeVerfuegbarerBewegungsArten.Add(ListeBewegungsArten[0]);
            if (Global.GlobKellnerAngemeldet.BW2)
                ListeVerfuegbarerBewegungsArten.Add(ListeBewegungsArten[1]);
            if (Global.GlobKellnerAngemeldet.BW3)
                ListeVerfuegbarerBewegungsArten.Add(ListeBewegungsArten[2]);
            if (Global.GlobKellnerAngemeldet.BW4)
                ListeVerfuegbarerBewegungsArten.Add(ListeBewegungsArten[3]);
            if (Global.GlobKellnerAngemeldet.BW5)
                ListeVerfuegbarerBewegungsArten.Add(ListeBewegungsArten[4]);
            if (Global.GlobKellnerAngemeldet.BW6)
                ListeVerfuegbarerBewegungsArten.Add(ListeBewegungsArten[5]);
            if (Global.GlobKellnerAngemeldet.BW7)
                ListeVerfuegbarerBewegungsArten.Add(ListeBewegungsArten[6]);
            if (Global.GlobKellnerAngemeldet.BW8)
                ListeVerfuegbarerBewegungsArten.Add(ListeBewegungsArten[7]);
            if (Global.GlobKellnerAngemeldet.BW9)
                ListeVerfuegbarerBewegungsArten.Add(ListeBewegungsArten[8]);
            if (Global.GlobKellnerAngemeldet.BW10)
                ListeVerfuegbarerBewegungsArten.Add(ListeBewegungsArten[9]);
            if (Global.GlobKellnerAngemeldet.BW11)
                ListeVerfuegbarerBewegungsArten.Add(ListeBewegungsArten[10]);
            if (Global.GlobKellnerAngemeldet.BW12)
                ListeVerfuegbarerBewegungsArten.Add(ListeBewegungsArten[11]);
            if (Global.GlobKellnerAngemeldet.BW13)
                ListeVerfuegbarerBewegungsArten.Add(ListeBewegungsArten[12]);
            if (Global.GlobKellnerAngemeldet.BW14)
                ListeVerfuegbarerBewegungsArten.Add(ListeBewegungsArten[13]);
            if (Global.GlobKellnerAngemeldet.BW15)
                ListeVerfuegbarerBewegungsArten.Add(ListeBewegungsArten[14]);
            if (Global.GlobKellnerAngemeldet.BW16)
                ListeVerfuegbarerBewegungsArten.Add(ListeBewegungsArten[15]);
            if (Global.GlobKellnerAngemeldet.BW17)
                ListeVerfuegbarerBewegungsArten.Add(ListeBewegungsArten[16]);
            if (Global.GlobKellnerAngemeldet.BW18)
                ListeVerfuegbarerBewegungsArten.Add(ListeBewegungsArten[17]);
            if (Global.GlobKellnerAngemeldet.BW19)
                ListeVerfuegbarerBewegungsArten.Add(ListeBewegungsArten[18]);
            if (Global.GlobKellnerAngemeldet.BW20)
                ListeVerfuegbarerBewegungsArten.Add(ListeBewegungsArten[19]);

            this.PickerBewegungsart.ItemsSource = ListeVerfuegbarerBewegungsArten; // Lade Bewegungsarten in Picker 

            // Lade globale Bewegungsart
            if (Global.GlobKellnerAngemeldet.BWArt == 0)
            {
                Global.GlobaleBewegungsart = Global.GlobaleBewegungsartNormaleBonierung; // Startwert setzen, wenn kein Array vorhanden ist 
            }
            else
            {
                // BWArt indexes ListeBewegungsArten directly, while the picker list is filtered by
                // BW rights, so the stored value must be a valid index into the full database
                // list; any value other than 0 that is negative or at least the list count throws
                // here.
                Global.GlobaleBewegungsart = ListeBewegungsArten[Global.GlobKellnerAngemeldet.BWArt]; // GLOBALE BEWEGUNGSART
            }

            // Lade die Sortierguppen für die Asuwahl
            List<Models.StammSortierGruppe> ListeSortiergruppe = SelbevikDatabase.GetItems<Models.StammSortierGruppe>().ToList<Models.StammSortierGruppe>();
            this.PickerSortiergruppe.ItemsSource = ListeSortiergruppe; // Lade Sortier Guppen in Picker 

            // Lade globalen Sortir Gruppen in Picker
            Global.GlobaleSortierGruppe = ListeSortiergruppe[0]; // Bestellt in PICKER 0

            // Lade Preisebenen
            this.PickerPreisebene.Items.Add("Vorgabe durch Kasse"); // Index 0 afu die Vorgabe
            if (Global.GlobKellnerAngemeldet.Preis1Umschalten)
                this.PickerPreisebene.Items.Add("Preis 1");
            if (Global.GlobKellnerAngemeldet.Preis2Umschalten)
                this.PickerPreisebene.Items.Add("Preis 2");
            if (Global.GlobKellnerAngemeldet.Preis3Umschalten)
                this.PickerPreisebene.Items.Add("Preis 3");
            if (Global.GlobKellnerAngemeldet.Preis4Umschalten)
                this.PickerPreisebene.Items.Add("Preis 4");
            if (Global.GlobKellnerAngemeldet.Preis5Umschalten)
                this.PickerPreisebene.Items.Add("Preis 5");
            if (Global.GlobKellnerAngemeldet.Preis6Umschalten)
                this.PickerPreisebene.Items.Add("Preis 6");
            if (Global.GlobKellnerAngemeldet.Preis7Umschalten)
                this.PickerPreisebene.Items.Add("Preis 7");
            if (Global.GlobKellnerAngemeldet.Preis8Umschalten)
                this.PickerPreisebene.Items.Add("Preis 8");
            if (Global.GlobKellnerAngemeldet.Preis9Umschalten)
                this.PickerPreisebene.Items.Add("Preis 9");
            if (Global.GlobKellnerAngemeldet.Preis10Umschalten)
                this.PickerPreisebene.Items.Add("Preis 10");


            // Vorgabe der Kasse im Picker auswählen
            this.PickerPreisebene.SelectedIndex = 0; // Standardmäßig den ersten Struktureintrag suchen ! = befehl

            // Preisbänderung durch Kellner nicht erlaubt -> Picker abschalten !
            if (!Global.GlobKellnerAngemeldet.PreiseUmschalten)
                this.PickerPreisebene.IsEnabled = false;

            // Setze Danach orginale Preisebene, falls Globale Preisebene auf Vorgabe steht
            Global.PreisEbeneSetzen(); // Bei Nichtvorhandensein der Preisebene SIMPLE-Preis nehmen
        }

        // Beim zeichnen der Seite 
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        // Seite wird vom Haupt MENÜ neu aufgerufen und muss die Auswahl Werte neu setzen
        public void NeuAnzeigen()
        {
            // Berechtigung STORNO

            this.btnStorno.IsVisible = Global.GlobKellnerAngemeldet.Storno;

            // Zeige änderte Löbalen Drucker, Bereich, Bewegungsart, Sortiergruppwn an

            this.PickerRechnungsdrucker.SelectedItem = Global.GlobalerRechnungsDrucker;

            this.PickerStandardraum.SelectedItem = Global.GlobalerStandardRaum;

            this.PickerBewegungsart.SelectedItem = Global.GlobaleBewegungsart;

            this.PickerSortiergruppe.SelectedItem = Global.GlobaleSortierGruppe;

            // !!! Preiseben einstellen
            if (Global.GlobalePreisebeneUeberschrieben) // Preisebene überscheiben definiert durch die Bewegungsart ?
            {
                // The entries skip the levels this waiter may not switch to, so the level's entry
                // is looked up by its text.
                this.PickerPreisebene.SelectedIndex = this.PickerPreisebene.Items.IndexOf("Preis " + Global.GlobalePreisebene);
            }
            else
            {
                this.PickerPreisebene.SelectedIndex = 0; //Zurück zur Vorgabe von der Kasse
            }

            // heutige Preisebene dem Kellner anzeigen
            this.LabelPreisebene.Text = $"Preisebene (P{Global.GlobalePreisebene})";

            // Setze aktuele SEITE um beim Aufruf vom Harupt MENÜ wieder diese Seite mit dem gespeicherten Bonieren aufzurufen
            ((Bonieren)this.Parent).LetzteSeite = this;
        }


        protected override void OnSizeAllocated(double width, double height)

        {

            base.OnSizeAllocated(width, height);

            // Layout is redone only when the size really changes, as this override can be called
            // many times with the same size.
            if (width != this.width || height != this.height)

            {

                this.width = width;

                this.height = height;

                if (width > height)    // landscape
                {
                    // Tabelle linker Tab nur bis 500 Breit lassen
                    this.Content.Margin = new Thickness(0, 0, 0, 0);
                    // The side columns are 1* each, so in landscape 4* gives the content 4/6 of
                    // the width.
                    this.ColContent.Width = new GridLength(4, GridUnitType.Star);
                }

                else
                {

                    // Tabelle linker Tab nur bis 500 Breit lassen
                    this.Content.Margin = new Thickness(0, 0, 0, 0);
                    // In portrait 500* against two 1* columns gives the content 500/502 of the
                    // width, nearly all of it.
                    this.ColContent.Width = new GridLength(500, GridUnitType.Star);
                }

            }

        }



        
        // Hauptmenü aufrufen
        void ButtonHauptMenueClicked(object sender, EventArgs e)
        {
            // The result is not awaited; the handler returns before the pop finishes.
            this.Navigation.PopToRootAsync(); // Haupt MENÜ bedienen Screen aufrufen
        }

        // STONRO wird ein der Armtur ein und ausgeschaltet
        void STORNOClicked(object sender, EventArgs e)
        {
            Global.Storno = !Global.Storno;

            // WerWoTisch 0 means no active table, so the toggle goes to the guest check tab at
            // Children[0] to fetch one; otherwise it goes to the food tab at Children[1]. Both
            // rely on the parent being a TabbedPage with at least two children.
            if (TabBonieren.MeinBinding.WerWoTisch != 0) // Aktiver Tisch ist vorhanden
            {
                // Jum Screen zu Speisenwahl
                var tabbedPageSpeise = (this.Parent as TabbedPage);
                tabbedPageSpeise.CurrentPage = tabbedPageSpeise.Children[1];

            }
            else // Aktiver Tisch ist nicht vorhanden -> HOLEN !
            {
                // Jum Screen zu GuestCheck -> TAB 1
                var tabbedPageSpeise = (this.Parent as TabbedPage);
                tabbedPageSpeise.CurrentPage = tabbedPageSpeise.Children[0];
            }
        }


        // Drucker ausgewählt
        void PickerRechnungsdruckerSelChanged(object sender, EventArgs e)
        {
            // The reference compare stops a reselect of the current item from doing anything,
            // which matters most for the booking type handler, where a change also clears the
            // table and seat.
            if (Global.GlobalerRechnungsDrucker != (Models.StammRechnungsDrucker)PickerRechnungsdrucker.SelectedItem) // JETZIGE AUSWAHL ?
            {
                // Setting ItemsSource or a null selection fires this event with no item; this
                // keeps the global from being cleared then.
                if (PickerRechnungsdrucker.SelectedItem != null) // Irgend etwas soll ausgewählt werden
                {
                    Global.GlobalerRechnungsDrucker = (Models.StammRechnungsDrucker)PickerRechnungsdrucker.SelectedItem; // Globale Variable setzen um den den ausgewählten einem anderen Objekt vergeben zu können
                }
            }
        }

        // Bereich ausgewählt
        void PickerStandardraumSelChanged(object sender, EventArgs e)
        {
            if (Global.GlobalerStandardRaum != (Models.StammTischPlanRaum)PickerStandardraum.SelectedItem) // JETZIGE AUSWAHL ?
            {
                if (PickerStandardraum.SelectedItem != null) // Irgend etwas soll ausgewählt werden
                {
                    Global.GlobalerStandardRaum = (Models.StammTischPlanRaum)PickerStandardraum.SelectedItem; // Globale Variable setzen um den den ausgewählten einem anderen Objekt vergeben zu können
                }
            }
        }

        // Bewegungsart ausgewählt
        void PickerBewegungsartSelChanged(object sender, EventArgs e)
        {
            if (Global.GlobaleBewegungsart != (Models.StammBewegungsarten)PickerBewegungsart.SelectedItem) // JETZIGE AUSWAHL ?
            {
                // Unlike printer and room, no null check is made here, so a null selection would
                // throw on reading Bezeichnung.
                Global.GlobaleBewegungsart = (Models.StammBewegungsarten)PickerBewegungsart.SelectedItem; // Globale Variable setzen um den den ausgewählten einem anderen Objekt vergeben zu können
                TabBonieren.MeinBinding.WerWoText = Global.GlobaleBewegungsart.Bezeichnung; // WER WO WAS anzeigen
                // A new booking type drops the active table and seat, so the next booking has to
                // fetch them again.
                TabBonieren.MeinBinding.WerWoTisch = 0; // kein Tisch -> holen
                TabBonieren.MeinBinding.WerWoWo = 0; // kein Platz -> holen

                // bei besonderer Bewegungsart auf die Speisenwahl wechseln
                if (Global.GlobaleBewegungsart.Nr != 0) // normales aufrufen vom Haupt Bildschirm ?
                {
                    // Jum Screen zu Speisenwahl
                    var tabbedPageSpeise = (this.Parent as TabbedPage);
                    tabbedPageSpeise.CurrentPage = tabbedPageSpeise.Children[1];
                }
            }
        }

        // Sortiergruppe ausgewählt
        void PickerSortiergruppeSelChanged(object sender, EventArgs e)
        {
            if (Global.GlobaleSortierGruppe != (Models.StammSortierGruppe)PickerSortiergruppe.SelectedItem) // JETZIGE AUSWAHL ?
            {
                Global.GlobaleSortierGruppe = (Models.StammSortierGruppe)PickerSortiergruppe.SelectedItem; // Globale Variable setzen um den den ausgewählten einem anderen Objekt vergeben zu können
            }
        }

        // Preisebene ausgewählt
        void PickerPreisebeneSelChanged(object sender, EventArgs e)
        {
            // Preisebene ändern
            if(this.PickerPreisebene.SelectedIndex == 0)
            {
                Global.GlobalePreisebeneUeberschrieben = false; // Vorgaben Preis von WT020
            }
            else
            {
                Global.GlobalePreisebeneUeberschrieben = true;
                // The level number is read from the entry's text ("Preis 3"), as the entries skip
                // the levels this waiter may not switch to; index 0 is the till default and never
                // gets here.
                Global.GlobalePreisebene = int.Parse(this.PickerPreisebene.SelectedItem.ToString().Substring("Preis ".Length)); // Neuen übertragen als globale Preisebene übetragen die auch für jeden Artikel gebraucht werden kann
            }
           
            // Called after each change so the global level falls back as the constructor's call
            // notes when this level has no price.
            Global.PreisEbeneSetzen(); // Gültigen Preis auswählen, falls Preis nicht vorhanden ist -> Standard Preis

            // heutige Preisebene dem Kellner anzeigen
            this.LabelPreisebene.Text = $"Preisebene (P{Global.GlobalePreisebene})";
        }

    }// *TabTools
}

#pragma warning restore CS0612 // Typ oder Element ist veraltet
