using System;

namespace Logging
{
	public static class LogManager
	{
		public static Logger GetLogger(string name)
		{
			return new Logger(log4net.LogManager.GetLogger(name));
		}

		public static Logger GetLogger(Type type)
		{
			return new Logger(log4net.LogManager.GetLogger(type));
		}

		//- a logger that logs wherever log4net is configured to, and configures nothing itself
		public static Logger GetLogger()
		{
			return GetLogger(typeof(LogManager));
		}

		public static void ShutDown()
		{
			log4net.LogManager.Shutdown();
		}
	}
}
