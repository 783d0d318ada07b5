/*
 * Common base for the client and server configurations: a named, identified settings object whose
 * shared part is created on demand, so the Shared getter never returns null.
 */
using System.Xml.Serialization;
using Seldevel.Common;
using System.Reflection;
using Seldevel.Settings;
using Remoting;

namespace Seldevel.Settings;

[Obfuscation(ApplyToMembers = true)]
[ConstructClass(ConstructType.BaseSettings)]
public class BaseConfiguration : SettingsBase, IBaseConfiguration
{
	private string bje;

	private string bjf;

	protected SharedConfiguration _shared;

	/// <summary>
	/// Name defaults to "Default Settings", and the third argument allows it to be copied.
	/// </summary>
	[Setting("Default Settings", ProductOS.NotSpecified, true)]
	public string Name
	{
		get
		{
			return this.bje;
		}
		set
		{
			this.bje = value;
		}
	}

	[Setting]
	public string ID
	{
		get
		{
			return this.bjf;
		}
		set
		{
			this.bjf = value;
		}
	}

	public virtual ISharedSettings Shared
	{
		get
		{
			if (this._shared == null)
			{
				this._shared = new SharedConfiguration();
			}
			return _shared;
		}
		set
		{
			// The explicit cast throws InvalidCastException for any value that is not a
			// SharedConfiguration. Null passes the cast and is replaced below.
			_shared = (SharedConfiguration)value;
			if (_shared == null)
			{
				_shared = new SharedConfiguration();
			}
		}
	}
}
