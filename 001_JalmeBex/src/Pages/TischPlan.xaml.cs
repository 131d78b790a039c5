/*
 * Shows a touchable plan of one room and returns the table, hotel room or guest the user picks.
 * RaumZeichen rebuilds the plan from the StammTischPlan rows of the current room, handing table,
 * guest and room entries to Beschriften, which labels them with their open amount or waiter. A tap
 * on an entry stores the choice in the public WerWo fields and closes the page, while room-switch
 * entries redraw another room. The open-entries list arrives through the constructor and is
 * replaced, followed by a redraw, whenever the subscribed change event fires. RechnungSchreiben is
 * a toggle that makes a tap close the page only on entries that have an open entry.
 */
using JalmeBex.Daten;
using JalmeBex.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalmeBex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TischPlan : ContentPage
    {
        /// <summary>
        /// Number of the picked entry, copied from its TischNr on tap; together with WerWoWo it
        /// identifies the selection.
        /// </summary>
        public double WerWoTisch;
        /// <summary>
        /// Kind of the picked entry: 1 for a table, 2 for a hotel room, 3 for a guest, mapped from
        /// the plan type in TischGastZimmer_Clicked.
        /// </summary>
        public int WerWoWo;
        /// <summary>
        /// Bill mode. While true, a tap on an entry without an open entry leaves the page open and
        /// switches the mode off again.
        /// </summary>
        public bool RechnungSchreiben;
        /// <summary>
        /// Room number whose plan entries are drawn; starts at the global standard room and changes
        /// through room-switch entries.
        /// </summary>
        private int AktuellerRaum;
        /// <summary>
        /// Set just before the page pops itself, so OnDisappearing can tell a close from another
        /// page being pushed on top.
        /// </summary>
        private bool TischPlanSchliessen;
        public bool SeiteOffen = true;
        public string WerWoText = string.Empty;
        /// <summary>
        /// Field initializers run before the constructor, so the whole plan and the device settings
        /// are read once per page instance, and later redraws reuse these lists.
        /// </summary>
        private List<StammTischPlan> TischPlanAlle = SelbevikDatabase.GetItems<StammTischPlan>().ToList();
        private List<TischOffen> TischZimmerGastOffenAlle = new List<TischOffen>();
        private StammDatenDevice MeineStammDaten = SelbevikDatabase.GetStammDaten();

        public TischPlan(List<TischOffen> TischZimmerGastOffen)
        {
            InitializeComponent();
            if (Global.Storno)
            {
                // In storno mode the bill button is relabelled and coloured red; its toggle
                // behaviour stays the same.
                RechnungButton.Text = "STORNO";
                RechnungButton.BackgroundColor = (Color)Application.Current.Resources["Selbevik_Rot"];

            }
            // Keeps the caller's list reference itself rather than a copy, until the change event
            // supplies a new list.
            TischZimmerGastOffenAlle = TischZimmerGastOffen;
            AktuellerRaum = Global.GlobalerStandardRaum.Nr;
            RaumZeichen();

            // Subscribed here and removed only in OnDisappearing, so a page that never closes
            // stays subscribed.
            VM_BonierenOffen.TischZimmerGastOffenCangedEvent += TischZimmerGastOffenCangedEvent;

        }

        private void TischZimmerGastOffenCangedEvent(object sender, List<TischOffen> TischZimmrGastOffenAlle)
        {
            try
            {
                // The list swap happens on the thread that raised the event, and only the redraw
                // is marshalled to the UI thread, because the layout children may only be changed
                // there.
                TischZimmerGastOffenAlle = TischZimmrGastOffenAlle;
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        // Exceptions from the redraw, and from the handler itself, are swallowed
                        // so a failed refresh cannot escape from the event.
                        RaumZeichen();
                    }
                    catch (Exception)
                    {
                    }

                });

            }
            catch (Exception)
            {
            }

        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Set again when the page returns from a page pushed on top, because OnDisappearing
            // clears it only when the page really goes away.
            SeiteOffen = true;
        }
        protected override void OnDisappearing()
        {
            // The event subscription is removed when this page closes itself or is taken off the
            // stack (back key). Navigating to another page on top keeps it subscribed, so the plan
            // keeps updating.
            if (TischPlanSchliessen || !Navigation.NavigationStack.Contains(this))
            {
                VM_BonierenOffen.TischZimmerGastOffenCangedEvent -= TischZimmerGastOffenCangedEvent;
                base.OnDisappearing();
                SeiteOffen = false;
            }

        }
        private void RaumZeichen()
        {
            // The plan's stored coordinates are shrunk by the percentage divided by 100 and then
            // by 12. For example, 120 percent gives 1.2 / 12 = 0.1, so a Left of 1440 is drawn at
            // 144. Values below 10 give 0, which draws every element with zero size.
            double TischplanScaleFactor = MeineStammDaten.TischplanScaleFactorProzent;
            if (TischplanScaleFactor < 10)
            {
                TischplanScaleFactor = 0;
            }
            else
            {
                TischplanScaleFactor /= 100;
            }
            TischplanScaleFactor /= 12;

            // The font factor uses the raw percentage without the lower limit. For example, 120
            // gives 1.2, and on Android a further 20 percent makes 1.44.
            double FontScaleFactor = MeineStammDaten.TischplanScaleFactorProzent / 100d;
            if (Device.RuntimePlatform == "Android")
            {
                FontScaleFactor *= 1.2;
            }
            try
            {
                // Input is disabled while the children are rebuilt. Re-enabling sits after the try
                // block, so it runs even when drawing fails partway.
                AbsoluteLayoutRaum.IsEnabled = false;
                AbsoluteLayoutRaum.Children.Clear();
                View neueForm = null;
                Button neueTaste;
                // Only entries of the current room are drawn. The switch maps types as 2 for a
                // room-switch label, 3 for a plain coloured box, and 1, 10 and 11 for table, guest
                // and room. Other types draw nothing.
                foreach (StammTischPlan Ein in TischPlanAlle.Where(Ein => Ein.RaumNr == AktuellerRaum))
                {
                    switch (Ein.Type)
                    {
                        case 2:
                            Label LabelForm = new Label
                            {
                                HorizontalOptions = LayoutOptions.FillAndExpand,

                                VerticalOptions = LayoutOptions.FillAndExpand,

                                HorizontalTextAlignment = TextAlignment.Center,
                                VerticalTextAlignment = TextAlignment.Center,
                                Margin = 0

                            };
                            LabelForm.Text = Ein.Beschriftung;
                            LabelForm.BackgroundColor = FarbeVB6toNET(Ein.Farbe);
                            LabelForm.TextColor = Color.Black;

                            // Scales the label's default font size by the font factor.
                            LabelForm.FontSize *= FontScaleFactor;
                            AbsoluteLayout.SetLayoutFlags(LabelForm, AbsoluteLayoutFlags.None);
                            AbsoluteLayout.SetLayoutBounds(LabelForm, new Rectangle(Ein.Left * TischplanScaleFactor,
                                                                                          Ein.Top * TischplanScaleFactor,
                                                                                          Ein.Width * TischplanScaleFactor,
                                                                                          Ein.Height * TischplanScaleFactor));
                            AbsoluteLayoutRaum.Children.Add(LabelForm);

                            // A transparent button with the label's bounds is added after the
                            // label, so it lies on top, takes the tap and lets the label show
                            // through. The plan row rides along as CommandParameter for the click
                            // handler.
                            neueTaste = new Button
                            {
                                CommandParameter = Ein
                            };
                            neueTaste.BackgroundColor = Color.Transparent;
                            neueTaste.Clicked += RaumWechsel_Clicked;
                            AbsoluteLayout.SetLayoutFlags(neueTaste, AbsoluteLayoutFlags.None);
                            AbsoluteLayout.SetLayoutBounds(neueTaste, new Rectangle(Ein.Left * TischplanScaleFactor,
                                                                                         Ein.Top * TischplanScaleFactor,
                                                                                         Ein.Width * TischplanScaleFactor,
                                                                                         Ein.Height * TischplanScaleFactor));
                            AbsoluteLayoutRaum.Children.Add(neueTaste);
                            neueForm = null;
                            break;
                        case 3:
                            // Type 3 only creates the box here; colour, bounds and adding happen
                            // in the shared block below, which runs only while neueForm is not
                            // null.
                            neueForm = new BoxView();

                            break;
                        case 1:
                        case 10:
                        case 11:
                            Beschriften(Ein, TischplanScaleFactor, FontScaleFactor);
                            neueForm = null;
                            break;
                        default:
                            neueForm = null;
                            break;
                    }


                    if (neueForm != null)
                    {
                        neueForm.BackgroundColor = FarbeVB6toNET(Ein.Farbe);
                        AbsoluteLayout.SetLayoutFlags(neueForm, AbsoluteLayoutFlags.None);
                        AbsoluteLayout.SetLayoutBounds(neueForm, new Rectangle(Ein.Left * TischplanScaleFactor,
                                                                                      Ein.Top * TischplanScaleFactor,
                                                                                      Ein.Width * TischplanScaleFactor,
                                                                                      Ein.Height * TischplanScaleFactor));
                        AbsoluteLayoutRaum.Children.Add(neueForm);
                    }
                }
            }
            catch (Exception)
            {

            }
            AbsoluteLayoutRaum.IsEnabled = true;
        }
        private void Beschriften(StammTischPlan Bindung, double TischplanScaleFactor, double FontScaleFactor)
        {
            // Each call reads all tables, guests and rooms again, once per labelled entry, to look
            // up the display names.
            IEnumerable<StammTische> TischeAlle = SelbevikDatabase.GetItems<StammTische>();
            IEnumerable<StammGaeste> GastAlle = SelbevikDatabase.GetItems<StammGaeste>();
            IEnumerable<StammZimmer> ZimmerAlle = SelbevikDatabase.GetItems<StammZimmer>();
            Label neuesLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,

                VerticalOptions = LayoutOptions.FillAndExpand,

                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = 0

            };
            neuesLabel.BackgroundColor = FarbeVB6toNET(Bindung.Farbe);
            neuesLabel.TextColor = Color.Black;
            neuesLabel.FontSize *= FontScaleFactor;

            Button neueTaste = new Button
            {
                CommandParameter = Bindung
            };
            neueTaste.BackgroundColor = Color.Transparent;
            neueTaste.Clicked += TischGastZimmer_Clicked;
            // Wo uses the same codes as TischOffen.Wo (1 table, 2 room, 3 guest), so the
            // open-entry lookup below matches on both number and kind.
            int Wo = 1;
            switch (Bindung.Type)
            {
                case 1:
                    Wo = 1;
                    // Tables are enabled by the global booking check. Guests and rooms are enabled
                    // by the logged-in waiter's Gast and Zimmer rights.
                    neueTaste.IsEnabled = Global.DarfAufTischBoniertWerden(Bindung.TischNr).Erlaubt;
                    StammTische TischVB = TischeAlle.Where(b => b.Nr == Bindung.TischNr).FirstOrDefault();
                    if (TischVB != null)
                    {
                        neuesLabel.Text = TischVB.Bezeichnung;
                    }
                    else
                    {
                        // Without a master record the label falls back to a kind word plus the
                        // number, for example "Tisch 12".
                        neuesLabel.Text = "Tisch " + Bindung.TischNr.ToString();
                    }
                    break;
                case 10:
                    Wo = 3;
                    neueTaste.IsEnabled = Global.GlobKellnerAngemeldet.Gast;
                    StammGaeste GastVB = GastAlle.Where(b => b.Nr == Bindung.TischNr).FirstOrDefault();
                    if (GastVB != null)
                    {
                        neuesLabel.Text = GastVB.Name;
                    }
                    else
                    {
                        neuesLabel.Text = "Gast " + Bindung.TischNr.ToString();
                    }
                    break;
                case 11:
                    Wo = 2;
                    neueTaste.IsEnabled = Global.GlobKellnerAngemeldet.Zimmer;
                    StammZimmer ZimmerVB = ZimmerAlle.Where(b => b.Nr == Bindung.TischNr).FirstOrDefault();
                    if (ZimmerVB != null)
                    {
                        neuesLabel.Text = ZimmerVB.Bezeichnung;
                    }
                    else
                    {
                        neuesLabel.Text = "Zimmer " + Bindung.TischNr.ToString();
                    }
                    break;
            }
            // Only the first open entry with this number and kind is used. An unknown type leaves
            // Wo at 1 and is matched like a table.
            var Offen = TischZimmerGastOffenAlle.Where(o => o.Nummer == Bindung.TischNr && o.Wo == Wo).FirstOrDefault();
            if (Offen != null)
            {
                if (neueTaste.IsEnabled)
                {
                    // When the entry has an open entry and may be used, the open amount is added
                    // on a second line in the current culture's currency format.
                    neuesLabel.Text += string.Format("\n {0:C}", Offen.Betrag);
                }
                else
                {
                    // When the entry has an open entry but is locked, the serving waiter's display
                    // name is shown instead of the amount, in gray. Locked entries without an open
                    // entry are only grayed.
                    neuesLabel.Text += "\n" + SelbevikDatabase.GetStammKellner(Offen.Bediener).AnzeigeName;
                    neuesLabel.TextColor = Color.Gray;
                }

            }
            else if (!neueTaste.IsEnabled)
            {
                neuesLabel.TextColor = Color.Gray;
            }
            AbsoluteLayout.SetLayoutFlags(neuesLabel, AbsoluteLayoutFlags.None);
            AbsoluteLayout.SetLayoutBounds(neuesLabel, new Rectangle(Bindung.Left * TischplanScaleFactor,
                                                                          Bindung.Top * TischplanScaleFactor,
                                                                          Bindung.Width * TischplanScaleFactor,
                                                                          Bindung.Height * TischplanScaleFactor));
            AbsoluteLayoutRaum.Children.Add(neuesLabel);

            AbsoluteLayout.SetLayoutFlags(neueTaste, AbsoluteLayoutFlags.None);
            AbsoluteLayout.SetLayoutBounds(neueTaste, new Rectangle(Bindung.Left * TischplanScaleFactor,
                                                                         Bindung.Top * TischplanScaleFactor,
                                                                         Bindung.Width * TischplanScaleFactor,
                                                                         Bindung.Height * TischplanScaleFactor));
            AbsoluteLayoutRaum.Children.Add(neueTaste);


        }
        private async void TischGastZimmer_Clicked(object sender, EventArgs e)
        {
            // Rows of type 1, 10 and 11 are the only ones wired to this handler; the default
            // branch ignores any other type without changing the selection.
            Button button = (Button)sender;
            StammTischPlan DatenTaste = (StammTischPlan)button.CommandParameter;
            int wo = 1;
            switch (DatenTaste.Type)
            {
                case 1:
                    wo = 1;
                    // For tables the booking check may show a message or ask for confirmation. If
                    // it is refused or declined, nothing is selected and the page stays open.
                    if (!await TischErlaubt(DatenTaste.TischNr))
                        return;
                    break;
                case 10:
                    wo = 3;
                    break;
                case 11:
                    wo = 2;
                    break;
                default:
                    return;

            }
            // The selection is stored before bill mode is checked, so it is overwritten even when
            // the page stays open.
            WerWoText = Definitionen.WoText(DatenTaste.TischNr, wo);
            this.WerWoTisch = DatenTaste.TischNr;
            this.WerWoWo = wo;
            if (this.RechnungSchreiben)
            {
                var Offen = TischZimmerGastOffenAlle.Where(o => o.Nummer == this.WerWoTisch && o.Wo == this.WerWoWo).FirstOrDefault();
                if (Offen == null)
                {
                    // In bill mode, picking an entry with nothing open ends bill mode and restores
                    // the normal background without closing, so the next tap selects normally.
                    this.RechnungSchreiben = false;
                    this.BackgroundColor = Color.LightGray;

                }
                else
                {
                    this.TischPlanSchliessen = true;
                    await Navigation.PopAsync();
                }
            }
            else
            {
                this.TischPlanSchliessen = true;
                await Navigation.PopAsync();
            }
        }
        private async void BonierenButton_Clicked(object sender, EventArgs e)
        {
            this.RechnungSchreiben = false;
            // Closes without touching the selection fields and always leaves bill mode off.
            this.TischPlanSchliessen = true;
            await Navigation.PopAsync();
        }


        private void RechnungButton_Clicked(object sender, EventArgs e)
        {
            // The page background shows the mode: dark blue while bill mode is on, light gray
            // while it is off.
            this.RechnungSchreiben = !this.RechnungSchreiben;
            if (this.RechnungSchreiben)
            {
                BackgroundColor = (Color)Application.Current.Resources["Selbevik_Blau_Dunkel"];
            }
            else
            {
                BackgroundColor = Color.LightGray;
            }
        }
        private void RaumWechsel_Clicked(object sender, EventArgs e)
        {
            Button button = (Button)sender;
            StammTischPlan DatenTaste = (StammTischPlan)button.CommandParameter;
            // Room-switch entries keep the target room in TischNr. The cast truncates, so 3.0
            // opens room 3.
            AktuellerRaum = (int)DatenTaste.TischNr;
            RaumZeichen();
        }
        private async System.Threading.Tasks.Task<bool> TischErlaubt(double TischNummer)
        {
            // Returns false after a plain message when booking is refused. When the answer needs
            // confirmation, it returns true only if the user picks "übernehmen".
            var AntwortTisch = Global.DarfAufTischBoniertWerden(TischNummer);
            if (!AntwortTisch.Erlaubt)
            {
                await DisplayAlert("Tischanmeldung", AntwortTisch.AntwortText, "OK");
                return false;
            }
            if (AntwortTisch.NachfrageErforderlich)
            {
                if (!await DisplayAlert("Tischanmeldung", AntwortTisch.AntwortText, "übernehmen", "nein"))
                    return false;
            }

            return true;
        }
        /// <summary>
        /// Unpacks a colour stored with red in the lowest byte, then green, then blue. For example,
        /// 0x0000FF gives pure red and 0xFF0000 gives pure blue; higher bits are ignored.
        /// </summary>
        private Color FarbeVB6toNET(int Farbe)
        {
            int Rote = (Farbe & 0xff);
            int Gruene = (Farbe >> 8) & 0xff;
            int Blaue = (Farbe >> 16) & 0xff;

            return Color.FromRgb(Rote, Gruene, Blaue);
        }
    }
}
