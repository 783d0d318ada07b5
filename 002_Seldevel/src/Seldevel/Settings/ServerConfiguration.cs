/*
 * Server-side configuration that adds collector Engine settings to the base name, ID and shared
 * part.
 */
using System.Reflection;
using Seldevel.Common;
using Seldevel.Controller;
using Remoting;

namespace Seldevel.Settings;

[Obfuscation(ApplyToMembers = true)]
[ConstructClass(ConstructType.SavedSquad)]
[HasSurrogateType(typeof(SettingsSurrogate<ServerConfiguration>))]
public class ServerConfiguration : BaseConfiguration
{
	private CollectorSettings bjk;

	[Setting]
	public CollectorSettings Engine
	{
		get
		{
			return this.bjk;
		}
		set
		{
			this.bjk = value;
		}
	}

	/// <summary>
	/// Overrides only to add the Setting attribute, so Shared counts as a setting on this type.
	/// Both accessors delegate to the base.
	/// </summary>
	[Setting]
	public override ISharedSettings Shared
	{
		get
		{
			return base.Shared;
		}
		set
		{
			base.Shared = value;
		}
	}

	public ServerConfiguration()
	{
		Engine = new CollectorSettings();
		_shared = new SharedConfiguration();
	}
}
