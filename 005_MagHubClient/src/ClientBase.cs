using System;
using System.Net.Http;
using System.Net.WebSockets;
using System.Threading;
using MagHubShared;

namespace MagHubClient
{
	/// <summary>
	/// What the hub clients share: the config URL they were set up with and the hub server they use now;
	/// a server that fails gives way to the next one the config URL lists.
	/// </summary>
	public abstract class ClientBase
	{
		private int _hubEndPointIndex;

		public MagHubConfigUrl MagHubConfigUrl { get; private set; }
		protected HttpClient HttpClient { get; private set; }
		public Func<ClientWebSocket> WebSocketFactory { get; set; } = () => new ClientWebSocket();

		public Uri HubEndPoint => MagHubConfigUrl.MagHubServers[Volatile.Read(ref _hubEndPointIndex) % MagHubConfigUrl.MagHubServers.Count];

		protected ClientBase(MagHubConfigUrl magHubConfigUrl, HttpClient httpClient)
		{
			MagHubConfigUrl = magHubConfigUrl;
			HttpClient = httpClient ?? new HttpClient();
		}

		public void FailHubCurrentEndpoint()
		{
			Interlocked.Increment(ref _hubEndPointIndex);
		}
	}
}
