/*
 * Simulates network probe replies by asking an HTTP endpoint about each packet, then releasing
 * each packet once its simulated latency or timeout has passed. SendPackets fetches a JSON reply
 * for each packet and records either a timeout or a reply address and latency. It then files the
 * packet in a list keyed by due timestamp. RunDispatchLoop, started on a long-running task by
 * Start, raises PacketCompleted for due entries and waits until the earliest remaining one or a
 * wake signal. The unit-test generator only forwards packets to a sink and lets tests raise
 * completions themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using aka;
using Caching;
using DeviceDiscovery;
using Seldevel.PacketGenerator;
using Seldevel.Settings;

namespace DeviceDiscovery
{
	public static class PacketGenInfoExtensions
	{
		/// <summary>
		/// Returns null when no entry has the id, otherwise the mapped name of that entry's generic
		/// packet type.
		/// </summary>
		public static string GetGenericTypeNameById(
			this List<PacketGenInfo> submodules, string packetID)
		{
			var module = submodules.FirstOrDefault(k => k.ID == packetID);
			if (module == null)
				return null;
			else
				return FileWatch.c.a(module.GenericPacketType);
		}
		/// <summary>
		/// Falls back to the first entry when no name matches; First throws on an empty list.
		/// </summary>
		public static string GetIdByGenericTypeName(this List<PacketGenInfo> packetTypes, string grouped)
		{
			var info = packetTypes.FirstOrDefault(
				k => FileWatch.c.a(k.GenericPacketType) == grouped)
				?? packetTypes.First();
			return info.ID;
		}
	}
	public class SimulatedReply
	{
		public System.Net.IPAddress ReplyAddress;
		public int MinHop;
		public int MaxHop;
		public int Retries;
		public bool IsResolved;
		public int[] Hops;
		public float Latency;

		public void ApplyTo(PacketInformation packet)
		{
			// A latency of -1 marks a timeout, so no latency or reply address is set in that case.
			if (this.Latency == -1)
			{
				packet.SetDidTimeout();
				return;
			}

			packet.SetLatency(this.Latency);
			packet.SetReplyAddress(this.ReplyAddress);
		}
	}
}

namespace IcmpSockets
{
	using t = System.TimeSpan;

	public class SimulatorPacketGenerator
		: IPacketGenerator
	{
		public const string GeneratorName = "SimulatorPacketGen";
		/// <summary>
		/// Latency value the endpoint reports for a timed-out probe, compared exactly with the
		/// parsed float.
		/// </summary>
		private const float TimeoutLatency = -32768f;
		private decimal scaleFactor;
		public decimal ScaleFactor
		{
			get { return this.scaleFactor; }
			set { this.scaleFactor = value; }
		}
		private Action readyCallback;
		public Action ReadyCallback
		{
			get { return this.readyCallback; }
			set { this.readyCallback = value; }
		}
		public bool IsExternal { get { return false; } }
		public event EventHandler<PacketInformation> PacketCompleted;

		public event ExceptionMessageHandler ErrorOccurred;
		/// <summary>
		/// Packets keyed by the timestamp at which they become due, shared by SendPackets and the
		/// dispatch loop under a lock on this list; keys must be unique.
		/// </summary>
		private SortedList<long, PacketInformation> pending
			= new SortedList<long, PacketInformation>();
		/// <summary>
		/// Set after a batch is queued so the loop recomputes its wait instead of sleeping out the
		/// old one.
		/// </summary>
		private AutoResetEvent wakeSignal = new AutoResetEvent(false);
		private System.Net.Http.HttpClient httpClient;
		private System.Threading.CancellationTokenSource
			cancellationSource = new System.Threading.CancellationTokenSource();
		private System.Threading.CancellationToken cancellationToken;
		private bool started;
		public SimulatorPacketGenerator() { }
		public void Start()
		{
			System.Net.ServicePointManager.DefaultConnectionLimit = 100;
			this.httpClient = new System.Net.Http.HttpClient();

			this.started = true;
			// A cancelled source is replaced so a restart's new loop does not exit at once.
			if (this.cancellationSource.IsCancellationRequested)
				this.cancellationSource = new System.Threading.CancellationTokenSource();
			this.cancellationToken = this.cancellationSource.Token;
			var cc = new Action(this.RunDispatchLoop);
			var cv = System.Threading.Tasks.Task.Factory.StartNew(
				cc,
				TaskCreationOptions.LongRunning);
		}
		public void EnsureStarted()
		{
			if (!this.started)
				this.Start();
		}
		/// <summary>
		/// After cancelling, the loop exits only once its current wait ends, which can take up to
		/// two seconds when nothing is pending.
		/// </summary>
		public void Stop()
		{
			if (!this.started)
				return;
			this.httpClient.Dispose();
			this.started = false;
			cancellationSource.Cancel();
		}
		public static string ReadEndpointSetting()
		{
			return RuntimeInfo.Settings().Value<string>(Messages2.IZ());
		}
		private void RunDispatchLoop()
		{
			var token = this.cancellationToken;
			while (!token.IsCancellationRequested)
			{
				var now = Clock2.GetTimestamp();
				t wait;
				lock (this.pending)
				{
					// Walks backwards so RemoveAt does not shift indexes still to be visited;
					// handlers run while the lock is held.
					for (int i = this.pending.Keys.Count - 1; i >= 0; i--)
					{
						var m = this.pending.Keys[i];
						if (m <= now)
						{
							var x = this.pending.Values[i];
							if(this.PacketCompleted!=null)this.PacketCompleted(this, x);
							this.pending.RemoveAt(i);
						}
					}
					// Keys are sorted ascending, so Keys[0] is the next due time, always later
					// than now after the sweep; e.g. a key 50,000 ahead gives a 5 ms wait.
					if (this.pending.Count > 0)
					{
						var a = this.pending.Keys[0];
						var b = a - now;
						wait = t.FromTicks(b);
					}
					else wait = t.FromSeconds(2);
				}
				this.wakeSignal.WaitOne(wait);
			}
		}
		/// <summary>
		/// Being async void, failures never reach the caller and are reported through ErrorOccurred
		/// instead; packets are handled one at a time, each awaiting its request.
		/// </summary>
		public async void SendPackets(
			params PacketInformation[] packetRequests)
		{
			try
			{
				foreach (var packet in packetRequests)
				{
					try
					{
						var np = SimulatorPacketGenerator.ReadEndpointSetting();
						var ub = new UriBuilder(np ?? Messages2.F());

						string query = string.Format(
							Messages2.mv(),
							packet.TargetAddress, packet.Hop);
						// The Query getter includes the leading '?', so it is stripped before
						// appending the separator and new query; a length of 1 means only '?' is
						// there.
						if (ub.Query != null &&
							ub.Query.Length > 1)
							ub.Query = ub.Query.Substring(1)
									+ Messages2.FK() + query;
						else
							ub.Query = query;

						var sd = await this.httpClient.GetStringAsync(ub.Uri);
						var c = sd;
						var reply = JsonConvert
							.DeserializeObject<JsonReply>(c);

						var latency = reply.latency;
						if (latency == TimeoutLatency)
						{
							packet.SetDidTimeout();
						}
						else
						{
							var ip = IPAddress.Parse(reply.ip);
							packet.SetReplyAddress(ip);
							packet.SetLatency(latency);
						}
					}
					catch (WebException)
					{
						packet.SetDidTimeout();
					}
					catch (OperationCanceledException)
					{
					}
					catch (Exception e)
					{
						this.ErrorOccurred?.Invoke(e, packet.CollectorID);
					}
					// Cancellation, a reported error or an empty reply leave no reply address, so
					// these all count as timeouts.
					if (packet.ReplyAddress == null)
						packet.SetDidTimeout();

					// Timed-out packets become due after their own Timeout, others after their
					// latency in milliseconds, e.g. 12.5 ms adds 125,000 ticks to now.
					var delay = packet.IsTimeout
						? packet.Timeout
						: TimeSpan.FromMilliseconds(packet.Latency);
					var bg = Clock2.GetTimestamp();
					var dp = bg + delay.Ticks;
					lock (this.pending)
					{
						// Two packets due at the same tick are both kept, the later one shifted by
						// one tick.
						while (this.pending.ContainsKey(dp))
							dp++;
						this.pending.Add(dp, packet);
					}
				}
				this.wakeSignal.Set();
			}
			catch (Exception e)
			{
				var c = packetRequests.FirstOrDefault();
				this.ErrorOccurred?.Invoke(e, c?.CollectorID);
			}
		}
		[System.Reflection.ObfuscationAttribute(ApplyToMembers = true)]
		private class JsonReply
		{
			/// <summary>
			/// Latency stays NaN when the JSON lacks the field, and NaN never equals the timeout
			/// value.
			/// </summary>
			public string ip; public float latency = float.NaN;
		}
	}

	public class SimulatorSettings
		: SettingsBase, IPacketGeneratorSettings
	{ }

	public class UnitTestPacketGenerator
		: IPacketGenerator
	{
		public const string GeneratorName = "UnitTester";
		private decimal scaleFactor;
		public decimal
			ScaleFactor
		{
			get { return this.scaleFactor; }
			set { this.scaleFactor = value; }
		}
		private Action readyCallback;
		public Action
			ReadyCallback
		{
			get { return this.readyCallback; }
			set { this.readyCallback = value; }
		}
		public App.Metrics.PacketHandler
			PacketSink;
		public bool IsExternal { get { return false; } }
		public event EventHandler<PacketInformation>
			PacketCompleted;

		public event ExceptionMessageHandler
			ErrorOccurred;

		/// <summary>
		/// Set once per sent packet; WaitForSend blocks until a send has happened.
		/// </summary>
		public System.Threading.AutoResetEvent SentSignal = new AutoResetEvent(false);
		public TaskCompletionSource<PacketInformation> ReplyCompletion = new TaskCompletionSource<PacketInformation>();

		public void
			SendPackets(params PacketInformation[] packets)
		{
			foreach (var p in packets)
			{
				this.SentSignal.Set();
				if (this.PacketSink != null)
					this.PacketSink(p);
			}
		}

		public void RaisePacket(PacketInformation f)
		{
			// Waits 1 ms before raising; there must be a PacketCompleted handler.
			System.Threading.Thread.Sleep(1);
			PacketCompleted(this, f);
		}

		public void WaitForSend()
		{
			SentSignal.WaitOne();
		}

		public void
			Start()
		{

		}

		public void EnsureStarted()
		{ }
		public void Stop()
		{

		}
	}

	public class UnitTestSettings
		: SettingsBase, IPacketGeneratorSettings
	{ }
}

namespace Seldevel.PacketGenerator
{
	[System.Reflection.ObfuscationAttribute(ApplyToMembers = true)]
	[Remoting.ConstructClass((Remoting.ConstructType)3)]
	public class PacketGenInfo
		: IPacketGenInfo
	{
		public string ID { get; set; }

		public string Name { get; set; }

		private GenericPacketType genericPacketType
			= GenericPacketType.Unsupported;
		public GenericPacketType GenericPacketType
		{
			get { return genericPacketType; }
			set { genericPacketType = value; }
		}

		public Licensing.LicenseStatusMode RequiredLicenseMode { get; set; }
		public global::DeviceDiscovery.PacketGeneratorFactory
			SettingMetaFactory
		{ get; set; }

		public Func<PacketGenInfo, IPacketGenerator> CreateGenerator { get; set; }

		public Func<PacketGenInfo, IPacketGeneratorSettings> CreateSettings { get; set; }

		public JObject OtherParameters;

		/// <summary>
		/// Builds fresh settings with CreateSettings and passes them, with this info, to
		/// SettingMetaFactory; both delegates must be set.
		/// </summary>
		public global::Seldevel.Settings.IMetaStuff GetSettingMeta()
		{
			return this.SettingMetaFactory.Invoke(
				this, this.CreateSettings.Invoke(this));
		}
	}
}
