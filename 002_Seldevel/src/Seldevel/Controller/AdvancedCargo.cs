using System;
using System.Reflection;
using System.IO;

namespace Seldevel.Controller
{
	/// <summary>
	/// Describes the type of quick setup defaults that may be passed to the data collector.
	/// </summary>
	[Obfuscation(ApplyToMembers=true)]
	public enum AdvancedCargo
	{
		/// <summary>
		/// Values are implicit: Default 0, String 1, File 2. A new name goes at the end to keep
		/// these numbers.
		/// </summary>
		Default,
        String,
        File
	}
}
