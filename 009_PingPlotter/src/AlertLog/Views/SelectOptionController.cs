/*
 * Shows a list of labelled options in a semitransient popover and reports the chosen label through
 * events. The constructor stores the list and calls LoadView, which builds the popover view, the
 * OptionTable and the popover. Selecting a row raises optionSelected and clicking a row's hover
 * button raises optionActivated, and either one then dismisses the popover. For the sentinel
 * variant, ShowAsync first reloads the sentinel list from AppDelegate and replaces the items
 * through SetItems. While interactive is false, ShowAsync and mouse-down do nothing.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using AlertLog.Views;
using App.Platform;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AppShell;
using Controls;
using Ui;
using PingPlotter.Mac;
using Seldevel.Controller;

namespace AlertLog.Views
{
	public class SelectOptionController : NSViewController
	{
		private NSPopover popover;
		public NSPopover GetPopover() => popover;

		private void SetPopover(NSPopover value) => popover = value;

		private event System.Action<string> optionActivated;
		public void AddOptionActivated(System.Action<string> handler) => optionActivated += handler;
		public void RemoveOptionActivated(System.Action<string> handler) => optionActivated -= handler;

		private event System.Action<string> optionSelected;
		public void AddOptionSelected(System.Action<string> handler) => optionSelected += handler;
		public void RemoveOptionSelected(System.Action<string> handler) => optionSelected -= handler;

		private event System.Action presenting;
		public void AddPresenting(System.Action handler) => presenting += handler;
		public void RemovePresenting(System.Action handler) => presenting -= handler;

		private event System.Action dismissed;
		public void AddDismissed(System.Action handler) => dismissed += handler;
		public void RemoveDismissed(System.Action handler) => dismissed -= handler;

		private System.Collections.Generic.IList<NamedOption> options;
		/// <summary>
		/// Fixed at construction; chooses the 150-point width and the table layout with the label
		/// first and a hover button second.
		/// </summary>
		private bool isSentinelList;

		[System.Reflection.ObfuscationAttribute(
			Exclude = true)]
		public new SelectOptionPopoverView View { get => (SelectOptionPopoverView)base.View; set => base.View = value; }

		public OptionTable GetTableView() => View.TableView;

		private bool interactive = true;
		public bool IsInteractive() => interactive;

		public void SetInteractive(bool value) => interactive = value;

		public SelectOptionController(System.Collections.Generic.IList<NamedOption> items, bool sentinelList = false)
		{
			options = items;
			isSentinelList = sentinelList;
			LoadView();
		}

		public override void LoadView()
		{
			View = new SelectOptionPopoverView(isSentinelList ? 150 : 100);
			View.WantsLayer = true;
			View.Layer.BackgroundColor = NSColor.Clear.CGColor;

			View.TableView = new OptionTable(options, isSentinelList);
			View.TableView.AddRowSelected(OnRowSelected);
			View.TableView.AddRowClicked(OnRowActivated);
			View.AddSubview(View.TableView);

			// The height is the table's content height plus 10, matching the 5-point offset used
			// in Layout. For example, 3 rows give 3 × 20 + 10 = 70.
			CGSize contentSize = View.GetContentSize();
			View.Frame = new CGRect(0, 0, contentSize.Width, contentSize.Height + 10);
			View.Layout();

			// Every LoadView call makes a new popover, so after SetItems GetPopover returns a
			// different object than before.
			SetPopover(new NSPopover());
			GetPopover().Behavior = NSPopoverBehavior.Semitransient;
			GetPopover().ContentViewController = this;
		}

		/// <summary>
		/// The row is used as an index into options, so options must be the same list the table is
		/// showing.
		/// </summary>
		private void OnRowSelected(int row)
		{
			optionSelected?.Invoke(options[row].Label);
			Dismiss();
		}

		public override void MouseDown(NSEvent theEvent)
		{
			if (!IsInteractive())
				return;
			base.MouseDown(theEvent);
		}

		public async void ShowAsync(CGRect rect, NSView relativeView, NSRectEdge edge)
		{
			if (!IsInteractive())
				return;
			try
			{
				// A second show request while the popover is open is ignored.
				if (GetPopover().Shown)
					return;

				// The refresh runs only while connected. An InvalidOperationException from it
				// cancels the show without any message.
				if (isSentinelList && AppDelegate.Instance().IsMagnetoConnected())
				{
					try
					{
						await AppDelegate.Instance().RefreshSentinelsAsync();
					}
					catch (InvalidOperationException)
					{
						return;
					}

					List<Seldevel.Controller.IClientSentinelInfo> sentinels = AppDelegate.Instance().GetSentinelList();
					// Sentinels with an ID of 0 or less become disabled options, and the table
					// gives them no hover button.
					SetItems(sentinels.Select(sentinel => { NamedOption option = new NamedOption(); option.Enabled = sentinel.ID > 0; option.Label = sentinel.DisplayString; return option; }).ToList());
				}

				presenting?.Invoke();
				// Clears the previous selection so an old row does not look chosen when the
				// popover reopens.
				View.TableView.DeselectAll(View.TableView);
				GetPopover().Show(rect, relativeView, edge);
			}
			catch (Exception ex)
			{
				// Any other failure is shown in a dialog, because an exception escaping an async
				// void method would not reach a caller.
				ExceptionReporter.Current.ShowExceptionDialog(ex);
			}
		}

		public void Dismiss()
		{
			// dismissed is raised only if the popover is open, and it fires before the popover
			// closes.
			if (GetPopover().Shown)
			{
				dismissed?.Invoke();
				GetPopover().Close();
			}
		}

		/// <summary>
		/// This updates the current table and then calls LoadView, which builds a new view, a new
		/// table and a new popover from the new list.
		/// </summary>
		public void SetItems(System.Collections.Generic.IList<NamedOption> items)
		{
			options = items;
			View.TableView.UpdateItems(items);
			LoadView();
		}

		private void OnRowActivated(int row)
		{
			optionActivated?.Invoke(options[row].Label);
			Dismiss();
		}
	}
}
