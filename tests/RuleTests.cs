/*
 * Tests of the single branches and rules behind the jobs, run on the same test device. They also
 * call the upgrade finder and tm1's settings directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Hardware;
using Upgrader2;
using Xunit;

namespace BootLauncher.Tests
{
	//- The branches and rules that the jobs rest on
	public class RuleTests
		: DeviceTest
	{
		[Fact]
		public void DevMode_ExitsToTheDesktop()
		{
			// A DevMode registry value sends the launcher straight to the desktop.
			SetState("DevMode", "true");
			Assert.Contains("explorer.exe", Run(null, null));
		}

		[Fact]
		public void HiddenPanel_AWrongPasswordResumesTheLaunch()
		{
			CopyConfigs();
			Run("sd.exe", () =>
			{
				Xdo("Ticketer Boot Loader", "mousemove --window %1 400 50 click --repeat 4 --delay 800 1");
				// 1234 can never be the day's password, because that always starts with 1379, so
				// the launch goes on to sd.exe.
				Xdo("Enter password", "mousemove --window %1 60 30 click 1 type 1234");
				Xdo("Enter password", "mousemove --window %1 60 75 click 1");
			});
		}

		[Fact]
		public void Shutdown_JustExitOnlyClosesAndStartAppsGoesOnToLaunch()
		{
			CopyConfigs();
			// justexit with an on time of 0 prints nothing: no power call and no launch.
			Assert.Equal("", Run(null, null, "SHUTDOWN", "justexit", "0"));
			// startapps with no further arguments still reaches the launch.
			Run("sd.exe", null, "SHUTDOWN", "startapps");
		}

		[Fact]
		public void WatchdogRecord_KeepsTheWatchdogFromStarting()
		{
			CopyConfigs();
			// A watchdog_disabled record stops watchdog.exe from starting while tm1.exe still
			// launches.
			SetState("watchdog_disabled", "true");
			var output = Run(null, null);
			Assert.Contains("tm1.exe", output);
			Assert.DoesNotContain("watchdog.exe", output);
		}

		[Fact]
		public void MasterSwitchOff_SetsTheOffTimeAndTurnsOff()
		{
			CopyConfigs();
			SetState("PowerControl", "Micro");
			SetState("BatteryMv", "25000");
			// With the master switch off and a healthy 24 V battery, the off time is set and the
			// power is then cut.
			SetState("MasterSwitch", "false");
			var output = Run(null, null);
			Assert.Contains("PowerMicro.SetOffTimeWhenMsOffSeconds(", output);
			Assert.Contains("PowerMicro.TurnOff()", output);
		}

		[Fact]
		public void Upgrade_CancelOrAFailedCopyGoesOnToLaunch()
		{
			CopyConfigs();
			MakePackages("2.0.0.0");
			// Clicking Cancel skips the install, and the launch goes on.
			Run("sd.exe", () => Xdo("New version", "mousemove --window %1 220 85 click 1"));
			// A folder named new.dll in the install folder makes the file copy throw, so the
			// failed install also falls through to the launch.
			Directory.CreateDirectory("/Intel/TM/new.dll");
			Run("sd.exe", () => Xdo("New version", "mousemove --window %1 60 85 click 1"));
		}

		[Fact]
		public void Upgrades_TheNewestWholePackageIsOffered()
		{
			MakePackages("1.5.0.0", "2.0.0.0", "3.0.0.0");
			// 3.0 is made incomplete, so 2.0 is the newest whole package; 1.5 is whole too but
			// older.
			File.Delete(PACKAGES + "3.0.0.0/new.dll");
			Assert.Equal(new Version(2, 0, 0, 0), new UpgraderUtils(UpgraderFolders.ForTM1()).GetUpgradeListAvailableForInstallation().TheVersion);
		}

		[Fact]
		public void Settings_AMissingOneIsNamedAndA24VSupplyDoublesTheBatteryLevels()
		{
			// A configuration file with an empty appSettings.
			File.WriteAllText("/Intel/TM/Configs/tm1.exe.config", "<configuration><appSettings /></configuration>");
			var missing = Assert.Throws<KeyNotFoundException>(() => TM1.Configuration.Application.GetApplication().SettingMandatoryBool("LaunchWatchdog"));
			Assert.Contains("LaunchWatchdog", missing.Message);
			// A default HwInfo has PowerControl None, which keeps the 12 V levels.
			TM1.Configuration.Application.GetApplication().ChangeHwDependentSettings(new HwInfo());
			var levels12V = TM1.Configuration.Application.BatteryLevels;
			TM1.Configuration.Application.GetApplication().ChangeHwDependentSettings(new HwInfo { PowerControl = PowerControlKind.Micro });
			// A Micro doubles both levels.
			Assert.Equal(new[] { levels12V[0] * 2, levels12V[1] * 2 }, TM1.Configuration.Application.BatteryLevels);
		}
	}
}
