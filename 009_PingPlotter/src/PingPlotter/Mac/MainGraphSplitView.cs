/*
 * Exposes split view resizing as a SplitterResized event: the view installs a private delegate
 * whose will-resize-subviews callback raises an event, which the view re-raises with itself as
 * sender.
 */
using System;
using AppKit;
using CoreGraphics;
using System.Reflection;
using Foundation;

namespace PingPlotter.Mac
{
	[Obfuscation(ApplyToMembers = true)]
	public class MainGraphSplitView : NSSplitView
	{
		// for now just rely on received notification to capture otherwise inaccessible split drag info.
		// subview resizing closed-source stuff
		public event Action<MainGraphSplitView> SplitterResized;
		/// <summary>
		/// The cast assumes the base delegate is still the one set in the constructor.
		/// </summary>
		private EventedSplitViewDelegate Delegate
		{
			get { return (EventedSplitViewDelegate)base.Delegate; }
			set { base.Delegate = value; }
		}
		public MainGraphSplitView()
		{
			Delegate = new EventedSplitViewDelegate();
			Delegate.WillResizeSubviewsEvent += () => { SplitterResized?.Invoke(this); };
			CanDrawConcurrently = true;
		}
		class EventedSplitViewDelegate : NSSplitViewDelegate
		{
			public event Action WillResizeSubviewsEvent;
			public override void SplitViewWillResizeSubviews(Foundation.NSNotification notification)
			{
				WillResizeSubviewsEvent?.Invoke();
			}

			/// <summary>
			/// Returning true lets every subview be resized along with the split view.
			/// </summary>
			public override bool ShouldAdjustSize(NSSplitView splitView, NSView view)
			{
				return true;
			}
		}
	}
}
