/*
 * Stacks a content view above a row of right-aligned buttons built from MenuActionEntry items, and
 * Layout re-places both whenever the items change or the panel resizes.
 */
using System;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;

namespace AppUi {
	public class ButtonPanel : NSView {
		private const float ButtonHeight = 28;
		private const float Margin = 8;
    private System.Collections.Generic.List<NSButton> buttons = new System.Collections.Generic.List<NSButton>();

    private NSView content;
		/// <summary>
		/// Flipped coordinates put y = 0 at the top, so the button row sits below the content.
		/// </summary>
		public override bool IsFlipped => true;

		public ButtonPanel (NSView contentView, string text)
		{
      content = contentView;
      this.AddSubview (content);
      this.Frame = new CGRect (0, 0, contentView.Frame.Width, contentView.Frame.Bottom + ButtonHeight + 2 * Margin);
		}

    public void SetItems(System.Collections.Generic.List<MenuActionEntry> items) {
      foreach (var e in this.buttons) {
        e.RemoveFromSuperview ();
      }
      this.buttons.Clear ();
      foreach (MenuActionEntry arg in items) {
        NSButton nSButton = new NSButton ();
        nSButton.Title = arg.Label;
        nSButton.BezelStyle = NSBezelStyle.RegularSquare;
        nSButton.Activated += (object sender, EventArgs e) => arg.Callback ();
        this.buttons.Add (nSButton);
        base.AddSubview (nSButton);
      }

      this.Layout ();
    }

		public override void ResizeSubviewsWithOldSize(CGSize oldSize)
		{
      this.Layout ();
		}

    /// <summary>
    /// Content gets the height minus 28 and 16, which are the button row and both margins. Buttons
    /// are placed right to left, each at least 100 wide with an 8-point gap: in a 400-wide panel,
    /// button widths 80 then 120 give x = 164 and x = 272.
    /// </summary>
    public override void Layout() {
      this.content.Frame = new CGRect (0, 0, this.Bounds.Width, this.Bounds.Height - 28 - 16);

      nfloat num = this.Frame.Height - ButtonHeight - Margin;
      nfloat num2 = this.Bounds.Width;
      for (int i = this.buttons.Count - 1; i >= 0; i--) {
        this.buttons [i].SizeToFit ();
        double val = System.Math.Max (100.0, (double)this.buttons [i].Bounds.Width);
        this.buttons [i].Frame = new CGRect (num2 - 8 - (System.nfloat)val, num, (System.nfloat)val, 28.0);
        num2 = this.buttons [i].Frame.Left;
      }
    }

	}
}
