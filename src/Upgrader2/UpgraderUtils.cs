/*
 * Finds upgrade packages. Each subfolder of the packages folder becomes an UpgradeList, the lists
 * are filtered and their count is logged. The newest whole package that is above the running
 * version is the one offered.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Configuration;
using Logging;

namespace Upgrader2
{
	public class UpgraderUtils
	{
		private readonly UpgraderFolders _folders;
		private readonly Logger _log = LogManager.GetLogger(typeof(UpgraderUtils));

		public UpgraderUtils(UpgraderFolders folders)
		{
			_folders = folders;
		}

		public List<UpgradeList> GetFileLists(Func<UpgradeList, bool> filter, string reason)
		{
			var lists = new List<UpgradeList>();
			if (Directory.Exists(_folders.PackagesFolder))
			{
				// A subfolder whose name is not a version makes the Version constructor throw,
				// which ends the whole scan.
				lists.AddRange(Directory.GetDirectories(_folders.PackagesFolder).Select(d => new UpgradeList(d, _folders.InstallFolder)).Where(filter));
			}
			_log.Info(reason + ": " + lists.Count + " package(s)");
			return lists;
		}

		public UpgradeList GetUpgradeListAvailableForInstallation()
		{
			var current = ProductVersion.GetCurrentVersion();
			return GetFileLists(l => l.IsInstalled() && l.TheVersion > current, "installation check").OrderByDescending(l => l.TheVersion).FirstOrDefault();
		}
	}
}
