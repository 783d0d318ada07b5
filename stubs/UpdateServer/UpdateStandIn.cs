// Stand-in for the update server, which is outside this program. It listens on loopback at http://127.0.0.1:48084/,
// where the version check posts the program's build as the form field "version" (c.cR.LE, http://127.0.0.1:48084/version).
// It answers from its version file, the JSON of the latest release (its "build", "headline", "description",
// "buttonHeadline", "url", "published" in Unix seconds, "sha"): the file's fields with "updateAvailable" "Yes" when the
// file's build is newer than the build posted, else "No". Other paths serve the files beside the version file (a
// release's archive). Run it alone (dotnet run [version file]) or start it from a test.
using System.IO;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using StandInHost;

namespace UpdateServer
{
    public sealed class UpdateStandIn : LoopbackHost
    {
        public const string Prefix = "http://127.0.0.1:48084/";

        readonly string versionFile;

        public UpdateStandIn(string versionFile)
        {
            this.versionFile = versionFile;
            Start(Prefix, app =>
            {
                app.MapPost("/version", AnswerAsync);
                app.MapGet("/{file}", (string file) => Results.File(Path.Combine(Path.GetDirectoryName(versionFile), Path.GetFileName(file))));
            });
        }

        async Task<IResult> AnswerAsync(HttpRequest request)
        {
            string build = (await request.ReadFormAsync())["version"];
            JsonObject release = JsonNode.Parse(File.ReadAllText(versionFile)).AsObject();
            string latest = release["build"]?.ToString();
            bool newer = long.TryParse(latest, out long latestNumber) && long.TryParse(build, out long buildNumber)
                ? latestNumber > buildNumber
                : latest != null && latest != build;
            release["updateAvailable"] = newer ? "Yes" : "No";
            return Results.Content(release.ToJsonString(), "application/json");
        }

        static void Main(string[] args)
        {
            string versionFile = Path.GetFullPath(args.Length > 0 ? args[0] : "version.json");
            Run(new UpdateStandIn(versionFile), $"Update server stand-in at {Prefix}version, answering from {versionFile}");
        }
    }
}
