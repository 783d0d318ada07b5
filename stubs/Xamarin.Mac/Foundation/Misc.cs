// Stand-in for the macOS Foundation framework: errors, and Apple events and scripts (no scripting host here: scripts report an error).
using System;
using ObjCRuntime;

namespace Foundation
{
    public class NSError : NSObject
    {
        public NSError(string description)
        {
            Description = description;
        }

        public string Description { get; }

        public override string ToString() => Description;
    }

    public class NSAppleScript : NSObject
    {
        public NSAppleScript(string source)
        {
        }

        public NSAppleEventDescriptor ExecuteAndReturnError(out NSDictionary errorInfo)
        {
            var error = new NSMutableDictionary();
            error.Add(new NSString("NSAppleScriptErrorMessage"), new NSString("AppleScript is not available on this host."));
            errorInfo = error;
            return null;
        }
    }

    public class NSAppleEventDescriptor : NSObject
    {
        public string StringValue { get; set; }

        public NSAppleEventDescriptor ParamDescriptorForKeyword(uint keyword) => null;
    }

    public class NSAppleEventManager : NSObject
    {
        public static NSAppleEventManager SharedAppleEventManager { get; } = new NSAppleEventManager();

        public void SetEventHandler(NSObject handler, Selector handleEventSelector, AEEventClass eventClass, AEEventID eventID)
        {
        }
    }

    public enum AEEventClass : uint
    {
        Internet = 0x4755524c
    }

    public enum AEEventID : uint
    {
        GetUrl = 0x4755524c
    }
}
