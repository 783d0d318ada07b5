using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using DeviceDiscovery;
using Seldevel.PacketGenerator;

namespace IcmpSockets
{
	public class TracerouteGenerator : IPacketGenerator
	{
		public TracerouteGenerator() { }

		public decimal PacketsSent { get; set; } = 0;

		public Action ThreadPrioritySetter { get; set; }

		public event ExceptionMessageHandler ContextException;
		public event EventHandler<PacketInformation> PacketCompleted;

		public bool IsOverScheduled { get { return false; } }

		protected bool _started = false;

        public void Stop()
        {
            if (!_started) return;
            _started = false;
        }

        public void Start()
        {
            _started = true;
        }

        public void EnsureStarted()
        {
            if (!_started)
            {
                Start();
            }
        }

		private string GenerateCommandArgument(string input, IPAddress targetAddress, TimeSpan timeOut, ushort hopMax, int packetSize) {
			return input.Replace("{timeout}", Math.Round(timeOut.TotalSeconds).ToString())
						.Replace("{hop}", hopMax.ToString())
						.Replace("{target}", targetAddress.ToString())
						.Replace("{bufsize}", packetSize.ToString());
		}

		private void ParseReplyToPacket(PacketInformation pi, string rawOutput) {
			string[] result_splits = rawOutput.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			var splitOne = result_splits[1];
			if (splitOne == "*") {
				pi.SetDidTimeout();
				return;
			}

			var address = IPAddress.Parse(splitOne);
			var speed = float.Parse(result_splits[2]);
			pi.SetLatency(speed);
			pi.SetReplyAddress(address);
		}

		public async void SendPackets(params PacketInformation[] packetRequests) {
			foreach (var req in packetRequests)
			{
				try
				{
					string input = "traceroute -n -q 1 -P ICMP -w {timeout} -M {hop} -m {hop} {target}";
					var cli_command = GenerateCommandArgument(input, req.TargetAddress, req.Timeout, req.Hop, req.PacketSize);

					var cmd_args = cli_command.Split(new char[] { ' ' }, 2);

					var cmd = cmd_args[0];

					var cmd_args_p = cmd_args[1];

					using (Process process = new Process())
					{
						process.StartInfo = new ProcessStartInfo
						{
							FileName = cmd,
							Arguments = cmd_args_p,
							RedirectStandardOutput = true,
							RedirectStandardError = true,
							UseShellExecute = false
						};
						process.Start();

						var line = await process.StandardOutput.ReadLineAsync();
						ParseReplyToPacket(req, line);

						if (PacketCompleted != null)
						{
							PacketCompleted(this, req);
						}
					}
				}
				catch (Exception ex)
				{
					ContextException?.Invoke(ex, req.CollectorID);
				}
            }
		}
	}
}
