using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Seldevel.ExceptionManagement;
using Ui;
using Xunit;

namespace PingPlotter.Tests
{
    [Collection("App")]
    public class CrashReportTests
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void FailUnobserved(string message)
        {
            Task task = Task.Run(() => throw new InvalidOperationException(message));
            ((IAsyncResult)task).AsyncWaitHandle.WaitOne();
        }

        [Fact]
        public void UnhandledExceptionBecomesBundleWithSystemReport()
        {
            ExceptionReporter.EnsureInitialized();
            string message = "Unobserved " + Guid.NewGuid();
            string folder = ExceptionReporter.Current.GetCrashDirectory();

            FailUnobserved(message);
            ExceptionBundle bundle = null;
            for (int i = 0; i < 50 && bundle == null; i++)
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
                bundle = (Directory.Exists(folder) ? Directory.GetFiles(folder, "*.json") : new string[0])
                    .Select(file => JsonConvert.DeserializeObject<ExceptionBundle>(File.ReadAllText(file)))
                    .FirstOrDefault(found => found.ShortDisplayMessage == message);
                Thread.Sleep(100);
            }

            Assert.NotNull(bundle);
            Assert.Contains(bundle.SystemState, line => line.StartsWith("CLR Version=" + Environment.Version));
            Assert.NotNull(bundle.SystemRunnningProcesses);
        }
    }
}
