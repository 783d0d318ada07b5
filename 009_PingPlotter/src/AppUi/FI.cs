/*
 * Drives a button whose icon, tooltip and menu check marks show whether the session is kept or
 * discarded on close. StatusItemController creates the ContextMenuButton in LoadView and attaches
 * the StatusItemMenu. It also stores the mode applied last, so ReapplyMode can redraw it when the
 * button reports an appearance change. ContextMenuButton tells single clicks from double clicks: a
 * single click opens the context menu only after the double-click interval passes, while a double
 * click runs the registered handlers instead.
 */
using System;
using Foundation;
using AppKit;
using App.Platform;
using AppShell;

namespace AppUi {

	public class StatusItemController : NSViewController {
		[System.Reflection.Obfuscation(Exclude = true)]
		public new ContextMenuButton View {
			get {
				return (ContextMenuButton)base.View;
			}
			set {
				base.View = value;
			}
		}

		private Menus.StatusItemMenu menu;

		[System.Reflection.Obfuscation(Exclude = true)]
		public Menus.StatusItemMenu Menu {
			get {
				return menu;
			}
			private set {
				menu = value;
			}
		}

		/// <summary>
		/// Last mode passed to ApplyMode; it holds the enum's zero value until LoadView applies
		/// AdHoc.
		/// </summary>
		private Seldevel.Persistence.SessionPersistenceMode mode;

		private Seldevel.Persistence.SessionPersistenceMode GetMode() {
			return mode;
		}

		private void SetMode(Seldevel.Persistence.SessionPersistenceMode value) {
			mode = value;
		}

		public StatusItemController() {
			Menu = new Menus.StatusItemMenu();
		}

		public override void LoadView() {

			// ReapplyMode is handed to the button as its appearance-changed callback, so the icons
			// are picked again for the new appearance.
			View = new ContextMenuButton(this.ReapplyMode);

			View.Menu = Menu.GetMenu();

			// Every newly loaded view starts in AdHoc mode, whatever mode was stored before.
			this.ApplyMode(Seldevel.Persistence.SessionPersistenceMode.AdHoc);
		}

		public void ReapplyMode() {
			this.ApplyMode(this.GetMode());
		}

		/// <summary>
		/// Each branch picks one of two icons by whether the effective appearance name contains
		/// StringTable.ar(), shown at 0.6 or 0.2 opacity. It also sets the tooltip and which of the
		/// two menu items carries the check mark.
		/// </summary>
		public void ApplyMode(Seldevel.Persistence.SessionPersistenceMode newMode) {
			if (newMode == Seldevel.Persistence.SessionPersistenceMode.AdHoc) {
				if (View.EffectiveAppearance.Name.Contains(StringTable.ar())) {
					View.Image = AppDelegate.LoadImage(StringTable.DF());
					View.AlphaValue = (nfloat)0.6f;
				}
				else {
					View.Image = AppDelegate.LoadImage(StringTable.Df());
					View.AlphaValue = (nfloat)0.2f;
				}
				View.ToolTip = StringTable.DG();
				Menu.DiscardOnCloseItem().State = NSCellStateValue.On;
				Menu.KeepItem().State = NSCellStateValue.Off;
			}
			else {
				if (View.EffectiveAppearance.Name.Contains(StringTable.ar())) {
					View.Image = AppDelegate.LoadImage(StringTable.Dg());
					View.AlphaValue = (nfloat)0.6f;
				}
				else {
					View.Image = AppDelegate.LoadImage(StringTable.DH());
					View.AlphaValue = (nfloat)0.2f;
				}
				View.ToolTip = StringTable.Dh();
				Menu.DiscardOnCloseItem().State = NSCellStateValue.Off;
				Menu.KeepItem().State = NSCellStateValue.On;
			}
			View.Cell.ImageScale = NSImageScale.ProportionallyUpOrDown;
			this.SetMode(newMode);
		}
	}

	public class ContextMenuButton : NSButton {

		public override bool AcceptsFirstResponder() {
			return true;
		}

		private System.Action doubleClicked;

		public void AddDoubleClickHandler(System.Action handler) {
			doubleClicked += handler;
		}

		public void RemoveDoubleClickHandler(System.Action handler) {
			doubleClicked -= handler;
		}

		public ContextMenuButton(System.Action appearanceChangedHandler) {
			this.BezelStyle = NSBezelStyle.RegularSquare;
			this.Bordered = false;
			this.SetButtonType(NSButtonType.MomentaryChange);
			this.appearanceChanged = appearanceChangedHandler;
		}

		/// <summary>
		/// Returning true without sending suppresses the button's normal action; clicks are handled
		/// in MouseDown instead.
		/// </summary>
		public override bool SendAction(ObjCRuntime.Selector theAction, Foundation.NSObject theTarget) {
			return true;
		}

		private Foundation.NSTimer clickTimer;

		/// <summary>
		/// Runs once the double-click interval has elapsed. A null clickTimer means a double click
		/// arrived in the meantime, so the menu is skipped.
		/// </summary>
		private void OnClickTimer(Foundation.NSTimer timer) {
			if (this.clickTimer != null) {
				this.clickTimer = null;
				InvokeOnMainThread(this.ShowContextMenu);
			}

			this.pendingEvent = null;
		}

		public override void MouseDown(NSEvent theEvent) {
			if (theEvent.ButtonNumber == 0 && theEvent.ClickCount == 1) {
				// A single click starts a one-shot timer of NSEvent.DoubleClickInterval and keeps
				// the event for placing the menu.
				clickTimer = Foundation.NSTimer.CreateScheduledTimer(NSEvent.DoubleClickInterval, this.OnClickTimer);
				pendingEvent = theEvent;
			}
			else if (theEvent.ButtonNumber == 0 && theEvent.ClickCount == 2) {
				doubleClicked?.Invoke();
				// Nulling the field, rather than invalidating the timer, is what makes
				// OnClickTimer skip the menu when the pending timer still fires.
				clickTimer = null;
			}

			base.MouseDown(theEvent);
		}

		/// <summary>
		/// Mouse event used to position the context menu, kept between MouseDown and the timer
		/// callback.
		/// </summary>
		private NSEvent pendingEvent;

		public override void ResetCursorRects() {
			base.ResetCursorRects();
			// Shows the contextual-menu cursor over the whole button.
			this.AddCursorRect(this.Bounds, NSCursor.ContextualMenuCursor);
		}

		private System.Action appearanceChanged;

		public override void ViewDidChangeEffectiveAppearance() {
			base.ViewDidChangeEffectiveAppearance();
			appearanceChanged?.Invoke();
		}

		private void ShowContextMenu() {
			NSMenu.PopUpContextMenu(Menu, pendingEvent, this);
		}
	}
}
