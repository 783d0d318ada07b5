using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using DeviceDiscovery;

namespace IcmpSockets
{
	// How the licence service talks to the licence server (aka.Messages2.LicenseServerUrl): form posts and plain texts over HTTP.
	// An answer other than success is an exception, which the service takes as the server's refusal.
	public class DefaultRequestTransport : IRemoteClient
	{
		readonly HttpClient client = FileWatch.HttpClientFactory.CreateHttpClient (aka.Messages2.ik ());

		public async Task<string> PostFormAsync (Dictionary<string, string> formValues)
		{
			using (HttpResponseMessage response = await client.PostAsync (aka.Messages2.LicenseServerUrl (), new FormUrlEncodedContent (formValues)).ConfigureAwait (false)) {
				response.EnsureSuccessStatusCode ();
				return await response.Content.ReadAsStringAsync ().ConfigureAwait (false);
			}
		}

		// HttpClient keeps no cache, so every fetch asks the server.
		public Task<string> FetchTextAsync (string address, bool useCache)
		{
			return client.GetStringAsync (address);
		}

		public async Task SubmitAsync (string content)
		{
			using (HttpResponseMessage response = await client.PostAsync (aka.Messages2.LicenseServerUrl (), new StringContent (content)).ConfigureAwait (false)) {
				response.EnsureSuccessStatusCode ();
			}
		}
	}
}
