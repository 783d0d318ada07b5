/*
 * Presents the alert log in a modal panel. Show builds an AlertLogViewController, wraps its table
 * in a scroll view inside a panel with a Refresh menu entry, and makes closing the panel call
 * Dismiss. The controller fills an NSTableView from the alert view model. Its private delegate
 * owns the row list, which the data source counts and reorders. Each row pre-builds one text field
 * per column, keyed by column title, so column identifiers, sort keys and cell keys must all use
 * the same four title strings. A separate container view hosts a formatted slider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using CoreGraphics;
using Foundation;
using App.Platform;
using AppShell;
using AppUi;

namespace AlertLog.Views
{
    public static class AlertLogPresenter
    {
        public static void Show (NSWindow parentWindow = null)
        {
            if ( parentWindow != null && ! parentWindow.IsVisible ) parentWindow = null;


            // The controller builds its table and loads entries in its constructor, so the table
            // is already filled before it goes into the scroll view.
            var vc = new AlertLogViewController ();
            // Initial frame of 800 by 400 points; the autoresizing mask below lets the scroll view
            // follow the panel's size.
            var d  = new CGRect ( 0 , 0 , 800 , 400 );

            var scrollView = new NSScrollView ( d );
            scrollView.BackgroundColor = NSColor.Clear;
            scrollView.DrawsBackground = false;
            scrollView.HasVerticalScroller = true;
            scrollView.HasHorizontalScroller = false;
            scrollView.AutoresizingMask = NSViewResizingMask.HeightSizable | NSViewResizingMask.WidthSizable;

            scrollView.DocumentView = vc.Table;
            var panel = new ModalWindow ( scrollView , StringTable.GetString455 () );
            panel.SetMenuItems ( new List<MenuActionEntry> { new MenuActionEntry { Label = StringTable.GetRefreshMenuLabel () , Callback = vc.Refresh } } );
            vc.Toolbar = panel;

            // Closing the panel cancels the controller's current token source.
            panel.Closed += ( x,y ) => vc.Dismiss ();

            panel.ShowModal ();
        }
    }

    public class AlertLogViewController : NSViewController
    {
        public NSTableView Table
        {
            get { return table; }
            private set { table = value; }
        }

        public ModalWindow Toolbar
        {
            get { return toolbar; }
            set { toolbar = value; }
        }

        private NSTableView table;
        private ModalWindow toolbar;
        /// <summary>
        /// Replaced on every load, so Dismiss cancels only the source from the most recent
        /// LoadEntries call.
        /// </summary>
        private System.Threading.CancellationTokenSource cancellationSource;

        public AlertLogViewController ()
        {
            ConfigureTable ();
            LoadEntries ();
        }

        private void ConfigureTable ()
        {
            Table = new NSTableView ();
            // Columns are added in the order CreateColumns lists them, and each column identifier
            // equals its title.
            AlertLogColumn.CreateColumns ().ForEach ( AddColumn );

            // The delegate owns the row list, and the data source reads it back through
            // Table.Delegate, so both must be set on this same table.
            Table.Delegate = new AlertLogTableDelegate ();
            Table.DataSource = new AlertLogDataSource ();

            Table.UsesAlternatingRowBackgroundColors = true;
            Table.AllowsMultipleSelection = true;
        }

        private void LoadEntries ()
        {
            cancellationSource = new System.Threading.CancellationTokenSource ();
            var query         = new AlertClient.AlertLogViewModel ( AppDelegate.AlertSystem () , AppDelegate.PingServer () );
            var tableDelegate = ( AlertLogTableDelegate ) Table.Delegate;
            // ToList forces the lazy Select to run, so each log entry is actually added to the
            // delegate's rows; without it no rows would be created.
            var returnList    = query.GetLogEntries ().Select ( x => tableDelegate.AddRow ( x ) ).ToList ();

            Table.ReloadData ();
            // Setting the sort descriptors makes AppKit call the data source's
            // SortDescriptorsChanged, which orders the rows newest first by timestamp.
            Table.SortDescriptors = new []{ new NSSortDescriptor ( StringTable.GetString456 () , ascending: false ) };
        }

        private void AddColumn ( AlertLogColumn d )
        {
            // Both the sort key and the column identifier are the title, which is what GetSortKey
            // and GetCell look up; the first header click sorts ascending.
            var sortDescriptor = new NSSortDescriptor ( d.Title , true );

            var lcol = new NSTableColumn ( d.Title );

            lcol.HeaderCell.StringValue = d.Title;
            lcol.Width = d.Width;
            lcol.SortDescriptorPrototype = sortDescriptor;

            Table.AddColumn ( lcol );
        }

        public void Refresh ()
        {
            ( ( AlertLogTableDelegate ) Table.Delegate ).Rows.Clear ();
            LoadEntries ();
        }

        public void Dismiss ()
        {
            cancellationSource.Cancel ();
        }

        private class AlertLogTableDelegate : NSTableViewDelegate
        {
            private const string CellIdentifier = "alertEventTableCell";

            public List<AlertLogRow> Rows
            {
                get { return rows; }
            }

            public AlertLogRow AddRow ( Seldevel.Alerts.AlertLogEntryModel d )
            {
                var model = new AlertLogRow ( d );
                rows.Add ( model );
                return model;
            }

            public override NSView GetViewForItem ( NSTableView tableView , NSTableColumn tableColumn , nint row )
            {
                // Returns no view for a row index past the end of the current list.
                if ( rows.Count <= row ) return null;

                var data = rows [ ( int ) row ];
                // The column identifier is the column title, which is also the key of each row's
                // cell dictionary.
                var view = data.GetCell ( tableColumn.Identifier );

                return view;
            }

            /// <summary>
            /// Maps a sort key, which is a column title, to a comparable field of the entry: the
            /// timestamp itself, the condition state by its string form, and the other two as they
            /// are. Any other key throws.
            /// </summary>
            private System.IComparable GetSortKey ( AlertLogRow d , string key )
            {
                var value = d.Entry;

                if ( key == StringTable.GetString456 () ) return value.Timestamp;
                if ( key == StringTable.CachedString899 () ) return value.HostName;
                if ( key == StringTable.GetDescriptionColumnTitle () ) return value.Description;
                if ( key == StringTable.CachedString900 () ) return value.ConditionState.ToString ();

                throw new System.Exception ( StringTable.CachedString760 () );
            }

            public void SortRows ( NSSortDescriptor d )
            {
                if ( d.Ascending )
                {
                    // Builds a new sorted list and replaces rows rather than sorting in place;
                    // OrderBy is stable, so rows with equal keys keep their previous order.
                    rows = this.Rows.OrderBy ( x => this.GetSortKey ( x , d.Key ) ).ToList ();
                }
                else
                {
                    rows = this.Rows.OrderByDescending ( x => this.GetSortKey ( x , d.Key ) ).ToList ();
                }
            }

            private List<AlertLogRow> rows = new List<AlertLogRow> ();
        }

        private class AlertLogRow
        {
            private Seldevel.Alerts.AlertLogEntryModel entry;

            public Seldevel.Alerts.AlertLogEntryModel Entry
            {
                get { return entry; }
                private set { entry = value; }
            }

            /// <summary>
            /// One text field per column title, filled once when the row is built.
            /// </summary>
            private Dictionary<string , NSView> cells = new Dictionary<string , NSView> ();

            public AlertLogRow ( Seldevel.Alerts.AlertLogEntryModel d )
            {
                Entry = d;
                BuildCells ();
            }

            /// <summary>
            /// Builds four text fields keyed by the same title strings used as column identifiers.
            /// Assigning by key replaces any field already stored under that title, so calling this
            /// again rebuilds the cells instead of adding more.
            /// </summary>
            public void BuildCells ()
            {
                var whereFields = new []
                                  {
                                      new [] { StringTable.GetString456 () , Entry.Timestamp.ToString ( DateFormat ) } ,
                                      new [] { StringTable.CachedString899 () , Entry.HostName } ,
                                      new [] { StringTable.GetDescriptionColumnTitle () , Entry.Description } ,
                                      new [] { StringTable.CachedString900 () , Entry.ConditionState.ToString () } ,
                                  };

                foreach ( var field in whereFields )
                {
                    var key = field [ 0 ];
                    var tf  = CreateTextField ( key );
                    tf.StringValue = field [ 1 ];

                    cells [ key ] = tf;
                }
            }

            public NSView GetCell ( string d )
            {
                // Throws KeyNotFoundException for an identifier that is not one of the four column
                // titles.
                return cells [ d ];
            }

            private NSTextField CreateTextField ( string d )
            {
                return new NSTextField
                       {
                           Identifier = d , LineBreakMode = NSLineBreakMode.TruncatingTail , Bordered = false , Selectable = false , Editable = false , BackgroundColor = NSColor.Clear
                       };
            }

            /// <summary>
            /// Computed once, when the type is first used, from the culture current at that time:
            /// short date pattern, a separator from StringTable, then short time pattern.
            /// </summary>
            private static readonly string DateFormat = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + StringTable.GetSpace () +
                                                        System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;
        }

        private class AlertLogColumn
        {
            public const string TimestampColumn = "Timestamp";
            public const string TargetColumn = "Target";
            public const string DescriptionColumn = "Description";
            public const string TriggerColumn = "Trigger";


            private string title;

            public string Title
            {
                get { return title; }
                private set { title = value; }
            }

            private float width;

            public float Width
            {
                get { return width; }
                private set { width = value; }
            }

            /// <summary>
            /// Width defaults to 1 when none is given.
            /// </summary>
            public AlertLogColumn ( string d , float e = 1 )
            {
                Title = d;
                Width = e;
            }

            /// <summary>
            /// Width in points: the description column gets 200 and the other three get 130 each.
            /// </summary>
            public static List<AlertLogColumn> CreateColumns ()
            {
                return new List<AlertLogColumn>
                       {
                           new AlertLogColumn ( StringTable.GetString456 () , 130 ) ,
                           new AlertLogColumn ( StringTable.CachedString899 () , 130 ) ,
                           new AlertLogColumn ( StringTable.GetDescriptionColumnTitle () , 200 ) ,
                           new AlertLogColumn ( StringTable.CachedString900 () , 130 ) ,
                       };
            }
        }

        private class AlertLogDataSource : NSTableViewDataSource
        {
            public override nint GetRowCount ( NSTableView d )
            {
                // The count comes from the delegate's list, so it matches the rows GetViewForItem
                // can serve.
                return ( ( AlertLogTableDelegate ) d.Delegate ).Rows.Count;
            }

            /// <summary>
            /// e holds the previous descriptors and d.SortDescriptors the current ones.
            /// </summary>
            public override void SortDescriptorsChanged ( NSTableView d , NSSortDescriptor [] e )
            {
                List<NSSortDescriptor> lsds;

                // When the old list is non-empty and its length differs from the current one, only
                // descriptors new in the current list are kept. For example, old [Timestamp desc]
                // and current [Target asc, Timestamp desc] leave [Target asc]. With equal lengths,
                // as when a header click only flips direction, the whole current list is used.
                if ( e != null && e.Any () && e.Length != d.SortDescriptors.Length )
                {
                    var overlappingSds = d.SortDescriptors.Intersect ( e );

                    lsds = new List<NSSortDescriptor> ();

                    foreach ( var osds in d.SortDescriptors )
                    {
                        if ( ! overlappingSds.Contains ( osds ) )
                        {
                            lsds.Add ( osds );
                        }
                    }
                }
                else
                {
                    lsds = d.SortDescriptors.ToList ();
                }

                // Only the first remaining descriptor is applied; any secondary descriptors are
                // ignored.
                var lsd = lsds.First ();

                ( ( AlertLogTableDelegate ) d.Delegate ).SortRows ( lsd );

                // Reloading makes the table ask GetViewForItem again for the reordered rows.
                d.ReloadData ();
            }
        }
    }

    /// <summary>
    /// Hosts a FormattedSlider inside a faintly tinted, layer-backed view.
    /// </summary>
    public class SliderContainerView : NSView
    {
        private PingPlotter.Mac.FormattedSlider slider;

        public SliderContainerView ( CGRect a ) : base ( a )
        {
            WantsLayer = true;
            // Black at 3% opacity, so it only slightly darkens whatever is behind it.
            Layer.BackgroundColor = NSColor.FromHsba ( 0 , 0 , 0 , 0.03f ).CGColor;

            // Inset 30 points from the left and 10 from the right at full height; for example, a
            // 300-point-wide view gives a slider 260 wide, from x 30 to 290.
            var sliderRect = new CGRect ( 30 , 0 , a.Width - 40 , a.Height );
            // Range 0 to 100 starting at the midpoint; only the width follows the container when
            // it resizes.
            slider = new PingPlotter.Mac.FormattedSlider ( sliderRect )
                  {
                      DoubleValue = 50 , MinValue = 0 , MaxValue = 100 , AutoresizingMask = NSViewResizingMask.WidthSizable , Continuous = true , SliderType = NSSliderType.Linear , Hidden = false
                  };

            AddSubview ( slider );
        }

        /// <summary>
        /// Flipped coordinates put the origin at the top-left, matching the slider's own IsFlipped.
        /// </summary>
        public override bool IsFlipped => true;

        public PingPlotter.Mac.FormattedSlider Slider
        {
            get { return slider; }
            set { slider = value; }
        }
    }
}
