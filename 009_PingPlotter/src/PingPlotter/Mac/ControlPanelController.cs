/*
 * Builds and drives the control panel of a Mac window: the mode switch, the persistence selector,
 * the target title and address, the trace-interval and focus-time fields, a preset combo box, a
 * latency legend, a footer checkbox and an optional client dropdown. The constructor creates each
 * child controller and hooks its callbacks. LoadView places their views into the panel. User edits
 * are turned into changes on the shared `DisplaySettings` and `Events.TimeWindow`, or into
 * callbacks that outside code registers through the Add/Remove methods. The interval and focus
 * fields step through preset lists with one index search that also handles values that are not
 * presets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using App.Platform;
using AppKit;
using AppShell;
using AppUi;
using Controls;
using Foundation;
using LocalizationResources;
using Ui;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Settings;
using Seldevel.Utils;

namespace PingPlotter.Mac
{
	using Strings = LocalizationResources.Strings;
	[Obfuscation(ApplyToMembers = false)]
	public class ControlPanelController : NSViewController
	{
		#region Events

		/// <summary>
		/// Backing delegates for the public Add/Remove pairs. Each is null until a handler is
		/// added. This one is raised when the target input requests a popup and passes on its
		/// string.
		/// </summary>
		private Action<string> _onTextValueChanged;
		private Action _onCalculationFlagChanged;
		private Action _onLatencyLevelsChanged;
		private Action _onTraceIntervalChanged;
		private Action<PromptLabels> _onPresetChanged;
		private Action<long> _onClientSelectionChanged;

		#endregion

		#region Public Events

		public ControlPanelView PanelView
		{
			get => (ControlPanelView)View;
			set => View = value;
		}

		/// <summary>
		/// The AddClientSelected and RemoveClientSelected overloads are told apart only by delegate
		/// type. This one is for Action&lt;string&gt; (target text), the parameterless one for the
		/// mode switch, Action&lt;PromptLabels&gt; for presets and Action&lt;long&gt; for client
		/// ids.
		/// </summary>
		public void AddClientSelected(Action<string> handler) => _onTextValueChanged += handler;

		public void RemoveClientSelected(Action<string> handler) => _onTextValueChanged -= handler;

		public void AddClientSelected(Action handler) => _onCalculationFlagChanged += handler;

		public void RemoveClientSelected(Action handler) => _onCalculationFlagChanged -= handler;

		public void AddLatencyThresholdsChanged(Action handler) => _onLatencyLevelsChanged += handler;

		public void RemoveLatencyThresholdsChanged(Action handler) => _onLatencyLevelsChanged -= handler;

		public void AddIntervalApplied(Action handler) => _onTraceIntervalChanged += handler;

		public void RemoveIntervalApplied(Action handler) => _onTraceIntervalChanged -= handler;

		public void AddClientSelected(Action<PromptLabels> handler) => _onPresetChanged += handler;

		public void RemoveClientSelected(Action<PromptLabels> handler) => _onPresetChanged -= handler;

		public void AddClientSelected(Action<long> handler) => _onClientSelectionChanged += handler;

		public void RemoveClientSelected(Action<long> handler) => _onClientSelectionChanged -= handler;

		#endregion

		#region Public Properties

		public SegmentedMenuController StateWatcher { get; private set; }
		public StatusItemController PersistenceSelector { get; private set; }
		public TargetInputViewController IntervalInput { get; private set; }
		public TargetIpViewController CaptionControl { get; private set; }
		public LabeledFieldController IntervalDropdown { get; private set; }
		public LabeledFieldController FocusDropdown { get; private set; }
		public LabeledFieldController ClientDropdown { get; private set; }
		public ServerComboBox SelectionPicker { get; private set; }
		public LatencyLegendController LatencyPanel { get; private set; }
		public CheckboxViewController FooterPanel { get; private set; }
		/// <summary>
		/// Read only in LoadView, so changing it after the view is built does not rebuild the
		/// panel.
		/// </summary>
		public GridType GridMode { get; set; }

		public SessionPersistenceMode PersistenceMode
		{
			get => _persistenceMode;
			// The setter also pushes the mode into the selector control, so PersistenceSelector
			// must exist before this is assigned.
			set
			{
				_persistenceMode = value;
				PersistenceSelector.ApplyMode(value);
			}
		}

		public TimeSpan CurrentInterval
		{
			get => _currentInterval;
			private set => _currentInterval = value;
		}

		#endregion

		#region Private Fields
		/// <summary>
		/// `_timeSpans` and `_traceIntervalDisplayValues` are parallel: index i in one matches
		/// index i in the other. `_smartTimeSpans` parallels `_timeSpanDerivedDisplayValues` but
		/// has two extra trailing entries, MaxValue and MinValue.
		/// </summary>
		private IList<TimeSpan> _timeSpans;
		private IList<string> _traceIntervalDisplayValues;
		private IList<TimeSpan> _smartTimeSpans;
		private IList<string> _timeSpanDerivedDisplayValues;
		private TimeSpan _currentInterval;
		private SessionPersistenceMode _persistenceMode;
		#endregion

		#region Constructor
		private readonly DisplaySettings _settings;
		private Events.TimeWindow _controller;

		/// <summary>
		/// Order matters here. `_controller` must be set before FocusTime is read to build the
		/// focus field. BuildClientDropdown comes last because it reads PanelView, and reading View
		/// on an NSViewController loads the view, which needs every child controller already
		/// created.
		/// </summary>
		public ControlPanelController(GridType gridType, DisplaySettings settings, Events.TimeWindow appContext) : base()
		{
			GridMode = gridType;
			_settings = settings;
			_controller = appContext;
			StateWatcher = new SegmentedMenuController();
			StateWatcher.AddFirstSegmentAction(OnFirstSegmentAction);
			PersistenceSelector = new StatusItemController();
			IntervalInput = new TargetInputViewController();
			IntervalInput.AddPopupRequestedHandler(OnAddressAddressFieldTextChanged);
			CaptionControl = new TargetIpViewController();
			// The interval presets come from one '|'-separated resource string, and each label is
			// parsed into the TimeSpan at the same index.
			_traceIntervalDisplayValues = LocalizationResources.Strings.TraceIntervalPresetValues.Split('|');
			_timeSpans = _traceIntervalDisplayValues.Select(TimeSpanParser.TimeSpanFromString).ToArray();
			// CurrentInterval is still TimeSpan.Zero here, so the field first shows the display
			// text for zero until ApplyInterval or a user edit sets a real value.
			IntervalDropdown = new LabeledFieldController(LocalizationResources.Strings.TraceIntervalLabel, LocalizationResources.Strings.TraceIntervalPlaceholder, TimeSpanParser.TimeSpanToDisplay(CurrentInterval), _traceIntervalDisplayValues.Select(item => new NamedOption { Label = item, Enabled = false }).ToList(), false);
			IntervalDropdown.AddTabStopped(new Action<int>(StepInputValueChanged));
			IntervalDropdown.AddTextChanged(new Action<string>(StepperEditingEnded));
			// Mode and range changes on the shared time window both refresh the focus field text.
			appContext.ModeChanged += AutoCalculatedFocusDurationClientUpdate;
			appContext.RangeChanged += AutoCalculatedFocusDurationClientUpdate;
			// The focus list ends with the "All" and "Auto" labels after the duration presets, so
			// stepping past the last duration reaches those two modes.
			_timeSpanDerivedDisplayValues = LocalizationResources.Strings.FocusTimePresetValues.Split('|').ToList();
			_timeSpanDerivedDisplayValues.Add(Strings.FocusTimeOptionAll);
			_timeSpanDerivedDisplayValues.Add(Strings.FocusTimeOptionAuto);
			_smartTimeSpans = _timeSpanDerivedDisplayValues.Select(value => TimeSpanParser.TimeSpanFromString(value)).ToList();
			// These sentinels are appended after every parsed label and are filtered out again in
			// FindSuitableTimespanValueBasedOffOfCount.
			_smartTimeSpans.Add(TimeSpan.MaxValue);
			_smartTimeSpans.Add(TimeSpan.MinValue);
			FocusDropdown = new LabeledFieldController(LocalizationResources.Strings.FocusTimeLabel, LocalizationResources.Strings.FocusTimePlaceholder, FocusTime, _timeSpanDerivedDisplayValues.Select(item => new NamedOption { Label = item, Enabled = false }).ToList(), false);
			FocusDropdown.AddTabStopped(new Action<int>(FocusTimeInputValueChanged));
			FocusDropdown.AddTextChanged(new Action<string>(OnFocusTimeInputEditingEnded));
			SelectionPicker = new ServerComboBox(AppDelegate.configurationItems);
			SelectionPicker.SelectionChanged += OnPresetSelected;
			LatencyPanel = new LatencyLegendController(settings);
			LatencyPanel.View.LatencyGoodItem.DragMoved += AddLatencyGood;
			LatencyPanel.View.LatencyWarningItem.DragMoved += AdjustLatencyWarning;
			LatencyPanel.View.LatencyCriticalItem.DragMoved += AdjustLatencyCritical;
			FooterPanel = new CheckboxViewController();
			if (AppDelegate.Instance().HandleDefaultConfig())
			{
				BuildClientDropdown();
			}
		}
		#endregion

		#region Overrides

		public override void LoadView()
		{
			// Each child view is stored in its PanelView slot and then added as a subview. The
			// third value box is not created here; BuildClientDropdown adds it later.
			PanelView = new ControlPanelView(GridMode);
			PanelView.WantsLayer = true;
			PanelView.ModeSwitch = StateWatcher.View;
			PanelView.AddSubview(PanelView.ModeSwitch);
			PanelView.InfoButton = PersistenceSelector.View;
			PanelView.AddSubview(PanelView.InfoButton);
			PanelView.TitleView = IntervalInput.View;
			PanelView.AddSubview(PanelView.TitleView);
			PanelView.SubtitleView = CaptionControl.View;
			PanelView.AddSubview(PanelView.SubtitleView);
			PanelView.FirstValueBox = IntervalDropdown.View;
			PanelView.AddSubview(PanelView.FirstValueBox);
			PanelView.SecondValueBox = FocusDropdown.View;
			PanelView.AddSubview(PanelView.SecondValueBox);
			PanelView.SetDetailsPanel(SelectionPicker);
			PanelView.AddSubview(PanelView.GetDetailsPanel());
			PanelView.SetCaptionLabel(new ReadOnlyTextView2(StringTable.GetClientPlaceholder()));
			((NSMutableAttributedString)PanelView.GetCaptionLabel().TextStorage).SetString(new AttributedTextBuilder(StringTable.GetCaptionText()).Alignment(NSTextAlignment.Center).Color(NSColor.Text).Build());
			PanelView.AddSubview(PanelView.GetCaptionLabel());
			PanelView.LatencyLegend = LatencyPanel.View;
			PanelView.AddSubview(PanelView.LatencyLegend);
			PanelView.AxisLabel = FooterPanel.View;
			PanelView.AddSubview(PanelView.AxisLabel);
		}

		#endregion

		#region Control Session Management API

		/// <summary>
		/// Nulling the slot lets a later BuildClientDropdown add a fresh dropdown view, and Layout
		/// reflows the remaining boxes.
		/// </summary>
		public void ClearClientDropdown()
		{
			ClientDropdown?.View?.RemoveFromSuperview();
			PanelView.ThirdValueBox = null;

			PanelView.Layout();
		}

		/// <summary>
		/// Appends the client dropdown to the interface unless the license is in free mode
		/// This drop down provides access to the list of known clients
		/// </summary>
		public void BuildClientDropdown()
		{
			// Returns without changes when HandleDefaultConfig is false or the license is in free
			// mode.
			if (!AppDelegate.Instance().HandleDefaultConfig() || AppDelegate.CurrentLicense().IsFreeMode())
			{
				return;
			}

			try
			{
				List<IClientSentinelInfo> selections;
				// When connected, the full sentinel list is offered. Otherwise the only entry is
				// the local machine.
				if (AppDelegate.Instance().IsMagnetoConnected())
				{
					selections = AppDelegate.Instance().GetSentinelList();
				}
				else
				{
					selections = new List<IClientSentinelInfo>() { AppDelegate.localMachineSentinel };
				}

				ClientDropdown = new LabeledFieldController(StringTable.GetClientLabel(), StringTable.GetClientPlaceholder(), StringTable.GetClientDefaultText(), AsViewModel(selections), true);
				ClientDropdown.AddSelectionChanged(new Action<string>(AddressSelectionChanged));
				ClientDropdown.AddTabStopped(new Action<int>(AddressSelectionStringValueChanged));
				ClientDropdown.AddTextChanged(new Action<string>(ClientSubscriptionsAddressValueChanged));

				// The view is added only when the slot is empty; ClearClientDropdown is what
				// empties it.
				if (PanelView.ThirdValueBox == null)
				{
					PanelView.ThirdValueBox = ClientDropdown.View;
					PanelView.AddSubview(PanelView.ThirdValueBox);
				}

				PanelView.Layout();
			}
			catch (Exception e)
			{
				// Failures while building are shown in a dialog instead of propagating to the
				// caller.
				ExceptionReporter.Current.ShowExceptionDialog(e);
			}
		}

		private void OnPresetSelected(PromptLabels labels)
		{
			_onPresetChanged?.Invoke(labels);
		}

		/// <summary>
		/// Keeps at least a gap of 2 between the warning and critical levels. For example, with
		/// warn 100, critical 200 and increment +150, Good gives min(max(1, 250), 198) = 198.
		/// </summary>
		private void AdjustLatencyLevel(LatencyThresholdKind itemType, int increment)
		{
			var didChange = false;
			switch (itemType)
			{

				case LatencyThresholdKind.Good:
					// The Good handle moves the warning level, clamped between 1 and critical
					// minus 2.
					var newInputValue = Math.Min(Math.Max(1, _settings.LatencyLevelWarn + increment), _settings.LatencyLevelCritical - 2);
					if (_settings.LatencyLevelWarn != newInputValue)
					{
						_settings.LatencyLevelWarn = newInputValue;
						didChange = true;
					}
					break;

				case LatencyThresholdKind.Warning:
				case LatencyThresholdKind.Critical:
					// Both the Warning and the Critical handle move the critical level, floored at
					// warn plus 2. For example, with warn 100, critical 200 and increment -150,
					// the result is max(102, 50) = 102.
					var newWarnValue = Math.Max(_settings.LatencyLevelWarn + 2, _settings.LatencyLevelCritical + increment);

					if (_settings.LatencyLevelCritical != newWarnValue)
					{
						_settings.LatencyLevelCritical = newWarnValue;
						didChange = true;
					}
					break;
			}

			// Labels are refreshed even when the value was clamped back to where it was, but
			// listeners are only notified on a real change.
			LatencyPanel.RefreshLabels();

			if (didChange)
			{
				_onLatencyLevelsChanged();
			}
		}

		private void AddLatencyGood(int increment)
		{
			AdjustLatencyLevel(LatencyThresholdKind.Good, increment);
		}

		private void AdjustLatencyWarning(int increment)
		{
			AdjustLatencyLevel(LatencyThresholdKind.Warning, increment);
		}

		private void AdjustLatencyCritical(int increment)
		{
			AdjustLatencyLevel(LatencyThresholdKind.Critical, increment);
		}

		public void FocusIntervalField()
		{
			PanelView.Window.MakeFirstResponder(PanelView.TitleView);
		}

		/// <summary>
		/// Sets the mode switch image for the current appearance
		/// Enables the target input only when the new value is false
		/// </summary>
		/// <param name="newValue">The new state of the mode switch</param>
		public void ApplyIconTheme(bool newValue)
		{
			// A true value picks the start image and a false value the stop image. The dark
			// variants are used when the current appearance name contains the dark appearance
			// name.
			string newButtonTitle = newValue ? StringTable.GetStartImageName() : StringTable.GetStopImageName();
			if (NSAppearance.CurrentAppearance.Name.Contains(StringTable.GetDarkAppearanceName()))
			{
				newButtonTitle = newValue ? StringTable.GetStartImageNameDark() : StringTable.GetStopImageNameDark();
			}
			PanelView.ModeSwitch.SetImage(AppDelegate.LoadImage(newButtonTitle), 0);

			IntervalInput.SetEnabled(!newValue);
		}

		/// <summary>
		/// Shows the given host title and host address
		/// </summary>
		/// <param name="HostTitle">The title shown in the target input</param>
		/// <param name="HostAddress">The address shown under the target input</param>
		public void SetCaption(string HostTitle, string HostAddress)
		{
			// Set ping address to be under the 'target IP label'
			IntervalInput.SetTarget(HostTitle);
			((NSText)PanelView.SubtitleView.TextField).Value = HostAddress;
		}

		public void ClearCaption()
		{
			// Set ping address to be under the 'target IP label'
			IntervalInput.SetTarget(string.Empty);
			((NSText)PanelView.SubtitleView.TextField).Value = string.Empty;
		}

		#endregion

		#region Event Event Raised

		/// <summary>
		/// Sets the trace interval and the value displayed
		/// </summary>
		/// <param name="newValue"></param>
		public void ApplyInterval(TimeSpan newValue)
		{
			// Unlike a user edit, this updates the display without raising the interval-changed
			// callback.
			CurrentInterval = newValue;
			StepperValueChanged();
		}

		#endregion

		#region Events Raised

		/// <summary>
		/// Called when the Target address value is changed
		/// </summary>
		/// <param name="selection"></param>
		private void OnAddressAddressFieldTextChanged(string selection)
		{
			if (_onTextValueChanged != null)
			{
				_onTextValueChanged(selection);
			}
		}

		/// <summary>
		/// Called when the trace interval text field is done editing
		/// Sets the new interval
		/// Informs the listeners of the new value
		/// </summary>
		/// <param name="newValue"></param>
		private void StepperEditingEnded(string newValue)
		{
			// TimeSpanParser yields TimeSpan.Zero for text it cannot use, so zero is treated as
			// invalid input. The callback still fires with the unchanged interval.
			TimeSpan parsedValue = TimeSpanParser.TimeSpanFromString(newValue);
			if (parsedValue == TimeSpan.Zero)
			{
				parsedValue = CurrentInterval; // invalid user input reverts to prior value
			}

			CurrentInterval = parsedValue;
			_onTraceIntervalChanged();
			StepperValueChanged();
		}

		/// <summary>
		/// Sets the stepper's label
		/// </summary>
		private void StepperValueChanged()
		{
			TimeSpan newValue = CurrentInterval;
			string newDisplayString = TimeSpanParser.TimeSpanToDisplay(newValue);
			IntervalDropdown.SetText(newDisplayString);
		}

		/// <summary> 
		/// Applies the focus time entered by the user
		/// </summary>
		/// <param name="fieldValue"></param>
		private void OnFocusTimeInputEditingEnded(string fieldValue)
		{
			// The text is matched case-insensitively by containment, so any input containing the
			// "All" or "Auto" label switches the mode instead of being parsed as a duration.
			string input = fieldValue.Trim().ToLowerInvariant();
			if (input.Contains(Strings.FocusTimeOptionAll.ToLowerInvariant()))
			{
				// "All" maps to Relative mode and "Auto" to Offset mode; FocusTime applies the
				// same mapping in reverse.
				_controller.Mode = Events.TimeWindow.TimeWindowMode.Relative;

				return;
			}

			if (input.Contains(Strings.FocusTimeOptionAuto.ToLowerInvariant()))
			{
				_controller.Mode = Events.TimeWindow.TimeWindowMode.Offset;

				return;
			}

			TimeSpan parsedValue = TimeSpanParser.TimeSpanFromString(fieldValue);
			if (parsedValue == TimeSpan.Zero)
			{
				AutoCalculatedFocusDurationClientUpdate(); // invalid user input shows the current value again
				return;
			}

			// A parsed duration switches to Absolute mode and becomes the window span.
			_controller.Mode = Events.TimeWindow.TimeWindowMode.Absolute;
			_controller.Span = parsedValue;
			if (_controller.Mode != Events.TimeWindow.TimeWindowMode.Absolute && _controller.Mode != Events.TimeWindow.TimeWindowMode.Anchored)
			{
				_controller.Mode = Events.TimeWindow.TimeWindowMode.Anchored;
			}
		}

		private void FocusTimeInputValueChanged(int value)
		{
			// Steps by the arrow count from the text now shown. Landing on the "All" or "Auto"
			// label is routed through the same handler as typed text, which turns it into a mode
			// change.
			int index = FindSuitableTimespanValueBasedOffOfCount(_smartTimeSpans, _timeSpanDerivedDisplayValues, FocusTime, value);
			string newDisplayString = _timeSpanDerivedDisplayValues[index];
			OnFocusTimeInputEditingEnded(newDisplayString);
		}

		/// <summary> 
		/// Shows the current focus time in its field when it differs from the displayed text
		/// </summary>
		private void AutoCalculatedFocusDurationClientUpdate()
		{
			// The label is computed before dispatch. BeginInvokeOnMainThread queues SetText on the
			// main thread because AppKit views must be updated there. Comparing with LastText
			// avoids redundant updates.
			string label = FocusTime;
			if (FocusDropdown.LastText != label)
			{
				BeginInvokeOnMainThread(() =>
				{
					FocusDropdown.SetText(label);
				});
			}
		}

		/// <summary>
		/// Display text for the time window: the "All" label for Relative, the "Auto" label for
		/// Offset, and otherwise the span formatted by TimeSpanParser.
		/// </summary>
		private string FocusTime
		{
			get
			{
				if (_controller.Mode == Events.TimeWindow.TimeWindowMode.Relative)
				{
					return LocalizationResources.Strings.FocusTimeOptionAll;
				}

				if (_controller.Mode == Events.TimeWindow.TimeWindowMode.Offset)
				{
					return LocalizationResources.Strings.FocusTimeOptionAuto;
				}

				return TimeSpanParser.TimeSpanToDisplay(_controller.Span);
			}
		}

		private void StepInputValueChanged(int value)
		{
			// Negating here and passing -value cancels out, so the helper receives the original
			// count. A value of +1 moves one preset later: index 2 becomes index 3.
			value = -value;
			int index = FindSuitableTimespanValueBasedOffOfCount(_timeSpans, _traceIntervalDisplayValues, TimeSpanParser.TimeSpanToDisplay(CurrentInterval), -value);
			TimeSpan newTimeSpanValue = _timeSpans[index];
			CurrentInterval = newTimeSpanValue;
			_onTraceIntervalChanged();
			StepperValueChanged();
		}

		/// <summary>
		/// Returns an index to step to. If initialValue is one of the display labels, that index is
		/// moved by the count and clamped to the list bounds. Otherwise the nearest real preset is
		/// used as the starting point.
		/// </summary>
		private int FindSuitableTimespanValueBasedOffOfCount(IList<TimeSpan> timeSpans, IList<string> displayValues, string initialValue, int increment)
		{
			increment = -increment;
			int newIndexValue;

			if (displayValues.IndexOf(initialValue) != -1)
			{
				// Because increment was negated, subtracting it adds the original count.
				newIndexValue = displayValues.IndexOf(initialValue) - increment;
				var fixedIndex = Math.Min(Math.Max(0, newIndexValue), displayValues.Count - 1);
				return fixedIndex;
			}

			TimeSpan initialTimeSpanValue = TimeSpanParser.TimeSpanFromString(initialValue);
			// The parsed duration is made non-negative before the comparison.
			initialTimeSpanValue = initialTimeSpanValue.Duration();

			List<TimeSpan> realTimeSpans = timeSpans.Where(real => real != TimeSpan.MinValue && real != TimeSpan.MaxValue).ToList();
			// Picks the preset with the smallest absolute difference; on a tie the later preset
			// wins because the comparison is strict.
			TimeSpan trackingTimeSpanValue = realTimeSpans.Aggregate((current, next) => (current - initialTimeSpanValue).Duration() < (next - initialTimeSpanValue).Duration() ? current : next);

			newIndexValue = realTimeSpans.IndexOf(trackingTimeSpanValue);

			// Moves past the nearest preset only when it matches exactly or lies on the side the
			// user is stepping away from. With presets 1s, 5s and 10s and input 7s, the nearest is
			// 5s: stepping up gives 10s and stepping down stays at 5s.
			if (trackingTimeSpanValue == initialTimeSpanValue)
			{
				newIndexValue -= increment;
			}
			else if (trackingTimeSpanValue < initialTimeSpanValue && increment < 0)
			{
				newIndexValue -= increment;
			}
			else if (trackingTimeSpanValue > initialTimeSpanValue && increment > 0)
			{
				newIndexValue -= increment;
			}

			// Clamped to the filtered list, so the MaxValue and MinValue sentinels are never
			// returned.
			var fixedNewValue = Math.Min(Math.Max(0, newIndexValue), realTimeSpans.Count - 1);
			return fixedNewValue;
		}

		/// <summary>
		/// Called when the client drop down experiences a value change
		/// Opens the help page for the new client entry, otherwise reports the selected client
		/// </summary>
		/// <param name="selection">The selection that has been changed</param>
		private void AddressSelectionChanged(string selection)
		{
			try
			{
				// The "create new" entry is not a real client: it opens the help page and resets
				// the field to the local machine name without notifying listeners.
				if (selection.Equals(AppDelegate.createNewSentinel.Name))
				{
					AppDelegate.Instance().OpenHelpPage();
					ClientDropdown.SetText(AppDelegate.localMachineSentinel.Name);
					return;
				}

				// The name is matched without its bracketed suffix. If no sentinel has that name,
				// no callback is raised.
				IClientSentinelInfo updatedSubscription = AppDelegate.Instance().FindSentinelByName(GetClientName(selection));

				if (updatedSubscription != null)
				{
					_onClientSelectionChanged?.Invoke(updatedSubscription.ID);
				}
			}
			catch (Exception e)
			{
				ExceptionReporter.Current.ShowExceptionDialog(e);
			}
		}

		/// <summary>
		/// Called when a different value is chosen for the clients list
		/// Increments or decrements the index -1 or +1 times depending on up or down action
		/// Loops around to the ends of the items
		/// Sets the values
		/// Call changed event handler
		/// </summary>
		/// <param name="value">The increment to the index, not the new value</param>
		private void AddressSelectionStringValueChanged(int value)
		{
			try
			{
				List<IClientSentinelInfo> selections = AppDelegate.Instance().GetSentinelList();
				string clientName = GetClientName(ClientDropdown.LastText);
				// An unmatched name gives IndexOf(null) = -1, so the step starts from before the
				// first entry.
				var current = selections.IndexOf(selections.FirstOrDefault(client => client.Name.Equals(clientName)));
				value = -value;
				// Wrapping covers only indices 0 through Count minus 2. With 5 entries, stepping
				// below 0 goes to 3 and stepping past 3 goes to 0, so the last entry is never
				// reached by stepping.
				current += value;
				if (current < 0)
				{
					current = selections.Count() - 2;
				}

				if (current > selections.Count() - 2)
				{
					current = 0;
				}

				ClientDropdown.SetText(selections[current].DisplayString);
				_onClientSelectionChanged?.Invoke(selections[current].ID);
			}
			catch (Exception e)
			{
				ExceptionReporter.Current.ShowExceptionDialog(e);
			}
		}

		/// <summary>
		/// Called when the client text field loses focus
		/// </summary>
		/// <param name="request">Text entered into the client text field</param>
		private async void ClientSubscriptionsAddressValueChanged(string request)
		{
			try
			{
				string clientName = GetClientName(request);
				await AppDelegate.Instance().DeleteSentinelByName(clientName);
			}
			catch (Exception e)
			{
				ExceptionReporter.Current.ShowExceptionDialog(e);
			}
		}

		/// <summary>
		/// Refreshes the client list and shows the name of the client with the given id
		/// </summary>
		/// <param name="sessionId"></param>
		public async void RefreshClientLabelAsync(long sessionId)
		{
			// Because the method is async void, no caller can observe its exceptions, so they are
			// reported here.
			try
			{
				// Does nothing when not connected, leaving the dropdown text as it is.
				if (!AppDelegate.Instance().IsMagnetoConnected())
				{
					return;
				}

				await AppDelegate.Instance().RefreshSentinelsAsync();
				List<IClientSentinelInfo> currentCache = AppDelegate.Instance().GetSentinelList();

				IClientSentinelInfo client = currentCache.FirstOrDefault(connection => connection.ID.Equals(sessionId));

				// Falls back to the local machine name when the id is not in the refreshed list.
				// The null-conditional call covers the case where no dropdown was built.
				ClientDropdown?.SetText(client?.Name ?? AppDelegate.localMachineSentinel.Name);
			}
			catch (Exception e)
			{
				ExceptionReporter.Current.ShowExceptionDialog(e);
			}
		}

		private void OnFirstSegmentAction()
		{
			_onCalculationFlagChanged();
		}
		#endregion

		#region Sub Routines
		private List<NamedOption> AsViewModel(IList<IClientSentinelInfo> clients)
		{
			// Entries whose ID is not positive are shown but disabled.
			return clients.Select(client => new NamedOption { Label = client.DisplayString, Enabled = client.ID > 0 }).ToList();
		}

		private string GetClientName(string input)
		{
			// Keeps the text before the first '[' and trims it, for example "Office [12]" becomes
			// "Office". Split always returns at least one element, so text without '[' is only
			// trimmed.
			return input.Split('[').FirstOrDefault().Trim();
		}
		#endregion

		/// <summary>
		/// Chooses which threshold AdjustLatencyLevel moves. The numeric values are not used in the
		/// shown code.
		/// </summary>
		private enum LatencyThresholdKind
		{
			Good = 0,
			Warning = 1,
			Critical = 2,
		}
	}
}
