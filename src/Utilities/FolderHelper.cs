/*
 * Path of the launcher options file on the device's hard disk; the tests show it supplies the
 * arguments and is then deleted.
 */
namespace Utilities
{
	public static class FolderHelper
	{
		public const string BOOTLAUNCHER_OPTIONS_FILE = "\\hard disk\\bootlauncheroptions.txt";
	}
}
