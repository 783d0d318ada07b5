/*
 * Network-related settings: two whois server names, a flag for automatic update checks, and the
 * proxy host, port and credentials. Each one is stored as a plain settings property with no
 * validation.
 */
using System.Xml.Serialization;
using System.Reflection;
using Seldevel.Common;
namespace Seldevel.Settings;

[Obfuscation(ApplyToMembers = true)]
public class InternetSettings : SettingsBase
{
	private string bix;

	private string biy;

	private bool biz;

	private string bja;

	private int bjb;

	private string bjc;

	private string bjd;

	/// <summary>
	/// Uses the parameterless Setting, so no default value is attached.
	/// </summary>
	[Setting]
	public string WhoisServerStdLookups
	{
		get
		{
			return this.bix;
		}
		set
		{
			this.bix = value;
		}
	}

	[Setting]
	public string WhoisServerIPBlockLookups
	{
		get
		{
			return this.biy;
		}
		set
		{
			this.biy = value;
		}
	}

	[Setting]
	public bool CheckForUpdatesAutomatically
	{
		get
		{
			return this.biz;
		}
		set
		{
			this.biz = value;
		}
	}

	[Setting]
	public string ProxyServer
	{
		get
		{
			return this.bja;
		}
		set
		{
			this.bja = value;
		}
	}

	/// <summary>
	/// Stored as a plain int, and nothing here limits it to the 0–65535 port range.
	/// </summary>
	[Setting]
	public int ProxyServerPort
	{
		get
		{
			return this.bjb;
		}
		set
		{
			this.bjb = value;
		}
	}

	[Setting]
	public string ProxyUsername
	{
		get
		{
			return this.bjc;
		}
		set
		{
			this.bjc = value;
		}
	}

	[Setting]
	public string ProxyPassword
	{
		get
		{
			return this.bjd;
		}
		set
		{
			this.bjd = value;
		}
	}
}
