/*
 * Settings shared by a configuration: a description and two latency thresholds, declared with
 * defaults of 100 for warning and 200 for critical. Nothing here keeps the warning level below the
 * critical one.
 */
using System.Xml.Serialization;
using System.Reflection;
using Seldevel.Common;
using Remoting;

namespace Seldevel.Settings;

[Obfuscation(ApplyToMembers = true)]
[ConstructClass(ConstructType.SharedSettings)]
public class SharedConfiguration : SettingsBase, ISharedSettings
{
	private string bjg;

	private int bjh;

	private int bji;

	[Setting]
	public string Description
	{
		get
		{
			return this.bjg;
		}
		set
		{
			this.bjg = value;
		}
	}

	[Setting(100, ProductOS.NotSpecified, true)]
	public int LatencyLevelWarn
	{
		get
		{
			return this.bjh;
		}
		set
		{
			this.bjh = value;
		}
	}

	[Setting(200, ProductOS.NotSpecified, true)]
	public int LatencyLevelCritical
	{
		get
		{
			return this.bji;
		}
		set
		{
			this.bji = value;
		}
	}
}
