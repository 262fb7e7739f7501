//- Stand-in for the OS's task bar and touch calibration: each prints its call on one line.
using System;

namespace Utilities.Windows.Forms
{
	public static class FormHelper
	{
		public static void KillTaskBar()
		{
			Console.WriteLine("FormHelper.KillTaskBar()");
		}

		public static void TouchCalibrate()
		{
			Console.WriteLine("FormHelper.TouchCalibrate()");
		}
	}
}
