/*
 * Builds the touch-key grid of the ordering tab for one main group and, when the master data asks
 * for it, a row of main-group keys that stays visible. TastenAnzeigen skips the rebuild when
 * neither the group nor the number of blocked articles has changed since the last call, tracked in
 * ZuletzAngezeigteHauptgruppe and AnzahlDerGesperrtenArtikel. Otherwise it reads a block of 63
 * keys from TastenAlle and marks each one as blocked or not from Definitionen.GesperrteArtikel. It
 * then puts a coloured label under a transparent button for each visible key. Taps on article keys
 * go to ButtonTaste_Clicked with the key as CommandParameter, and taps on main-group keys go to
 * ButtonHaupttaste_Clicked with the group number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using JalmeBex.Services;
using JalmeBex.Models;
using JalmeBex.Daten;
using SQLite;

namespace JalmeBex.Pages.BonierenTabs
{
	public partial class TabBonieren : ContentPage
	{
		private void TastenAnzeigen(int Hauptgruppe)
        {
            // A change in the count of blocked articles forces a redraw even for the same group,
            // so the grey or enabled state of the keys is recomputed.
            if (ZuletzAngezeigteHauptgruppe != Hauptgruppe || AnzahlDerGesperrtenArtikel != Definitionen.GesperrteArtikel.Count)
            {
                AnzahlDerGesperrtenArtikel = Definitionen.GesperrteArtikel.Count;
                // Handlers are detached before the grid is cleared, so the discarded buttons keep
                // no reference to this page's click handler.
                foreach (View elem in GridTasten.Children)
                {
                    if (elem is Button)
                    {
                        ((Button)elem).Clicked -= ButtonTaste_Clicked;
                    }
                }
                GridTasten.Children.Clear();
                // Each main group owns 63 consecutive key numbers, one for each cell of the 9
                // columns by 7 rows grid; group 2, for example, starts at 126.
                int idx = Hauptgruppe * 63;
                Button btn = null;
                Label lbl = null;

                bool lblIstErforderlich = false;
                if (DependencyService.Get<IHarwareDevice>().ShowOS().ToUpper().Contains("IOS"))
                {
                    lblIstErforderlich = true;
                }
                lblIstErforderlich = true;  //Immer mit Label anzeigen   27.09.2020

                for (int j = 0; j < 9; j++)
                {
                    for (int i = 0; i < 7; i++)
                    {
                        // Cells are filled column by column, with j as the grid column and i as
                        // the row, so the key number is group*63 + j*7 + i. Group 2, column 1, row
                        // 3 gives 126 + 7 + 3 = 136. A number with no stored key becomes an
                        // invisible placeholder that adds nothing to the grid.
                        var Taste = TastenAlle.Where(t => t.Nummer == idx).FirstOrDefault();
                        if (Taste == null)
                        {
                            Taste = new StammTasten();
                            Taste.Sichtbar = false;
                        }
                        if (Taste.Sichtbar)
                        {
                            // A key counts as blocked when its article number appears in the list;
                            // when the list is empty, the flag stored on the key is left
                            // unchanged.
                            if (Definitionen.GesperrteArtikel.Count > 0)
                            {
                                // Pruefen ob Sperre
                                if (Definitionen.GesperrteArtikel.Where(nr => nr == Taste.ArtNr).FirstOrDefault() != 0)
                                {
                                    Taste.Bonsperre = true;
                                }
                                else
                                {
                                    Taste.Bonsperre = false;
                                }

                            }

                            // The visible face is the label, which carries the text and colour.
                            // The button above it is transparent with empty text and only receives
                            // taps. Blocked keys get grey label text and a disabled button.
                            if (lblIstErforderlich)
                            {
                                lbl = new Label ()
                                {
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    VerticalOptions = LayoutOptions.FillAndExpand,
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    VerticalTextAlignment = TextAlignment.Center,
                                    HeightRequest = 39,
                                    WidthRequest = 88,
                                    Text = Taste.Beschriftung,
                                    BackgroundColor = FarbeVB6toNET(Taste.TasteBackColor),
                                    TextColor = Color.Black
                                };
                                
                                if (Taste.Bonsperre)
                                {
                                    lbl.TextColor = Color.Gray;
                                    lbl.IsEnabled = false;
                                }
                                else
                                {
                                    lbl.TextColor = Color.Black;
                                    lbl.IsEnabled = true;
                                }

                                btn = new Button()
                                {
                                    WidthRequest = 88,
                                    Text = string.Empty,
                                    BackgroundColor = Color.Transparent,
                                    TextColor = Color.Transparent,
                                    BorderWidth = 1,
                                    CommandParameter = Taste,
                                    IsEnabled = !Taste.Bonsperre
                                };
                            }
                            else
                            {
                                btn = new Button()
                                {
                                    WidthRequest = 88,
                                    Text = Taste.Beschriftung,
                                    BackgroundColor = FarbeVB6toNET (Taste.TasteBackColor),
                                    BorderWidth = 1,
                                    CommandParameter = Taste,
                                    IsEnabled = !Taste.Bonsperre
                                };
                            }
                            btn.Clicked += ButtonTaste_Clicked;

                            // The label goes into the same cell and gets the same spans as the
                            // button that follows. Breite and Hoehe let one key cover several
                            // columns or rows.
                            if (lblIstErforderlich)
                            {
                                GridTasten.Children.Add(lbl, j, i);
                                if (Taste.Breite != 1)
                                    Grid.SetColumnSpan(lbl, Taste.Breite);
                                if (Taste.Hoehe != 1)
                                    Grid.SetRowSpan(lbl, Taste.Hoehe);
                            }

                            // The button is added after the label, so it lies on top and covers
                            // the whole key area for taps.
                            GridTasten.Children.Add(btn, j, i);
                            if (Taste.Breite != 1)
                                Grid.SetColumnSpan(btn, Taste.Breite);
                            if (Taste.Hoehe != 1)
                                Grid.SetRowSpan(btn, Taste.Hoehe);
                        }
                        else if (j == 8 && i == 6)
                        {
                            // When the bottom-right cell holds no visible key, a disabled,
                            // borderless, empty button is placed there, so the grid always has a
                            // child in its ninth column and seventh row.
                            btn = new Button()
                            {
                                WidthRequest = 88,
                                Text = string.Empty,
                                BackgroundColor = Color.Transparent,
                                BorderWidth = 0,
                                IsEnabled = false
                            };

                            GridTasten.Children.Add(btn, j, i);
                        }

                        // idx advances for every cell, empty or not, which keeps the key number
                        // and the cell position in step.
                        idx += 1;
                    }
                }
            }
            // Stored even when nothing was rebuilt, so the next call compares against this group.
            ZuletzAngezeigteHauptgruppe = Hauptgruppe;

            if (SelbevikDatabase.GetStammDaten().BonierenHauptTastenImmerOffenAnzeigen)
            {
                // The main-group row is built only once: after IsVisible is set true here, later
                // calls skip this block and leave the row as it is.
                if (ScrollHauptTastenImmerSichtbar.IsVisible == false)
                {
                    ScrollHauptTastenImmerSichtbar.IsVisible = true;
                    List<StammTastenHaupt> HauptTastenAlleList = SelbevikDatabase.GetStammTastenHauptAlle();
                    List<StammHauptTastenImmerOffen> HauptTastenImmerSichtbare = SelbevikDatabase.GetStammHauptTastenImmerOffenAlle();
                    Button btnHaupt = null;
                    Label lblHaupt = null;

                    bool lblIstErforderlich = true;

                    foreach (StammHauptTastenImmerOffen Immeroffen in HauptTastenImmerSichtbare)
                    {
                        // HauptTasteNummer -1 marks a slot with no main group assigned. Any other
                        // value is used as an index into the list of all main-group keys, so it
                        // must lie within that list's range.
                        if (Immeroffen.HauptTasteNummer != -1)
                        {
                            StammTastenHaupt tasteHaupt = HauptTastenAlleList[Immeroffen.HauptTasteNummer];

                            if (lblIstErforderlich)
                            {
                                // The height scales with AlleTastenHoeheBenutzerFaktor while the
                                // width stays at 70; a factor of 1.5, for example, gives a height
                                // of 105. The label uses the key's own fore and back colours.
                                lblHaupt = new Label()
                                {
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    VerticalOptions = LayoutOptions.FillAndExpand,
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    VerticalTextAlignment = TextAlignment.Center,
                                    IsVisible = true,
                                    HeightRequest = 70 * AlleTastenHoeheBenutzerFaktor,
                                    WidthRequest = 70,
                                    Margin = new Thickness(0, 0, 0, 0),
                                    Text = tasteHaupt.Beschriftung,
                                    BackgroundColor = FarbeVB6toNET(tasteHaupt.TasteBackColor),
                                    TextColor = FarbeVB6toNET(tasteHaupt.TasteForeColor)
                                };

                                // The transparent button gets the same height as the label and
                                // passes the group number, not the key object, to
                                // ButtonHaupttaste_Clicked.
                                btnHaupt = new Button()
                                {
                                    IsVisible = true,
                                    HeightRequest = 70 * AlleTastenHoeheBenutzerFaktor,
                                    WidthRequest = 70,
                                    Margin = new Thickness(0, 0, 0, 0),
                                    Text = string.Empty,
                                    BackgroundColor = Color.Transparent,
                                    TextColor = Color.Transparent,
                                    BorderWidth = 1,
                                    CommandParameter = tasteHaupt.Nummer
                                };
                            }
                            else
                            {
                                btnHaupt = new Button()
                                {
                                    IsVisible = true,
                                    HeightRequest = 70,
                                    WidthRequest = 70,
                                    Margin = new Thickness(0, 0, 0, 0),
                                    Text = tasteHaupt.Beschriftung,
                                    BackgroundColor = FarbeVB6toNET(tasteHaupt.TasteBackColor),
                                    TextColor = FarbeVB6toNET(tasteHaupt.TasteForeColor),
                                    BorderWidth = 1,
                                    CommandParameter = tasteHaupt.Nummer
                                };


                            }

                            btnHaupt.Clicked += ButtonHaupttaste_Clicked;
                            if (lblIstErforderlich)
                            {
                                // TasteNummer picks the column in the single row 0; the label is
                                // added first, so the button added next lies over it.
                                GridHauptTastenImmerSichtbar.Children.Add(lblHaupt, Immeroffen.TasteNummer, 0);
                            }

                            GridHauptTastenImmerSichtbar.Children.Add(btnHaupt, Immeroffen.TasteNummer, 0);
                        }
                    }
                }
            }
        }
    }
}
