//- Stand-in for OpenNETCF's DriveInfo: the size of the file system that holds the path, asked of libc's statvfs.
using System.IO;
using System.Runtime.InteropServices;

namespace OpenNETCF.IO
{
	public class DriveInfo
	{
		[DllImport("libc")]
		static extern int statvfs(string path, ulong[] buf);

		private readonly string _path;

		public DriveInfo(string path)
		{
			_path = path.Replace('\\', '/');
		}

		public long TotalSize
		{
			get
			{
				var buf = new ulong[16];
				if (statvfs(_path, buf) != 0)
				{
					throw new IOException("No file system holds " + _path);
				}
				return (long)(buf[1] * buf[2]); //- f_frsize * f_blocks
			}
		}
	}
}
