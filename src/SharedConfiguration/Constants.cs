/*
 * Program file names; adding .config to one of them gives that program's configuration file name.
 */
namespace SharedConfiguration
{
	public static class Constants
	{
		public const string AppExeNameBootLauncher = "BootLauncher.exe";
		public const string AppExeNameTm1 = "tm1.exe";
		public const string AppExeNameSd = "sd.exe";
		public const string AppExeNameWatchdog = "watchdog.exe";
	}
}
