using System;
using AppKit;
using CoreGraphics;
using CoreText;
using Foundation;
using System.Linq;
using c;
using A;
using a;
using e;
using F;
using App.Platform;
using AppShell;
using Controls;
using L = LocalizationResources.Strings;

namespace AlertLog.Views
{
	public class LatencyGraphView : GraphViewBase
	{
		public event Action<NSEvent> ClickHandler;
		public LabelLayout Measurer;
		const float QUARTER_TURN = 1.5707964f;

		private CGRect m_closeBoxFrame;
		bool m_hoverClose;
		public LatencyGraphView (TimeGraphContainerView timegraphView, TimeGraphViewModel tgvm, GraphBacking backing) : base (timegraphView, tgvm, backing)
		{
			Measurer = new LabelLayout (new CTFont (StringTable.GetString565 (), 10.5f));
			
			nfloat extendedDescHeight = Measurer.A (StringTable.GetString580 ()).Height;
			timegraphView.padding.bO = (double)(extendedDescHeight + 3f);
			timegraphView.padding.bn = (double)(Measurer.A (StringTable.GetString581 ()).Width + 2);
		}


		string TargetDisplayName {
			get {
				if(GraphModel.e() > 0)
				{
					return GraphModel.C().FullDisplayName + StringTable.aj () + LocalizationResources.Strings.TimeGraphHopLabel + StringTable.aj () + GraphModel.e().ToString();
				}
				return GraphModel.C().FullDisplayName;
			}
		}

		public float GetSampleTimeScale ()
		{
			if(GraphRenderer.aln.ScaleSampleTimesMS > 0) { return GraphRenderer.aln.ScaleSampleTimesMS; } 
			return GraphModel.N ();
		}

		public override void DrawRect (CGRect dirtyRect)
		{
			var ctx = NSGraphicsContext.CurrentContext.GraphicsPort;

			ctx.SaveState ();
			ctx.TranslateCTM (.5f, .5f);
			ctx.SetLineWidth (0.5f);
			ctx.MoveTo (0, 0);
			ctx.AddLineToPoint (Bounds.Width, 0);

			ctx.SetStrokeColor (ColorConverter.A (ThemeColors.kQ));
			ctx.StrokePath ();

			nfloat secondLineAdjust = (nfloat)Owner.padding.bm / 2f;
			ctx.MoveTo (Bounds.Width - (nfloat)Owner.padding.bn, (nfloat)Owner.padding.bO);
			ctx.AddLineToPoint ((nfloat)Owner.padding.bN, (nfloat)Owner.padding.bO);
			
			nfloat jitterHeight = 0;
			string jitterTar = StringTable.M ();
			nfloat jitterTopOffset = 0;
			if(Owner.GetGridModel ().ShowGuide) {
				jitterHeight = Owner.GetGridModel ().Bounds.Height + 6f;

				var jitterGraphBounds = Owner.GetGridModel ().Bounds;

				if(GraphRenderer.aln.ScaleJitterMS > 0 || GraphRenderer.aln.JitterGraphTargetLine > Owner.GetGridModel ().JitterScale)
				{
					jitterTar = GraphRenderer.aln.JitterGraphTargetLine.ToString();
					jitterTopOffset = (nfloat)(Math.Round(GraphRenderer.aln.JitterGraphTargetLine / Owner.GetGridModel ().JitterScale * jitterGraphBounds.Height));
					jitterTopOffset = jitterGraphBounds.Height - jitterTopOffset;
					jitterTopOffset -= Measurer.A (StringTable.GetString582 ()).Height / 2f;
					if(jitterTopOffset < 0)
					{
						jitterTar = NumberFormatter.A ((double)(GraphRenderer.aln.ScaleJitterMS > 0 ? GraphRenderer.aln.ScaleJitterMS : Owner.GetGridModel ().JitterScale), 2).ToString ();
						jitterTopOffset = 0;
					}
				}
				else
				{
					jitterTar = NumberFormatter.A ((double)Owner.GetGridModel ().JitterScale, 2).ToString ();
				}

				ctx.SetStrokeColor (ColorConverter.A (ThemeColors.H (AppearanceMonitor.GetAppearanceState ()).a ()));
				ctx.AddLineToPoint ((nfloat)Owner.padding.bN, (nfloat)Owner.padding.bO + Owner.GetGridModel ().Bounds.Height);

				ctx.AddLineToPoint (Bounds.Width - (nfloat)Owner.padding.bn, (nfloat)Owner.padding.bO + Owner.GetGridModel ().Bounds.Height);

				ctx.MoveTo((nfloat)Owner.padding.bN, (nfloat)Owner.padding.bO + jitterHeight);
			}

			ctx.AddLineToPoint ((nfloat)Owner.padding.bN, Bounds.Height + secondLineAdjust - (nfloat)Owner.padding.bm);
			
			ctx.MoveTo (((nfloat)Owner.padding.bN) - secondLineAdjust, Bounds.Height - (nfloat)Owner.padding.bm);
			
			ctx.AddLineToPoint (Bounds.Width - (nfloat)Owner.padding.bn, Bounds.Height - (nfloat)Owner.padding.bm);
			ctx.AddLineToPoint (Bounds.Width - (nfloat)Owner.padding.bn, Bounds.Height + secondLineAdjust - (nfloat)Owner.padding.bm);
			
			ctx.SetStrokeColor (ColorConverter.A (ThemeColors.kp));
			
			ctx.StrokePath ();
			
			ctx.RestoreState ();

			string displayName = TargetDisplayName;
			var nameSize = Measurer.A (displayName);
			Measurer.a (ctx, displayName, 30, 0, nameSize.Height, NSColor.ControlText.CGColor);

			var closeText = GraphModel.i ();
			var closeSize = Measurer.A (closeText);

			nfloat closeSideLength = closeSize.Height - 2;
			Measurer.A (ctx, closeText, Bounds.Width - (nfloat)19 - closeSideLength - 3, 0, closeSize.Height, NSColor.ControlText.CGColor);

			m_closeBoxFrame = new CGRect (Bounds.Width - (nfloat)19 - closeSideLength, (nfloat)3, closeSideLength, closeSideLength);
			var closeImage = AppDelegate.LoadImage (StringTable.GetString583 ()).AsCGImage (ref m_closeBoxFrame, null, (NSDictionary)null);
			ctx.InterpolationQuality = CGInterpolationQuality.High;
			ctx.DrawImage (m_closeBoxFrame, closeImage);

			if(Owner.GetGridModel ().ShowGuide) {
				var jitterTarSize = Measurer.A (jitterTar);
				Measurer.A (ctx, jitterTar, (nfloat)Owner.padding.bN - 1, (nfloat)Owner.padding.bO + jitterTopOffset, jitterTarSize.Height - 2, ColorConverter.A (ThemeColors.H (AppearanceMonitor.GetAppearanceState ()).a ()));
			}
			var sampleTimeScale = Convert.ToString (Math.Round (GetSampleTimeScale () * 100) / 100);
			var sampleTimeSize = Measurer.A (sampleTimeScale);
			Measurer.A (ctx, sampleTimeScale, (nfloat)Owner.padding.bN - 1, (nfloat)Owner.padding.bO + jitterHeight, sampleTimeSize.Height - 2, NSColor.ControlText.CGColor);

			var y1MsItem = StringTable.GetString582 ();
			var y1Size = Measurer.A (y1MsItem);
			nfloat y1Pos = (Bounds.Height - (nfloat)Owner.padding.bm - y1Size.Height);
			if(y1Pos - 4 - sampleTimeSize.Height > Owner.padding.bO)
			{
				Measurer.A (ctx, y1MsItem, (nfloat)Owner.padding.bN - 1, y1Pos, y1Size.Height - 2, NSColor.ControlText.CGColor);
			}

			string pcLostStr = string.Empty;
			if(GraphRenderer.aln.GraphPacketLoss)
			{
				int pacpc = GraphRenderer.aln.LostPacketPc;
				pcLostStr = pacpc == -1 ? string.Empty : pacpc.ToString ();
			}
			var pclSize = Measurer.A (pcLostStr);
			Measurer.a (ctx, pcLostStr, Bounds.Width - (nfloat)Owner.padding.bn + 2, (nfloat)Owner.padding.bO + jitterHeight, pclSize.Height - 2, ColorConverter.A (ThemeColors.kP));

			ctx.SaveState ();
			ctx.RotateCTM (-QUARTER_TURN);
			ctx.TranslateCTM (-Bounds.Height, 0);


			double latencyAxisMaxWidth = Bounds.Height - sampleTimeSize.Height*2 - Owner.padding.bO - Owner.padding.bm - jitterHeight;
			string latencyAxisStr = L.TimeGraphLatencyAxisLabel;
			var latencyAxisSize = Measurer.A (latencyAxisStr);
			if(latencyAxisSize.Width > latencyAxisMaxWidth)
			{
				latencyAxisStr = L.TimeGraphLatencyAxisLabelShort;
				latencyAxisSize = Measurer.A (latencyAxisStr);
			}
			if(latencyAxisSize.Width <= latencyAxisMaxWidth)
			{
				nfloat latencyAxisX = (nfloat)(latencyAxisMaxWidth / 2 + Owner.padding.bm + (double)sampleTimeSize.Height - latencyAxisSize.Width / 2); 
				nfloat latencyAxisY = (nfloat)Math.Round (Owner.padding.bN -latencyAxisSize.Height - 2);
				nfloat latencyAxisHeight = (nfloat)Math.Round (latencyAxisSize.Height - 2);
				Measurer.a (ctx, latencyAxisStr, latencyAxisX, latencyAxisY, latencyAxisHeight, NSColor.ControlText.CGColor);
			}
			
			ctx.RestoreState ();

			if(GraphRenderer.aln.GraphPacketLoss && !string.IsNullOrEmpty (pcLostStr))
			{
				ctx.SaveState ();
				ctx.RotateCTM (QUARTER_TURN);
				ctx.TranslateCTM (0, -Bounds.Width);

				double packetLossAxisMaxWidth = Bounds.Height - pclSize.Height - Owner.padding.bO - Owner.padding.bm - jitterHeight;
				string packetLossAxisStr = L.TimeGraphPacketLossLabel;
				var packetLossAxisSize = Measurer.A (packetLossAxisStr);
				if(packetLossAxisSize.Width > packetLossAxisMaxWidth)
				{
					packetLossAxisStr = L.TimeGraphPacketLossLabelShort;
					packetLossAxisSize = Measurer.A (packetLossAxisStr);
				}
				if(packetLossAxisSize.Width <= packetLossAxisMaxWidth)
				{
					nfloat packetLossAxisX = (nfloat)Math.Round (packetLossAxisMaxWidth / 2 - (double)(packetLossAxisSize.Width / 2) + (double)pclSize.Height + Owner.padding.bO + jitterHeight);
					nfloat packetLossAxisY = (nfloat)Math.Round ((double)Owner.padding.bn / 2 - (double)(packetLossAxisSize.Height / 2));
					nfloat packetLossAxisHeight = (nfloat)Math.Round (packetLossAxisSize.Height - 2);
					Measurer.a (ctx, packetLossAxisStr, packetLossAxisX, packetLossAxisY, packetLossAxisHeight, ColorConverter.A (ThemeColors.ko));
				}
		
				ctx.RestoreState ();
			}
		}

		bool CloseButtonHover {
			get {
				return m_hoverClose;
			}set {
				m_hoverClose = value;
			}
		}

		
		public override void MouseMoved (NSEvent theEvent)
		{
			var cp = ConvertPointFromView (theEvent.LocationInWindow, null);
			if(m_closeBoxFrame.Contains (cp)) {
				CloseButtonHover = true;
				DrawRect (default(CGRect));
			}
			else
			{
				CloseButtonHover = false;
			}
		}
		
		public override void MouseDown (NSEvent theEvent)
		{
			var cp = ConvertPointFromView (theEvent.LocationInWindow, null);
			if(m_closeBoxFrame.Contains (cp)) {
				ClickHandler(theEvent);
			}
			base.MouseDown (theEvent);
		}
	}
}
