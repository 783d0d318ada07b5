/*
 * Binds CoreFoundation's CFRetain and CFRelease by raw handle to raise or lower a CF object's
 * reference count; each retain needs a matching release.
 */
using System;
using System.Runtime.InteropServices;

namespace Native
{
    public static class CoreFoundationNative
    {
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFRelease")]
        internal static extern void CFRelease(nint handle);

        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFRetain")]
        internal static extern nint CFRetain(nint handle);
    }
}
