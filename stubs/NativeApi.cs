//- Stand-in for the device's native API: the device reset prints its call on one line, then ends the process.
using System;

namespace NativeApi
{
	public static class Power
	{
		public static void ResetDevice()
		{
			Console.WriteLine("Power.ResetDevice()");
			Environment.Exit(0);
		}
	}

	public static class Events
	{
		public static void ResetDevice()
		{
			Console.WriteLine("Events.ResetDevice()");
			Environment.Exit(0);
		}
	}
}
