/*
 * General application preferences are stored as settings properties, and a Changed event tells
 * subscribers when the values have been replaced. Each property wraps a plain field, and the
 * Setting attributes declare defaults such as 70 for TimeGraphHeight. Subscribers are added and
 * removed through a lock-free loop. CopyFrom copies the values through the base class before it
 * raises Changed, so handlers read the new values.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Reflection;
using System.Threading;
using Seldevel.Common;
namespace Seldevel.Settings;

[Obfuscation(ApplyToMembers = true)]
public class GeneralSettings : SettingsBase
{
	/// <summary>
	/// Multicast delegate behind the Changed event; it is null while nobody is subscribed.
	/// </summary>
	private GeneralSettingsChangedHandler bii;

	private bool bij;

	private int bik;

	private bool bil;

	private bool bim;

	private bool bin;

	private bool bio;

	private bool bip;

	private bool biq;

	private bool bir;

	private bool bis;

	private bool bit;

	private bool biu;

	private DateTime biv;

	private int biw;

	public event GeneralSettingsChangedHandler Changed
	{
		add
		{
			GeneralSettingsChangedHandler generalSettingsChangedHandler = this.bii;
			GeneralSettingsChangedHandler generalSettingsChangedHandler2;
			// Compare-and-swap loop: the handler is combined with a snapshot, and the result is
			// stored only if the field still holds that snapshot. If another thread changed the
			// field meanwhile, the loop retries with the value CompareExchange returned, so no
			// subscription is lost.
			do
			{
				generalSettingsChangedHandler2 = generalSettingsChangedHandler;
				GeneralSettingsChangedHandler value2 = (GeneralSettingsChangedHandler)Delegate.Combine(generalSettingsChangedHandler2, value);
				generalSettingsChangedHandler = Interlocked.CompareExchange(ref this.bii, value2, generalSettingsChangedHandler2);
			}
			while (generalSettingsChangedHandler != generalSettingsChangedHandler2);
		}
		remove
		{
			GeneralSettingsChangedHandler generalSettingsChangedHandler = this.bii;
			GeneralSettingsChangedHandler generalSettingsChangedHandler2;
			// Uses the same retry loop as add. Removing a handler that was never added leaves the
			// list unchanged, and the loop ends after one pass unless another thread races it.
			do
			{
				generalSettingsChangedHandler2 = generalSettingsChangedHandler;
				GeneralSettingsChangedHandler value2 = (GeneralSettingsChangedHandler)Delegate.Remove(generalSettingsChangedHandler2, value);
				generalSettingsChangedHandler = Interlocked.CompareExchange(ref this.bii, value2, generalSettingsChangedHandler2);
			}
			while (generalSettingsChangedHandler != generalSettingsChangedHandler2);
		}
	}

	[Setting(true, ProductOS.NotSpecified, true)]
	public bool ShowHelperTips
	{
		get
		{
			return this.bij;
		}
		set
		{
			this.bij = value;
		}
	}

	/// <summary>
	/// An int rather than a bool, with a declared default of 5.
	/// </summary>
	[Setting(5, ProductOS.NotSpecified, true)]
	public int ShowWelcomeScreen
	{
		get
		{
			return this.bik;
		}
		set
		{
			this.bik = value;
		}
	}

	[Setting]
	public bool IconInToolTray
	{
		get
		{
			return this.bil;
		}
		set
		{
			this.bil = value;
		}
	}

	[Setting]
	public bool LoadLastSessionOnOpen
	{
		get
		{
			return this.bim;
		}
		set
		{
			this.bim = value;
		}
	}

	[Setting(true, ProductOS.NotSpecified, true)]
	public bool ShowRoundTripTimeRow
	{
		get
		{
			return this.bin;
		}
		set
		{
			this.bin = value;
		}
	}

	[Setting]
	public bool MinimizeWhenWindowClosed
	{
		get
		{
			return this.bio;
		}
		set
		{
			this.bio = value;
		}
	}

	[Setting]
	public bool IncludeSettingsNameInTargetDesc
	{
		get
		{
			return this.bip;
		}
		set
		{
			this.bip = value;
		}
	}

	[Setting]
	public bool DisableHardwareAcceleration
	{
		get
		{
			return this.biq;
		}
		set
		{
			this.biq = value;
		}
	}

	[Setting]
	public bool AutoShowFinalDestOnDefaultSummary
	{
		get
		{
			return this.bir;
		}
		set
		{
			this.bir = value;
		}
	}

	[Setting]
	public bool AutoShowTimelineGraphsForTargetsOnSummary
	{
		get
		{
			return this.bis;
		}
		set
		{
			this.bis = value;
		}
	}

	[Setting(DefaultValue = false)]
	public bool ForceRunAsService
	{
		get
		{
			return this.bit;
		}
		set
		{
			this.bit = value;
		}
	}

	[Setting(DefaultValue = false)]
	public bool ConnectionTesting
	{
		get
		{
			return this.biu;
		}
		set
		{
			this.biu = value;
		}
	}

	[Setting(DefaultValue = null)]
	public DateTime HideMaintReminderTill
	{
		get
		{
			return this.biv;
		}
		set
		{
			this.biv = value;
		}
	}

	[Setting(DefaultValue = 70)]
	public int TimeGraphHeight
	{
		get
		{
			return this.biw;
		}
		set
		{
			this.biw = value;
		}
	}

	/// <summary>
	/// Returns a fresh instance, so the defaults are whatever construction produces, and Changed
	/// has no subscribers on it.
	/// </summary>
	public static GeneralSettings GetDefaults()
	{
		return new GeneralSettings();
	}

	public void BroadcastChange()
	{
		// Reads the delegate into a local first, so a concurrent unsubscribe between the null
		// check and the call cannot leave it null.
		GeneralSettingsChangedHandler generalSettingsChangedHandler = this.bii;
		if (generalSettingsChangedHandler != null)
		{
			generalSettingsChangedHandler(this);
		}
	}

	public override void CopyFrom(SettingsBase copyFrom)
	{
		// The base copy must finish before the broadcast; otherwise handlers would read the old
		// values.
		base.CopyFrom(copyFrom);
		BroadcastChange();
	}
}
