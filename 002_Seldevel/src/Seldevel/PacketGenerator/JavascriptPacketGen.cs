using Jint;
using Jint.Native;
using Jint.Runtime;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.IO;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using System.Threading;
using System.Reflection;
using System.Net.NetworkInformation;
using System.Net.Http.Headers;
using DeviceDiscovery;
using FileWatch;

namespace Seldevel.PacketGenerator
{
    [global::System.Reflection.ObfuscationAttribute(ApplyToMembers=true)]
    public class JavascriptPacketGen : IPacketGenerator
    {
        public bool IsDebugging = false;
        protected bool _started = false;
        public decimal PacketsSent { get; set; } = 0;
        public event ExceptionMessageHandler ContextException;
        public event EventHandler<PacketInformation> PacketCompleted;
        public Action ThreadPrioritySetter { get; set; }
        public event Action AboutToExecuteJSEngine;
        public bool IsOverScheduled { get { return false; } }
        Engine _engine;
        public Engine Engine { get { return _engine; } }
        BufferBlock<PacketInformation> _packetRequests = null;
        CancellationTokenSource _cancelToken = null;
        ConcurrentExclusiveSchedulerPair _syncCtx = null;
        PacketGenInfo _genInfo;
        string _engineJsCode;
        public Func<string> GetEngineJavascriptCode { get; set; }

        public JavascriptPacketGen(PacketGenInfo genInfo = null)
        {
            _genInfo = genInfo;
        }

        public void EnsureStarted()
        {
            if (!_started)
            {
                Start();
            }
        }

        public void Start()
        {
            if (_started)
                throw new Exception("The packet generator is already running.");
            _engineJsCode = GetEngineJavascriptCode();
            if (string.IsNullOrWhiteSpace(_engineJsCode)) throw new Exception("Could not load javascript Engine code.");
            _started = true;
            _cancelToken = new CancellationTokenSource();
            _packetRequests = new BufferBlock<PacketInformation>();
            _syncCtx = new ConcurrentExclusiveSchedulerPair();
            SynchronizationContext.SetSynchronizationContext(new SingleThreadSynchronizationContext());
            Task.Factory.StartNew(() =>
            {
                ThreadPrioritySetter?.Invoke();
                PacketSendServicer();
            }, _cancelToken.Token, TaskCreationOptions.LongRunning, TaskScheduler.FromCurrentSynchronizationContext());

            var allowedTypes = new[] {
                typeof(HttpClient),
                typeof(Encoding),
                typeof(Stream),
                typeof(IPAddress),
                typeof(Regex),
                typeof(Enumerable),
                typeof(String)
            };
            _engine = new Engine(cfg => {
                cfg.AllowClr(allowedTypes.Select(t => t.GetTypeInfo().Assembly).ToArray());
                cfg.DebugMode(IsDebugging);
            });

            _engine.SetValue("output", this);
            _engine.SetValue("jsawait", new Action<Task, Func<JsValue, JsValue[], JsValue>>(JsAwait));
            _engine.SetValue("print", new Action<object>(Console.WriteLine));
            _engine.SetValue("PacketResponse", new Action<PacketInformation>((p) => { PacketCompleted?.Invoke(this, p); }));

            _engine.SetValue("NewHttpClient", new Func<HttpClient>(CreateNewHttpClient));
            AboutToExecuteJSEngine?.Invoke();
            _engine.Execute(_engineJsCode);
            _engine.Invoke("Main");
        }
        public Func<HttpClient> PlatformHttpClientFactory = null;

        public HttpClient CreateNewHttpClient()
        {
            if (PlatformHttpClientFactory != null) return PlatformHttpClientFactory();

            return HttpClientFactory.CreateHttpClient(GetType().Name);
        }

        public async void JsAwait(Task task, Func<JsValue, JsValue[], JsValue> callback)
        {
            try
            {
                await task;

                var taskResult = task.GetType().GetProperty("Result").GetValue(task);
                var jsTaskResult = JsValue.FromObject(_engine, taskResult);

                try
                {
                    callback(Jint.Native.JsValue.Undefined, new[] { JsValue.Null, jsTaskResult });
                }
                catch (Exception ex)
                {
                    ContextException(ex, null);
                }
            }
            catch (Exception ex)
            {
                callback(Jint.Native.JsValue.Undefined, new[] { JsValue.FromObject(_engine, ex), JsValue.Null });
            }
        }
        public void Stop()
        {
            if (_started)
            {
                _started = false;
                _packetRequests.Complete();
                _cancelToken.Cancel();
            }
        }
        public void SendPackets(params PacketInformation[] packetRequests)
        {
            foreach (var req in packetRequests) _packetRequests.Post(req);
        }

        private async void PacketSendServicer()
        {
            try
            {
                while (await _packetRequests.OutputAvailableAsync())
                {
                    PacketInformation p = await _packetRequests.ReceiveAsync();
                    try
                    {
                        _engine.Invoke("testPacket", p);
                    }
                    catch(JavaScriptException ex_js)
                    {
                        //Set the packet as failed to participate.
                        p.SetNotParticipating(null);
                        PacketCompleted?.Invoke(this, p);
                        ContextException(new Exception($"{ex_js.Message} ({ex_js.Location.Start.Line}:{ex_js.Location.Start.Column}-{ex_js.Location.End.Line}:{ex_js.Location.End.Column})", ex_js), p.CollectorID);
                    }
                    catch(Exception ex)
                    {
                        //Set the packet as failed to participate.
                        p.SetNotParticipating(null);
                        PacketCompleted?.Invoke(this, p);
                        if (ex.InnerException != null) ex = ex.InnerException;
                        ContextException(ex, p.CollectorID);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                //Swallow this one.
            }
            catch (Exception ex)
            {
                ContextException(ex, null);
            }
        }

        #region Single Thread Sync Context

        class SingleThreadSynchronizationContext : SynchronizationContext, IDisposable
        {
            private BlockingCollection<Tuple<SendOrPostCallback, object>> _queue =
                new BlockingCollection<Tuple<SendOrPostCallback, object>>();

            public SingleThreadSynchronizationContext()
            {
                Task.Factory.StartNew(ServiceQueue, TaskCreationOptions.LongRunning);
            }

            private void ServiceQueue()
            {
                foreach (var pair in _queue.GetConsumingEnumerable())
                    pair.Item1(pair.Item2);
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                _queue.TryAdd(Tuple.Create(d, state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                base.Send(d, state);
            }

            public void Dispose()
            {
                _queue.CompleteAdding();
            }
        }

        #endregion
    }
}
