/*
 * Gives the version of the assembly holding this code; upgrade packages must be newer than it.
 */
using System;

namespace Configuration
{
	public static class ProductVersion
	{
		public static Version GetCurrentVersion()
		{
			return typeof(ProductVersion).Assembly.GetName().Version;
		}
	}
}
