/*
 * Writes console lines that start with the current local time, formatted by a pattern from the
 * string table.
 */
using System;
using CoreGraphics;
using CoreText;
using NGraphics;

namespace AppShell
{
	public class TimestampedLogger
	{
		public static void Log (string message)
		{
			System.Console.WriteLine (DateTime.Now.ToString (App.Platform.StringTable.t ()) + message);
		}

		/// <summary>
		/// The message is used as a composite format string filled from objs, so literal braces in
		/// it must be doubled.
		/// </summary>
		public static void Log (string message, params object[] objs)
		{
			System.Console.WriteLine (DateTime.Now.ToString (App.Platform.StringTable.t ()) + message, objs);
		}
	}
}
