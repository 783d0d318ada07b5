/*
 * Turns two editing commands in a text field into NewlineRequested and CancelRequested events.
 */
namespace AppUi
{
	using System;
	using AppKit;
	using Foundation;
	using App.Platform;


	public class SelectorCommandDelegate : NSTextFieldDelegate
	{
		public event Action NewlineRequested;
		public event Action CancelRequested;

		public override bool DoCommandBySelector(NSControl control, NSTextView textView, ObjCRuntime.Selector commandSelector)
		{
			var name = commandSelector.Name;
			if (name == StringTable.GetString430())
			{
				NewlineRequested?.Invoke();
				
				// Returning true marks the command as handled so the field skips its own default
				// handling; false leaves any other command to the field.
				return true;
			}
			if (name == StringTable.aX())
			{
				CancelRequested?.Invoke();
				
				return true;
			}
			
			return false;
		}
	}
}
