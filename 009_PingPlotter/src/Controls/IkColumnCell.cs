using System;
using Seldevel.Model;

namespace Controls
{
	/// <summary>
	/// The address cell of a grid row: it tells its row when the address it shows changes, so the row can be laid out again.
	/// </summary>
	public class IkColumnCell : GridTextCell
	{
		private Action<GridRowView> rowChanged;
		private string shownText;

		public IkColumnCell(GridType gridType, GridRowView row, ColumnDef def) : base(row, def)
		{
		}

		public void AddRowChangedHandler(Action<GridRowView> handler)
		{
			rowChanged += handler;
		}

		public override void UpdateRow(Events.RouteHostEntry subject)
		{
			base.UpdateRow(subject);
			string text = subject == null ? null : GetColumn().GetDisplayText(subject);
			if (shownText != text)
			{
				shownText = text;
				rowChanged?.Invoke(rowView);
			}
		}
	}
}
