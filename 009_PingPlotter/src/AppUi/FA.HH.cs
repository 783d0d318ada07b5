/*
 * Shows a modal text prompt and returns whether it was confirmed, along with the typed text.
 * PromptView lays out a message above a single input field. ShowPromptAsync builds one, hosts it
 * in a SheetDialog with a cancel button and one confirm button, focuses the field, and packs the
 * awaited outcome into a PromptResult.
 */
using System.Runtime.CompilerServices;
using AppKit;
using CoreGraphics;
using Foundation;
using AppUi;
using App.Platform;
using AppShell;
using Controls;

namespace AppUi {
	/// <summary>
	/// Result of ShowPromptAsync; the text is filled from the field even when confirmed is false.
	/// </summary>
	public class PromptResult {

		private bool confirmed;

		public bool GetConfirmed() {
			return confirmed;
		}

		public void SetConfirmed(bool value) {
			confirmed = value;
		}

		private string text;

		public string GetText() {
			return text;
		}

		public void SetText(string value) {
			text = value;
		}

	}

	public class PromptView : NSView {

		private NSTextView MessageView { get; set; }

		private NSTextField InputField { get; set; }

		public NSTextView GetMessageView() {
			return MessageView;
		}

		public NSTextField GetInputField() {
			return InputField;
		}

		/// <summary>
		/// Flipped coordinates put the origin at the top-left, so the Margin offsets in the
		/// constructor measure down from the top and the field can sit below the message's Bottom.
		/// </summary>
		public override bool IsFlipped {
			get {
				return true;
			}
		}

		private const float DialogWidth = 350f;
		private const float DialogHeight = 60f;
		private const float Margin = 10f;

		PromptView() {
			this.MessageView = new NSTextView(new CGRect(Margin, Margin, 330, 15)) {
				Selectable = false,
				BackgroundColor = NSColor.Clear,
				DrawsBackground = false,
			};
			AddSubview(this.MessageView);

			this.InputField = new NSTextField();
			this.InputField.StringValue = StringTable.Bo();
			// Set its size to the maximum it could ever be.
			this.InputField.SizeToFit();
			this.InputField.StringValue = string.Empty;
			// Width 330 is DialogWidth 350 less a 10-point Margin on each side; y is the message
			// bottom (10 + 15 = 25) plus 5, giving 30.
			this.InputField.Frame = new CGRect(Margin, this.MessageView.Frame.Bottom + 5, 330, this.InputField.Frame.Height);
			this.InputField.BecomeFirstResponder();
			AddSubview(this.InputField);
		}

		public static async System.Threading.Tasks.Task<PromptResult> ShowPromptAsync(string message, string okTitle = "Okay", string cancelTitle = "Cancel", string placeholder = null, string initialText = null) {

			var view = new PromptView();
			view.SetFrameSize(new CGSize(DialogWidth, DialogHeight));
			if (!string.IsNullOrEmpty(placeholder)) {
				view.InputField.PlaceholderString = placeholder;
			}
			if (!string.IsNullOrEmpty(initialText)) {
				view.InputField.StringValue = initialText;
			}

			view.MessageView.Value = message;

			var modal = new SheetDialog<bool>(null, view, StringTable.M());
			// Pressing Return in the field completes the dialog as confirmed, the same as choosing
			// the confirm button.
			view.InputField.Activated += (sender, eventArgs) => modal.SetResult(true);

			bool result;
			try {
				var wasSuccessful = modal.ShowAsync(cancelTitle, true, new NamedValue<bool>[] { NamedValue<bool>.Create(okTitle, true) });
				// Queued rather than run inline; it reads view.Window and makes the input field
				// first responder so typing goes straight into it.
				AppDelegate.Instance().BeginInvokeOnMainThread(() => {
					view.Window.MakeKeyAndOrderFront(AppDelegate.Instance());
					view.BecomeFirstResponder();
					view.InputField.BecomeFirstResponder();
				});
				result = await wasSuccessful;
			}
			catch (System.OperationCanceledException) {
				result = false;
			}

			var r1 = new PromptResult();
			r1.SetConfirmed(result);
			r1.SetText(view.InputField.StringValue);
			return r1;
		}

	}
}
