/*
 * Holds four free-form strings: Traits, Reference, Settings and Template. Unlike the settings
 * classes, it carries no Setting attributes and doesn't derive from SettingsBase. It is tagged
 * with the same ConstructType.SharedSettings as SharedConfiguration.
 */
using System.Reflection;
using Seldevel.Common;
using Remoting;

namespace Seldevel.Settings;

[Obfuscation(ApplyToMembers = true)]
[ConstructClass(ConstructType.SharedSettings)]
public class MetaStuff : IMetaStuff
{
	private string bjl;

	private string bjm;

	private string bjn;

	private string bjo;

	public string Traits
	{
		get
		{
			return this.bjl;
		}
		set
		{
			this.bjl = value;
		}
	}

	public string Reference
	{
		get
		{
			return this.bjm;
		}
		set
		{
			this.bjm = value;
		}
	}

	public string Settings
	{
		get
		{
			return this.bjn;
		}
		set
		{
			this.bjn = value;
		}
	}

	public string Template
	{
		get
		{
			return this.bjo;
		}
		set
		{
			this.bjo = value;
		}
	}
}
