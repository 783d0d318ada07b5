using System;
using System.Reflection;
using App.Platform;

namespace PingPlotter.Mac.Models
{
	/// <summary>Represents an exception that conveys a crash at a higher level natively.</summary>
	[Obfuscation(ApplyToMembers = true)]
	public class AppCrashedException : Exception
	{
		/// <summary>Initializes a new instance of the <see cref="AppCrashedException" /> class.</summary>
		/// <param name="ex">The exception that caused the crash.</param>
		public AppCrashedException(Exception ex) : base(StringTable.GetString471(), ex)
		{
		}
	}
}
