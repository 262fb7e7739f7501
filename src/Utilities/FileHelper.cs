using System.IO;
using System.Text;

namespace Utilities
{
	public static class FileHelper
	{
		public static string ReadAllTextAsAscii(string path)
		{
			return File.ReadAllText(path, Encoding.ASCII);
		}

		//- makes every file that the manifest lists point into folder, where the tool may have been copied from elsewhere
		public static void CheckTicketerManifest(string manifestFile, string folder)
		{
			var lines = File.ReadAllLines(manifestFile);
			var changed = false;
			for (var i = 0; i < lines.Length; i++)
			{
				var inFolder = folder + lines[i].Substring(lines[i].LastIndexOf('\\') + 1);
				if (lines[i].Length > 0 && lines[i] != inFolder)
				{
					lines[i] = inFolder;
					changed = true;
				}
			}
			if (changed)
			{
				File.WriteAllLines(manifestFile, lines);
			}
		}
	}
}
