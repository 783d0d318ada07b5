using Remoting;

namespace Seldevel.Model
{
	[System.Reflection.Obfuscation(ApplyToMembers = true)]
	[ConstructClass(ConstructType.PoolObject)]
	public class QualityMetricFactorPS : IQualityMetricFactorPS
	{
		public float Tolerance { get; set; }
		public float GoodMultiple { get; set; }
		public float BadMultiple { get; set; }
	}
}
