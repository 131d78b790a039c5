// Stand-in for the Android device: the device console. It starts the app the way Android does and
// then reads one command a line from standard input and prints the screen after each.
// Usage: dotnet run --project stubs/AndroidHost [-- --data FOLDER]
using System;
using System.IO;
using AndroidHost;

var ordner = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".jalmebex-geraet");
for (int i = 0; i < args.Length - 1; i++)
    if (args[i] == "--data") ordner = Path.GetFullPath(args[i + 1]);

var geraet = HostDevice.Start(ordner, () => Environment.Exit(0));
Console.WriteLine(geraet.Screen());
string zeile;
while ((zeile = Console.ReadLine()) != null)
{
    if (zeile.Trim() == "quit") break;
    if (zeile.Trim().Length == 0) continue;
    Console.WriteLine(geraet.Run(zeile));
}
