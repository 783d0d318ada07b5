/*
 * Stacks an input field above its caption in a flipped view: the field sits at the top, 25 pt
 * tall, and the caption sits 5 pt below it at y = 30.
 */
using AppKit;
using CoreGraphics;
using PingPlotter.Mac;

namespace Controls
{
	public class LabeledFieldView : NSView
	{
		public StepperTextView inputField;
		public ReadOnlyTextView2 captionLabel;

		public override bool IsFlipped => true;

		public LabeledFieldView()
		{
		}

		public override void Layout()
		{
			inputField.Frame = new CGRect(0, 0, Frame.Width, 25);
			captionLabel.Frame = new CGRect(0, inputField.Frame.Bottom + 5, Frame.Width, 25);
		}
	}
}
