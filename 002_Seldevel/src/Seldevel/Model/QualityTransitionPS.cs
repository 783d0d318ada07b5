using System;
using Remoting;

namespace Seldevel.Model
{
	/// <summary>
	/// A stretch of time in one quality category.
	/// </summary>
	[System.Reflection.Obfuscation(ApplyToMembers = true)]
	[ConstructClass(ConstructType.PoolObject)]
	public class QualityTransitionPS : IQualityTransitionPS
	{
		public DateTime StartTime { get; set; }
		public float PeriodSeconds { get; set; }
		public QualityCategoryPS Category { get; set; }
	}
}
