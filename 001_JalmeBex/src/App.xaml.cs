using JalmeBex;
using JalmeBex.Daten;
using JalmeBex.Models;
using Xamarin.Forms;

namespace JalmeBex
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();


            // Wrapping the start page in a NavigationPage lets later pages be pushed onto a
            // navigation stack.
            MainPage = new NavigationPage(new MainPage());
        }

        protected override void OnStart()
        {
            // Handle when your app starts
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }
    }
}
