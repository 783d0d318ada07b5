/*
 * Sends single network probes through one shared PacketEngine and turns each engine completion
 * into an awaitable result. ProbeAsync puts a packet and a TaskCompletionSource into a shared
 * dictionary before sending. The engine's PacketCompleted event removes the matching entry and
 * completes its task, and ProbeAsync then reads the latency from the packet. Dispose detaches from
 * the engine, stops it and cancels every probe still waiting.
 */
namespace AlertLog.Views
{
	using System;
	using System.Collections.Concurrent;
	using System.Net;
	using System.Threading;
	using System.Threading.Tasks;
	using b;
	using e;
	using Foundation;
	using Seldevel.PacketGenerator;
	using DeviceDiscovery;
	using IcmpSockets;


	public class PacketPinger : IPingClient, IDisposable
	{
		private PacketEngine packetSender;
		/// <summary>
		/// Packets in flight, keyed by PacketInformation under the dictionary's default equality
		/// for that type; an entry lives from just before sending until OnPacketReceived removes
		/// it.
		/// </summary>
		private ConcurrentDictionary<PacketInformation, TaskCompletionSource<object>> pendingPackets;


		public PacketPinger()
		{
			pendingPackets = new ();
		
			packetSender = new PacketEngine();
			// The engine calls this before sending, and it sets the calling thread's priority to
			// 1, the top of NSThread's 0.0 to 1.0 scale.
			packetSender.OnBeforeSend = () => NSThread.Priority = 1;
			packetSender.Start();
			
			packetSender.PacketCompleted += OnPacketReceived;
		}
		
		/// <exception cref="OperationCanceledException">Operation was cancelled.</exception>
		public async Task<PingResult> ProbeAsync(IPAddress targetAddress, IPAddress sourceAddress, byte ttl, byte serviceType, int timeoutMs, byte[] payload, CancellationToken cancellationToken)
		{
			var current = new TaskCompletionSource<object>();
			var pi = new PacketInformation(
				(string)null,
				DateTime.UtcNow,
				targetAddress,
				(string)null,
				ttl,
				payload.Length,
				TimeSpan.FromMilliseconds(timeoutMs),
				TimeSpan.Zero,
				0,
				payload,
				false,
				(string)null
			);
			
			// The entry is registered before sending so that a completion raised while SendPackets
			// is still running can already find it.
			pendingPackets.TryAdd(pi, current);
			
			packetSender.SendPackets(new[] { pi });
			
			await current.Task;
			
			// A negative latency is treated as no reply. Latency is multiplied by 10,000 ticks per
			// millisecond, so 12.5 becomes 125,000 ticks, a 12.5 ms round trip.
			if (pi.Latency >= 0)
				return new PingResult(pi.TargetAddress, pi.ReplyAddress, TimeSpan.FromTicks((long)(pi.Latency * 10000)), string.Empty);
				
			return new PingResult(pi.TargetAddress, string.Empty);
		}
		
		private void OnPacketReceived(object sender, PacketInformation packet)
		{
			TaskCompletionSource<object> e;
			// TryRemove both finds and claims the entry, so a packet reported twice completes its
			// task only once, and completions for packets not registered here are ignored.
			if (pendingPackets.TryRemove(packet, out e))
			{
				e.TrySetResult(null);
			}
		}

		public void Dispose()
		{
			// Detaching before stopping keeps late completions from racing with the cancellation
			// below; a cancelled task makes the awaiting ProbeAsync call throw
			// OperationCanceledException.
			packetSender.PacketCompleted -= OnPacketReceived;
			packetSender.Stop();
			
			// Cancel all pending pings.
			foreach (var pi in pendingPackets)
				pi.Value.TrySetCanceled();
		}
	}
}
