using System;
using System.IO;
using JalmeBex.Daten;
using JalmeBex.Droid;
using Xamarin.Forms;

[assembly: Dependency(typeof(FileHelper))]
namespace JalmeBex.Droid
{
    /// <summary>
    /// Die Datenbank liegt im eigenen Ordner der App.
    /// </summary>
    public class FileHelper : IFileHelper
    {
        public string GetLocalFilePath(string filename)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), filename);
        }
    }
}
