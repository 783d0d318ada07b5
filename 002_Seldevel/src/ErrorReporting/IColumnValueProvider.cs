/*
 * Turns a string value for a given ColumnDef into a float.
 */
using Seldevel.Model;

namespace ErrorReporting
{
    public interface IColumnValueProvider
    {
        float GetValue(ColumnDef column, string value);
    }
}
