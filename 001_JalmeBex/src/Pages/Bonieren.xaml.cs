/*
 * Hosts the three work tabs (open items, booking and tools) in one tabbed page. The constructor
 * reads the stored settings once and, on Android, applies swipe paging and toolbar position from
 * them. When the toolbar stays at the top, it removes the tab icons. Each tab switch asks the
 * newly selected tab to redraw, and the back button is swallowed.
 */
using JalmeBex.Daten;
using JalmeBex.Pages.BonierenTabs;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;
using static Xamarin.Forms.PlatformConfiguration.AndroidSpecific.TabbedPage;

namespace JalmeBex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Bonieren : TabbedPage
    {
        public Page LetzteSeite;

        public bool TischPlanGeladen = false;

        /// <summary>
        /// Das ist die Ansicht, die alle Bon-Formulare, -Shots oder unsere anderen
        /// Arbeitstabs beinhaltet. Hier findet die Dauerarbeit statt.
        /// </summary>
        public Bonieren()
        {
            InitializeComponent();

            // Settings are read only here, so later changes take effect only when the page is
            // built again.
            var SD = SelbevikDatabase.GetStammDaten();
            if (Device.RuntimePlatform == "Android")
            {
                this.On<Android>().SetIsSwipePagingEnabled(SD.AndroidScrollenBeiBonieren);
                if (SD.AndroidToolbarPlacementBottom)
                {
                    this.On<Android>().SetToolbarPlacement(Xamarin.Forms.PlatformConfiguration.AndroidSpecific.ToolbarPlacement.Bottom);
                }
                else
                {
                    ((TabOffen)Children[0]).IconImageSource = null;
                    // The casts on Children assume the order open, booking, tools, so a reordered
                    // tab list would throw here.
                    this.TabBonieren.IconImageSource = null;
                    ((TabTools)Children[2]).IconImageSource = null;
                }
            }

            ((TabOffen)Children[0]).OffenLesenErzwingen = true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnCurrentPageChanged()
        {
            base.OnCurrentPageChanged();
            // Any exception from a tab refresh is swallowed, so a failing redraw leaves the switch
            // in place.
            try
            {
                if (base.CurrentPage is TabOffen) { ((TabOffen)base.CurrentPage).NeuAnzeigen(); }
                if (base.CurrentPage is TabBonieren) { TabBonieren.NeuAnzeigen(); }
                if (base.CurrentPage is TabTools) { ((TabTools)base.CurrentPage).NeuAnzeigen(); }
            }
            catch (System.Exception)
            {
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the hardware back button never
            // leaves this page.
            return true;
        }
    }
}
