// Stand-in for the licence server, which is outside this program. It listens on loopback at the address the licence
// service posts to (aka.Messages2.LicenseServerUrl, http://127.0.0.1:48082/license) and refuses every request with
// 403 Forbidden, so no licence key is ever confirmed. Run it alone (dotnet run) or start it from a test.
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace LicenseServer
{
    public sealed class RefusingLicenseServer : IDisposable
    {
        public const string Prefix = "http://127.0.0.1:48082/";

        readonly HttpListener listener = new HttpListener();
        int refused;

        public RefusingLicenseServer()
        {
            listener.Prefixes.Add(Prefix);
            listener.Start();
            Task.Run(ServeAsync);
        }

        /// <summary>How many requests it has refused.</summary>
        public int Refused => Volatile.Read(ref refused);

        async Task ServeAsync()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception err) when (err is HttpListenerException || err is ObjectDisposedException)
                {
                    return;
                }
                Interlocked.Increment(ref refused);
                context.Response.StatusCode = (int)HttpStatusCode.Forbidden;
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        static void Main()
        {
            using (new RefusingLicenseServer())
            {
                Console.WriteLine("Licence server stand-in refusing every request at " + Prefix);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
