/*
 * End-to-end tests of the launcher's jobs, each run on a fresh device that DeviceTest lays out.
 * Each test sets registry values and files, then runs the launcher and sometimes clicks its
 * windows with xdotool. It then checks the printed calls, the files left behind and the log.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace BootLauncher.Tests
{
	//- One test for each of the launcher's jobs, each a start of the device
	public class JobTests
		: DeviceTest
	{
		[Fact]
		public void Start_ShowsTheLoadingScreenAndLaunchesTenSecondsLater()
		{
			// Without the configuration files, the launcher asks for a download instead, as
			// MissingConfigs shows.
			CopyConfigs();
			var clock = Stopwatch.StartNew();
			// Run stops reading at the first line naming sd.exe. Xdo fails the test unless the
			// loading window appears.
			Run("sd.exe", () => Xdo("Ticketer Boot Loader", ""));
			// The lower bound checks the ten-second delay before launch.
			Assert.InRange(clock.Elapsed.TotalSeconds, 10, 60);
		}

		[Fact]
		public void SmallStorageCard_IsRenamedAsideAndTheDeviceReset()
		{
			// Swaps the card folder for a link to a 1 MB tmpfs, so the launcher finds a small
			// card.
			Sh("rmdir '/Storage Card' && mkdir -p /tmp/smallcard && mount -t tmpfs -o size=1m tmpfs /tmp/smallcard && ln -s /tmp/smallcard '/Storage Card'");
			try
			{
				Assert.Contains("ResetDevice()", Run(null, null));
				// The card link must now carry a name starting "Storage Card - " and still point
				// at the small tmpfs.
				Assert.Equal(0, Sh("readlink /Storage\\ Card\\ -\\ * | grep -q smallcard"));
			}
			finally
			{
				// Removes the renamed link and unmounts the tmpfs, so the next test can make a
				// fresh card folder.
				Sh("rm -f /Storage\\ Card\\ -\\ *; umount /tmp/smallcard");
			}
		}

		[Fact]
		public void OptionsFile_SuppliesTheArgumentsAndIsDeleted()
		{
			// The file holds the same kind of words as the Shutdown tests' command-line arguments.
			File.WriteAllText("/hard disk/bootlauncheroptions.txt", "SHUTDOWN turnoff 0");
			Assert.Contains("PowerMicro.TurnOff()", Run(null, null));
			Assert.False(File.Exists("/hard disk/bootlauncheroptions.txt"));
		}

		[Fact]
		public void SecondLauncher_ExitsAtOnce()
		{
			// Xdo waits for the first launcher's loading window, so the first launcher is fully up
			// before the second starts.
			using (var first = Start())
			{
				Xdo("Ticketer Boot Loader", "");
				var clock = Stopwatch.StartNew();
				// The second launcher prints nothing and ends within 8 seconds, while the first is
				// still running.
				Assert.Equal("", Run(null, null));
				Assert.InRange(clock.Elapsed.TotalSeconds, 0, 8);
				Assert.False(first.HasExited);
				first.Kill();
			}
		}

		[Fact]
		public void Shutdown_LogsTheHardwareAndTurnsOff()
		{
			File.Delete(LogFile);
			// The 5 among the arguments reaches the timed-wake call.
			Assert.Contains("PowerMicro.TurnOffWithTimedWake(5)", Run(null, null, "SHUTDOWN", "turnoffwithtimedwake", "1", "5", "true"));
			var log = File.ReadAllText(LogFile);
			// The hardware's properties are logged in ReflectionUtils' format. With no
			// PowerControl value set, PowerControl reads None.
			Assert.Contains("PowerControl: None", log);
			Assert.Contains("Action:turnoffwithtimedwake", log);
		}

		[Fact]
		public void HiddenPanel_TheDaysPasswordExitsToTheDesktop()
		{
			var now = DateTime.Now;
			// The day's password is 1379, then the day of the month as two digits reversed, then
			// the weekday number counted from Sunday as 0. Example: Wednesday the 14th gives
			// 1379413.
			var password = "1379" + new string(now.Day.ToString("00").Reverse().ToArray()) + (int)now.DayOfWeek;
			var output = Run(null, () =>
			{
				// Four clicks near the top of the loading window, 800 ms apart, open the hidden
				// password prompt.
				Xdo("Ticketer Boot Loader", "mousemove --window %1 400 50 click --repeat 4 --delay 800 1");
				// Clicks into the text box and types the password; the click at (60,75) that
				// follows hits OK.
				Xdo("Enter password", "mousemove --window %1 60 30 click 1 type " + password);
				Xdo("Enter password", "mousemove --window %1 60 75 click 1");
			});
			// explorer.exe starting means the launcher exited to the desktop, so sd.exe must not
			// launch.
			Assert.Contains("explorer.exe", output);
			Assert.DoesNotContain("sd.exe", output);
		}

		[Fact]
		public void LongPress_RunsTouchCalibrationAtLaunch()
		{
			CopyConfigs();
			// A four-second press low on the loading window asks for touch calibration, which the
			// launch then runs.
			var output = Run("sd.exe", () => Xdo("Ticketer Boot Loader", "mousemove --window %1 200 600 mousedown 1 sleep 4 mouseup 1"));
			Assert.Contains("FormHelper.TouchCalibrate()", output);
		}

		[Fact]
		public void Launch_StartsTheAppsWithTheBootOptionsAndTheWatchdog()
		{
			CopyConfigs();
			// The boot options file's line becomes tm1.exe's arguments, and the file is then
			// deleted.
			File.WriteAllText("/hard disk/bootoptions.txt", "fast start" + Environment.NewLine);
			// This record marks a watchdog reboot, which must be logged and then cleared.
			SetState("watchDogShutdown", "true");
			File.Delete(LogFile);
			var output = Run(null, null);
			// Each start prints the program followed by its arguments. sd.exe gets none here,
			// hence the space before the newline.
			Assert.Contains("sd.exe \n", output);
			Assert.Contains("tm1.exe fast start\n", output);
			Assert.Contains("watchdog.exe -interval 30\n", output);
			Assert.False(File.Exists("/hard disk/bootoptions.txt"));
			Assert.Null(Configuration.RegistryHelper.GetString("watchDogShutdown"));
			Assert.Contains("Watchdog reboot detected", File.ReadAllText(LogFile));
		}

		[Fact]
		public void UsbTool_ManifestIsCheckedAndTheToolStarted()
		{
			Directory.CreateDirectory("/hard disk/autorunner");
			// Any executable serves as the tool. Its manifest points at a copy on the card.
			File.Copy(Stubs + "app.exe", "/hard disk/autorunner/autorunner.exe");
			File.WriteAllText("/hard disk/autorunner/autorunner.manifest", "\\Storage Card\\tools\\autorunner.exe\n");
			var output = Run(null, null);
			Assert.Contains("autorunner.exe", output);
			Assert.DoesNotContain("sd.exe", output);
			// The manifest line must now point into the tool's own folder.
			Assert.Equal("\\hard disk\\autorunner\\autorunner.exe\n", File.ReadAllText("/hard disk/autorunner/autorunner.manifest"));
		}

		[Fact]
		public void CriticalBattery_TurnsTheDeviceOff()
		{
			CopyConfigs();
			// 10900 mV is under the 11000 mV critical level of a 12 V supply, so the device turns
			// off before any launch.
			SetState("BatteryMv", "10900");
			var output = Run(null, null);
			Assert.Contains("PowerMicro.TurnOff()", output);
			Assert.DoesNotContain("sd.exe", output);
		}

		[Fact]
		public void MicroTickWithoutExternalPower_ShutsDown()
		{
			CopyConfigs();
			SetState("PowerControl", "Micro");
			// A Micro doubles the levels to 22000 and 23000, so 25000 is healthy and the power-off
			// must come from the tick without mains.
			SetState("BatteryMv", "25000");
			SetState("BootReason", "MicroTick");
			SetState("AcPresent", "false");
			var output = Run(null, null);
			Assert.Contains("PowerMicro.TurnOff()", output);
			Assert.DoesNotContain("sd.exe", output);
		}

		[Fact]
		public void Upgrade_OldPackagesGoAndTheNewOneIsInstalled()
		{
			CopyConfigs();
			// The 0.5 package is made incomplete below.
			MakePackages("0.5.0.0", "1.0.0.0", "2.0.0.0");
			File.Delete(PACKAGES + "0.5.0.0/new.dll");
			// The upgrade must remove the OEM folders on both the root and the card.
			Directory.CreateDirectory("/OEM");
			Directory.CreateDirectory("/Storage Card/OEM");
			// Clicks Install in the New version dialog; the upgrade ends with a device reset.
			Assert.Contains("ResetDevice()", Run(null, () => Xdo("New version", "mousemove --window %1 60 85 click 1")));
			// The 2.0 package's new.dll is now in the application folder.
			Assert.Equal("2.0.0.0", File.ReadAllText("/Intel/TM/new.dll"));
			// The whole 1.0 package is removed, while the incomplete 0.5 package and the installed
			// 2.0 package stay.
			Assert.Equal(new[] { PACKAGES + "0.5.0.0", PACKAGES + "2.0.0.0" }, Directory.GetDirectories(PACKAGES).OrderBy(d => d));
			Assert.False(Directory.Exists("/OEM") || Directory.Exists("/Storage Card/OEM"));
		}

		[Fact]
		public void MissingConfigs_AreDownloadedAfterAWrongAddress()
		{
			// A local web server serves the configs on port 8731.
			using (var server = Process.Start("python3", "-m http.server --bind 127.0.0.1 --directory " + Stubs + "configs 8731"))
			{
				var output = Run(null, () =>
				{
					// Clicking Download with the address box empty fails, writes nothing, and
					// leaves the form open.
					Xdo("Configuration download", "mousemove --window %1 60 75 click 1 sleep 2");
					Assert.False(File.Exists("/Intel/TM/Configs/tm1.exe.config"));
					// The right address is then typed, and the click that follows downloads the
					// files.
					Xdo("Configuration download", "mousemove --window %1 60 30 click 1 type http://127.0.0.1:8731");
					Xdo("Configuration download", "mousemove --window %1 60 75 click 1");
				});
				server.Kill();
				// sd.exe must have started with autosense, and the reset must follow the download.
				Assert.Contains("sd.exe autosense", output);
				Assert.Contains("ResetDevice()", output);
				Assert.Equal(File.ReadAllText(Stubs + "configs/tm1.exe.config"), File.ReadAllText("/Intel/TM/Configs/tm1.exe.config"));
				Assert.True(File.Exists("/Intel/TM/Configs/sd.exe.config"));
			}
		}
	}
}
