using System;
using System.Collections.Generic;

using MetaUI;
using Seldevel.Model;

namespace Events
{
   /// <summary>
   /// Pairs a summary row with the type of change it underwent.
   /// </summary>
   public class SummaryChange
   {
      /// <summary>
      /// Summary row
      /// </summary>
      public SummaryRow GetItem() { return _item; }
      public void SetItem(SummaryRow value) { _item = value; }
      private SummaryRow _item;

      /// <summary>
      /// Type of summary event 
      /// </summary>
      public SummaryChangeType GetChangeType() { return _changeType; }
      public void SetChangeType(SummaryChangeType value) { _changeType = value; }
      private SummaryChangeType _changeType;
   }

   /// <summary>
   /// A multi column order comparer that orders summary rows by the route host entries they hold
   /// </summary>
   public class SummaryComparer : IComparer<SummaryRow>
   {
      /// <summary>
      /// holds the ordiering subroutines
      /// </summary>
      private readonly IEnumerable<IComparer<RouteHostEntry>> _comparers;

      /// <summary>
      /// holds the order, true = ascending, false = descending
      /// </summary>
      private readonly bool _isAsc;

      /// <summary>
      /// Initializes a new instance of the <see cref="SummaryComparer" /> class.
      /// </summary>
      /// <param name="comparers">The comparers.</param>
      /// <param name="isAsc">if set to <c>true</c> [is asc].</param>
      public SummaryComparer(IEnumerable<IComparer<RouteHostEntry>> comparers, bool isAsc)
      {
         _comparers = comparers;
         _isAsc = isAsc;
      }

      /// <summary>
      /// Compares two instances. Utilizes a list of column comparers applied in order;
      /// the first comparer that finds a difference decides the result.
      /// </summary>
      /// <param name="thisSummary">The this summary.</param>
      /// <param name="otherSummary">The other summary.</param>
      /// <returns>-1,0,1</returns>
      public int Compare(SummaryRow thisSummary, SummaryRow otherSummary)
      {
         int result = 0;
         // Comparers run in list order and the first nonzero result wins, so earlier comparers are
         // the primary sort keys. With an empty list every pair compares as 0.
         foreach (IComparer<RouteHostEntry> comparer in _comparers)
         {
            // Descending swaps the arguments instead of negating the result, so a comparer
            // returning int.MinValue cannot overflow. A null row reaches each comparer as a null
            // Entry.
            if (_isAsc)
               result = comparer.Compare(thisSummary?.Entry, otherSummary?.Entry);           // Ascending
            else
               result = comparer.Compare(otherSummary?.Entry, thisSummary?.Entry);           // Descending
            if (result != 0) break;
         }

         return result;
      }

   }
}
