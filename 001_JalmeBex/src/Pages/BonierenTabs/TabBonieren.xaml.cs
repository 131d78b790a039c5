/*
 * Lets an operator build up an order of articles on this page and send it to the till. The
 * constructor fills one grid with main-group buttons and another with quick buttons from stored
 * master data. A main-group tap swaps in that group's article buttons. An article or quick-button
 * tap becomes a line in the static MeinBinding.ArtikelAnzeigen, after awaiting any sub-pages
 * (preparation, side dishes, free price or text, weight) through SeiteAbwarten. Chosen side dishes
 * go into the static BeilagenAlle and are linked to their line by BeilagenNummer. MeinBinding must
 * be assigned before the constructor runs, and the page must be a child of Bonieren inside a
 * navigation stack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using JalmeBex.Daten;
using JalmeBex.Funk;
using JalmeBex.Models;
using JalmeBex.Services;


using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalmeBex.Pages.BonierenTabs;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class TabBonieren : ContentPage
{
    /// <summary>
    /// Last allocated width and height, starting at 0, so OnSizeAllocated only reworks the layout
    /// when the size really changes.
    /// </summary>
    private double width;
    private double height;

    /// <summary>
    /// Read once at construction; later used for the landscape quick-button setting and the "Bon
    /// &amp; Rech" flag.
    /// </summary>
    private StammDatenDevice MeineStammDaten = SelbevikDatabase.GetStammDaten();

    /// <summary>
    /// Re-entry guard: stays true while ButtonTaste_Clicked awaits its sub-pages, so further taps
    /// during that time are ignored.
    /// </summary>
    bool TasteInArtbeit = false;

    private IEnumerable<StammTasten> TastenAlle = new List<StammTasten>();
    /// <summary>
    /// Quick-button records, looked up by Nummer when the quick-button grid is built.
    /// </summary>
    private IEnumerable<StammSchnellTasten> SchnellTastenAlle = new List<StammSchnellTasten>();

    int ZuletzAngezeigteHauptgruppe = -1;
    /// <summary>
    /// The first main-group button created (idx 0, bottom row, first column); every return to the
    /// main groups scrolls back to it.
    /// </summary>
    Button ButtomHauptTaste;

    /// <summary>
    /// Ensures the row-height adjustment in OnAppearing runs only on the first appearance.
    /// </summary>
    bool TastenHoeheGestetzt = false;

    /// <summary>
    /// Stored height percent as a factor, e.g. 80 percent gives 0.8; it scales the height of every
    /// main-group button.
    /// </summary>
    double AlleTastenHoeheBenutzerFaktor = 1;

    /// <summary>
    /// Shared by every instance of the page; the constructor reads ArtikelAnzeigen and writes
    /// Bediener, so it must already be set.
    /// </summary>
    public static VM_Bonieren MeinBinding;
    /// <summary>
    /// Number of main-group rows to show; each row takes 10 entries from the main-button list in
    /// order.
    /// </summary>
    int HauptTasenReihenAnzeigen = 4;
    /// <summary>
    /// Set by a pre-article button (ArtType 1); it changes only the next real article and is then
    /// cleared.
    /// </summary>
    bool VorabArtikelBehandeln = false;
    Models.StammVorabArt VorabArtikel = new Models.StammVorabArt();
    int AnzahlDerGesperrtenArtikel = 0;

    // Beilagen aller Artikel der Liste, verbunden über BeilagenNummer = BeilagenNummerAufBon;
    // statisch wie MeinBinding, damit sie zur Liste passen.
    static List<StammBeilagen> BeilagenAlle = new List<StammBeilagen>();
    /// <summary>
    /// Running side-dish link number: the first article with side dishes gets 1, the next 2, and so
    /// on. It is static like BeilagenAlle and is not reset when that list is cleared.
    /// </summary>
    static int BeilagenNummerLetzte = 0;

    public TabBonieren()
    {
        InitializeComponent();

        // A stored value of 0 means unset, so 4 rows are used.
        HauptTasenReihenAnzeigen = MeineStammDaten.AnzeigeHaupTastenReihen;
        if (HauptTasenReihenAnzeigen == 0)
        {
            HauptTasenReihenAnzeigen = 4;
        }

        int idx = 0;

        Xamarin.Forms.Button ART = null;
        Xamarin.Forms.Label LBL = null;

        // TASTEN

        bool lblIstErforderlich = false;

        StammDatenDevice ListStDt = SelbevikDatabase.GetStammDaten();

        // A percent below 25 (factor under 0.25, e.g. a stored 0) counts as invalid: the factor
        // becomes 1 and 100 is written back to the stored data.
        AlleTastenHoeheBenutzerFaktor = ListStDt.AnzeigeTastenHeightProzent / 100d;
        if (AlleTastenHoeheBenutzerFaktor < 0.25)
        {
            AlleTastenHoeheBenutzerFaktor = 1;
            StammDatenDevice StDaten = SelbevikDatabase.GetStammDaten();
            StDaten.AnzeigeTastenHeightProzent = 100;
            SelbevikDatabase.SetStammDaten(StDaten);
        }

        // Picks image, header text and background from the Balance flag in the stored data.
        if (SelbevikDatabase.GetStammDaten().Balance == true)
        {
            imgSelbevik.Source = "Lanviren.jpg";
            labHeader.Text = "Balance Funkbonieren";
            this.BackgroundColor = Color.White;
        }
        else
        {
            imgSelbevik.Source = "Selbevik.png";
            labHeader.Text = "Selbevik Funkbonieren";

        }

        this.BindingContext = MeinBinding;
        ListArtikel.ItemsSource = MeinBinding.ArtikelAnzeigen;

        // The operator text shows the price level before the name, e.g. level 2 gives "P2 "
        // followed by the name.
        MeinBinding.Bediener = Global.GlobKellnerAngemeldet.Nummer;
        MeinBinding.BedienerText = string.Format("P{0} ", Global.GlobalePreisebene) + Global.GlobKellnerAngemeldet.Name;

        // GRIDS WERDEN DYNAMISCH BEFÜLLT

        TastenAlle = SelbevikDatabase.GetStammTastenAlle();
        SchnellTastenAlle = SelbevikDatabase.GetStammSchnellTastenAlle();

        List<StammTastenHaupt> TastenHauptAlle = SelbevikDatabase.GetStammTastenHauptAlle();

        if (DependencyService.Get<Services.IHarwareDevice>().ShowOS().ToUpper().Contains("IOS"))
        {
            lblIstErforderlich = true;
        }
        lblIstErforderlich = true;

        idx = 0;
        // Rows are filled from the bottom grid row (3) upward, and idx walks the main-button list
        // in order. With 2 rows, grid rows 3 and 2 take entries 0 to 19. The list needs at least
        // 10 entries per shown row.
        for (int gridreihen = 3; gridreihen >= (4 - HauptTasenReihenAnzeigen); gridreihen--)
        {
            for (int buttonreihen = 0; buttonreihen < 10; buttonreihen++)
            {
                StammTastenHaupt ListHaupt = TastenHauptAlle[idx];

                // In the label variant, a Label carries text and colours and a transparent
                // bordered Button is added afterwards to the same cell, so it lies on top and
                // takes the tap.
                if (lblIstErforderlich)
                {
                    LBL = new Xamarin.Forms.Label();
                    LBL.HorizontalOptions = LayoutOptions.FillAndExpand;
                    LBL.VerticalOptions = LayoutOptions.FillAndExpand;

                    LBL.HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center;
                    LBL.VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center;

                    LBL.IsVisible = ListHaupt.Sichtbar;
                    // Height follows the user factor, e.g. 70 × 0.8 = 56; width stays 70.
                    LBL.HeightRequest = 70 * AlleTastenHoeheBenutzerFaktor;
                    LBL.WidthRequest = 70;
                    LBL.Margin = 0;
                    LBL.Text = ListHaupt.Beschriftung;
                    LBL.BackgroundColor = FarbeVB6toNET(ListHaupt.TasteBackColor);
                    LBL.TextColor = FarbeVB6toNET(ListHaupt.TasteForeColor);

                    ART = new Xamarin.Forms.Button();
                    ART.IsVisible = ListHaupt.Sichtbar;
                    ART.HeightRequest = 70 * AlleTastenHoeheBenutzerFaktor;
                    ART.WidthRequest = 70;
                    ART.Margin = 0;
                    ART.Text = string.Empty;
                    ART.BackgroundColor = Color.Transparent;
                    ART.TextColor = Color.Transparent;
                    ART.BorderWidth = 1;
                    // The main-group number, read back as an int in ButtonHaupttaste_Clicked.
                    ART.CommandParameter = ListHaupt.Nummer;
                }
                else
                {

                    ART = new Xamarin.Forms.Button();
                    ART.IsVisible = ListHaupt.Sichtbar;
                    ART.HeightRequest = 70;
                    ART.WidthRequest = 70;
                    ART.Margin = 0;
                    ART.Text = ListHaupt.Beschriftung;
                    ART.BackgroundColor = FarbeVB6toNET(ListHaupt.TasteBackColor);
                    ART.TextColor = FarbeVB6toNET(ListHaupt.TasteForeColor);
                    ART.BorderWidth = 1;
                    ART.CommandParameter = ListHaupt.Nummer;

                }
                ART.Clicked += ButtonHaupttaste_Clicked;

                if (lblIstErforderlich)
                {
                    GridHauptTasten.Children.Add(LBL, buttonreihen, gridreihen);
                }
                GridHauptTasten.Children.Add(ART, buttonreihen, gridreihen);

                if (idx == 0) { ButtomHauptTaste = ART; }

                idx++;
            }
        }

        // The page starts on the main groups; the scroll here is not awaited.
        ScrollTasten.IsVisible = false;
        ScrollHauptTasten.IsVisible = true;
        ScrollHauptTasten.ScrollToAsync(ButtomHauptTaste, ScrollToPosition.Start, false);

        // SCHNELLTASTEN
        GridSchnellTasten.IsVisible = true;
        idx = 0;
        lblIstErforderlich = true;
        // Quick buttons fill 11 rows from row 1 in two columns. idx advances even where no button
        // exists, so Nummer n always lands at row 1 + n/2, column n%2, e.g. Nummer 5 goes to row
        // 3, column 1.
        for (int reihe = 1; reihe <= 11; reihe++)
        {
            for (int spalte = 0; spalte <= 1; spalte++)
            {

                StammSchnellTasten Taste = SchnellTastenAlle.Where(i => i.Nummer == idx).FirstOrDefault();
                if (Taste != null)
                {
                    if (Taste.Sichtbar == true)
                    {
                        // FirstOrDefault yields 0 when the number is not in the blocked list, so
                        // an ArtNr of 0 never counts as blocked. When the list is empty, the
                        // stored Bonsperre flag is left as it is.
                        if (Definitionen.GesperrteArtikel.Count > 0)
                        {
                            int gesperrteArtNr = Definitionen.GesperrteArtikel.Where(i => i == Taste.ArtNr).FirstOrDefault();
                            if (gesperrteArtNr != 0)
                            {
                                Taste.Bonsperre = true;
                            }
                            else
                            {
                                Taste.Bonsperre = false;
                            }
                        }

                        if (lblIstErforderlich)
                        {
                            LBL = new Xamarin.Forms.Label();
                            LBL.HorizontalOptions = LayoutOptions.FillAndExpand;
                            LBL.VerticalOptions = LayoutOptions.FillAndExpand;

                            LBL.HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center;
                            LBL.VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center;

                            // Quick buttons have a fixed 39 × 88 size and are not scaled by the
                            // height factor.
                            LBL.HeightRequest = 39;
                            LBL.WidthRequest = 88;
                            LBL.Text = Taste.Beschriftung;
                            LBL.BackgroundColor = FarbeVB6toNET(Taste.TasteBackColor);
                            LBL.TextColor = Color.Black;

                            ART = new Xamarin.Forms.Button();

                            ART.WidthRequest = 88;
                            ART.Text = string.Empty;
                            ART.BackgroundColor = Color.Transparent;
                            ART.TextColor = Color.Transparent;
                            ART.BorderWidth = 1;
                            // The whole quick-button record rides along, so the click handler
                            // needs no lookup.
                            ART.CommandParameter = Taste;
                            ART.IsEnabled = !Taste.Bonsperre;
                        }
                        else
                        {
                            ART = new Xamarin.Forms.Button();

                            ART.WidthRequest = 88;
                            ART.Text = Taste.Beschriftung;
                            ART.BackgroundColor = FarbeVB6toNET(Taste.TasteBackColor);
                            ART.BorderWidth = 1;
                            ART.CommandParameter = Taste;
                            ART.IsEnabled = !Taste.Bonsperre;
                        }

                        if (lblIstErforderlich)
                        {
                            GridSchnellTasten.Children.Add(LBL, spalte, reihe);
                            // Breite and Hoehe become column and row spans, applied to both the
                            // label and the button so they cover the same cells.
                            if (Taste.Breite != 1)
                            {
                                Grid.SetColumnSpan(LBL, Taste.Breite);
                            }
                            if (Taste.Hoehe != 1)
                            {
                                Grid.SetRowSpan(LBL, Taste.Hoehe);
                            }
                        }

                        GridSchnellTasten.Children.Add(ART, spalte, reihe);
                        ART.Clicked += ButtonSchellTaste_Clicked;
                        if (Taste.Breite != 1)
                        {
                            Grid.SetColumnSpan(ART, Taste.Breite);
                        }
                        if (Taste.Hoehe != 1)
                        {
                            Grid.SetRowSpan(ART, Taste.Hoehe);
                        }


                    }
                }
                idx++;
            }
        }

        // With the close-with-invoice setting, the booking button reads "Bon & Rech" in blue;
        // otherwise it shows plain booking in green.
        if (ListStDt.BonierungenMitRechnungAbschliessen)
        {
            BonierenButton.Text = "Bon &\nRech";
            BonierenButton.BackgroundColor = (Color)Application.Current.Resources["Selbevik_Blau"];
        }
        else
        {
            BonierenButton.Text = "bonieren";
            BonierenButton.BackgroundColor = (Color)Application.Current.Resources["Selbevik_Gruen"];
        }
    }

    /// <summary>
    /// Refreshes the page state. The info frame turns red in storno mode. Without a table and with
    /// movement type 0, both grids are disabled and Warung is shown. Coming from TabOffen resets
    /// the view to the main groups. The page then records itself as LetzteSeite, which requires
    /// Parent to be a Bonieren.
    /// </summary>
    public async void NeuAnzeigen()
    {
        if (Global.Storno)
        {
            frmInfo.BackgroundColor = (Color)Application.Current.Resources["Selbevik_Rot"];
        }
        else
        {
            frmInfo.BackgroundColor = Color.Default;
        }

        // Matches the quick-button header to the measured height of the dummy button.
        SchnellTastenHeader.HeightRequest = DummyTastenHeight.Height;

        if (MeinBinding.WerWoTisch == 0 && Global.GlobaleBewegungsart.Nr == 0)
        {
            GridHauptTasten.IsEnabled = false;
            GridSchnellTasten.IsEnabled = false;
            Warung.IsVisible = true;
        }
        else
        {
            Warung.IsVisible = false;
            GridHauptTasten.IsEnabled = true;
            GridSchnellTasten.IsEnabled = true;
        }

        if (((Bonieren)Parent).LetzteSeite is TabOffen)
        {
            ScrollHauptTastenImmerSichtbar.IsVisible = false;
            TastenCloseButton.IsVisible = false;
            ScrollTasten.IsVisible = false;
            ScrollHauptTasten.IsVisible = true;
            await ScrollHauptTasten.ScrollToAsync(ButtomHauptTaste, ScrollToPosition.Start, false);
        }
        ((Bonieren)Parent).LetzteSeite = this;
        MeinBinding.BedienerText = string.Format("P{0} ", Global.GlobalePreisebene) + Global.GlobKellnerAngemeldet.Name;
    }

    /// <summary>
    /// Runs only when the factor is not 1 and only once. The row height becomes 75 per row times
    /// the factor, e.g. 4 rows at 0.8 give 240; the view then scrolls to the first main button and
    /// switches to horizontal scrolling.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();

        SchnellTastenHeader.HeightRequest = DummyTastenHeight.Height;

        if (AlleTastenHoeheBenutzerFaktor != 1)
        {
            if (!TastenHoeheGestetzt)
            {
                TastenHoeheGestetzt = true;
                ReiheTasten.Height = (75 * HauptTasenReihenAnzeigen) * AlleTastenHoeheBenutzerFaktor;
                await ScrollHauptTasten.ScrollToAsync(ButtomHauptTaste, ScrollToPosition.Start, false);
                ScrollHauptTasten.Orientation = ScrollOrientation.Horizontal;
            }
        }
    }

    /// <summary>
    /// In landscape (width greater than height), the quick-button column is shown only if the
    /// stored setting allows it; portrait always hides it. Both branches check IsVisible first, so
    /// column widths change only on an actual switch.
    /// </summary>
    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        if (width != this.width || height != this.height)
        {
            this.width = width;
            this.height = height;

            // Portrait/landscape has changed:  update layout
            if (width > height)  // Landscape mode
            {
                if (MeineStammDaten.QuerformatSchnelltastenZeigen == true)
                {
                    if (GridSchnellTasten.IsVisible == false)
                    {
                        QuerFormat.Width = new GridLength(2, GridUnitType.Star);
                        GridSchnellTasten.IsVisible = true;
                    }
                    TastenBoniere.Width = new GridLength(200);
                }
                else
                {
                    if (GridSchnellTasten.IsVisible == true)
                    {
                        QuerFormat.Width = new GridLength(0);
                        TastenBoniere.Width = new GridLength(1, GridUnitType.Auto);
                        GridSchnellTasten.IsVisible = false;
                    }
                }
            }
            else                // Portrait mode
            {
                if (GridSchnellTasten.IsVisible == true)
                {
                    QuerFormat.Width = new GridLength(0);
                    TastenBoniere.Width = new GridLength(1, GridUnitType.Auto);
                    GridSchnellTasten.IsVisible = false;
                }
            }
        }
    }

    #region FarbeVB6toNET

    /// <summary>
    /// Unpacks an int with red in the low byte, green in the next and blue in the third; the top
    /// byte is ignored. For example, 0x00FF8000 gives red 0x00, green 0x80, blue 0xFF. One special
    /// value maps straight to LightGray.
    /// </summary>
    private Xamarin.Forms.Color FarbeVB6toNET(int Farbe)
    {

        if (Farbe == -2147483633)
        {
            return Xamarin.Forms.Color.LightGray;
        }
        int Rot = Farbe & 0xFF;
        int Grun = (Farbe >> 8) & 0xFF;
        int Blau = (Farbe >> 16) & 0xFF;

        return Xamarin.Forms.Color.FromRgb(Rot, Grun, Blau);
    }

    #endregion

    /// <summary>
    /// Shows the article buttons of the tapped group through TastenAnzeigen, then swaps from the
    /// main-group scroll to the article scroll at its top. If anything throws, the view falls back
    /// to the main groups.
    /// </summary>
    private void ButtonHaupttaste_Clicked(object sender, EventArgs e)
    {
        try
        {
            Xamarin.Forms.Button Haupttaste = (Button)sender;

            TastenAnzeigen((int)Haupttaste.CommandParameter);

            TastenCloseButton.IsVisible = true;
            ScrollTasten.IsVisible = true;
            ScrollHauptTasten.IsVisible = false;
            ScrollTasten.ScrollToAsync(0, 0, false);
        }
        catch (Exception ex)
        {
            TastenCloseButton.IsVisible = false;
            ScrollTasten.IsVisible = false;
            ScrollHauptTasten.IsVisible = true;
        }
    }

    /// <summary>
    /// Checks the block list again at tap time: a blocked article disables its button and adds
    /// nothing. Otherwise the quick-button fields are copied into a StammTasten and passed on a
    /// fresh Button to ButtonTaste_Clicked, so both kinds of button share one path. Any exception
    /// leaves the list unchanged.
    /// </summary>
    private void ButtonSchellTaste_Clicked(object sender, EventArgs e)
    {
        try
        {
            Xamarin.Forms.Button Taste = (Button)sender;

            StammSchnellTasten ArtikelSchnellTaste = (StammSchnellTasten)Taste.CommandParameter;
            if (Definitionen.GesperrteArtikel.Count > 0)
            {
                int gesperrteArtNr = Definitionen.GesperrteArtikel.Where(i => i == ArtikelSchnellTaste.ArtNr).FirstOrDefault();
                if (gesperrteArtNr != 0)
                {
                    Taste.IsEnabled = false;
                    return;
                }
            }

            StammTasten MeineTast = new StammTasten();
            MeineTast.ArtNr = ArtikelSchnellTaste.ArtNr;
            MeineTast.ArtType = ArtikelSchnellTaste.ArtType;
            MeineTast.Beschriftung = ArtikelSchnellTaste.Beschriftung;
            MeineTast.Bonsperre = ArtikelSchnellTaste.Bonsperre;
            MeineTast.Breite = ArtikelSchnellTaste.Breite;
            MeineTast.FBold = ArtikelSchnellTaste.FBold;
            MeineTast.FItalic = ArtikelSchnellTaste.FItalic;
            MeineTast.FStrike = ArtikelSchnellTaste.FStrike;
            MeineTast.FUnderline = ArtikelSchnellTaste.FUnderline;
            MeineTast.Hoehe = ArtikelSchnellTaste.Hoehe;
            MeineTast.Id = ArtikelSchnellTaste.Id;
            MeineTast.Nummer = ArtikelSchnellTaste.Nummer;
            MeineTast.Sichtbar = ArtikelSchnellTaste.Sichtbar;
            MeineTast.TasteBackColor = ArtikelSchnellTaste.TasteBackColor;
            MeineTast.TasteForeColor = ArtikelSchnellTaste.TasteForeColor;

            Button ButtomSchell = new Button
            {
                CommandParameter = MeineTast,
            };

            ButtonTaste_Clicked(ButtomSchell, e);
        }
        catch (Exception ex)
        {


        }
    }

    /// <summary>
    /// Artikeltaste; CommandParameter ist die StammTasten. ArtType 0 Artikel, 1 Vorabartikel (ändert
    /// den nächsten Artikel), 2 Bon-Info-Artikel (die Zahl steht in PreisBonieren).
    /// </summary>
    private async void ButtonTaste_Clicked(object sender, EventArgs e)
    {
        // Ignores the tap while an earlier one is still awaiting its sub-pages; the finally block
        // clears the flag.
        if (TasteInArtbeit)
            return;
        TasteInArtbeit = true;
        try
        {
            StammTasten Taste = (StammTasten)((Button)sender).CommandParameter;
            StammArtikel Artikel;

            // A pre-article only stores itself for the next article and adds no line. If the
            // lookup returns null, the pending state is cleared.
            if (Taste.ArtType == 1)
            {
                VorabArtikel = SelbevikDatabase.GetStammVorabArtikel(Taste.ArtNr);
                VorabArtikelBehandeln = VorabArtikel != null;
                return;
            }
            if (Taste.ArtType == 2)
            {
                StammBonInfoArt Info = SelbevikDatabase.GetStammBonInfoArtikel(Taste.ArtNr);
                // Bon-info lines are built from the info record. ZahlEingeben maps to FreiPreis,
                // so the free-price page asks for the number.
                Artikel = new StammArtikel() { Nr = Info.Nr, ArtText = Info.Bezeichnung, BonInfoArt = true, FreiPreis = Info.ZahlEingeben };
            }
            else
            {
                Artikel = SelbevikDatabase.GetStammArtikel(Taste.ArtNr);
                // Missing, button-blocked, article-blocked or listed-blocked articles all stop
                // here with a message.
                if (Artikel == null || Taste.Bonsperre || Artikel.BonierSperre || Definitionen.GesperrteArtikel.Contains(Taste.ArtNr))
                {
                    await DisplayAlert("Bonieren", string.Format("{0} ist gesperrt.", Taste.Beschriftung), "OK");
                    return;
                }
                // Prices are indexed by price level 1 to 10, e.g. level 3 picks ArtPreis3. A level
                // outside 1 to 10 throws, and the catch below shows the message.
                double[] Preise = { Artikel.ArtPreis1, Artikel.ArtPreis2, Artikel.ArtPreis3, Artikel.ArtPreis4, Artikel.ArtPreis5,
                    Artikel.ArtPreis6, Artikel.ArtPreis7, Artikel.ArtPreis8, Artikel.ArtPreis9, Artikel.ArtPreis10 };
                Artikel.PreisBonieren = Preise[Global.GlobalePreisebene - 1];
                // Ohne Preis in der Preisebene gilt Preis 1
                if (Artikel.PreisBonieren == 0)
                    Artikel.PreisBonieren = Artikel.ArtPreis1;
                Artikel.Menge = 1;

                if (VorabArtikelBehandeln)
                {
                    // For example, price 4.00 with Mal 2, Dividiert 1, Plus 0.5 and Minus 0 gives
                    // 8.5. TxtHinten puts the pre-article text after the article text instead of
                    // before it.
                    Artikel.PreisBonieren = Artikel.PreisBonieren * VorabArtikel.Mal / VorabArtikel.Dividiert + VorabArtikel.Plus - VorabArtikel.Minus;
                    Artikel.ArtText = VorabArtikel.TxtHinten ? Artikel.ArtText + " " + VorabArtikel.Text : VorabArtikel.Text + " " + Artikel.ArtText;
                    Artikel.LagerMal = VorabArtikel.LagerMal;
                    Artikel.LagerDiv = VorabArtikel.LagerDividiert;
                    Artikel.LagerPlus = VorabArtikel.LagerPlus;
                    Artikel.LagerMinus = VorabArtikel.LagerMinus;
                    VorabArtikelBehandeln = false;
                }
            }
            // Stamps the line with the current price level, operator, table, place, movement type
            // and sort group.
            Artikel.PreisEbene = Global.GlobalePreisebene;
            Artikel.Bediener = MeinBinding.Bediener;
            Artikel.Tisch = MeinBinding.WerWoTisch;
            Artikel.Wo = MeinBinding.WerWoWo;
            Artikel.WerWoText = MeinBinding.WerWoText;
            Artikel.Bewegungsart = Global.GlobaleBewegungsart.Nr;
            Artikel.SortierGruppe = Global.GlobaleSortierGruppe.Sortierung;

            // Sub-pages open one after another in a fixed order: preparation, side dishes, free
            // price or text, then weight. Each is fully closed before the next opens.
            if (Artikel.ZubereitungsArten)
            {
                BonierenArtikel.Zubereitungsart Zub = new BonierenArtikel.Zubereitungsart(Artikel);
                await SeiteAbwarten(Zub);
            }
            if (Artikel.BeilagenGruppe != 0)
            {
                BonierenArtikel.Beilagen Beil = new BonierenArtikel.Beilagen() { ArtikelZurBeilage = Artikel, BeilagenGruppe = SelbevikDatabase.GetStammBeilagenGruppe(Artikel.BeilagenGruppe) };
                await SeiteAbwarten(Beil);
                // The link number is assigned after the side-dish page closes, even if nothing was
                // picked. Only entries with Ausgesucht not 0 are kept.
                Artikel.BeilagenNummer = ++BeilagenNummerLetzte;
                foreach (StammBeilagen Beilage in Beil.BeilagenAusgesucht.Where(b => b.Ausgesucht != 0))
                {
                    Beilage.BeilagenNummerAufBon = Artikel.BeilagenNummer;
                    BeilagenAlle.Add(Beilage);
                }
            }
            if (Artikel.FreiPreis || Artikel.FreiText)
            {
                BonierenArtikel.FreiPreisText Frei = new BonierenArtikel.FreiPreisText() { Artikel = Artikel };
                await SeiteAbwarten(Frei);
            }
            if (Artikel.GewichtsEingabe)
            {
                BonierenArtikel.Gewicht Gew = new BonierenArtikel.Gewicht() { Artikel = Artikel };
                await SeiteAbwarten(Gew);
            }

            MeinBinding.ArtikelAnzeigen.Add(Artikel);
        }
        catch (Exception ex)
        {
            await DisplayAlert("Bonieren", ex.Message, "OK");
        }
        finally
        {
            // Reached on every exit, including the early returns for pre-articles and blocked
            // articles.
            TasteInArtbeit = false;
        }
    }

    /// <summary>
    /// Zeigt eine Artikelseite und wartet, bis sie geht; ihr OnDisappearing hat die Werte dann übernommen.
    /// </summary>
    private async Task SeiteAbwarten(Page Seite)
    {
        // Continuations run asynchronously, so the awaiting code does not run inside the
        // Disappearing handler. TrySetResult makes a repeated Disappearing harmless. Navigation
        // requires the page to be in a navigation stack.
        TaskCompletionSource<bool> Geschlossen = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        Seite.Disappearing += (s, e) => Geschlossen.TrySetResult(true);
        await Navigation.PushAsync(Seite);
        await Geschlossen.Task;
    }

    /// <summary>
    /// Bon-info lines keep their quantity; plus has no effect on them.
    /// </summary>
    private void Plus_Clicked(object sender, EventArgs e)
    {
        StammArtikel Artikel = (StammArtikel)((BindableObject)sender).BindingContext;
        if (!Artikel.BonInfoArt)
            Artikel.Menge++;
    }

    /// <summary>
    /// Unter 1 nur bei Storno, siehe StammArtikel.Menge.
    /// </summary>
    private void Minus_Clicked(object sender, EventArgs e)
    {
        StammArtikel Artikel = (StammArtikel)((BindableObject)sender).BindingContext;
        if (!Artikel.BonInfoArt)
            Artikel.Menge--;
    }

    /// <summary>
    /// Opens the details for a line together with its side dishes, found by BeilagenNummer. An
    /// immediate storno removes the line and exactly those side dishes.
    /// </summary>
    private async void Menue_Clicked(object sender, EventArgs e)
    {
        StammArtikel Artikel = (StammArtikel)((BindableObject)sender).BindingContext;
        List<StammBeilagen> Beilagen = BeilagenAlle.Where(b => b.BeilagenNummerAufBon == Artikel.BeilagenNummer).ToList();
        BonierenArtikelDetails Details = new BonierenArtikelDetails(Artikel, Beilagen);
        await SeiteAbwarten(Details);

        if (Details.SofortStorno)
        {
            MeinBinding.ArtikelAnzeigen.Remove(Artikel);
            BeilagenAlle.RemoveAll(b => Beilagen.Contains(b));
        }
        else
        {
            // Der Preis meldet keine Änderung, die Zeile wird neu gezeichnet
            MeinBinding.ArtikelAnzeigen[MeinBinding.ArtikelAnzeigen.IndexOf(Artikel)] = Artikel;
        }
    }

    /// <summary>
    /// Returns from the article buttons to the main groups and hides the always-visible main bar.
    /// </summary>
    private async void TastenClose_Clicked(object sender, EventArgs e)
    {
        ScrollHauptTastenImmerSichtbar.IsVisible = false;
        TastenCloseButton.IsVisible = false;
        ScrollTasten.IsVisible = false;
        ScrollHauptTasten.IsVisible = true;
        await ScrollHauptTasten.ScrollToAsync(ButtomHauptTaste, ScrollToPosition.Start, false);
    }

    /// <summary>
    /// Sendet jede noch nicht gesendete Zeile mit ihren Beilagen, dann den Bonierbefehl; die Kasse
    /// druckt den Bon. Danach ist die Liste leer, bei "Bon & Rech" folgt die Rechnung des Platzes.
    /// </summary>
    private async void BonierenButton_ClickedAsync(object sender, EventArgs e)
    {
        // An empty list sends nothing; the button stays disabled during the transfer to prevent a
        // second send.
        if (MeinBinding.ArtikelAnzeigen.Count == 0)
            return;
        BonierenButton.IsEnabled = false;
        try
        {
            Uebertragen FNK = new Uebertragen();
            // Iterates a snapshot. Each line is marked sent only after it and its side dishes went
            // out, so if a later transfer throws, a retry skips the lines already sent.
            foreach (StammArtikel Artikel in MeinBinding.ArtikelAnzeigen.Where(a => !a.AnKasseGesendet).ToList())
            {
                await FNK.BoniereArtikelUebertragen(Artikel);
                foreach (StammBeilagen Beilage in BeilagenAlle.Where(b => b.BeilagenNummerAufBon == Artikel.BeilagenNummer))
                {
                    await FNK.BoniereBeilagenUebertragen(Beilage);
                }
                Artikel.AnKasseGesendet = true;
            }
            // If the till does not confirm, an exception shows the message and the list stays as
            // it is.
            if (!await FNK.BoniereBefehl())
            {
                throw new Exception("Die Kasse hat die Bonierung nicht bestätigt.");
            }
            MeinBinding.ArtikelAnzeigen.Clear();
            BeilagenAlle.Clear();
            ((TabOffen)((Bonieren)Parent).Children[0]).OffenLesenErzwingen = true;

            // With "Bon & Rech", the invoice page for the same table and place follows.
            if (MeineStammDaten.BonierungenMitRechnungAbschliessen)
            {
                await Navigation.PushAsync(new RechnungSchreiben(MeinBinding.WerWoTisch, MeinBinding.WerWoWo, MeinBinding.WerWoText));
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Bonieren", ex.Message, "OK");
        }
        // Re-enabled after both success and failure, since this runs after the catch.
        BonierenButton.IsEnabled = true;
    }
}
