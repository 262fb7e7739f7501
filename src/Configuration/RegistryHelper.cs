using Microsoft.Win32;

namespace Configuration
{
	public static class RegistryHelper
	{
		//- reads the device's own key, the one that frmMain.CheckWatchdogRecords opens
		public static string GetString(string name)
		{
			using (var key = Registry.LocalMachine.OpenSubKey("HARDWARE\\TicketerInfo"))
			{
				return key == null ? null : key.GetValue(name) as string;
			}
		}
	}
}
