/*
 * Pairs a text field with a suggestions popover and a caption, and relays their events to
 * subscribers through add/remove handler pairs. Tab stops and typed text come from the
 * StepperViewController, while option selection, activation, presentation and dismissal come from
 * the SelectOptionController. A focus change on the text field schedules a 5 ms timer that either
 * shows the popover or, once focus has moved elsewhere, dismisses it. LoadView must run before
 * layout, because it puts the field and caption views into LabeledFieldView.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlertLog.Views;
using App.Platform;
using AppKit;
using Foundation;

namespace Controls
{
	public class LabeledFieldController : NSViewController
	{
		[System.Reflection.Obfuscation(Exclude = true)]
		public new LabeledFieldView View{
			get { return (LabeledFieldView) base.View;}
			set { base.View = value;}
		}

		private Action<int> tabStopped;
		private Action<string> textChanged;
		private Action<string> textAccessibilityChanged;
		private Action itemsChanged;
		private Action synchronizationRequired;
		private StepperViewController textFieldController;
		private SelectOptionController repeatedStringContext;
		private string urlKey;
		private string urlValue;
		private string urlPlaceHolder;
		private bool hideValuesWithAsterisk;

		public void AddTabStopped(Action<int> handler)
		{
			tabStopped = (Action<int>)Delegate.Combine(tabStopped, handler);
		}

		public void RemoveTabStopped(Action<int> handler)
		{
			tabStopped = (Action<int>)Delegate.Remove(tabStopped, handler);
		}

		public void AddTextChanged(Action<string> handler)
		{
			textChanged = (Action<string>)Delegate.Combine(textChanged, handler);
		}

		public void RemoveTextChanged(Action<string> handler)
		{
			textChanged = (Action<string>)Delegate.Remove(textChanged, handler);
		}

		/// <summary>
		/// Handlers added here receive the string from the popover's option-selected event.
		/// </summary>
		public void AddSelectionChanged(Action<string> handler)
		{
			textAccessibilityChanged = (Action<string>)Delegate.Combine(textAccessibilityChanged, handler);
		}

		public void RemoveSelectionChanged(Action<string> handler)
		{
			textAccessibilityChanged = (Action<string>)Delegate.Remove(textAccessibilityChanged, handler);
		}

		/// <summary>
		/// Handlers added here run when the suggestions popover raises its presenting event, not on
		/// text field focus.
		/// </summary>
		public void AddFocusGained(Action handler)
		{
			synchronizationRequired = (Action)Delegate.Combine(synchronizationRequired, handler);
		}

		public void RemoveFocusGained(Action handler)
		{
			synchronizationRequired = (Action)Delegate.Remove(synchronizationRequired, handler);
		}

		/// <summary>
		/// Handlers added here run when the suggestions popover is dismissed.
		/// </summary>
		public void AddFocusLost(Action handler)
		{
			itemsChanged = (Action)Delegate.Combine(itemsChanged, handler);
		}

		public void RemoveFocusLost(Action handler)
		{
			itemsChanged = (Action)Delegate.Remove(itemsChanged, handler);
		}

		public SelectOptionController GetSuggestions()
		{
			return repeatedStringContext;
		}

		public LabeledFieldController(string urlKey, string urlPlaceHolder, string urlValue, IList<NamedOption> autocompleteValues, bool hideValuesWithAsterisk = false)
		{
			this.urlKey = urlKey;
			this.urlValue = urlValue;
			this.urlPlaceHolder = urlPlaceHolder;
			this.hideValuesWithAsterisk = hideValuesWithAsterisk;

			textFieldController = new StepperViewController(hideValuesWithAsterisk);
			textFieldController.View.TextField.AddFocusChanged(TextFieldOnGotKeyFocus);
			textFieldController.AddIntChangedHandler(ControlStoppedOnTab);
			textFieldController.AddTextChangedHandler(TextChanged);
			repeatedStringContext = new SelectOptionController(autocompleteValues, hideValuesWithAsterisk);

			repeatedStringContext.AddPresenting(PopoverWillAppear);
			repeatedStringContext.AddDismissed(PopoverWiilDisappear);
			repeatedStringContext.AddOptionSelected(TextAccessibilityChanged);
			repeatedStringContext.AddOptionActivated(TextControllerOnTextChanged);
		}

		/// <summary>
		/// Turns the popover's interactivity and the field's input acceptance on or off together.
		/// </summary>
		public void SetPopupVisible(bool value)
		{
			repeatedStringContext.SetInteractive(value);
			textFieldController.SetAcceptsInput(value);
		}

		private void TextAccessibilityChanged(string url)
		{
			textAccessibilityChanged?.Invoke(url);
		}

		private void ControlStoppedOnTab(int direction)
		{
			tabStopped?.Invoke(direction);
		}

		private void TextFieldOnGotKeyFocus(bool focused)
		{
			if (focused)
			{
				// This guard keeps a focus event that arrives while the popover is up from
				// scheduling another show. Such an event may come from the MakeFirstResponder call
				// in TextFieldReloaded.
				if (!repeatedStringContext.GetPopover().Shown)
				{
					NSTimer.CreateScheduledTimer(TimeSpan.FromMilliseconds(5), TextFieldReloaded);
				}
			}
			else
			{
				// The check waits for a timer, so it runs on a later run-loop pass and reads the
				// window's first responder after the focus change has been handled.
				NSTimer.CreateScheduledTimer(TimeSpan.FromMilliseconds(5), SyncTimerTick);
			}
		}

		private void TextControllerOnTextChanged(string text)
		{
			// With hiding on, an activated option that contains the StringTable marker is cut to
			// the text before its first '[' and trimmed, so "host [x]" becomes "host". Split
			// always returns at least one element, so FirstOrDefault is not null here.
			if (hideValuesWithAsterisk && text.Contains(StringTable.DefaultRepeatedString()))
			{
				text = text.Split('[').FirstOrDefault().Trim();
			}

			var currentText = textFieldController.View.TextField.StringValue;

			// Subscribers hear about an activated option only when it differs from what the field
			// already shows.
			if (currentText != text)
			{
				SetText(text);
				textChanged?.Invoke(text);
			}
		}

		public void SetSuggestionItems(IList<NamedOption> values)
		{
			repeatedStringContext.SetItems(values);
		}

		/// <summary>
		/// Only SetText updates this. Typing in the field raises textChanged but leaves LastText
		/// unchanged.
		/// </summary>
		public string LastText = string.Empty;
		public void SetText(string text)
		{
			// A call from another thread is queued again on the main thread, because AppKit views
			// must be updated there.
			if (!NSThread.IsMain)
			{
				BeginInvokeOnMainThread(() => SetText(text));
				return;
			}

			LastText = text;
			textFieldController.View.TextField.SetText(LastText);
		}

		public override void LoadView()
		{
			View = new LabeledFieldView();

			View.inputField = textFieldController.View;
			textFieldController.View.TextField.StringValue = urlValue;
			textFieldController.View.TextField.PlaceholderString = urlPlaceHolder;
			View.AddSubview(View.inputField);

			View.captionLabel = new ReadOnlyTextView2(urlKey);
			View.captionLabel.Alignment = NSTextAlignment.Center;

			View.AddSubview(View.captionLabel);
		}

		private void PopoverWillAppear()
		{
			synchronizationRequired?.Invoke();
		}

		private void PopoverWiilDisappear()
		{
			itemsChanged?.Invoke();
		}

		private void TextChanged(string text)
		{
			textChanged?.Invoke(text);
		}

		private void TextFieldReloaded(NSTimer timer)
		{
			// Anchors the popover to the caption label's frame on its MaxY edge, then makes the
			// text field first responder again.
			repeatedStringContext.ShowAsync(View.captionLabel.Frame, View, NSRectEdge.MaxYEdge);
			View.Window.MakeFirstResponder(textFieldController.View.TextField);
		}

		private void SyncTimerTick(NSTimer timer)
		{
			var view = View.Window.FirstResponder as NSView;

			// Dismisses the popover when nothing is first responder or when
			// ViewExtensions.IsWithinAncestors(view, text field, 5) is false, but only if the
			// popover is still shown.
			if (view == null || !ViewExtensions.IsWithinAncestors(view, textFieldController.View.TextField, 5))
			{
				if (repeatedStringContext.GetPopover().Shown)
				{
					repeatedStringContext.Dismiss();
				}
			}
		}
	}
}
