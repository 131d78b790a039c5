/*
 * Shows and edits one device settings record: the field initializer loads it from SelbevikDatabase
 * before the constructor body runs, the constructor fills in defaults and read-only device info,
 * then binds the record to the page. Leaving the page writes the record back, and size changes
 * switch the layout between landscape and portrait.
 */
using System;
using JalmeBex.Daten;
using JalmeBex.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalmeBex.Pages
{

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class StammDaten_Geraet : ContentPage
{
	private double width, height;
	public StammDaten_Geraet()
	{
		InitializeComponent();

        new JalmeBex.Klassen.Hardware().SetToolbarBackIconIfNeeded(this);


        var os = Device.RuntimePlatform;
        switch (os)
        {
            case Device.Android:
                FrmAndroid.IsVisible = true;
                break;
            default:
                FrmAndroid.IsVisible = false;
                break;
        }
        // Any value of 10 or less is treated as unset, so 0 or 10 become 50, while 11 is kept.
        if (MeineStammDaten.TischplanScaleFactorProzent <= 10)
        {
            MeineStammDaten.TischplanScaleFactorProzent = 50;
        }

        // Zero rows means no value was stored, so the default is 4.
        if (MeineStammDaten.AnzeigeHaupTastenReihen == 0)
        {
            MeineStammDaten.AnzeigeHaupTastenReihen = 4;
        }
        labGeraet.Text = DependencyService.Get<IHarwareDevice>().ShowOS();
		labGeraetInfo.Text = DependencyService.Get<IHarwareDevice>().ShowDeviceInfo();
		labDBPfad.Text = DependencyService.Get<IFileHelper>().GetLocalFilePath("SelbevikDB.db3");

        // The serial number is read fresh each time the page opens, replacing whatever the loaded
        // record held.
        MeineStammDaten.SN_Geraet = SelbevikDatabase.GetSN_Geraet();

        PickerTischlisteImHintergrund.Items.Add("nie lesen");
        PickerTischlisteImHintergrund.Items.Add("alle 15 Sekunden");
        PickerTischlisteImHintergrund.Items.Add("alle 30 Sekunden");
        PickerTischlisteImHintergrund.Items.Add("alle 45 Sekunden");
        PickerTischlisteImHintergrund.Items.Add("alle 60 Sekunden");

        PickerTischlisteWarungOrange.Items.Add("1 Minute");
        PickerTischlisteWarungOrange.Items.Add("1,5 Minuten");
        PickerTischlisteWarungOrange.Items.Add("2 Minuten");

        PickerTischlisteWarungRot.Items.Add("1,5 Minuten");
        PickerTischlisteWarungRot.Items.Add("2 Minuten");
        PickerTischlisteWarungRot.Items.Add("2,5 Minuten");

        // Set last, so the bound controls see the defaults, the serial number and the filled
        // picker lists.
        BindingContext = MeineStammDaten;
    }
    protected override void OnDisappearing()
    {
        // This also runs when the update page is pushed, so edits are saved before navigating
        // away.
        SelbevikDatabase.SetStammDaten(MeineStammDaten);
        base.OnDisappearing();
    }
    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        // The platform can report the same size repeatedly, and layout is changed only when the
        // size really differs.
        if (width != this.width || height != this.height)
        {
            this.width = width;
            this.height = height;

            if (width > height)
            {
                Content.Margin = new Thickness(0, 50, 0, 0);
                ColContent.Width = new GridLength(2, GridUnitType.Star);
            }
            else
            {
                Content.Margin = new Thickness(0, 0, 0, 0);
                ColContent.Width = new GridLength(500, GridUnitType.Star);
            }
        }
    }

    /// <summary>
    /// Field initializers run before the constructor body, so the record already exists when the
    /// defaults above are applied.
    /// </summary>
    private JalmeBex.Models.StammDatenDevice MeineStammDaten = SelbevikDatabase.GetStammDaten();


    private void btnTasten100Clicked(object sender, EventArgs e)
    {
        sliderTasten.Value = 100;
    }

    private async void ButtonUpdate_Clicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new StammDaten_UpdateApp());
    }
}
}
