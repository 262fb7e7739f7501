using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using BootLauncher.Properties;
using Configuration;
using Hardware;
using Logging;
using Utilities;
using log4net.Config;
using TM1.Configuration;
using Ticketer.SystemInit;
using Utilities.Reflection;
using Utilities.Windows.Forms;
using OpenNETCF.IO;
using OpenNETCF.Threading;

namespace BootLauncher
{
	static class Program
	{
		[DllImport("coredll", EntryPoint = "SignalStarted")]
		static extern void SignalStarted(uint dword);

		[MTAThread]
		static void Main(string[] args)
		{
			//Detect startup (and shutdown) parameters
			ShutDownKind exitParam = ShutDownKind.StartApps;
			var launchApps = true;

			var cardCount = 30;
			// Waits up to 30 seconds (30 polls, one second apart) for the storage card to mount,
			// then carries on whether or not it appeared.
			while (!Directory.Exists(STORAGE_CARD))
			{
				Thread.Sleep(1000);
				cardCount--;
				if (cardCount == 0)
				{
					break;
				}
			}

			//Work around to ignore storage cards that aren't truly flash cards
			//Some cameras and readers appear as storage cards
			if (Directory.Exists(STORAGE_CARD))
			{
				// A card of 1 GB or less is renamed aside with a timestamp suffix and the device
				// reboots. If the rename throws, startup continues with the card left in place.
				if (!IsRealStorageCardPresent())
				{
					var moved = true;
					try
					{
						Directory.Move(STORAGE_CARD, STORAGE_CARD + " - " + DateTime.Now.ToString("yyyyMMddHHmmss"));
					}
					catch (Exception)
					{
						moved = false;
					}

					if (moved)
					{
						Thread.Sleep(1000);
						Reboot();
						return;
					}
				}
			}

			// The options file is used once: it is deleted after reading. Its space-separated
			// words replace args only when no command-line args were given.
			if(File.Exists(FolderHelper.BOOTLAUNCHER_OPTIONS_FILE))
			{
				var opts = FileHelper.ReadAllTextAsAscii(FolderHelper.BOOTLAUNCHER_OPTIONS_FILE);
				File.Delete(FolderHelper.BOOTLAUNCHER_OPTIONS_FILE);
				if(args==null || args.Length==0)
				{
					args=opts.Split(' ');
				}
			}

			// SHUTDOWN layout: [0] "SHUTDOWN", [1] action, [2] on-time (default 10), [3] hibernate
			// on-time (default 0), [4] logging flag.
			if (args != null && args.Length > 0 && args[0] == "SHUTDOWN")
			{
				exitParam = HandleRebootRequest(args);
				launchApps = false;
			}

			// Only a "startapps" action lets a SHUTDOWN request fall through. launchApps is then
			// false, so SignalStarted and logging are skipped below.
			if (exitParam != ShutDownKind.StartApps) //Dont start
			{
				return;
			}
			
			bool createdNew;
			var appMutex = new NamedMutex(true, "Bootlauncher_App_Mutex", out createdNew);

			// Fix for Duplicate Process Startup, Bug 140501
			// The current implementation of TM Monitoring only supports a SINGLE instance of the bootlauncher process
			// Checking for simultaneous instances 'after' this point causes UNpredictable results due to mutual smashing
			// i.e. either instance may be killed (Since Program.Reboot was incorrectly being invoked BEFORE exiting)
			if (!createdNew)
			{
				// Instance should exit without doing anything else (i.e. without device reboot)
				return;
			}

			//Signal that we've started if we haven't break the shutdown process or we'll be shutting down ourself,
			//which we don't want to do when simply starting the apps
			if (launchApps && args != null && args.Length > 0)
			{
				// args[0] must parse as an unsigned integer here, or Convert.ToUInt32 throws.
				SignalStarted(Convert.ToUInt32(args[0]));
			}

			//We moved the logging here because otherwise when shutting down the log file is deleted and that
			//prevents logging to a file if shutting the micro down. It is better to put the log in memory
			if (launchApps)
				EnableLogging();

			TM1.Configuration.Application.ExeName = SharedConfiguration.Constants.AppExeNameBootLauncher;

			//- Disabled as causes 403 headers
			System.Net.ServicePointManager.Expect100Continue = false;

			// Blocks until frmMain ends the message loop.
			System.Windows.Forms.Application.Run(new frmMain());
			// Keeps the mutex object reachable until the message loop has finished.
			GC.KeepAlive(appMutex);
		}
		public static readonly string APP_FOLDER = @"\Intel\TM\";
		public static readonly string CONFIG_FOLDER = @"\Intel\TM\Configs\";

		public static readonly string STORAGE_CARD = @"\Storage Card";

		internal static Logger Log = null;

		static void EnableLogging()
		{
			XmlConfigurator.Configure();
			Log = LogManager.GetLogger("BootLauncher");
		}

		/// <summary>
		/// Unparseable optional values keep their defaults. args[1] is read without a guard, so at
		/// least two entries are required.
		/// </summary>
		static ShutDownKind HandleRebootRequest(string[] args)
		{
			var onTime = 10; //default
			try
			{
				onTime = int.Parse(args[2]);
			}
			catch{}

			ushort hibernateOnTime = 0;
			if(args.Length>=4)
			{
				try
				{
					hibernateOnTime=ushort.Parse(args[3]);
				}
				catch{}
			}

			var enableLogging = false;
			if(args.Length>=5)
			{
				try
				{
					enableLogging = Convert.ToBoolean(args[4]);
				}
				catch{}
			}

			if (enableLogging)
			{
				EnableLogging();
			}
			else
			{
				// Log must be set on both branches because it is used below.
				Log = LogManager.GetLogger();
			}

			var exitParam = ShutDownKind.None;
			if(args[1].ToLower() == "turnoff")
			{
				exitParam = ShutDownKind.TurnOff;
			}
			else if (args[1].ToLower() == "turnoffwithtimedwake")
			{
				exitParam = ShutDownKind.TurnOffWithTimedWake;
			}
			else if (args[1].ToLower() == "justexit")
			{
				exitParam = ShutDownKind.JustExit;
			}
			else if (args[1].ToLower() == "startapps")
			{
				// "startapps" returns before hardware sniffing and the shutdown form.
				exitParam = ShutDownKind.StartApps;
				return exitParam;
			}
			else
			{
				exitParam = ShutDownKind.None;
			}

			// Unrecognised actions still reach the shutdown form, with ShutDownKind.None.
			var info = Sniffer.GetFromRegistry();
			DeviceHelper.SetInfo(info);

			Log.Debug("Hw info:");
			Log.Debug(Environment.NewLine + ReflectionUtils.GetHumanReadablePropertyList(DeviceHelper.Info));
			Log.Debug("Action:" + args[1]);

			var offForm = new frmShuttingDown(exitParam, onTime, hibernateOnTime);
			offForm.ShowDialog();
			return exitParam;
		}

		//<summary>Bug 23086- Do not reboot until the storage card has been recognised</summary>
		static bool IsRealStorageCardPresent()
		{
			try
			{
				// The limit is 1024*1024*1024 = 1,073,741,824 bytes. Any failure reading the drive
				// counts as no real card.
				var di = new OpenNETCF.IO.DriveInfo(STORAGE_CARD);
				//'Real' cards will be much bigger than 1GB
				return (di.TotalSize > (1024 * 1024 * 1024));
			}
			catch
			{
			}
			return false;
		}

		internal static void Reboot()
		{
			// OS major version 7 resets through Power; every other version resets through Events.
			if (Environment.OSVersion.Version.Major == 7)
			{
				NativeApi.Power.ResetDevice();
			}
			else
			{
				NativeApi.Events.ResetDevice();
			}
		}
	}
}
