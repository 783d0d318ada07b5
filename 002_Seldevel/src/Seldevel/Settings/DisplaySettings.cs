/*
 * Holds the graph display options for one view. Most properties wrap a private field and carry a
 * Setting attribute with a value. LatencyLevelWarn and LatencyLevelCritical have no field of their
 * own and read and write the Shared settings of the linked BaseConfiguration. CopyFrom takes
 * values and the BaseConfiguration from another instance and then raises Changed, so subscribers
 * learn of every copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Seldevel.Common;

namespace Seldevel.Settings {
 [System.Reflection.Obfuscation(ApplyToMembers = true)]
  public class DisplaySettings
      : SettingsBase {
    /// <summary>
    /// Supplies the Shared settings behind the latency level wrappers; it is replaced on every
    /// CopyFrom.
    /// </summary>
    BaseConfiguration baseConfiguration;

    bool drawLineToShowMinMaxRange;

    bool showRouteGraph;

    int routeGraphHeight;

    int routeHideHeight;

    bool showJitterGraphs;

    int jitterGraphHeight;

    int jitterHideHeight;

    int scaleJitterMS;

    int jitterGraphTargetLine;

    int scaleSampleTimesMS;

    bool showLatencyLines;

    bool showLatencyRanges;

    TimeSpan graphPeriod;

    TimeSpan focusPeriod;

    bool graphPacketLoss;

    int lostPacketPc;

    System.Collections.Generic.List<string> targetNames;

    /// <summary>
    /// Raised by BroadcastChange with this instance as its argument.
    /// </summary>
    public event DisplaySettingsChangedHandler Changed;

    [MetaUI.MetaSettingIgnore]
    public BaseConfiguration BaseConfiguration {
      get => this.baseConfiguration;
      set => this.baseConfiguration = value;
    }

    [Setting((Object)true, ProductOS.NotSpecified, true)]
    public bool DrawLineToShowMinMaxRange {
      get => this.drawLineToShowMinMaxRange;
      set => this.drawLineToShowMinMaxRange = value;
    }

    [Setting((Object)false, ProductOS.NotSpecified, true)]
    public bool ShowRouteGraph {
      get => this.showRouteGraph;
      set => this.showRouteGraph = value;
    }

    [Setting((Object)50, ProductOS.NotSpecified, true)]
    public int RouteGraphHeight {
      get => this.routeGraphHeight;
      set => this.routeGraphHeight = value;
    }

    [Setting((Object)90, ProductOS.NotSpecified, true)]
    public int RouteHideHeight {
      get => this.routeHideHeight;
      set => this.routeHideHeight = value;
    }

    [Setting((Object)true, ProductOS.NotSpecified, true)]
    public bool ShowJitterGraphs {
      get => this.showJitterGraphs;
      set => this.showJitterGraphs = value;
    }

    [Setting((Object)30, ProductOS.NotSpecified, true)]
    public int JitterGraphHeight {
      get => this.jitterGraphHeight;
      set => this.jitterGraphHeight = value;
    }

    [Setting((Object)90, ProductOS.NotSpecified, true)]
    public int JitterHideHeight {
      get => this.jitterHideHeight;
      set => this.jitterHideHeight = value;
    }

    [Setting((Object)60, ProductOS.NotSpecified, true)]
    public int ScaleJitterMS {
      get => this.scaleJitterMS;
      set => this.scaleJitterMS = value;
    }

    [Setting((Object)35, ProductOS.NotSpecified, true)]
    public int JitterGraphTargetLine {
      get => this.jitterGraphTargetLine;
      set => this.jitterGraphTargetLine = value;
    }

    [Setting((Object)(-2), ProductOS.NotSpecified, true)]
    public int ScaleSampleTimesMS {
      get => this.scaleSampleTimesMS;
      set => this.scaleSampleTimesMS = value;
    }

    [Setting((Object)true, ProductOS.NotSpecified, true)]
    public bool ShowLatencyLines {
      get => this.showLatencyLines;
      set => this.showLatencyLines = value;
    }

    [Setting((Object)true, ProductOS.NotSpecified, true)]
    public bool ShowLatencyRanges {
      get => this.showLatencyRanges;
      set => this.showLatencyRanges = value;
    }

    /// <summary>
    /// The string is a TimeSpan in d:hh:mm:ss.f form, so this value is ten minutes; the one on
    /// FocusPeriod below is one minute.
    /// </summary>
    [Setting(typeof(TimeSpan), "0:00:10:00.0")]
    public TimeSpan GraphPeriod {
      get => this.graphPeriod;
      set => this.graphPeriod = value;
    }

    [Setting(typeof(TimeSpan), "0:00:01:00.0", CanCopy = false)]
    public TimeSpan FocusPeriod {
      get => this.focusPeriod;
      set => this.focusPeriod = value;
    }

    [Setting((Object)true, ProductOS.NotSpecified, true)]
    public bool GraphPacketLoss {
      get => this.graphPacketLoss;
      set => this.graphPacketLoss = value;
    }

    [Setting((Object)30, ProductOS.NotSpecified, true)]
    public int LostPacketPc {
      get => this.lostPacketPc;
      set => this.lostPacketPc = value;
    }

    // Wrappers around the shared latency level settings
    [MetaUI.MetaSettingIgnore]
    public int LatencyLevelWarn {
      // Getter and setter both go straight to BaseConfiguration.Shared, so a change lands in the
      // shared object and is seen by every holder of it. Both need a non-null BaseConfiguration,
      // or they throw NullReferenceException.
      get => this.BaseConfiguration.Shared.LatencyLevelWarn;
      set => this.BaseConfiguration.Shared.LatencyLevelWarn = value;
    }

    [MetaUI.MetaSettingIgnore]
    public int LatencyLevelCritical {
      get => this.BaseConfiguration.Shared.LatencyLevelCritical;
      set => this.BaseConfiguration.Shared.LatencyLevelCritical = value;
    }

    /// <summary>
    /// TargetNames starts as an empty list, never null; no other field is assigned here.
    /// </summary>
    public DisplaySettings(BaseConfiguration BaseSettings) {
      this.BaseConfiguration = BaseSettings;
      this.TargetNames = new List<string>();
    }

    /// <summary>
    /// Each call builds a new BaseConfiguration, so the result shares no Shared settings with any
    /// other instance.
    /// </summary>
    public static DisplaySettings GetDefaults() {
      return new DisplaySettings(new BaseConfiguration());
    }

    public System.Collections.Generic.List<string> TargetNames {
      get => this.targetNames;
      set => this.targetNames = value;
    }

    /// <summary>
    /// Does nothing when no handler is subscribed.
    /// </summary>
    public void BroadcastChange() {
      this.Changed?.Invoke(this);
    }

    /// <summary>
    /// Starts true and is cleared by the first CopyFrom whatever the source type, so FocusPeriod is
    /// taken over at most once per instance.
    /// </summary>
    bool _firstCopy = true;

    public override void CopyFrom(SettingsBase copyFrom) {
      // Base copying runs first, so the FocusPeriod and BaseConfiguration assignments below
      // override whatever it set.
      base.CopyFrom(copyFrom);
      if (this._firstCopy) {
        // copy the first time around, but every time thereafter, use the period from the system settings
        DisplaySettings c = copyFrom as DisplaySettings;
        if (c != null)
          this.FocusPeriod = c.FocusPeriod;
        this._firstCopy = false;
      }

      // Points at the source's object rather than a copy. A source that is not a DisplaySettings
      // leaves it null, after which the latency wrappers cannot be used.
      this.BaseConfiguration = (copyFrom as DisplaySettings)
          ?.BaseConfiguration;
      // Raised after every field is updated, so handlers see the final state.
      this.BroadcastChange();
    }
  }
}
