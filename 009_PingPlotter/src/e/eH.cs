using Events;
using Seldevel.Model;

namespace e
{
	/// <summary>A custom column of the settings: each host's value under the column's name (set from the host menu).</summary>
	public class eH : ColumnDef
	{
		public eH(string name) : base(name, name, 100, ColumnAlignment.Left, row => row.Collector?.GetCustomValue(row.Host.HostID, name) ?? string.Empty)
		{
		}
	}
}
