// Stand-in for the macOS Foundation framework: the enumerations the program uses (values as in Foundation).
using System;

namespace Foundation
{
    public enum NSStringEncoding
    {
        ASCIIStringEncoding = 1,
        UTF8 = 4,
        Unicode = 10
    }

    public enum NSSearchPathDirectory
    {
        ApplicationDirectory = 1,
        LibraryDirectory = 5,
        CachesDirectory = 13,
        ApplicationSupportDirectory = 14
    }

    [Flags]
    public enum NSSearchPathDomain
    {
        None = 0,
        User = 1,
        Local = 2,
        Network = 4,
        System = 8,
        All = 0x0ffff
    }

    [Flags]
    public enum NSKeyValueObservingOptions
    {
        New = 1,
        Old = 2,
        Initial = 4,
        Prior = 8
    }

    [Flags]
    public enum NSActivityOptions : ulong
    {
        UserInitiated = 0x00FFFFFF,
        LatencyCritical = 0xFF00000000
    }

    public enum NSFileManagerItemReplacementOptions
    {
        None = 0
    }
}
