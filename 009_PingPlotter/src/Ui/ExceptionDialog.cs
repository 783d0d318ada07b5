/*
 * Builds the content of a support-ticket dialog as a tab view of panels created from an
 * ExceptionBundle. The panels are a contact and message form, a system-state table, an optional
 * stack-trace viewer, a running-process table and an optional screenshot preview with a send
 * checkbox. SupportTicketDialog creates each panel with the same content rectangle and exposes it
 * through a property, so the caller can read the inputs back later. The form and the checkbox
 * start from values in AppDelegate.PlatformConfig().
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using CoreGraphics;
using Foundation;
using Seldevel.ExceptionManagement;
using NLog;
using LocalizationResources;
using App.Platform;
using AppShell;
using AppUi;
using Controls;

namespace Ui
{
	/// <summary>
	/// Shows read-only, selectable text in a scroll view that scrolls in both directions, so long
	/// lines are shown without wrapping.
	/// </summary>
	public class ExceptionTraceView : NSView
	{ 
		public NSScrollView ScrollView { get; private set; }
		public NSTextView TextView { get; private set; }

		public ExceptionTraceView(CGRect frame, string text) : base(frame)
	{
			TextView = new NSTextView();
            TextView.Editable = false;
            TextView.Selectable = true;
            TextView.Value = text;
			TextView.VerticallyResizable = true;
            TextView.HorizontallyResizable = true;
            TextView.MaxSize = new CGSize(nfloat.MaxValue, nfloat.MaxValue);
			// Because the container does not follow the view's width and has an unbounded size,
			// lines never wrap and the horizontal scroller is needed.
			TextView.TextContainer.WidthTracksTextView = false;
			TextView.TextContainer.ContainerSize = new CGSize(nfloat.MaxValue, nfloat.MaxValue);
			ScrollView = new NSScrollView(frame);
            ScrollView.HasVerticalScroller = true;
            ScrollView.HasHorizontalScroller = true;
			ScrollView.DocumentView = TextView;
			AddSubview(ScrollView);
		}
	}

	/// <summary>
	/// Stacks labelled rows from the top of the frame, 25 points apart. With frame.Y=0 the note is
	/// at 0, the name row at 25, the email row at 50 and the body label at 79 with its bottom at
	/// 104. The body field then sits at 108 and ends at 263, and the submission note is at 283.
	/// </summary>
	public class SupportRequestView : NSView
	{
		const float line_height = 25f;
		const float line_width = 100f;

		public override bool IsFlipped => true;

		public NSTextField NameInput { get; private set; }
		public NSTextField EmailInput { get; private set; }
		public NSTextField BodyInput { get; private set; }

		public SupportRequestView(CGRect frame) : base(frame)
		{
			var y = frame.Y;

			var lblEmailNote = new ReadOnlyTextView2(LocalizationResources.Strings.SupportTicketDialogEmailNote);
			lblEmailNote.Frame = new CGRect(frame.X, y, frame.Width, line_height);
			AddSubview(lblEmailNote);
            y += line_height;

			var lblName = new ReadOnlyTextView2(LocalizationResources.Strings.SupportTicketDialogNameHint);
			// Labels are offset by 4 points so their text lines up with the 22-point-high input
			// beside them.
			lblName.Frame = new CGRect(frame.X, y + 4, line_width, line_height);
			AddSubview(lblName);

            NameInput = new NSTextField()
			{
				Editable = true,
				Enabled = true,
				StringValue = AppDelegate.PlatformConfig()?.SupportTicketName ?? string.Empty
            };
            // The input starts at x=line_width, which matches the 100-point label width when
            // frame.X is 0.
            NameInput.Frame = new CGRect(line_width, y, frame.Width - line_width, 22);
			AddSubview(NameInput);
            y += line_height;

			var lblEmail = new ReadOnlyTextView2(LocalizationResources.Strings.SupportTicketDialogEmailHint);
			lblEmail.Frame = new CGRect(frame.X, y + 4, line_width, line_height);
			AddSubview(lblEmail);

            EmailInput = new NSTextField()
            {
                Editable = true,
                Enabled = true,
                StringValue = AppDelegate.PlatformConfig()?.SupportTicketEmail ?? string.Empty
            };
			EmailInput.Frame = new CGRect(line_width, y, frame.Width - line_width, 22);
			AddSubview(EmailInput);
			y += line_height;

			var lblBody = new ReadOnlyTextView2(LocalizationResources.Strings.SupportTicketDialogBodyMessageHint);
			lblBody.Frame = new CGRect(frame.X, y + 4, frame.Width, line_height);
			AddSubview(lblBody);
			// The next position is taken from the label's actual bottom edge instead of adding
			// line_height again.
			y = lblBody.Frame.Bottom;

			BodyInput = new NSTextField(new CGRect(frame.X, y + 4, frame.Width, 155))
			{
				Delegate = new CommandFieldDelegate()
			};
			AddSubview(BodyInput);
			y = BodyInput.Frame.Bottom + 20f;

			var lblSubmissionNote = new ReadOnlyTextView2(LocalizationResources.Strings.SupportTicketDialogSubmissionNote);
			lblSubmissionNote.Frame = new CGRect(frame.X, y, frame.Width, 0f);
			AddSubview(lblSubmissionNote);
		}
	}

	/// <summary>
	/// Shows the bundle's running processes as a three-column table, with each process string split
	/// on '|' into its cells.
	/// </summary>
	public class ProcessListView : NSView
	{
		public ProcessListView(CGRect frame, ExceptionBundle exception) : base(frame)
		{
			var columns = new List<string>()
			{
				StringTable.Bs(),
				StringTable.BT(),
				StringTable.Bt(),
            };

			var items = exception.SystemRunnningProcesses.Select(x => x.Split(new[] { '|' }));
			var dataTable = new ScrollableTable(frame, columns, items);
			// The first two columns get fixed widths of 65 and 120 points, and the last column
			// fills whatever width remains.
			dataTable.Columns[0].Width = 65f;
			dataTable.Columns[1].Width = 120f;
			dataTable.Table.SizeLastColumnToFit();
			AddSubview(dataTable);
		}
	}

	/// <summary>
	/// Previews the screenshot bytes above a checkbox in a 12-point strip along the bottom edge.
	/// </summary>
	public class ScreenshotPanel : NSView
	{
		public override bool IsFlipped => true;

		public NSButton ScreenshotButton { get; private set; }

		public ScreenshotPanel(CGRect frame, byte[] screenshot) : base(frame)
		{
			var imageView = new NSImageView(new CGRect(0, 0, frame.Width, frame.Height - 12f));
			var img = new NSImage(NSData.FromArray(screenshot));
			imageView.Image = img;
			AddSubview(imageView);

			ScreenshotButton = new NSButton(new CGRect(12f, frame.Height - 12f, frame.Width, 12f));
			ScreenshotButton.SetButtonType(NSButtonType.Switch);
			// The checkbox starts from the stored preference and reads On when
			// SupportTicketSendImage is true.
			ScreenshotButton.State = (AppDelegate.PlatformConfig().SupportTicketSendImage) ? NSCellStateValue.On : NSCellStateValue.Off;
			ScreenshotButton.Title = LocalizationResources.Strings.SupportTicketDialogScreenshotNote;
			AddSubview(ScreenshotButton);
		}
	}

	/// <summary>
	/// Shows the bundle's system state as a two-column table of keys and values.
	/// </summary>
	public class SystemDetailsView : NSView
	{
		public override bool IsFlipped => true;

		public SystemDetailsView(CGRect frame, ExceptionBundle exception) : base(frame)
		{
			var columns = new List<string>()
			{
				StringTable.BU(),
				StringTable.Bu(),
			};

			// Splitting into at most 2 parts breaks only at the first '=', so "Key=x=y" becomes
			// "Key" and "x=y" and a value that contains '=' stays whole.
			var items = exception.SystemState.Select(x => x.Split(new[] { '=' }, 2));
			var dataTable = new ScrollableTable(frame, columns, items);
			AddSubview(dataTable);
			dataTable.Columns[0].Width = 130f;
			dataTable.Table.SizeLastColumnToFit();
		}
	}

	/// <summary>
	/// Lays out a fixed 700x350 tab view. The support request and system details tabs come first
	/// and are always present, so index 0 is always the request form.
	/// </summary>
	public class SupportTicketDialog : NSView
	{
        NSTabView tabView;
		public override bool IsFlipped => true;

		public SupportRequestView SupportRequestForm { get; private set; }
        public SystemDetailsView SystemDetails { get; private set; }
		public ExceptionTraceView ExceptionTrace { get; private set; }
        public ProcessListView ProcessList { get; private set; }
        public ScreenshotPanel Screenshot { get; private set; }

		const float windowHeight = 350f;
		const float windowWidth = 700f;

		public SupportTicketDialog(ExceptionBundle exception)
		{
            Frame = new CGRect(0f, 0f, windowWidth, windowHeight);
			tabView = new NSTabView(Frame.Inset(10, 10));
            AddSubview(tabView);

			// Every panel gets the tab content's size at origin 0, inset by 10 points, because
			// each panel is placed inside its tab rather than in the dialog.
			var contentRect = new CGRect(0, 0, tabView.ContentRect.Width, tabView.ContentRect.Height).Inset(10, 10);

			SupportRequestForm = new SupportRequestView(contentRect);
			var tab1 = new NSTabViewItem()
			{
				Label = LocalizationResources.Strings.SupportTicketDialogTabSupportRequest,
				View = SupportRequestForm
			};
			tabView.Add(tab1);

			SystemDetails = new SystemDetailsView(contentRect, exception);
			var tab2 = new NSTabViewItem()
			{
				Label = LocalizationResources.Strings.SupportTicketDialogTabSystemDetails,
				View = SystemDetails
			};
			tabView.Add(tab2);

			// The trace tab is added only when the bundle is not an EmptySupportException and its
			// joined stack traces contain more than whitespace. Otherwise ExceptionTrace stays
			// null and the tabs after it move up one index.
			if (!exception.IsExceptionType<EmptySupportException>())
			{
				var str = String.Join(Environment.NewLine, exception.OriginalExceptionStackTraces);
				if (!String.IsNullOrWhiteSpace(str))
				{
					ExceptionTrace = new ExceptionTraceView(contentRect, str);
					var tab3 = new NSTabViewItem()
					{
						Label = LocalizationResources.Strings.SupportTicketDialogTabException,
						View = ExceptionTrace
					};
					tabView.Add(tab3);
				}
			}

			ProcessList = new ProcessListView(contentRect, exception);
			var tab4 = new NSTabViewItem()
			{
				Label = LocalizationResources.Strings.SupportTicketDialogTabRunningProcesses,
				View = ProcessList
			};
			tabView.Add(tab4);

			// Without screenshot bytes there is no screenshot tab and Screenshot stays null.
			if (exception.Screenshot != null)
			{
				Screenshot = new ScreenshotPanel(contentRect, exception.Screenshot);
                var tab5 = new NSTabViewItem()
                {
                    Label = LocalizationResources.Strings.SupportTicketDialogTabScreenshot,
                    View = Screenshot
                };
                tabView.Add(tab5);
            }
		}

		public void SelectFirstTab()
		{
			// Index 0 is always the support request form, since it is the first tab added.
			tabView.SelectAt(0);
		}
	}
}
