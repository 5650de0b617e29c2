/*
 * Keeps an in-memory log of up to 500 timestamped lines, recorded only while logging is enabled.
 * LogEvent and LogError join fixed prefixes with the source and message, and AddEntry adds the tag
 * and time and appends under a lock on the list. DrainEntries returns and clears what was
 * collected, and nothing is recorded until SetLoggingEnabled(true) is called.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Custom.RenraNia.Printing
{
	internal sealed class DiagnosticLog
	{
		private static string _tag = "TAG";

		private static bool _enabled = false;

		private static List<string> _entries;

		public static void SetLoggingEnabled(bool enabled)
		{
			_enabled = enabled;
			// Every call, even with false, replaces the list, so entries not yet drained are lost.
			_entries = new List<string>();
		}

		public static void LogEvent(string source, string message)
		{
			if (_enabled)
			{
				DiagnosticLog.AddEntry(string.Concat(new string[]
				{
					Constants.STR_UTILS_LOGGERMETHODS_10,
					source,
					Constants.STR_UTILS_LOGGERMETHODS_11,
					message
				}));
			}
		}

		public static void LogError(string source, string message)
		{
			if (_enabled)
			{
				DiagnosticLog.AddEntry(Constants.STR_UTILS_LOGGERMETHODS_0 + source + Constants.STR_UTILS_LOGGERMETHODS_1 + message);
			}
		}

		private static void AddEntry(string entry)
		{
			string time = string.Format(Constants.UTILS_DATEFORMAT_0, DateTime.Now);
			string line = DiagnosticLog._tag + time + entry;
			bool lockTaken = false;
			List<string> entries = null;
			try
			{
				// The lock is taken on the list instance itself, so all access must go through
				// this same object, captured in entries in case SetLoggingEnabled replaces it.
				Monitor.Enter(entries = _entries, ref lockTaken);
				// At 500 entries the oldest is removed first, so the 501st line evicts the first.
				if (entries.Count >= 500)
				{
					entries.RemoveAt(0);
				}
				entries.Add(line);
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(entries);
				}
			}
		}

		public static string[] DrainEntries()
		{
			string[] result;
			if (!_enabled)
			{
				// Null when disabled, whereas an enabled log with nothing new gives an empty
				// array.
				result = null;
			}
			else
			{
				List<string> entries = null;
				bool lockTaken = false;
				try
				{
					Monitor.Enter(entries = _entries, ref lockTaken);
					result = entries.ToArray();
					entries.RemoveRange(0, entries.Count);
				}
				finally
				{
					if (lockTaken)
					{
						Monitor.Exit(entries);
					}
				}
			}
			return result;
		}

		public static string GetCallerName()
		{
			string result;
			if (_enabled)
			{
				StackTrace stackTrace = new StackTrace();
				// Frame 1 is the method that called GetCallerName, giving a string such as
				// "Type:Method".
				result = stackTrace.GetFrame(1).GetMethod().ReflectedType.Name + ":" + stackTrace.GetFrame(1).GetMethod().Name;
			}
			else
			{
				result = "<Method>";
			}
			return result;
		}
	}
}
