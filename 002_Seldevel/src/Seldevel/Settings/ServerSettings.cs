/*
 * Top-level server settings: identifiers for the default configuration and for remembered squads,
 * a database folder, and a list of ServerConfiguration objects. It also holds nested groups for
 * web server, email, ad hoc, dynamic DNS, cloud server and update settings, plus storage and purge
 * options. The constructor creates the list and every nested group, so none of them starts null.
 * Scalar options declare their defaults in Setting attributes, for example 12 for
 * NumberOfPeriodsToKeep and 1000000 for RemoteEngineRecycleThreshold.
 */
using System.Collections.Generic;
using Seldevel.Common;
using Seldevel.Settings.Server;
using System.Xml.Serialization;
using System.Reflection;
using Seldevel.Settings;

namespace Seldevel.Settings;

[Obfuscation(ApplyToMembers = true)]
public class ServerSettings : SettingsBase
{
	private string bjp;

	private string bjq;

	private string bjr;

	private bool bjs;

	private string bjt;

	private List<ServerConfiguration> bju;

	private WebServerSettings bjv;

	private EmailSettings bjw;

	private AdHocSettings bjx;

	private DynamicDnsSettings bjy;

	private CloudServerSettings bjz;

	private UpdateSettings bka;

	private int bkb;

	private bool bkc;

	private int bkd;

	private int bke;

	private bool bkf;

	private string bkg;

	private bool bkh;

	private bool bki;

	private long bkj;

	[Setting]
	public string DefaultConfigID
	{
		get
		{
			return this.bjp;
		}
		set
		{
			this.bjp = value;
		}
	}

	[Setting]
	public string LastSquadGuid
	{
		get
		{
			return this.bjq;
		}
		set
		{
			this.bjq = value;
		}
	}

	[Setting]
	public string SentinelSquadGuid
	{
		get
		{
			return this.bjr;
		}
		set
		{
			this.bjr = value;
		}
	}

	/// <summary>
	/// Defaults to false, and the third argument allows it to be copied.
	/// </summary>
	[Setting(false, ProductOS.NotSpecified, true)]
	public bool DisableOpenLastSquad
	{
		get
		{
			return this.bjs;
		}
		set
		{
			this.bjs = value;
		}
	}

	[Setting]
	public string DatabaseFolder
	{
		get
		{
			return this.bjt;
		}
		set
		{
			this.bjt = value;
		}
	}

	/// <summary>
	/// The setter takes the list as given, so assigning null replaces the empty list made by the
	/// constructor.
	/// </summary>
	[Setting]
	public List<ServerConfiguration> Configurations
	{
		get
		{
			return this.bju;
		}
		set
		{
			this.bju = value;
		}
	}

	[Setting]
	public WebServerSettings WebServerSettings
	{
		get
		{
			return this.bjv;
		}
		set
		{
			this.bjv = value;
		}
	}

	[Setting]
	public EmailSettings EmailSettings
	{
		get
		{
			return this.bjw;
		}
		set
		{
			this.bjw = value;
		}
	}

	[Setting]
	public AdHocSettings AdHocSettings
	{
		get
		{
			return this.bjx;
		}
		set
		{
			this.bjx = value;
		}
	}

	[Setting]
	public DynamicDnsSettings DynamicDnsSettings
	{
		get
		{
			return this.bjy;
		}
		set
		{
			this.bjy = value;
		}
	}

	[Setting]
	public CloudServerSettings CloudServerSettings
	{
		get
		{
			return this.bjz;
		}
		set
		{
			this.bjz = value;
		}
	}

	[Setting]
	public UpdateSettings UpdateSettings
	{
		get
		{
			return this.bka;
		}
		set
		{
			this.bka = value;
		}
	}

	[Setting(DefaultValue = 1)]
	public int FlexStoragePeriod
	{
		get
		{
			return this.bkb;
		}
		set
		{
			this.bkb = value;
		}
	}

	[Setting(DefaultValue = false)]
	public bool AutoPurge
	{
		get
		{
			return this.bkc;
		}
		set
		{
			this.bkc = value;
		}
	}

	[Setting(DefaultValue = 1)]
	public int AutoPurgePeriod
	{
		get
		{
			return this.bkd;
		}
		set
		{
			this.bkd = value;
		}
	}

	[Setting(DefaultValue = 12)]
	public int NumberOfPeriodsToKeep
	{
		get
		{
			return this.bke;
		}
		set
		{
			this.bke = value;
		}
	}

	[Setting(DefaultValue = false)]
	public bool FlexMigrationEnabled
	{
		get
		{
			return this.bkf;
		}
		set
		{
			this.bkf = value;
		}
	}

	/// <summary>
	/// The default is a comma-separated string with a trailing separator.
	/// </summary>
	[Setting(DefaultValue = "Notes, ")]
	public string CustomColumnNames
	{
		get
		{
			return this.bkg;
		}
		set
		{
			this.bkg = value;
		}
	}

	[Setting(DefaultValue = false)]
	public bool UseLowerResolutionTimer
	{
		get
		{
			return this.bkh;
		}
		set
		{
			this.bkh = value;
		}
	}

	/// <summary>
	/// This is the only flag in this class declared with a true default.
	/// </summary>
	[Setting(true, ProductOS.NotSpecified, true)]
	public bool UseRemoteICMP
	{
		get
		{
			return this.bki;
		}
		set
		{
			this.bki = value;
		}
	}

	/// <summary>
	/// A long that defaults to 1000000, with copying allowed.
	/// </summary>
	[Setting(1000000, ProductOS.NotSpecified, true)]
	public long RemoteEngineRecycleThreshold
	{
		get
		{
			return this.bkj;
		}
		set
		{
			this.bkj = value;
		}
	}

	/// <summary>
	/// Builds every nested group eagerly, so callers can read through them without null checks
	/// right after construction.
	/// </summary>
	public ServerSettings()
	{
		Configurations = new List<ServerConfiguration>();
		WebServerSettings = new WebServerSettings();
		EmailSettings = new EmailSettings();
		AdHocSettings = new AdHocSettings();
		DynamicDnsSettings = new DynamicDnsSettings();
		CloudServerSettings = new CloudServerSettings();
		UpdateSettings = new UpdateSettings();
	}

	/// <summary>
	/// Empty override: calling Initialize on this type does nothing and does not run the base
	/// version.
	/// </summary>
	public override void Initialize()
	{
	}
}
