/*
 * Plain data holder for one column's display state: its index, width, column definition name and
 * hidden flag.
 */
using System.Reflection;

namespace Seldevel.ViewModel {
    [ObfuscationAttribute(ApplyToMembers = true)]
    public class ColumnDisplayState {
        public int Index { get; set; }

        public double Width { get; set; }

        public string ColDefName { get; set; }

        public bool Hidden { get; set; }
    }
}
