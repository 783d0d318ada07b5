// Stand-in for the macOS ObjCRuntime framework: selectors and native handles, with no Objective-C runtime behind them.
using System;

namespace ObjCRuntime
{
    public interface INativeObject
    {
        IntPtr Handle { get; }
    }

    public class Selector
    {
        public Selector(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public static Selector FromHandle(IntPtr handle) => null;
    }

    public class Class
    {
        public Class(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public static class Runtime
    {
        public static event MarshalManagedExceptionHandler MarshalManagedException;

        public static event MarshalObjectiveCExceptionHandler MarshalObjectiveCException;

        public static Foundation.NSObject GetNSObject(IntPtr ptr) => null;
    }

    public delegate void MarshalManagedExceptionHandler(object sender, MarshalManagedExceptionEventArgs args);

    public delegate void MarshalObjectiveCExceptionHandler(object sender, MarshalObjectiveCExceptionEventArgs args);

    public class MarshalManagedExceptionEventArgs
    {
        public Exception Exception { get; set; }

        public MarshalManagedExceptionMode ExceptionMode { get; set; }
    }

    public class MarshalObjectiveCExceptionEventArgs
    {
        public Foundation.NSObject Exception { get; set; }

        public MarshalObjectiveCExceptionMode ExceptionMode { get; set; }
    }

    public enum MarshalManagedExceptionMode
    {
        Default = 0,
        UnwindNativeCode = 1,
        ThrowObjectiveCException = 2,
        Abort = 3,
        Disable = 4
    }

    public enum MarshalObjectiveCExceptionMode
    {
        Default = 0,
        UnwindManagedCode = 1,
        ThrowManagedException = 2,
        Abort = 3,
        Disable = 4
    }
}
