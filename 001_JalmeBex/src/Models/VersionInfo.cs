/*
 * Holds version numbers, a date string, an APK path and an info text, all as plain settable
 * properties.
 */
namespace JalmeBex.Models
{
    class VersionInfo
    {
        public int VersionMajor { get; set; }
        public int VersionMinor { get; set; }
        public int VersionBuild { get; set; }
        public string Datum { get; set; }
        public string APK_Pfad { get; set; }
        public string InfoText { get; set; }

    }
}
