/*
 * Names where tm1 upgrade packages wait on the storage card and the folder they install into. File
 * names are appended to the install folder with no separator added.
 */
namespace Upgrader2
{
	public class UpgraderFolders
	{
		public string PackagesFolder { get; private set; }
		public string InstallFolder { get; private set; }

		public static UpgraderFolders ForTM1()
		{
			return new UpgraderFolders { PackagesFolder = "\\Storage Card\\Upgrades\\TM1\\", InstallFolder = BootLauncher.Program.APP_FOLDER };
		}
	}
}
