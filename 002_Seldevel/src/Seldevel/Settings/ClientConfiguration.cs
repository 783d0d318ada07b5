/*
 * Client-side configuration that adds display settings to the base name, ID and shared part.
 */
using System.Xml.Serialization;
using Seldevel.Common;
using System.Reflection;
using Seldevel.Settings;

namespace Seldevel.Settings;

[Obfuscation(ApplyToMembers = true)]
public class ClientConfiguration : BaseConfiguration
{
	private DisplaySettings bjj;

	[Setting]
	public DisplaySettings DisplaySettings
	{
		get
		{
			return this.bjj;
		}
		set
		{
			this.bjj = value;
		}
	}

	public ClientConfiguration()
		: this(new SharedConfiguration())
	{
	}

	public ClientConfiguration(SharedConfiguration shared)
	{
		// Assigns the field directly, which skips the Shared setter's null replacement, so a null
		// argument is only filled in later by the getter. DisplaySettings is built after this step
		// and receives this configuration.
		_shared = shared;
		DisplaySettings = new DisplaySettings(this);
	}
}
