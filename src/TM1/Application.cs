/*
 * Holds tm1's process-wide settings. A single instance, made on first request, reads mandatory
 * values from the appSettings of tm1.exe.config in the configuration folder. The battery voltage
 * thresholds start at the 12 V pair and are doubled when the hardware reports a power micro.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Hardware;
using SharedConfiguration;

namespace TM1.Configuration
{
	public class Application
	{
		//- critical and low battery voltage in millivolts of a 12 V supply
		private static readonly int[] LEVELS_12V = { 11000, 11500 };
		private static Application _application;

		public static string ExeName;
		public static int[] BatteryLevels = LEVELS_12V;

		public static Application GetApplication()
		{
			if (_application == null)
			{
				_application = new Application();
			}
			return _application;
		}

		//- a micro that controls the power means a 24 V supply
		public void ChangeHwDependentSettings(HwInfo info)
		{
			var factor = info.PowerControl == PowerControlKind.Micro ? 2 : 1;
			// The thresholds are rebuilt from the 12 V constant on each call, so repeated calls
			// never compound. Example: a Micro turns 11000 and 11500 into 22000 and 23000, and any
			// other kind keeps 11000 and 11500.
			BatteryLevels = new[] { LEVELS_12V[0] * factor, LEVELS_12V[1] * factor };
		}

		public string SettingMandatory(string name)
		{
			var file = BootLauncher.Program.CONFIG_FOLDER + Constants.AppExeNameTm1 + ".config";
			// A missing file and a missing key both end in the exception below. Only the first add
			// element with a matching key counts.
			var setting = File.Exists(file)
				? XDocument.Parse(File.ReadAllText(file)).Descendants("appSettings").Elements("add").FirstOrDefault(a => (string)a.Attribute("key") == name)
				: null;
			if (setting == null)
			{
				throw new KeyNotFoundException("Mandatory setting " + name + " missing from " + file);
			}
			// A key that has no value attribute returns null.
			return (string)setting.Attribute("value");
		}

		public bool SettingMandatoryBool(string name)
		{
			// bool.Parse accepts true or false in any letter case and throws on any other text.
			return bool.Parse(SettingMandatory(name));
		}
	}
}
