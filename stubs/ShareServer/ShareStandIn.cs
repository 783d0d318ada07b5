// Stand-in for the share server, which is outside this program. It listens on loopback at http://127.0.0.1:48081/,
// where a target's report is uploaded (Annotations.ReportUploader, aka.Messages2.mk, to /api/upload) as a multipart
// form: sessionId, identifier, hash, licenseKey, Mode, AppVersion, fileName and the files (data.pp2, image.png). It
// keeps each report in a folder of its own under its shares folder (fields.json and the files) and in Shares, and
// answers with the report's path, /share/<id>: there it serves a page with the report's name and picture, and its
// files under /share/<id>/<file>. Run it alone (dotnet run [folder]) or start it from a test.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using StandInHost;

namespace ShareServer
{
    public sealed class ShareStandIn : LoopbackHost
    {
        public const string Prefix = "http://127.0.0.1:48081/";

        readonly string folder;

        public ShareStandIn(string folder)
        {
            this.folder = folder;
            Start(Prefix, app =>
            {
                app.MapPost("/api/upload", ReceiveAsync);
                app.MapGet("/share/{id}", (string id) => Results.Content("<html><body><h1>" + WebUtility.HtmlEncode(ReadName(id)) + "</h1><img src=\"/share/"
                    + WebUtility.UrlEncode(id) + "/image.png\"></body></html>", "text/html"));
                app.MapGet("/share/{id}/{file}", (string id, string file) => Results.File(Path.Combine(folder, Path.GetFileName(id), Path.GetFileName(file))));
            });
        }

        /// <summary>The reports received: each one's fields and file names, by id.</summary>
        public ConcurrentDictionary<string, Dictionary<string, string>> Shares { get; } = new ConcurrentDictionary<string, Dictionary<string, string>>();

        async Task<IResult> ReceiveAsync(HttpRequest request)
        {
            IFormCollection form = await request.ReadFormAsync();
            string id = Guid.NewGuid().ToString("N");
            string shareFolder = Path.Combine(folder, id);
            Directory.CreateDirectory(shareFolder);
            Dictionary<string, string> fields = form.ToDictionary(field => field.Key, field => field.Value.ToString());
            File.WriteAllText(Path.Combine(shareFolder, "fields.json"), JsonSerializer.Serialize(fields));
            foreach (IFormFile file in form.Files)
            {
                using (FileStream target = File.Create(Path.Combine(shareFolder, Path.GetFileName(file.FileName))))
                    await file.CopyToAsync(target);
            }
            Shares[id] = fields;
            return Results.Json(new { path = "/share/" + id });
        }

        string ReadName(string id)
        {
            string fields = Path.Combine(folder, Path.GetFileName(id), "fields.json");
            return File.Exists(fields) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(fields)).GetValueOrDefault("fileName") : id;
        }

        static void Main(string[] args)
        {
            string folder = Path.GetFullPath(args.Length > 0 ? args[0] : "shares");
            Run(new ShareStandIn(folder), $"Share server stand-in at {Prefix}api/upload, keeping reports in {folder}");
        }
    }
}
