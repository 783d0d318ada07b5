using System;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;

namespace PingPlotter.Mac
{
	/// <summary>
	/// The target field of a trace window's control panel, with the targets traced before offered in a menu when it is
	/// clicked; a target typed (Return) or picked goes to its handlers.
	/// </summary>
	public class TargetInputViewController : NSViewController
	{
		private Action<string> targetChosen;
		private Action historyRequested;
		private Action<string> removeRequested;
		private List<string> history = new List<string>();

		[System.Reflection.Obfuscation(Exclude = true)]
		public new TargetTextBoxTextField View
		{
			get { return (TargetTextBoxTextField)base.View; }
			set { base.View = value; }
		}

		public override void LoadView()
		{
			View = new TargetTextBoxTextField { Cell = new TargetCell(), Label = new NSTextView() };
			View.AddSubview(View.Label);
			View.PopupRequest += ShowHistory;
			View.EnterPressed += () => targetChosen?.Invoke(View.StringValue);
			View.Unfocused += () => { };
		}

		public void AddPopupRequestedHandler(Action<string> handler) => targetChosen += handler;

		public void AddHistoryRequestedHandler(Action handler) => historyRequested += handler;

		public void RemoveHistoryRequestedHandler(Action handler) => historyRequested -= handler;

		public void AddRemoveRequestedHandler(Action<string> handler) => removeRequested += handler;

		public void RemoveRemoveRequestedHandler(Action<string> handler) => removeRequested -= handler;

		public void SetHistory(List<string> targets) => history = targets ?? new List<string>();

		public string GetText() => View.StringValue;

		public void SetTarget(string target) => View.StringValue = target ?? string.Empty;

		public void SetEnabled(bool enabled) => View.Enabled = enabled;

		private void ShowHistory()
		{
			historyRequested?.Invoke();
			NSMenu menu = new NSMenu();
			foreach (string target in history)
			{
				menu.AddItem(new NSMenuItem(target, (sender, e) =>
				{
					View.StringValue = target;
					targetChosen?.Invoke(target);
				}));
			}
			if (menu.Count > 0)
				menu.PopUpMenu(null, new CGPoint(0, View.Bounds.Height), View);
		}
	}

	/// <summary>
	/// The target field's cell: one line that scrolls sideways.
	/// </summary>
	public class TargetCell : NSTextFieldCell
	{
		public TargetCell() : base(string.Empty)
		{
			UsesSingleLineMode = true;
			Scrollable = true;
		}
	}

	/// <summary>
	/// The line under the target field with the address the target resolved to.
	/// </summary>
	public class TargetIpView : NSView
	{
		public NSTextView TextField { get; } = new NSTextView { Editable = false, Selectable = true, DrawsBackground = false };

		public TargetIpView()
		{
			AddSubview(TextField);
		}

		public override void Layout()
		{
			base.Layout();
			TextField.Frame = Bounds;
		}
	}

	public class TargetIpViewController : NSViewController
	{
		[System.Reflection.Obfuscation(Exclude = true)]
		public new TargetIpView View
		{
			get { return (TargetIpView)base.View; }
			set { base.View = value; }
		}

		public override void LoadView()
		{
			View = new TargetIpView();
		}
	}
}
