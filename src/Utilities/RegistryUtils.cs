/*
 * Writes pending changes under HKLM out to storage at once.
 */
using Microsoft.Win32;

namespace Utilities
{
	public static class RegistryUtils
	{
		public static void DoFlushRegistry()
		{
			Registry.LocalMachine.Flush();
		}
	}
}
