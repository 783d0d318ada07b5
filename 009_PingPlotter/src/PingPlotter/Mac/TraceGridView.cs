/*
 * Stacks either a notice bar or a search bar above a scrolling table and slides them in and out
 * over 0.35 seconds. Showing either bar hides the other one first, so only one is open at a time.
 * Two flags record which bar is open, and LayoutSubviews reads them to recompute the frames on
 * resize. All four views are set through the public properties and must be assigned before any
 * show or hide method runs.
 */
using System.Reflection;
using AppKit;
using CoreGraphics;
using Foundation;
using AppUi;
using AlertLog.Views;
using Controls;

namespace PingPlotter.Mac
{
	[Obfuscation(ApplyToMembers = true)]
	public class TraceGridView : NSView
	{
		private NSScrollView _scrollView;
		private TraceGridTableView _tableView;
		private ClickableTextView _noticeBarView;
		private SearchBarView _targetSearchView;

		private bool _isNoticeBarShown;
		private bool _isSearchWindowShown;

		public override bool IsFlipped
		{
			get { return true; }
		}

		public NSScrollView ScrollView
		{
			get { return _scrollView; }
			set { _scrollView = value; }
		}

		public TraceGridTableView TableView
		{
			get { return _tableView; }
			set { _tableView = value; }
		}

		public ClickableTextView NoticeBarView
		{
			get { return _noticeBarView; }
			set { _noticeBarView = value; }
		}

		public SearchBarView TargetSearchView
		{
			get { return _targetSearchView; }
			set { _targetSearchView = value; }
		}

		public void ShowNoticeBar(string message)
		{
			NoticeBarView.Value = message;
			// The quick hide skips the slide animation. It also resets the notice bar's alpha to
			// 1, undoing the 0 that HideNoticeBar leaves.
			HideSearchWindow(true);
			// The flag keeps a repeated call from replaying the animation, while the message text
			// still updates every time.
			if (!_isNoticeBarShown)
			{
				_isNoticeBarShown = true;
				NSAnimationContext.RunAnimation(c =>
				{
					c.Duration = 0.35;
					(NoticeBarView.Animator as ClickableTextView).Frame = new CGRect(0, 0, Bounds.Width, 26);
					(ScrollView.Animator as NSScrollView).Frame = new CGRect(0, 26, Bounds.Width, Bounds.Height - 26);
				}, () =>
				{
					NoticeBarView.Frame = new CGRect(0, 0, Bounds.Width, 26);
					ScrollView.Frame = new CGRect(0, 26, Bounds.Width, Bounds.Height - 26);
				});
			}
		}

		public void HideNoticeBar()
		{
			if (_isNoticeBarShown)
			{
				_isNoticeBarShown = false;
				NSAnimationContext.RunAnimation(c =>
				{
					c.Duration = 0.35;
					(NoticeBarView.Animator as ClickableTextView).Frame = new CGRect(0, 0, Bounds.Width, 0);
					(ScrollView.Animator as NSScrollView).Frame = new CGRect(0, 0, Bounds.Width, Bounds.Height);
				}, () =>
				{
					NoticeBarView.Frame = new CGRect(0, 0, Bounds.Width, 0);
					ScrollView.Frame = new CGRect(0, 0, Bounds.Width, Bounds.Height);
				});
			}
			// Alpha is set to 0 even when the bar was not showing; HideSearchWindow sets it back
			// to 1.
			NoticeBarView.AlphaValue = 0;
		}

		public void ShowSearchWindow()
		{
			HideNoticeBar();
			if (!_isSearchWindowShown)
			{
				_isSearchWindowShown = true;
				NSAnimationContext.RunAnimation(c =>
				{
					c.Duration = 0.35;
					(TargetSearchView.Animator as SearchBarView).Frame = new CGRect(0, 0, Bounds.Width, 30);
					(ScrollView.Animator as NSScrollView).Frame = new CGRect(0, 30, Bounds.Width, Bounds.Height - 30);
				}, () =>
				{
					TargetSearchView.Frame = new CGRect(0, 0, Bounds.Width, 30);
					ScrollView.Frame = new CGRect(0, 30, Bounds.Width, Bounds.Height - 30);
				});
				// Focus moves to the search field only when the bar is newly opened.
				TargetSearchView.searchField.BecomeFirstResponder();
			}
			TargetSearchView.Hidden = false;
		}

		public void HideSearchWindow(bool quick = false)
		{
			if (_isSearchWindowShown)
			{
				_isSearchWindowShown = false;
				// The quick path only hides the bar and leaves its frame and the scroll view's
				// frame unchanged.
				if (quick)
				{
					TargetSearchView.Hidden = true;
				}
				else
				{
					NSAnimationContext.RunAnimation(c =>
					{
						c.Duration = 0.35;
						(TargetSearchView.Animator as SearchBarView).Frame = new CGRect(0, 0, Bounds.Width, 0);
						(ScrollView.Animator as NSScrollView).Frame = new CGRect(0, 0, Bounds.Width, Bounds.Height);
					}, () =>
					{
						TargetSearchView.Frame = new CGRect(0, 0, Bounds.Width, 0);
						ScrollView.Frame = new CGRect(0, 0, Bounds.Width, Bounds.Height);
					});
				}
			}
			NoticeBarView.AlphaValue = 1;
			TargetSearchView.searchField.ResignFirstResponder();
		}

		public override void ResizeSubviewsWithOldSize(CGSize oldSize)
		{
			LayoutSubviews();
		}

		private void LayoutSubviews()
		{
			// The notice bar takes precedence. When it is shown (26), the search bar's frame is
			// left alone and the scroll view starts at 26; otherwise the search bar gets a height
			// of 30 or 0.
			var delta = _isNoticeBarShown ? 26f : 0f;
			NoticeBarView.Frame = new CGRect(new CGPoint(0, 0), new CGSize(Bounds.Width, delta));
			if (delta < 1)
			{
				delta = _isSearchWindowShown ? 30f : 0f;
				TargetSearchView.Frame = new CGRect(new CGPoint(0, 0), new CGSize(Bounds.Width, delta));
			}
			ScrollView.Frame = new CGRect(new CGPoint(0, delta), new CGSize(Bounds.Width, Bounds.Height - delta));
		}
	}
}
