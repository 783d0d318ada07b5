/*
 * Descending and Ascending sit at -1 and 1 around Unsorted at 0; Custom, at 2, falls outside that
 * sign pattern.
 */
namespace FileWatch
{
    public enum SortDirection
    {
        Descending = -1,
        Unsorted = 0,
        Ascending = 1,
        Custom = 2
    }
}
