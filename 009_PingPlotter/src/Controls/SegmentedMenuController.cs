/*
 * Drives a two-segment button. Selecting segment 0 invokes the combined firstSegmentAction
 * handlers, and selecting segment 1 pops up the SegmentMenu over the control. The control targets
 * this controller with a selector taken from StringTable, and the exported segmentAction: passes
 * the click to HandleSegmentSelected.
 */
using System;
using AlertLog.Views;
using App.Platform;
using AppKit;
using AppShell;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace Controls
{
	public class SegmentedMenuController : NSViewController
	{
		private Action firstSegmentAction;
		private SegmentMenu menu = new SegmentMenu();

		public SegmentedMenuController()
		{
		}

		public override void ViewWillAppear()
		{
			// Images are chosen each time the view appears, using the dark variants when
			// AppearanceMonitor reports dark mode.
			var firstImageName = StringTable.PlayButtonImageName();
			var secondImageName = StringTable.EllipsisButtonImageName();

			if (AppearanceMonitor.IsDarkMode())
			{
				firstImageName = StringTable.PlayButtonDarkImageName();
				secondImageName = StringTable.EllipsisButtonDarkImageName();
			}

			View.SetImage(AppDelegate.LoadImage(firstImageName), 0);
			View.SetImage(AppDelegate.LoadImage(secondImageName), 1);

			base.ViewWillAppear();
		}

		[System.Reflection.Obfuscation(Exclude = true)]
		public new NSSegmentedControl View
		{
			get => (NSSegmentedControl)base.View;
			set => base.View = value;
		}

		[System.Reflection.Obfuscation(Exclude = true)]
		public SegmentMenu Menu
		{
			get { return menu;}
			set { menu = value;}
		}

		public void AddFirstSegmentAction(Action action)
		{
			firstSegmentAction = (Action)Delegate.Combine(firstSegmentAction, action);
		}

		public void RemoveFirstSegmentAction(Action action)
		{
			firstSegmentAction = (Action)Delegate.Remove(firstSegmentAction, action);
		}

		[System.Reflection.Obfuscation]
		[Export("segmentAction:")]
		private void segmentAction(NSObject sender)
		{
			HandleSegmentSelected();
		}

		public void HandleSegmentSelected()
		{
			if (View.SelectedSegment == 0)
			{
				firstSegmentAction?.Invoke();
			}
			else if (View.SelectedSegment == 1)
			{
				NSMenu.PopUpContextMenu(Menu.GetMenu(), NSApplication.SharedApplication.CurrentEvent, View);
			}

			// Both segments are deselected afterwards, so neither stays highlighted and the
			// control acts like two buttons.
			View.SetSelected(false, 0);
			View.SetSelected(false, 1);
		}

		public override void LoadView()
		{
			View = new NSSegmentedControl(new CGRect(0, 0, 60, 32));
			View.Action = new Selector(StringTable.PlayButtonSelector());
			View.Target = this;
			View.SegmentCount = 2;
			View.SegmentStyle = NSSegmentStyle.TexturedSquare;
			View.SetMenu(Menu.GetMenu(), 1);
		}

		public void UpdateSegmentWidths()
		{
			// Segment 1 is fixed at 20 pt and segment 0 takes the control width minus 25, which
			// gives 35 pt on the 60 pt control built in LoadView.
			View.SetWidth(View.Frame.Width - 25, 0);
			View.SetWidth(20, 1);
		}
	}
}
