/*
 * Wraps a log4net logger and passes each message on at the matching level. An exception is logged
 * with its message as the text and the exception itself attached.
 */
using System;
using log4net;

namespace Logging
{
	public class Logger
	{
		private readonly ILog _log;

		public Logger(ILog log)
		{
			_log = log;
		}

		public void Debug(string message)
		{
			_log.Debug(message);
		}

		public void Info(string message)
		{
			_log.Info(message);
		}

		public void Error(string message)
		{
			_log.Error(message);
		}

		public void Error(Exception ex)
		{
			_log.Error(ex.Message, ex);
		}
	}
}
