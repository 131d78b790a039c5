/*
 * Supplies the Android side of the app's device service, registered with the Xamarin.Forms
 * DependencyService by the assembly attribute: OS and device text from Build, ending the own
 * process, and an update step. UpdateApp expects the APK named by ApkDatei in the Downloads folder
 * that UpdateAppPath returns. It hands a file URI of that APK to the system installer through a
 * view intent.
 */
using Android.Content;
using Android.OS;
using JalmeBex.Droid;
using JalmeBex.Services;
using Xamarin.Forms;

[assembly: Dependency(typeof(HarwareDevice))]
namespace JalmeBex.Droid
{
    public class HarwareDevice : IHarwareDevice
    {
        const string ApkDatei = "eu.alvifen.JalmeBexbonieren.apk";

        public void ShutDownApp()
        {
            Process.KillProcess(Process.MyPid());
        }

        public string ShowOS()
        {
            return "Android " + Build.VERSION.Release;
        }

        public string ShowDeviceInfo()
        {
            return Build.Manufacturer + " " + Build.Model;
        }

        /// <summary>
        /// Android hat eine Zurück-Taste, die Toolbar braucht keine.
        /// </summary>
        public bool ToolbarBackIcon()
        {
            return false;
        }

        /// <summary>
        /// Übergibt die geladene APK an den Paketinstaller.
        /// </summary>
        public bool UpdateApp()
        {
            var apk = new Java.IO.File(UpdateAppPath(), ApkDatei);
            var intent = new Intent(Intent.ActionView);
            intent.SetDataAndType(Android.Net.Uri.FromFile(apk), "application/vnd.android.package-archive");
            // Starting an activity from the application context rather than from an activity needs
            // the new-task flag.
            intent.SetFlags(ActivityFlags.NewTask);
            Android.App.Application.Context.StartActivity(intent);
            return true;
        }

        public string UpdateAppPath()
        {
            return Android.App.Application.Context.GetExternalFilesDir(Environment.DirectoryDownloads).AbsolutePath;
        }
    }
}
