// Stand-in for the macOS Foundation framework: tasks and pipes over System.Diagnostics.Process.
using System;
using System.Diagnostics;
using System.IO;

namespace Foundation
{
    public class NSTask : NSObject
    {
        Process process;

        public string LaunchPath { get; set; }

        public string[] Arguments { get; set; }

        public NSObject StandardOutput { get; set; }

        public int TerminationStatus => process.ExitCode;

        public static NSTask LaunchFromPath(string path, string[] arguments)
        {
            var task = new NSTask { LaunchPath = path, Arguments = arguments };
            task.Launch();
            return task;
        }

        public void Launch()
        {
            var start = new ProcessStartInfo(LaunchPath) { UseShellExecute = false, RedirectStandardOutput = StandardOutput is NSPipe };
            foreach (var argument in Arguments ?? new string[0])
                start.ArgumentList.Add(argument);
            process = Process.Start(start);
            if (StandardOutput is NSPipe pipe)
                pipe.Source = process.StandardOutput.BaseStream;
        }

        public void WaitUntilExit() => process.WaitForExit();
    }

    public class NSPipe : NSObject
    {
        internal Stream Source;

        public NSFileHandle ReadHandle => new NSFileHandle(this);
    }

    public class NSFileHandle : NSObject
    {
        readonly NSPipe pipe;

        internal NSFileHandle(NSPipe pipe)
        {
            this.pipe = pipe;
        }

        public NSData ReadDataToEndOfFile() => NSData.FromStream(pipe.Source ?? Stream.Null);
    }
}
