/*
 * Sixteen setting types numbered 0 to 15, None at 0 being the unset default; Byte, at 15, comes
 * after List, so the numbers don't run in order of value size.
 */
using System.Reflection;

namespace MetaUI
{
    [Obfuscation(ApplyToMembers = true)]
    public enum MetaSettingType
    {
        None = 0,
        String = 1,
        Bool = 2,
        Int16 = 3,
        Int32 = 4,
        Int64 = 5,
        UInt16 = 6,
        UInt32 = 7,
        UInt64 = 8,
        Float = 9,
        Double = 10,
        Decimal = 11,
        DateTime = 12,
        Timespan = 13,
        List = 14,
        Byte = 15
    }
}
