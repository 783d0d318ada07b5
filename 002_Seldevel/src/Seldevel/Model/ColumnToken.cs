using System.Reflection;

namespace Seldevel.Model
{
	/// <summary>
	/// A typed handle to one host statistic, to read and write its value in an <see cref="IRouteHostStat"/>.
	/// </summary>
	[Obfuscation(ApplyToMembers = true)]
	public class ColumnToken<T>
	{
		public IHostStatDef Definition { get; private set; }

		public ColumnToken(IHostStatDef definition)
		{
			Definition = definition;
		}

		public T GetValue(IRouteHostStat stat, T defaultValue = default(T))
		{
			return stat.GetValue(this, defaultValue);
		}

		public void SetValue(IRouteHostStat stat, T value)
		{
			stat.SetValue(this, value);
		}
	}
}
