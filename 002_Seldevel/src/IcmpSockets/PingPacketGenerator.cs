using System;
using System.Diagnostics;
using System.Net;
using System.Threading;
using DeviceDiscovery;
using Seldevel.Common;
using Seldevel.Common.Misc;
using Seldevel.PacketGenerator;

namespace IcmpSockets
{
    public class PingPacketGenerator : IPacketGenerator
    {
        private const string CustomCommand1 = "ping -n -c 1 -t {hop} -W {timeout} {target}";

        private decimal _interval;
        private Action _finished;
        private event ExceptionMessageHandler ExceptionRaised;
        private bool _enableSending;
        private CancellationToken _taskCancelToken;

        public event EventHandler<PacketInformation> PacketCompleted;

        private readonly CancellationTokenSource _cts = new CancellationTokenSource();

        public PingPacketGenerator()
        {
        }

        public decimal GetInterval()
        {
            return _interval;
        }

        public void SetInterval(decimal value)
        {
            _interval = value;
        }

        public Action GetFinished()
        {
            return _finished;
        }

        public void SetFinished(Action value)
        {
            _finished = value;
        }

        public bool IsSupported()
        {
            return false;
        }

        public void AddExceptionRaised(ExceptionMessageHandler handler)
        {
            ExceptionRaised += handler;
        }

        public void RemoveExceptionRaised(ExceptionMessageHandler handler)
        {
            ExceptionRaised -= handler;
        }

        public void AddPacketReceived(EventHandler<PacketInformation> handler)
        {
            PacketCompleted += handler;
        }

        public void RemovePacketReceived(EventHandler<PacketInformation> handler)
        {
            PacketCompleted -= handler;
        }

        public void Stop()
        {
            if (!_enableSending) return;
            _enableSending = false;
            _cts.Cancel();
        }

        public void Start()
        {
            _enableSending = true;
            _taskCancelToken = _cts.Token;
        }

        public void EnsureStarted()
        {
            if (_enableSending) return;
            Start();
        }

        /// <summary>
        ///     Returns a string parsed command
        /// </summary>
        private string ParseSetting(string commandFormat, IPAddress target, TimeSpan timeout, ushort hop, int packetSize)
        {
            return commandFormat.Replace(FormatPlaceholders.ICMP_SECONDS, Math.Round(timeout.TotalSeconds).ToString())
                .Replace(FormatPlaceholders.ICMP_HOP, hop.ToString())
                .Replace(FormatPlaceholders.ICMP_TARGET_ADDR, target.ToString())
                .Replace(FormatPlaceholders.ICMP_PACKET_SIZE, packetSize.ToString());
        }

        private void ProcessResult(PacketInformation t, string stdOut)
        {
            if (stdOut.Contains(FormatPlaceholders.ICMP_RESULT_SUCCESS))
            {
                string[] items = stdOut.Split(new[] {FormatPlaceholders.ICMP_FROM1, FormatPlaceholders.ICMP_COLON},
                    3, StringSplitOptions.RemoveEmptyEntries);
                IPAddress addr = IPAddress.Parse(items[1]);
                t.SetDidReplyNow();
                t.SetReplyAddress(addr);
                return;
            }

            if (stdOut.Contains(FormatPlaceholders.ICMP_RESULT_LATENCY))
            {
                string[] items = stdOut.Split(new[] {FormatPlaceholders.ICMP_RESULT_LATENCY, FormatPlaceholders.ICMP_MS},
                    3,
                    StringSplitOptions.RemoveEmptyEntries);
                float latency = float.Parse(items[1]);
                t.SetLatency(latency);
                t.SetReplyAddress(t.TargetAddress);
                return;
            }

            t.SetDidTimeout();
        }

        public async void SendPackets(params PacketInformation[] packetRequests)
        {
            foreach (PacketInformation pr in packetRequests)
            {
                try
                {
                    string cmd;
                    cmd = ParseSetting(CustomCommand1, pr.TargetAddress, pr.Timeout, pr.Hop, pr.PacketSize);

                    string[] split = cmd.Split(new[] {' '}, 2);
                    string command = split[0];
                    string args = split[1];

                    Process proc = new Process();
                    proc.StartInfo = new ProcessStartInfo
                    {
                        FileName = command,
                        Arguments = args,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        UseShellExecute = false
                    };
                    pr.SetSentNow();
                    proc.Start();
                    string stdOut = await proc.StandardOutput.ReadToEndAsync();
                    proc.Kill();

                    ProcessResult(pr, stdOut);
                    PacketCompleted?.Invoke(this, pr);
                }
                catch (Exception exc)
                {
                    ExceptionRaised?.Invoke(exc, null);
                }
            }
        }
    }
}
