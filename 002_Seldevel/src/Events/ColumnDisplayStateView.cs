/*
 * Read-only wrapper over a column display state list; later changes to that list show through.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Seldevel.ViewModel;

namespace Events
{
	public class ColumnDisplayStateView : ReadOnlyCollection<ColumnDisplayState>
	{
		public ColumnDisplayStateView(IList<ColumnDisplayState> list)
			: base(list)
		{ }
	}
}
