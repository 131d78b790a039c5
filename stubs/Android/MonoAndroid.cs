// Stand-in for Mono.Android: only the Android and Java types and members that 002_JalmeBexDroid
// calls, doing on this machine what the device would do. On a real build Mono.Android takes its place.
using System;
using System.IO;
using Android.Content;
using Android.OS;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public void Dispose() { }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) { AbsolutePath = path; }
        public File(string parent, string child) { AbsolutePath = Path.Combine(parent, child); }
        public string AbsolutePath { get; }
    }
}

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        /// <summary>The app's private data folder: the process' home folder, as on the device.</summary>
        public Java.IO.File GetExternalFilesDir(string type)
        {
            var ordner = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), type);
            Directory.CreateDirectory(ordner);
            return new Java.IO.File(ordner);
        }

        /// <summary>The device's package installer: it is shown what it was handed.</summary>
        public void StartActivity(Intent intent)
        {
            Host.Drucken($"[Paketinstaller] {intent.Action} {intent.Data} ({intent.Type})");
        }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public Intent(string action) { Action = action; }
        public string Action { get; }
        public Android.Net.Uri Data { get; private set; }
        public string Type { get; private set; }
        public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }
        /// <summary>
        /// Ignores the flags, while Android's Intent keeps them.
        /// </summary>
        public Intent SetFlags(ActivityFlags flags) { return this; }
    }

    [Flags]
    public enum ActivityFlags { NewTask = 0x10000000, GrantReadUriPermission = 1 }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 0x80, KeyboardHidden = 0x20, ScreenSize = 0x400 }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        internal string Pfad;
        public static Uri FromFile(Java.IO.File file) => new Uri { Pfad = file.AbsolutePath };
        public override string ToString() => "file://" + Pfad;
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    public class Application
    {
        public static Context Context { get; } = new Context();
    }

    public class Activity : Context
    {
        public Android.Views.Window Window { get; } = new Android.Views.Window();

        protected virtual void OnCreate(Bundle savedInstanceState) { }

        /// <summary>What the system does when it starts the activity.</summary>
        public void Erstellen(Bundle savedInstanceState) => OnCreate(savedInstanceState);
    }
}

namespace Android.Graphics
{
    public class Rect : Java.Lang.Object
    {
        public int Bottom { get; set; }
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object { }

    public static class Environment
    {
        public const string DirectoryDownloads = "Download";
    }

    public static class Build
    {
        /// <summary>
        /// Fixed answers here, including the release "13", whereas on a device these report the
        /// real maker, model and Android release.
        /// </summary>
        public static string Manufacturer => "JalmeBex-Host";
        public static string Model => "Stand-in " + System.Environment.MachineName;

        public static class VERSION
        {
            public static string Release => "13";
        }
    }

    public static class Process
    {
        public static int MyPid() => System.Environment.ProcessId;

        /// <summary>Ends the app: the host's process, unless the host takes the end itself.</summary>
        public static void KillProcess(int pid)
        {
            Host.Drucken("[Prozess beendet]");
            // The pid is ignored and the stub always ends its own host, while Android kills the
            // process with that id.
            if (Host.ProzessEnde != null) Host.ProzessEnde();
            else System.Environment.Exit(0);
        }
    }

    public static class StrictMode
    {
        /// <summary>
        /// Does nothing, whereas Android applies the given VM policy.
        /// </summary>
        public static void SetVmPolicy(VmPolicy policy) { }

        public class VmPolicy
        {
            public class Builder
            {
                public VmPolicy Build() => new VmPolicy();
            }
        }
    }

    /// <summary>The device's side of the stand-in: what it prints and how its process ends.</summary>
    public static class Host
    {
        public static Action<string> Ausgabe = Console.WriteLine;
        public static Action ProzessEnde;
        internal static void Drucken(string text) => Ausgabe?.Invoke(text);
    }
}

namespace Android.Runtime
{
    public class RaiseThrowableEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }

    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;
    }
}

namespace Android.Views
{
    [Flags]
    public enum SystemUiFlags
    {
        LayoutStable = 0x100, LayoutHideNavigation = 0x200, LayoutFullscreen = 0x400,
        HideNavigation = 0x2, Fullscreen = 0x4, ImmersiveSticky = 0x1000
    }

    [Flags]
    public enum StatusBarVisibility { Visible = 0 }

    public class Window
    {
        public View DecorView { get; } = new View();
    }

    public class View : Java.Lang.Object
    {
        public StatusBarVisibility SystemUiVisibility { get; set; }
        public ViewTreeObserver ViewTreeObserver { get; } = new ViewTreeObserver();
        /// <summary>The screen's height: the decor view fills it.</summary>
        public int Height => (int)Xamarin.Forms.Platform.Android.Bildschirm.Groesse.Height;
        /// <summary>No soft keyboard on the stand-in: the visible frame is the whole screen.</summary>
        public void GetWindowVisibleDisplayFrame(Android.Graphics.Rect outRect) { outRect.Bottom = Height; }
    }

    public class ViewTreeObserver
    {
        public interface IOnGlobalLayoutListener
        {
            void OnGlobalLayout();
        }

        /// <summary>
        /// Keeps no listener, so OnGlobalLayout is never called here, while Android calls it on
        /// each layout pass.
        /// </summary>
        public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener listener) { }
    }
}
