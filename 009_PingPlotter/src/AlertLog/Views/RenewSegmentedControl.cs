using System;
using System.Threading;
using AppKit;

namespace AlertLog.Views
{
	/// <summary>Represents a custom NSSegmentedControl.</summary>
	public class RenewSegmentedControl : NSSegmentedControl
	{
		/// <summary>Initializes a new instance of the <see cref="RenewSegmentedControl" /> class.</summary>
		public RenewSegmentedControl()
		{
		}

		/// <summary>The callback to invoke when the segment is clicked.</summary>
		private Action selectionHandler;

		/// <summary>Adds a handler for the first segment being clicked.</summary>
		public void AddSelectionHandler(Action value)
		{
			// This is the same lock-free add as on the banner. The loop ends only when the swap
			// saw the value it read.
			var initialValue = selectionHandler;
			Action newVal;

			do
			{
				newVal = initialValue;
				var c = (Action) Delegate.Combine(newVal, value);
				initialValue = Interlocked.CompareExchange(ref selectionHandler, c, newVal);
			} while (initialValue != newVal);
		}

		/// <summary>Removes a handler for the first segment being clicked.</summary>
		public void RemoveSelectionHandler(Action value)
		{
			var initialValue = selectionHandler;
			Action newVal;

			do
			{
				newVal = initialValue;
				var c = (Action) Delegate.Remove(newVal, value);
				initialValue = Interlocked.CompareExchange(ref selectionHandler, c, newVal);
			} while (initialValue != newVal);
		}

		/// <summary>
		///     Performs the action associated with a segmented cell and then sends the action message of a
		///     segmented control to its target object.
		/// </summary>
		/// <param name="theAction">The action to perform.</param>
		/// <param name="from">The sender of the action.</param>
		/// <returns>Returns true if the action is successfully performed, false otherwise.</returns>
		public override bool SendAction(ObjCRuntime.Selector theAction, Foundation.NSObject from)
		{
			// Only segment 0 runs the handler; segment 1 acts through its attached menu.
			if (SelectedSegment == 0)
			{
				selectionHandler?.Invoke();
			}

			// Both segments are cleared so the control behaves like a momentary button. The base
			// method is not called, so no action message reaches a target, and false is always
			// returned.
			SetSelected(false, 0);
			SetSelected(false, 1);
			return false;
		}
	}
}
