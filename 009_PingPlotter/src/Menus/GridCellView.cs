/*
 * Draws one grid cell: a rounded background colored by the row's latency, an optional centered
 * text label, and small indicator glyphs at the right edge. UpdateRow copies latency, alert,
 * collector-pause and lock state from a route entry into fields and asks for a redraw only when
 * one of them changes. DrawRect then reads those fields: GetColor picks the fill, the grid type
 * decides between a full pill with text and a plain circle, and the flag combination decides which
 * gray bars, orange pause bars or lock image go on top.
 */
using System;
using AppKit;
using Foundation;
using Seldevel.Controller;
using Seldevel.Model;
using CoreText;
using CoreGraphics;
using a;
using c;
using Controls;
using AppUi;
using AppShell;
using App.Platform;
using AlertLog.Views;

namespace Menus
{
	/// <summary>
	/// A custom text cell that draws a background based on latency. Grid rows are made out
	/// of these.
	/// </summary>
	public class GridCellView : GridTextCell
	{
		/// <summary>
		/// The _latency.
		/// </summary>
		float _latency;

        /// <summary>
        /// Loaded on first use and then shared by every cell, so the image is read at most once per
        /// process.
        /// </summary>
        static readonly Lazy<NSImage> _lockImage = new Lazy<NSImage>(() => AppDelegate.LoadImage(StringTable.LockImageName()));

        static readonly CGColor _orangeColor = NSColor.FromRgb(255, 165, 0).CGColor;

        bool _monitoring;

        bool _mapPaused;

        bool _paused;

        private static NSImage LockImage => _lockImage.Value;

        GridType _type;

        /// <summary>
        /// Built once in the constructor from the cell's Font; DrawRect uses it only for the
        /// SingleTarget label.
        /// </summary>
        private CoreText.CTStringAttributes _ctTextAttributes;

        /// <summary>
        /// Get the color of the rectangle based on latency
        /// </summary>
        /// <returns>The color.</returns>
        CGColor GetColor()
        {
            // NaN stands for "no latency value": the background is transparent, and DrawRect then
            // dims the label.
            if (float.IsNaN(_latency))
                return NSColor.Clear.CGColor;

            // The thresholds are checked in rising order. With Warn 100 and Critical 200, a
            // latency of 150 fails the first test and passes the second, so it gets orange; 250
            // gets red.
            if (_latency < rowView.DisplayOptions.LatencyLevelWarn)
                return Assets.CoreColorExtensions.ToCGColor(ThemeColors.TransparentToYellow(AppearanceMonitor.GetAppearanceState()));
            else if (_latency < rowView.DisplayOptions.LatencyLevelCritical)
                return Assets.CoreColorExtensions.ToCGColor(ThemeColors.TransparentToOrange(AppearanceMonitor.GetAppearanceState()));
            else
                return Assets.CoreColorExtensions.ToCGColor(ThemeColors.TransparentToRed(AppearanceMonitor.GetAppearanceState()));
        }
		#region Latency
		/// <summary>
		/// Get latency.
		/// </summary>
		/// <returns>The latency.</returns>
		public float GetLatency()
		{
			return this._latency;
		}

		/// <summary>
		/// Set latency. Changing this forces a redraw.
		/// </summary>
		/// <param name="value">The latency.</param>
		public void SetLatency(float value)
		{
			// NaN never compares equal to itself, so setting NaN again still counts as a change
			// and marks the cell for redisplay each time.
			if (this._latency != value)
			{
				this._latency = value;

                ViewExtensions.MarkNeedsDisplay(this);
			}
		}
		#endregion

        /// <summary>
        /// A flipped view measures y downward from the top; the indicator code in DrawRect flips
        /// the context back before drawing.
        /// </summary>
        public override bool IsFlipped => true;

        public GridCellView(GridType type, GridRowView rowView, ColumnDef column) : base(rowView, column)
        {
            _type = type;

            _ctTextAttributes = new CTStringAttributes
            {
                Font = new CTFont(Font.FontName, (nfloat)Font.PointSize)
            };
        }
        #region Public methods
        /// <summary>
        /// Update the row
        /// </summary>
        /// <param name="row">Row.</param>
        public override void UpdateRow(Events.RouteHostEntry row)
		{
			base.UpdateRow(row);
			// The base update runs first, then each tracked field is compared with the row so that
			// a redisplay is requested only on a real change.
			SetLatency(row.CurrentLatency);

			if (row.HasAlert != _monitoring)
			{
				_monitoring = row.HasAlert;
                ViewExtensions.MarkNeedsDisplay(this);
			}

			// The collector-pause flag is tracked only for Summary grids; for other types
			// _mapPaused keeps its last value and DrawRect ignores it.
			if (_type == GridType.Summary)
			{
				var paused = row != null && row.CollectorState == CollectorStatus.Paused;
				if (paused != _mapPaused)
				{
					_mapPaused = row != null && row.CollectorState == CollectorStatus.Paused;
                    ViewExtensions.MarkNeedsDisplay(this);
                }
			}

			// A null row or a null Locked value both count as not locked.
			if (_paused != (row?.Locked == true))
			{
				_paused = row?.Locked ?? false;
                ViewExtensions.MarkNeedsDisplay(this);
			}
		}
        #endregion

        public override void DrawRect(CGRect rect)
        {
            var ctx = NSGraphicsContext.CurrentContext.GraphicsPort;

            NSMutableAttributedString textToDraw = null;

            nfloat width;
            // The shape is two points shorter than the row, and its corner radius is half the
            // height, so its ends are semicircles: a row 20 high gives height 18 and radius 9.
            nfloat height = (Superview.Bounds.Height - 2);
            nfloat radius = height / 2;
            if (_type == GridType.SingleTarget)
            {
                textToDraw = new NSMutableAttributedString(Value, _ctTextAttributes);

                textToDraw.AddAttribute(NSStringAttributeKey.ParagraphStyle,
                    new NSMutableParagraphStyle() { Alignment = NSTextAlignment.Center },
                    new NSRange(0, textToDraw.Length));

                // The text width is padded by one radius and never goes below the height. With
                // height 18 and text 30 wide, the width is max(39, 18) = 39; an empty string still
                // gives an 18-point circle.
                width = (nfloat)Math.Max(textToDraw.Size.Width + radius, height);
            }
            else
            {
                width = height;
            }

            // The origin at (1,1) leaves a one-point margin; the same rectangle is reused below as
            // the text box.
            var dirtyRect = new CGRect(1, 1, width, height);
            NSBezierPath path = NSBezierPath.FromRoundedRect(dirtyRect, radius, radius);
            ctx.SetFillColor(GetColor());
            path.Fill();

            if (_type == GridType.SingleTarget)
            {
                // The clear color is what GetColor returns for NaN latency, so a cell with no
                // value shows dimmed text.
                if (GetColor() == NSColor.Clear.CGColor)
                {
                    AttributedStringHelper.SetForegroundColor(textToDraw, GridTextCell.DimmedTextColor);
                }

                // Adding half the leftover height to the rect's Y centers the text vertically in
                // the row.
                nfloat y = (Superview.Bounds.Height - textToDraw.Size.Height) / 2;
                dirtyRect.Y += y;

                textToDraw.DrawInRect(dirtyRect);
            }

            bool selectedMonitoring = _monitoring;
            bool pauseSetMap = _type == GridType.Summary
                ? _mapPaused
                : false;

            bool pausedTerroute = _paused;

            // The checks run in order and stop at the first combined case. Alert plus collector
            // pause draws short gray bars with orange bars above them and returns, so a lock is
            // not drawn in that case even when it is set.
            if (selectedMonitoring && pauseSetMap)
            {
                // These three calls undo the view's flip so that y grows upward from the row's
                // bottom, then move the origin 20 points left of the right edge, where every
                // indicator is drawn.
                ctx.TranslateCTM(0, Superview.Bounds.Height);
                ctx.ScaleCTM(1, -1);
                ctx.TranslateCTM(Bounds.Width - 20, 0);

                ctx.SetFillColor(NSColor.Gray.CGColor);
                ctx.FillRect(new CGRect(0, 1, 3, 3));
                ctx.FillRect(new CGRect(4, 1, 3, 5));
                ctx.FillRect(new CGRect(8, 1, 3, 4));

                ctx.SetFillColor(_orangeColor);
                ctx.FillRect(new CGRect(2, 7, 3, 8));
                ctx.FillRect(new CGRect(7, 7, 3, 8));

                return;
            }

            // With both alert and lock, the gray bars are shorter so the scaled lock image fits
            // above them at y 6.5.
            if (selectedMonitoring && pausedTerroute)
            {
                ctx.TranslateCTM(0, Superview.Bounds.Height);
                ctx.ScaleCTM(1, -1);
                ctx.TranslateCTM(Bounds.Width - 20, 0);

                ctx.SetFillColor(NSColor.Gray.CGColor);
                ctx.FillRect(new CGRect(0, 1, 3, 3));
                ctx.FillRect(new CGRect(4, 1, 3, 5));
                ctx.FillRect(new CGRect(8, 1, 3, 4));

                var lockRect = new CGRect(0d,
                    6.5d,
                    LockImage.Size.Width * 1.15,
                    LockImage.Size.Height * 1.15);

                var lockBits = LockImage.AsCGImage(ref lockRect, null, null);

                ctx.InterpolationQuality = CGInterpolationQuality.High;

                ctx.DrawImage(lockRect, lockBits);

                return;
            }
            else if (selectedMonitoring)
            {
                ctx.TranslateCTM(0, Superview.Bounds.Height);
                ctx.ScaleCTM(1, -1);
                ctx.TranslateCTM(Bounds.Width - 20, 0);

                ctx.SetFillColor(NSColor.Gray.CGColor);
                ctx.FillRect(new CGRect(0, 2, 3, 6));
                ctx.FillRect(new CGRect(4, 2, 3, 10));
                ctx.FillRect(new CGRect(8, 2, 3, 8));
            }

            // Without an alert, the orange pause bars start lower and are taller (10 points) than
            // in the combined case.
            if (pauseSetMap)
            {
                ctx.TranslateCTM(0, Superview.Bounds.Height);
                ctx.ScaleCTM(1, -1);
                ctx.TranslateCTM(Bounds.Width - 20, 0);

                ctx.SetFillColor(_orangeColor);
                ctx.FillRect(new CGRect(2, 4, 3, 10));
                ctx.FillRect(new CGRect(7, 4, 3, 10));
            }

            if (pausedTerroute)
            {
                ctx.TranslateCTM(0, Superview.Bounds.Height);
                ctx.ScaleCTM(1, -1);
                ctx.TranslateCTM(Bounds.Width - 20, 0);

                var lockRect = new CGRect(0d,
                    3d,
                    LockImage.Size.Width * 1.2,
                    LockImage.Size.Height * 1.2);

                var lockBits = LockImage.AsCGImage(ref lockRect, null, null);

                ctx.InterpolationQuality = CGInterpolationQuality.High;

                ctx.DrawImage(lockRect, lockBits);
            }
        }
    }
}
