//- Stand-in for OpenNETCF's NamedMutex: Mono shares no named mutex between processes, so the name
//- locks a file with libc's flock; the lock lives as long as the process that took it.
using System.IO;
using System.Runtime.InteropServices;

namespace OpenNETCF.Threading
{
	public class NamedMutex
	{
		[DllImport("libc")]
		static extern int open(string path, int flags, int mode);

		[DllImport("libc")]
		static extern int flock(int fd, int operation);

		public NamedMutex(bool initiallyOwned, string name, out bool createdNew)
		{
			var fd = open(Path.Combine(Path.GetTempPath(), name + ".lock"), 66, 420); //- O_RDWR | O_CREAT, 0644
			createdNew = flock(fd, 6) == 0; //- LOCK_EX | LOCK_NB, left open until the process ends
		}
	}
}
