/*
 * Collects the IPv4 addresses of every network interface that is up and not loopback. GetIPAddress
 * returns the first of them, or an empty string when there is none. GetIPAddresses joins all of
 * them with line breaks and also gives an empty string when none are found.
 */
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using JalmeBex.Droid;
using JalmeBex.Services;
using Xamarin.Forms;

[assembly: Dependency(typeof(NetzwerkInfo))]
namespace JalmeBex.Droid
{
    public class NetzwerkInfo : INetzwerkInfo
    {
        public string GetIPAddress()
        {
            return IPv4Adressen().FirstOrDefault() ?? string.Empty;
        }

        public string GetIPAddresses()
        {
            return string.Join("\n", IPv4Adressen());
        }

        static string[] IPv4Adressen()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork)
                .Select(a => a.Address.ToString())
                .ToArray();
        }
    }
}
