//- Stand-in for the device's hardware library. The device's state is read from values of the registry key
//- HKLM\HARDWARE\TicketerInfo: CpuBoard, PowerControl, BootReason, BatteryMv, AcPresent, MasterSwitch; a missing
//- value means a healthy device on a 12 V battery. Every action prints its call on one line of standard output;
//- TurnOff and TurnOffWithTimedWake then end the process, as the power going off would.
using System;
using Configuration;

namespace Hardware
{
	public enum PowerControlKind
	{
		None, OldI2CWithNoMsOn, Micro
	}

	public enum BootReasonKind
	{
		PowerOn, MicroTick
	}

	public enum PowerStateKind
	{
		NotPresent, Present
	}

	public class HwInfo
	{
		public string CpuBoard { get; set; }
		public PowerControlKind PowerControl { get; set; }
	}

	public class AcState
	{
		public PowerStateKind State;
		public bool Present;
	}

	public class PowerSourceStatus
	{
		public AcState AcState;
	}

	public static class Sniffer
	{
		public static HwInfo SniffAndPersist()
		{
			Console.WriteLine("Sniffer.SniffAndPersist()");
			return GetFromRegistry();
		}

		public static HwInfo GetFromRegistry()
		{
			return new HwInfo { CpuBoard = RegistryHelper.GetString("CpuBoard"), PowerControl = Read("PowerControl", PowerControlKind.None) };
		}

		internal static T Read<T>(string name, T missing)
		{
			var value = RegistryHelper.GetString(name);
			if (value == null)
			{
				return missing;
			}
			return (T)(typeof(T).IsEnum ? Enum.Parse(typeof(T), value) : Convert.ChangeType(value, typeof(T)));
		}
	}

	public static class DeviceHelper
	{
		public static HwInfo Info { get; private set; }

		public static void SetInfo(HwInfo info)
		{
			Info = info;
		}
	}

	public static class I2C
	{
		public static void Init(string board)
		{
			Console.WriteLine("I2C.Init(" + board + ")");
		}

		public static void DeInit()
		{
			Console.WriteLine("I2C.DeInit()");
		}
	}

	public class PowerMonitor
	{
		public static readonly PowerMonitor Instance = new PowerMonitor();

		public bool MasterSwitchIsOn
		{
			get { return Sniffer.Read("MasterSwitch", true); }
		}

		public static void Stop()
		{
			Console.WriteLine("PowerMonitor.Stop()");
		}
	}

	public static class PowerMicro
	{
		public const int DEFAULT_OFF_TIME_SECS = 600;
		private static int[] _levels;

		public static void SetBatteryVoltageLevels(int[] levels)
		{
			_levels = levels;
			Console.WriteLine("PowerMicro.SetBatteryVoltageLevels(" + string.Join(", ", levels) + ")");
		}

		public static bool GetBatteryOk(bool critical)
		{
			return Sniffer.Read("BatteryMv", 12600) >= _levels[critical ? 0 : 1];
		}

		public static BootReasonKind GetBootReason()
		{
			return Sniffer.Read("BootReason", BootReasonKind.PowerOn);
		}

		public static PowerSourceStatus GetPowerSourceStatus()
		{
			var present = Sniffer.Read("AcPresent", true);
			return new PowerSourceStatus { AcState = new AcState { Present = present, State = present ? PowerStateKind.Present : PowerStateKind.NotPresent } };
		}

		public static void SetOffTimeWhenMsOffSeconds(int seconds)
		{
			Console.WriteLine("PowerMicro.SetOffTimeWhenMsOffSeconds(" + seconds + ")");
		}

		public static void TurnOff()
		{
			Console.WriteLine("PowerMicro.TurnOff()");
			Environment.Exit(0);
		}

		public static void TurnOffWithTimedWake(ushort minutes)
		{
			Console.WriteLine("PowerMicro.TurnOffWithTimedWake(" + minutes + ")");
			Environment.Exit(0);
		}
	}
}
