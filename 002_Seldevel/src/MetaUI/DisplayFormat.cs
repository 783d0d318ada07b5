/*
 * Two enums with explicit values: DisplayFormat is NotSpecified at 0 when unset, and
 * MemberInclusion is OptIn at 0.
 */
using System.Reflection;

namespace MetaUI
{
    [Obfuscation(ApplyToMembers = true)]
    public enum DisplayFormat
    {
        NotSpecified = 0,
        Milliseconds = 1,
        DisplayTime = 2
    }

    [Obfuscation(ApplyToMembers = true)]
    public enum MemberInclusion
    {
        OptIn = 0,
        OptOut = 1
    }
}
