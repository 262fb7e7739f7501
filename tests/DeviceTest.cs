using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BootLauncher.Tests
{
	//- Lays out a clean device for each test, and runs the launcher on it as the README's start does.
	public abstract class DeviceTest
		: IDisposable
	{
		protected static readonly string Stubs = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory + "/../../../../stubs/");
		protected static readonly string LogFile = Stubs + "../src/bin/Debug/net48/BootLauncher.log";

		protected DeviceTest()
		{
			Dispose();
			Directory.CreateDirectory("/Storage Card");
			Directory.CreateDirectory("/hard disk");
			Directory.CreateDirectory("/Intel/TM/Configs");
		}

		public void Dispose()
		{
			Registry.LocalMachine.DeleteSubKeyTree("HARDWARE\\TicketerInfo", false);
			Sh("rm -rf '/Storage Card' '/hard disk' /Intel/TM/Configs /OEM /Intel/TM/new.dll");
		}

		protected static void SetState(string name, string value)
		{
			using (var key = Registry.LocalMachine.CreateSubKey("HARDWARE\\TicketerInfo"))
			{
				key.SetValue(name, value);
			}
		}

		protected const string PACKAGES = "/Storage Card/Upgrades/TM1/";

		//- whole packages of these versions, each holding new.dll with its version as text
		protected static void MakePackages(params string[] versions)
		{
			foreach (var version in versions)
			{
				Directory.CreateDirectory(PACKAGES + version);
				File.WriteAllText(PACKAGES + version + "/files.txt", "new.dll\n");
				File.WriteAllText(PACKAGES + version + "/new.dll", version);
			}
		}

		protected static void CopyConfigs()
		{
			foreach (var config in Directory.GetFiles(Stubs + "configs"))
			{
				File.Copy(config, "/Intel/TM/Configs/" + Path.GetFileName(config));
			}
		}

		protected static int Sh(string command)
		{
			using (var shell = Process.Start(new ProcessStartInfo("bash", "-c \"" + command + "\"") { UseShellExecute = false }))
			{
				shell.WaitForExit();
				return shell.ExitCode;
			}
		}

		//- acts on the window named title with xdotool, as a person would; fails when no such window shows
		protected static void Xdo(string title, string actions)
		{
			Assert.Equal(0, Sh("timeout 60 xdotool search --sync --name '^" + title + "$' " + actions));
		}

		protected static Process Start(params string[] args)
		{
			return Process.Start(new ProcessStartInfo(Stubs + "device.sh", string.Join(" ", args)) { UseShellExecute = false, RedirectStandardOutput = true });
		}

		//- what the launcher prints until it ends, or until it prints a line holding until; interact runs meanwhile
		protected static string Run(string until, Action interact, params string[] args)
		{
			var output = new StringBuilder();
			using (var device = Start(args))
			{
				var reading = Task.Run(() =>
				{
					string line;
					while ((line = device.StandardOutput.ReadLine()) != null)
					{
						output.AppendLine(line);
						if (until != null && line.Contains(until))
						{
							break;
						}
					}
				});
				if (interact != null)
				{
					interact();
				}
				var ended = reading.Wait(TimeSpan.FromSeconds(90));
				if (!device.WaitForExit(1000))
				{
					device.Kill();
				}
				Assert.True(ended, "the launcher went on past its end: " + output);
			}
			return output.ToString();
		}
	}
}
