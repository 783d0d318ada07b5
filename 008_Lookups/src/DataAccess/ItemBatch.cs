/*
 * Mutable data holder grouping CachedDatabase items with a label and total.
 */
using System.Collections.Generic;

namespace DataAccess
{
    public class ItemBatch
    {
        /// <summary>
        /// Nothing here ties this value to Items.Count; callers set it separately.
        /// </summary>
        public long Total;

        public List<CachedDatabase> Items = new List<CachedDatabase>();

        public string Label = string.Empty;
    }
}
