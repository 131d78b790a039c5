/*
 * Declares two interfaces: one for app and device actions and queries, one for IP address lookups.
 */
namespace JalmeBex.Services
{
	public interface IHarwareDevice
	{
		void ShutDownApp();

		string ShowOS();

		string ShowDeviceInfo();

		bool ToolbarBackIcon();

		bool UpdateApp();

		string UpdateAppPath();
	}

	public interface INetzwerkInfo
	{
		string GetIPAddress();

		string GetIPAddresses();
	}
}
