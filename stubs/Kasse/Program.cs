// Stand-in für die Kasse: startet den KasseServer als Konsolenprogramm.
// Aufruf: Kasse [PORT] [--daten ORDNER] [--datei STAMMDATENDATEI]
// Eingabe "seriennummer SN" trägt eine Geräte-Seriennummer ein (Handlung des Kassenbedieners).
using System;
using System.Threading;

namespace Kasse
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 1001;
            string ordner = null;
            string datei = "Stammdaten.txt";
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--daten") ordner = args[++i];
                else if (args[i] == "--datei") datei = args[++i];
                else port = int.Parse(args[i]);
            }
            // ohne Angabe: der Datenordner neben dem Programm
            ordner ??= System.IO.Path.Combine(AppContext.BaseDirectory, "Daten");

            KasseServer kasse = KasseServer.Start(port, ordner, datei);

            string zeile;
            while ((zeile = Console.ReadLine()) != null)
            {
                string[] teile = zeile.Trim().Split(' ', 2);
                if (teile[0] == "seriennummer" && teile.Length == 2) kasse.SeriennummerEintragen(teile[1].Trim());
                else if (teile[0] == "ende") { kasse.Stop(); return; }
                else if (teile[0] != "") Console.WriteLine("Befehle: seriennummer SN | ende");
            }
            // ohne Konsole (im Hintergrund) weiterlaufen
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
