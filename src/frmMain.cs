/*
 * Shows a borderless loading screen and, when the timer ticks, runs the boot sequence on the UI
 * thread. That sequence reads watchdog flags from the registry, runs an optional touch calibration
 * and applies a one-shot boot options file. It may then hand off to a USB autorunner, sniffs
 * hardware and checks the battery, and finally checks configs, upgrades or launches the apps
 * before killing its own process. Four taps on a hidden top-right panel open a password prompt
 * that exits to the desktop. A press held more than 3 seconds queues calibration. The tick defers
 * while a press is in progress, via _touchStart.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using OpenNETCF.Threading;
using SharedConfiguration;
using TM1.Configuration;
using Application=System.Windows.Forms.Application;
using Constants=SharedConfiguration.Constants;

namespace BootLauncher
{
	public class frmMain
		: Form
	{
		/// <summary>
		/// Taps on the hidden panel; reset to 0 once the fourth tap opens the password dialog.
		/// </summary>
		private int _numPresses;
		/// <summary>
		/// Set by a long press in frmMain_MouseUp and consumed by the next launch tick.
		/// </summary>
		private bool _runCalibration;
		/// <summary>
		/// Filled by CheckWatchdogRecords, which the tick calls before launching, so
		/// WatchdogEnabled sees the registry override.
		/// </summary>
		private bool _watchdogDisabled;
		private IContainer components;
		private MainMenu mainMenu1;
		private Label lblHeader;
		private Label label2;
		private Panel pnlHiddenButton;
		private System.Windows.Forms.Timer timerDoLaunch;
		private Label lblCalibration;
		private readonly Logging.Logger _log = Logging.LogManager.GetLogger(typeof(frmMain));

		public frmMain()
		{
			InitializeComponent();
			var dev = Configuration.RegistryHelper.GetString("DevMode");
			// With DevMode "true" the process ends inside ExitToDesktop, so the timer is never
			// enabled and no boot sequence runs.
			if (dev != null && dev == "true")
			{
				ExitToDesktop();
				return;
			}
			// The interval is 10000 ms, so the first tick comes after 10 s; that is the window for
			// hidden taps or a long press.
			timerDoLaunch.Enabled = true;
		}

		private void pnlHiddenButton_Click(object sender, EventArgs e)
		{
			_numPresses++;
			if (_numPresses >= 4)
			{
				// Stops the timer so the launch cannot start while the password dialog is open.
				timerDoLaunch.Enabled = false;
				_numPresses = 0;
				var dlg = new frmEnterPassword();
				var result = dlg.ShowDialog();
				if (result == DialogResult.OK)
				{
					var now = DateTime.Now;
					// The password is a fixed prefix, then the day of the month with its digits
					// swapped, then the weekday number. On Tuesday the 23rd the suffix is "32" +
					// "2"; on the 5th day it is "50" followed by the weekday.
					var correctPass = "1379" + (now.Day > 9 ? (now.Day % 10) + "" + (now.Day / 10) : now.Day + "0") + (int)now.DayOfWeek;
					if (dlg.ChosenPassword == correctPass)
					{
						ExitToDesktop();
						return;
					}
				}
				// A wrong or cancelled entry drops any queued calibration and restarts the timer,
				// giving another 10 s before launch.
				_runCalibration = false;
				timerDoLaunch.Enabled = true;
			}
		}

		private void ExitToDesktop()
		{
			if (Environment.OSVersion.Version.Major == 7)
			{
				Utilities.Windows.Forms.FormHelper.KillTaskBar();
			}
			Process.Start("explorer.exe", string.Empty);
			Hardware.PowerMonitor.Stop();
			// QuitApp kills the process, so nothing placed after a call to ExitToDesktop runs.
			QuitApp();
		}

		private void timerDoLaunch_Tick(object sender, EventArgs e)
		{
			// While a press is held the timer stays enabled, so the tick retries every 10 s until
			// the finger is released.
			if (_touchStart != DateTime.MaxValue)
			{
				return;
			}
			// Disabled first because modal dialogs later in this handler pump messages, and a live
			// timer could re-enter the tick.
			timerDoLaunch.Enabled = false;
			CheckWatchdogRecords();
			if (_runCalibration)
			{
				RunCalibration();
				_runCalibration = false;
				Utilities.RegistryUtils.DoFlushRegistry();
				lblCalibration.Visible = false;
			}
			// Once launching starts, taps no longer open the password dialog; the press handlers
			// stay wired.
			pnlHiddenButton.Click -= new EventHandler(pnlHiddenButton_Click);

			string tm1args;
			var isUpgrade = ApplyBootOptions(out tm1args);

			// The autorunner is only tried when no boot options file was found; if it starts, the
			// launcher quits without starting the apps.
			if (!isUpgrade && RunUsbToolIfPresent())
			{
				QuitApp();
				return;
			}

			// These blocking sleeps run on the UI thread: 10 s on OS major version 7, else 5 s.
			if (Environment.OSVersion.Version.Major == 7)
			{
				Thread.Sleep(10000);
			}
			else
			{
				Thread.Sleep(5000);
			}

			// DeviceHelper.Info must be set here because CheckPowerAndUpdateAutoOffTime reads it
			// later.
			var info = Hardware.Sniffer.SniffAndPersist();
			Hardware.DeviceHelper.SetInfo(info);
			TM1.Configuration.Application.GetApplication().ChangeHwDependentSettings(info);
			Hardware.PowerMicro.SetBatteryVoltageLevels(TM1.Configuration.Application.BatteryLevels);

			// On a failed battery check only the critical form is shown; the apps are not launched
			// and QuitApp is not called here.
			if (!Hardware.PowerMicro.GetBatteryOk(true))
			{
				var criticalForm = new frmBattteryCritical();
				criticalForm.ShowDialog();
			}
			else
			{
				GetConfigsOrLaunch(tm1args);
			}
		}

		private bool ApplyBootOptions(out string tm1args)
		{
			//- check for bootoptions file - this contains parameters for the StartApp (tm1.exe) when launched at the end of this process
			//- if found apply it and delete it
			tm1args = string.Empty;
			var optionsFile = "\\hard disk\\bootoptions.txt";
			// The file is deleted after reading, so its arguments apply to one boot only.
			if (File.Exists(optionsFile))
			{
				tm1args = Utilities.FileHelper.ReadAllTextAsAscii(optionsFile);
				File.Delete(optionsFile);
				return true;
			}
			return false;
		}

		private void CheckWatchdogRecords()
		{
			try
			{
				// Opened writable so the watchdog shutdown marker can be deleted after it is
				// logged.
				RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("HARDWARE\\TicketerInfo", true);
				if (key == null)
				{
					return;
				}

				//- check watchdog shutdown record
				object val = key.GetValue("watchDogShutdown", null);
				if (val != null)
				{
					if (val.ToString() == "true")
					{
						_log.Error("Watchdog reboot detected");
						key.DeleteValue("watchDogShutdown");
						key.Flush();
					}
				}

				val = key.GetValue("watchdog_disabled", null);
				if (val != null)
				{
					if (val.ToString() == "true")
					{
						_watchdogDisabled = true;
					}
				}

				key.Close();
			}
			catch (Exception ex)
			{
				// On any registry error _watchdogDisabled keeps its value and the boot goes on.
				_log.Error(ex);
			}
		}

		public static void QuitApp()
		{
			ShutDownLogManager();
			Application.Exit();
			// Kill ends the process at once, so callers never continue past QuitApp and
			// Application.Run never returns normally.
			Process.GetCurrentProcess().Kill();
		}

		private static void ShutDownLogManager()
		{
			//- Sort out logging and get rid of the log file before we try to start all the apps
			Logging.LogManager.ShutDown();
			Thread.Sleep(500); //- allow log manager to flush the log
		}

		/// <summary>
		/// If an autorunner tool and its manifest are present on the hard disk, the manifest is
		/// updated if needed and the autorunner is started.
		/// </summary>
		/// <returns>true if the autorunner was started</returns>
		private bool RunUsbToolIfPresent()
		{
			// Any IO or process failure yields false, so the normal boot path continues.
			try
			{
				string autorunnerFolder = @"\hard disk\autorunner\";
				string autorunnerExe = autorunnerFolder + "autorunner.exe";
				string manifestFile = autorunnerFolder + "autorunner.manifest";

				// The folder, exe and manifest must all exist; any one missing returns false.
				if (!Directory.Exists(autorunnerFolder))
				{
					return false;
				}

				if (!File.Exists(autorunnerExe))
				{
					return false;
				}

				if (!File.Exists(manifestFile))
				{
					return false;
				}

				//Update the manifest file if needed
				Utilities.FileHelper.CheckTicketerManifest(manifestFile, autorunnerFolder);

				//Run autorunner immediately
				Process.Start(autorunnerExe, string.Empty);
				return true;
			}
			catch (Exception)
			{
				//do nothing
			}
			return false;
		}

		private void GetConfigsOrLaunch(string tm1Args)
		{
			// Stale packages are removed first, so only versions newer than the current one can be
			// offered for install.
			PerformUpgradeIntegrityChecks();

			PerformOsUpgradeIntegrityChecks();

			// Both the SD and TM1 config files must exist; otherwise SD starts in autosense mode
			// and the download dialog is shown.
			if (AllConfigsOk())
			{
				//- Check for overall version upgrades
				var ver = NewVersionAvailableForInstallation();
				// An accepted install returns without launching apps or quitting.
				if ((ver != null) && InstallNewVersion(ver))
				{
					return;
				}

				// False means a maintenance boot without external power, so the device is turned
				// off instead of launching.
				if (!CheckPowerAndUpdateAutoOffTime())
				{
					var offForm = new frmShuttingDown(Ticketer.SystemInit.ShutDownKind.TurnOff, 0, 0);
					offForm.ShowDialog();
					return;
				}

				LaunchAppsNormally(tm1Args);
				// Gives the started apps about 20 s while still pumping messages, before this
				// process kills itself.
				WaitForApps();

				QuitApp();
			}
			else
			{
				_log.Info("Configs missing.");
				LaunchStatusDisplayAutoSense();
				ShowConfigDownloadUi();
			}
		}

		private void PerformOsUpgradeIntegrityChecks()
		{
			//- make sure we don't have an OEM folder from an os upgrade

			if(Directory.Exists(@"\OEM"))
			{
				// The delete is recursive; an exception here escapes into the timer tick.
				Directory.Delete(@"\OEM", true);
			}

			if(Directory.Exists(@"\Storage Card\OEM"))
			{
				Directory.Delete(@"\Storage Card\OEM", true);
			}
		}

		private bool CheckPowerAndUpdateAutoOffTime()
		{
			var okToContinueLaunch = true;
			try
			{
				//-VFDCP-79-Ensure the ticketer not switch off when its not plugged in vext

				if ((Hardware.DeviceHelper.Info.PowerControl == Hardware.PowerControlKind.Micro) || (Hardware.DeviceHelper.Info.PowerControl == Hardware.PowerControlKind.OldI2CWithNoMsOn))
				{
					Hardware.I2C.Init(Hardware.DeviceHelper.Info.CpuBoard);


					// A MicroTick boot with AC neither in the Present state nor flagged present
					// abandons the launch.
					if (Hardware.PowerMicro.GetBootReason() == Hardware.BootReasonKind.MicroTick)
					{
						var sd = Hardware.PowerMicro.GetPowerSourceStatus();

						if ((sd.AcState.State != Hardware.PowerStateKind.Present) && (!sd.AcState.Present))
						{
							_log.Debug("Booted for maintenance, but not on vext - abandoning maintenance");
							okToContinueLaunch = false;
						}
					}

					// For other boot reasons the off time is reset, and the device is turned off
					// when the master switch is off. The switch check is skipped for
					// OldI2CWithNoMsOn.
					if (Hardware.PowerMicro.GetBootReason() != Hardware.BootReasonKind.MicroTick)
					{
						Hardware.PowerMicro.SetOffTimeWhenMsOffSeconds(Hardware.PowerMicro.DEFAULT_OFF_TIME_SECS);

						//-VFDCP-28-don't shut down whilst on vext
						//-need to know if the Ms key is off to shut down
						if( (Hardware.DeviceHelper.Info.PowerControl != Hardware.PowerControlKind.OldI2CWithNoMsOn) && (!Hardware.PowerMonitor.Instance.MasterSwitchIsOn))
						{
							Hardware.PowerMicro.TurnOff();
						}
					}

					Hardware.I2C.DeInit();
				}
			}
			catch (Exception ex)
			{
				// Errors are only logged; okToContinueLaunch keeps whatever value it had when the
				// exception occurred.
				_log.Error(ex);
			}

			return okToContinueLaunch;

		}

		private void WaitForApps()
		{
			// 20 passes of 1 s each.
			for (var cnt = 0; cnt < 20; cnt++)
			{
				Thread.Sleep(1000);
				Application.DoEvents();
			}
		}

		private void PerformUpgradeIntegrityChecks()
		{
			//Cycle through all the available packages and check whether any version is older or the same as the current. If so , wipe it out

			var mgr = new Upgrader2.UpgraderUtils(Upgrader2.UpgraderFolders.ForTM1());//- Use anything except HT package here
			var currentVersion = Configuration.ProductVersion.GetCurrentVersion();
			// Only installed packages are checked. With current version 2.3, packages 2.3 and 2.1
			// are removed and 2.4 is kept.
			var checkList = mgr.GetFileLists(f => f.IsInstalled(), "tidy up check");
			foreach (var pkg in checkList)
			{
				if (pkg.TheVersion <= currentVersion)
				{
					pkg.Remove();
				}
			}
		}

		private bool InstallNewVersion(Upgrader2.UpgradeList ver)
		{
			// Both the install dialog and the copy dialog must return OK; cancelling either gives
			// false.
			var okToUpgrade = false;

			var dlg = new frmInstalling(ver.TheVersion);

			if (dlg.ShowDialog() == DialogResult.OK)
			{
				//- User has decided to install
				_log.Info("User ok to install version " + ver.TheVersion);

				var cf = new frmCopying();
				if (cf.ShowDialog() == DialogResult.OK)
				{
					okToUpgrade = true;
				}

			}
			else
			{
				_log.Info("User has cancelled install.");
			}

			return okToUpgrade;
		}

		private Upgrader2.UpgradeList NewVersionAvailableForInstallation()
		{
			var uu = new Upgrader2.UpgraderUtils(Upgrader2.UpgraderFolders.ForTM1());
			return uu.GetUpgradeListAvailableForInstallation();
		}

		private void ShowConfigDownloadUi()
		{
			_log.Info("Showing download dialog.");

			var dlg = new frmConfigDownload();
			dlg.ShowDialog();
		}

		private bool AllConfigsOk()
		{
			//- Current sync version
			if (!File.Exists(Path.Combine(Program.CONFIG_FOLDER, Constants.AppExeNameTm1 + ".config")))
			{
				return false;
			}

			if (!File.Exists(Path.Combine(Program.CONFIG_FOLDER, Constants.AppExeNameSd + ".config")))
			{
				return false;
			}

			return true;
		}

		private void LaunchAppsNormally(string tm1Args)
		{
			Process.Start(Program.APP_FOLDER + Constants.AppExeNameSd, string.Empty);
			// Newlines from the boot options file are stripped, so a multi-line file becomes one
			// argument string.
			Process.Start(Program.APP_FOLDER + Constants.AppExeNameTm1, tm1Args.Replace(Environment.NewLine, ""));

			//- Check licence for watchdog- if so - start it
			if (WatchdogEnabled())
			{
				Process.Start(Program.APP_FOLDER + Constants.AppExeNameWatchdog,
					TM1.Configuration.Application.GetApplication().SettingMandatory("WatchdogArgs"));
			}
		}

		private bool WatchdogEnabled()
		{
			// did we disable the watchdog in a previous run
			if (_watchdogDisabled)
			{
				return false;
			}

			return TM1.Configuration.Application.GetApplication().SettingMandatoryBool("LaunchWatchdog");
		}

		private void LaunchStatusDisplayAutoSense()
		{
			_log.Info("Launching SD with autosense.");
			Process.Start(Program.APP_FOLDER + Constants.AppExeNameSd, "autosense");
		}

		private void RunCalibration()
		{
			_log.Debug("START windows calibration");
			// DoEvents repaints the instructions before the 5 s blocking pause that precedes the
			// calibration tool.
			lblCalibration.Text = "When instructed to 'press Enter', just tap the screen.\r\nTap precisely on each point.\r\nIdeally use a capped pen, or \r\na similar precise pointer, that won't\r\ndamage the sensitive screen.";
			Application.DoEvents();
			Thread.Sleep(5000);
			Utilities.Windows.Forms.FormHelper.TouchCalibrate();

		}

		/// <summary>
		/// DateTime.MaxValue means no press is in progress; the tick and MouseUp both test for it.
		/// </summary>
		DateTime _touchStart = DateTime.MaxValue;
		private void frmMain_MouseDown(object sender, MouseEventArgs e)
		{
			_touchStart = DateTime.UtcNow;
			// Shows the hold hint; it stays visible until calibration runs.
			lblCalibration.Visible = true;
		}

		private void frmMain_MouseUp(object sender, MouseEventArgs e)
		{
			if (_touchStart != DateTime.MaxValue)
			{
				// The press must last strictly more than 3 s; a shorter one only clears
				// _touchStart.
				if ((DateTime.UtcNow - _touchStart).TotalSeconds > 3)
				{
					_runCalibration = true;
				}
			}
			_touchStart = DateTime.MaxValue;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The panel and the form both send MouseDown and MouseUp to the same handlers, so a long
		/// press works anywhere on screen.
		/// </summary>
		private void InitializeComponent()
		{
			this.mainMenu1 = new MainMenu();
			this.lblHeader = new Label();
			this.label2 = new Label();
			this.pnlHiddenButton = new Panel();
			this.timerDoLaunch = new System.Windows.Forms.Timer();
			this.lblCalibration = new Label();
			this.SuspendLayout();
			// 
			// lblHeader
			// 
			this.lblHeader.Font = new Font("Tahoma", 20F, FontStyle.Regular);
			this.lblHeader.Location = new Point(117, 263);
			this.lblHeader.Name = "lblHeader";
			this.lblHeader.Size = new Size(221, 40);
			this.lblHeader.Text = "Ticketer Loading";
			this.lblHeader.TextAlign = ContentAlignment.TopCenter;
			// 
			// label2
			// 
			this.label2.Font = new Font("Tahoma", 14F, FontStyle.Regular);
			this.label2.Location = new Point(108, 303);
			this.label2.Name = "label2";
			this.label2.Size = new Size(256, 28);
			this.label2.Text = "Please wait a few moments...";
			this.label2.TextAlign = ContentAlignment.TopCenter;
			// 
			// pnlHiddenButton
			// 
			this.pnlHiddenButton.BackColor = Color.Transparent;
			this.pnlHiddenButton.Location = new Point(320, 0);
			this.pnlHiddenButton.Name = "pnlHiddenButton";
			this.pnlHiddenButton.Size = new Size(158, 114);
			this.pnlHiddenButton.Click += new EventHandler(this.pnlHiddenButton_Click);
			this.pnlHiddenButton.MouseDown += new MouseEventHandler(this.frmMain_MouseDown);
			this.pnlHiddenButton.MouseUp += new MouseEventHandler(this.frmMain_MouseUp);
			// 
			// timerDoLaunch
			// 
			this.timerDoLaunch.Interval = 10000;
			this.timerDoLaunch.Tick += new EventHandler(this.timerDoLaunch_Tick);
			// 
			// lblCalibration
			// 
			this.lblCalibration.Location = new Point(87, 456);
			this.lblCalibration.Name = "lblCalibration";
			this.lblCalibration.Size = new Size(315, 120);
			this.lblCalibration.Text = "Hold for 3 seconds and release to start calibration.\r\n";
			this.lblCalibration.Visible = false;
			// 
			// frmMain
			// 
			this.AutoScaleDimensions = new SizeF(96F, 96F);
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.BackColor = Color.White;
			this.ClientSize = new Size(478, 775);
			this.ControlBox = false;
			this.Controls.Add(this.lblCalibration);
			this.Controls.Add(this.pnlHiddenButton);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.lblHeader);
			this.FormBorderStyle = FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmMain";
			this.Text = "Ticketer Boot Loader";
			this.MouseUp += new MouseEventHandler(this.frmMain_MouseUp);
			this.MouseDown += new MouseEventHandler(this.frmMain_MouseDown);
			this.ResumeLayout(false);
		}
	}
}
