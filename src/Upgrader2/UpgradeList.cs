using System;
using System.IO;
using System.Linq;

namespace Upgrader2
{
	//- one package: a folder named after its version, holding its files and files.txt, their names one a line
	public class UpgradeList
	{
		private readonly string _folder;
		private readonly string _installFolder;

		public UpgradeList(string folder, string installFolder)
		{
			_folder = folder + "\\";
			_installFolder = installFolder;
			TheVersion = new Version(Path.GetFileName(folder));
		}

		public Version TheVersion { get; private set; }

		private string[] Files
		{
			get { return File.ReadAllLines(_folder + "files.txt").Where(f => f.Trim().Length > 0).ToArray(); }
		}

		//- the package is whole on the card
		public bool IsInstalled()
		{
			return File.Exists(_folder + "files.txt") && Files.All(f => File.Exists(_folder + f));
		}

		public void Remove()
		{
			Directory.Delete(_folder, true);
		}

		public void Install()
		{
			foreach (var file in Files)
			{
				File.Copy(_folder + file, _installFolder + file, true);
			}
		}
	}
}
