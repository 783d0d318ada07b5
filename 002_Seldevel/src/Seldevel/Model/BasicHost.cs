using System.Net;
using System.Reflection;

namespace Seldevel.Model
{
	/// <summary>
	/// A host on a route: its id within a session, address and names.
	/// </summary>
	[Obfuscation(ApplyToMembers = true)]
	public abstract class BasicHost
	{
		public int HostID { get; set; } = -1;

		public IPAddress IPAddress { get; set; }

		public string HostName { get; set; }

		public string AliasName { get; set; }

		/// <summary>The alias if there is one, else the host name, else the address.</summary>
		public string PreferredName
		{
			get
			{
				if (!string.IsNullOrEmpty(AliasName))
					return AliasName;
				if (!string.IsNullOrEmpty(HostName))
					return HostName;
				return IPAddress?.ToString() ?? string.Empty;
			}
		}

		/// <summary>The preferred name followed by the address in brackets, when they differ.</summary>
		public string FullDisplayName
		{
			get
			{
				string address = IPAddress?.ToString();
				if (string.IsNullOrEmpty(address) || address == PreferredName)
					return PreferredName;
				return PreferredName + " [" + address + "]";
			}
		}

		public string ToText()
		{
			return FullDisplayName;
		}

		/// <summary>True for a hop that gave no address.</summary>
		public bool IsEmpty()
		{
			return IPAddress == null || IPAddress.Equals(IPAddress.Any) || IPAddress.Equals(IPAddress.None);
		}

		public abstract string GetLabel();

		public abstract void SetLabel(string label);
	}
}
