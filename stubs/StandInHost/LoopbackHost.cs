// Part of the stand-ins for the outside web servers (share, support-ticket and update servers): the web host each one
// serves on its loopback address, and the console run of a stand-in on its own.
using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace StandInHost
{
    public abstract class LoopbackHost : IDisposable
    {
        WebApplication app;

        /// <summary>Serves at prefix what map maps, from now on.</summary>
        protected void Start(string prefix, Action<WebApplication> map)
        {
            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
            builder.WebHost.UseUrls(prefix);
            builder.Logging.ClearProviders();
            app = builder.Build();
            map(app);
            app.StartAsync().GetAwaiter().GetResult();
        }

        public void Dispose()
        {
            app.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)app).Dispose();
        }

        /// <summary>Serves until the process is stopped (Ctrl+C, SIGTERM), having said what it serves.</summary>
        public static void Run(LoopbackHost standIn, string description)
        {
            using (standIn)
            {
                Console.WriteLine(description);
                standIn.app.WaitForShutdown();
            }
        }
    }
}
