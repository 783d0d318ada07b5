using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace Controls
{
	/// <summary>
	/// A text field with a stepper beside it: a click on the stepper's arrows goes to the step handlers (+1 up,
	/// -1 down), the text to the text handlers when its editing ends. The agent list's field (its values marked
	/// with an asterisk) has nothing to step through, so it has no stepper.
	/// </summary>
	public class StepperViewController : NSViewController
	{
		private readonly bool hideStepper;
		private Action<int> intChanged;
		private Action<string> textChanged;

		[System.Reflection.Obfuscation(Exclude = true)]
		public new StepperTextView View
		{
			get { return (StepperTextView)base.View; }
			set { base.View = value; }
		}

		public StepperViewController(bool hideValuesWithAsterisk)
		{
			hideStepper = hideValuesWithAsterisk;
		}

		public void AddIntChangedHandler(Action<int> handler)
		{
			intChanged += handler;
		}

		public void RemoveIntChangedHandler(Action<int> handler)
		{
			intChanged -= handler;
		}

		public void AddTextChangedHandler(Action<string> handler)
		{
			textChanged += handler;
		}

		public void RemoveTextChangedHandler(Action<string> handler)
		{
			textChanged -= handler;
		}

		public void SetAcceptsInput(bool value)
		{
			View.TextField.Editable = value;
			View.Stepper.Enabled = value;
		}

		public override void LoadView()
		{
			View = new StepperTextView();
			View.Stepper.Hidden = hideStepper;
			View.Stepper.Activated += OnStepperActivated;
			View.TextField.EditingEnded += (sender, e) => textChanged?.Invoke(View.TextField.StringValue);
		}

		private void OnStepperActivated(object sender, EventArgs e)
		{
			int step = (int)View.Stepper.IntValue;
			View.Stepper.IntValue = 0;
			if (step != 0)
			{
				intChanged?.Invoke(step);
			}
		}
	}

	public class StepperTextView : NSView
	{
		private const float StepperWidth = 19f;

		public StepperTextField TextField { get; } = new StepperTextField();

		public NSStepper Stepper { get; } = new NSStepper { MinValue = -1, MaxValue = 1, Increment = 1, ValueWraps = false };

		public override bool IsFlipped => true;

		public StepperTextView()
		{
			AddSubview(TextField);
			AddSubview(Stepper);
		}

		public override void Layout()
		{
			nfloat stepperWidth = Stepper.Hidden ? 0 : StepperWidth;
			TextField.Frame = new CGRect(0, 0, Bounds.Width - stepperWidth, Bounds.Height);
			Stepper.Frame = new CGRect(Bounds.Width - stepperWidth, 0, stepperWidth, Bounds.Height);
		}
	}

	/// <summary>The stepper's text field: tells its handlers when it gains and loses the keyboard focus.</summary>
	public class StepperTextField : NSTextField
	{
		private Action<bool> focusChanged;

		public void AddFocusChanged(Action<bool> handler)
		{
			focusChanged += handler;
		}

		public void RemoveFocusChanged(Action<bool> handler)
		{
			focusChanged -= handler;
		}

		public void SetText(string text)
		{
			StringValue = text ?? string.Empty;
		}

		public override bool BecomeFirstResponder()
		{
			bool accepted = base.BecomeFirstResponder();
			if (accepted)
			{
				focusChanged?.Invoke(true);
			}
			return accepted;
		}

		public override void DidEndEditing(NSNotification notification)
		{
			focusChanged?.Invoke(false);
			base.DidEndEditing(notification);
		}
	}
}
