using Seldevel.Model;

namespace E
{
	/// <summary>
	/// A package's custom column as a host statistic of the app's list (AppDelegate.HostStatCollection), by the column's name.
	/// </summary>
	public class Es : HostStatDef
	{
		public Es(string name)
		{
			Name = name;
		}
	}
}
