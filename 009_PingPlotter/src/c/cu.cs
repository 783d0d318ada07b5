using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace c
{
    /// <summary>
    /// Sends a support ticket to the support-ticket server: the sender, the problem, the program's build, the machine,
    /// tags (the system state) and attachments, as one multipart form.
    /// </summary>
    public static class cu
    {
        /// <summary>Where tickets are posted (the support-ticket server; its stand-in is stubs/TicketServer).</summary>
        public const string TicketUrl = "http://127.0.0.1:48085/ticket";

        /// <summary>A file attached to a ticket: its bytes, its name and its file name.</summary>
        public class A
        {
            public byte[] Data { get; }

            public string Name { get; }

            public string FileName { get; }

            public A(byte[] data, string name, string fileName)
            {
                Data = data;
                Name = name;
                FileName = fileName;
            }
        }

        public static async Task SendAsync(BuildInfo build, string machineId, string name, string email, string subject, string body,
            string[] tags, A[] attachments, CancellationToken ct)
        {
            using (HttpClient client = FileWatch.HttpClientFactory.CreateHttpClient(nameof(cu)))
            using (var form = new MultipartFormDataContent())
            {
                form.Add(new StringContent(build?.ToString() ?? string.Empty), "build");
                form.Add(new StringContent(machineId ?? string.Empty), "machineId");
                form.Add(new StringContent(name ?? string.Empty), "name");
                form.Add(new StringContent(email ?? string.Empty), "email");
                form.Add(new StringContent(subject ?? string.Empty), "subject");
                form.Add(new StringContent(body ?? string.Empty), "body");
                foreach (string tag in tags)
                    form.Add(new StringContent(tag), "tags");
                foreach (A attachment in attachments)
                {
                    var file = new ByteArrayContent(attachment.Data);
                    file.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                    form.Add(file, attachment.Name, attachment.FileName);
                }
                HttpResponseMessage response = await client.PostAsync(TicketUrl, form, ct);
                response.EnsureSuccessStatusCode();
            }
        }
    }
}
