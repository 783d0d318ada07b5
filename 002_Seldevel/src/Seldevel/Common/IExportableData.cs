/*
 * Declares a start-and-end date range contract, as Members 1 and 2, and the ProductOS enum.
 */
using System;
using System.Reflection;
using Remoting;

namespace Seldevel.Common
{
	[Obfuscation(ApplyToMembers=true)]
	[Contract(1)]
	public interface IDateTimeRange
	{
		[Member(1)]
		DateTime Start { get; set; }

		[Member(2)]
		DateTime End { get; set; }
	}

	/// <summary>
	/// ProductOS values are implicit: NotSpecified 0, Windows 1 and so on up to Linux 5, so
	/// inserting a member moves every value after it.
	/// </summary>
	[Obfuscation(ApplyToMembers = true)]
	public enum ProductOS
	{
		NotSpecified,
		Windows,
		Mac,
		iOS,
		Android,
		Linux
	}
}
