using System;
using System.Linq;
using AppKit;

namespace Controls
{
	/// <summary>
	/// The view the time graphs of a window are stacked in (the document of their scroll view); its controller lays them out.
	/// </summary>
	public class TimeGraphContainer : NSView
	{
		private Action layoutGraphs;

		public override bool IsFlipped => true;

		public void SetLayoutHandler(Action handler)
		{
			layoutGraphs = handler;
		}

		public override void Layout()
		{
			base.Layout();
			layoutGraphs?.Invoke();
		}

		/// <summary>
		/// Draws every graph again (the display settings changed).
		/// </summary>
		public void RedrawGraphs()
		{
			foreach (TimeGraphContainerView graph in Subviews.OfType<TimeGraphContainerView>())
				graph.ClearSubviews();
		}

		/// <summary>
		/// Lays every graph out and draws it again.
		/// </summary>
		public void RefreshGraphs()
		{
			foreach (TimeGraphContainerView graph in Subviews.OfType<TimeGraphContainerView>())
				graph.NeedsLayout = true;
			RedrawGraphs();
		}

		/// <summary>
		/// The position of the highlighted graph among the graphs; -1 for none.
		/// </summary>
		public int GetSelectedGraphIndex()
		{
			TimeGraphContainerView[] graphs = Subviews.OfType<TimeGraphContainerView>().ToArray();
			return Array.FindIndex(graphs, graph => graph.GetDataSource().GetIsActive());
		}
	}
}
