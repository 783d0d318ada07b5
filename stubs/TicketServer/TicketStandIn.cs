// Stand-in for the support-ticket server, which is outside this program. It listens on loopback at
// http://127.0.0.1:48085/, where the program posts its tickets (c.cu.TicketUrl, http://127.0.0.1:48085/ticket) as a
// multipart form: build, machineId, name, email, subject, body, tags (one field each) and the attached files. It keeps
// each ticket in a folder of its own under its tickets folder (ticket.json with the fields, and the files) and in
// Tickets, and answers with the ticket's number. Run it alone (dotnet run [folder]) or start it from a test.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using StandInHost;

namespace TicketServer
{
    public sealed class TicketStandIn : LoopbackHost
    {
        public const string Prefix = "http://127.0.0.1:48085/";

        /// <summary>A ticket received: its fields (a field given more than once, as the tags, has each value) and files by name.</summary>
        public class Ticket
        {
            public Dictionary<string, string[]> Fields;
            public Dictionary<string, byte[]> Files;
        }

        readonly string folder;
        int count;

        public TicketStandIn(string folder)
        {
            this.folder = folder;
            Start(Prefix, app => app.MapPost("/ticket", ReceiveAsync));
        }

        /// <summary>The tickets received, in order.</summary>
        public ConcurrentQueue<Ticket> Tickets { get; } = new ConcurrentQueue<Ticket>();

        async Task<IResult> ReceiveAsync(HttpRequest request)
        {
            IFormCollection form = await request.ReadFormAsync();
            var ticket = new Ticket
            {
                Fields = form.ToDictionary(field => field.Key, field => field.Value.ToArray()),
                Files = new Dictionary<string, byte[]>()
            };
            foreach (IFormFile file in form.Files)
            {
                using (var buffer = new MemoryStream())
                {
                    await file.CopyToAsync(buffer);
                    ticket.Files[file.FileName] = buffer.ToArray();
                }
            }

            int number = Interlocked.Increment(ref count);
            string ticketFolder = Path.Combine(folder, number.ToString());
            Directory.CreateDirectory(ticketFolder);
            File.WriteAllText(Path.Combine(ticketFolder, "ticket.json"), JsonSerializer.Serialize(ticket.Fields, new JsonSerializerOptions { WriteIndented = true }));
            foreach (KeyValuePair<string, byte[]> file in ticket.Files)
                File.WriteAllBytes(Path.Combine(ticketFolder, Path.GetFileName(file.Key)), file.Value);
            Tickets.Enqueue(ticket);
            return Results.Json(new { ticket = number });
        }

        static void Main(string[] args)
        {
            string folder = Path.GetFullPath(args.Length > 0 ? args[0] : "tickets");
            Run(new TicketStandIn(folder), $"Support-ticket server stand-in at {Prefix}ticket, keeping tickets in {folder}");
        }
    }
}
