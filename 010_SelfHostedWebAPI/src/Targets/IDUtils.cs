using Strings;

namespace Targets
{
    /// <summary>
    /// The parts of the ids the web interface gives its grids and rows: a summary's id starts with its prefix, a row's
    /// id is its session's id and its host's id joined by the separator.
    /// </summary>
    public static class IDUtils
    {
        public static string SummaryPrefix => StringDecoder.GetString028();

        public static string RowIdSeperator => StringDecoder.GetString043();
    }
}
