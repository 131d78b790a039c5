/*
 * Hosts the Xamarin.Forms app as an Android activity, registers process-wide exception handlers,
 * and on Android 5 or later keeps the window in immersive full-screen mode. A global layout
 * listener on the window's decor view re-applies the full-screen flags after each layout pass in
 * which little of the screen is covered, for example once the soft keyboard closes. The activity
 * and listener share state through two static fields.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using JalmeBex.Droid;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace JalmeBex.Droid
{
    [Activity(Label = "JalmeBex", Icon = "@drawable/icon", Theme = "@style/MainTheme", MainLauncher = false, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.KeyboardHidden)]
    public class MainActivity : FormsAppCompatActivity
    {
        public class mOnGlobalLayoutListener:Java.Lang.Object, ViewTreeObserver.IOnGlobalLayoutListener        
        {
            public void OnGlobalLayout()
            {
                try
                {
                    var r = new Android.Graphics.Rect();
                    MainActivity.decorview.GetWindowVisibleDisplayFrame(r);
                    MainActivity.screenheight = MainActivity.decorview.Height;
                    // Gap between the decor view's height and the bottom of the visible frame,
                    // mostly the soft keyboard's height.
                    int heightDiff = MainActivity.screenheight - r.Bottom;

                    // With height 2000, a bottom of 1900 gives 100, which is at most 300 (15%), so
                    // the flags are re-applied; a bottom of 1200 gives 800 and leaves them
                    // unchanged.
                    if (heightDiff <= MainActivity.screenheight * .15)
                    {
                        SystemUiFlags uiOptions = SystemUiFlags.LayoutStable | SystemUiFlags.LayoutHideNavigation | SystemUiFlags.LayoutFullscreen | SystemUiFlags.HideNavigation | SystemUiFlags.Fullscreen | SystemUiFlags.ImmersiveSticky;

                        MainActivity.decorview.SystemUiVisibility = (StatusBarVisibility)uiOptions;
                    }
                }
                catch (Exception e)
                {

                }
            }
        }
        
        public static int screenheight;
        public static Android.Views.View decorview;

        protected override void OnCreate(Bundle bundle)
        {
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate(bundle);
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
            TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;
            AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironmentOnUnhandledException;
                        
            StrictMode.SetVmPolicy(new StrictMode.VmPolicy.Builder().Build());                       
                        
            bool auto_hide_enabled = true;

            /* only Android 5.0 and higher */
            try{
                int osver = 5;
                // Takes the major version, so "4.4.2" gives 4 and disables the feature; if parsing
                // fails, TryParse writes 0, which also disables it.
                int.TryParse(Build.VERSION.Release.Split('.')[0], out osver);
                if(osver < 5){
                    auto_hide_enabled = false;
                }
            }catch(Exception e){}

            if(auto_hide_enabled){
                // Must be set before the listener is added, because the listener reads this static
                // field.
                decorview = this.Window.DecorView;
                this.Window.DecorView.ViewTreeObserver.AddOnGlobalLayoutListener(new mOnGlobalLayoutListener());
            }

            // Forms must be initialised before LoadApplication builds the shared App.
            Forms.Init(this, bundle);

            LoadApplication(new App());
        }

        private void AndroidEnvironmentOnUnhandledException(object sender, RaiseThrowableEventArgs e)
        {
            // Marks the Java-side exception as handled so the runtime does not rethrow it.
            e.Handled = true;
        }

        private void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            
        }

        private static void TaskSchedulerOnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs unobservedTaskExceptionEventArgs)
        {

            new Exception("TaskSchedulerOnUnobservedTaskException", unobservedTaskExceptionEventArgs.Exception);
        }
    }
}
