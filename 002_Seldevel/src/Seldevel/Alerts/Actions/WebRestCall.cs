/*
 * Alert action that sends an HTTP request built from templated settings. Template markers in the
 * address's query values and in the body are rendered first; RestDataType selects whether the body
 * is sent as form, JSON, XML or raw text. PerformAction only builds a request and queues it. A
 * long-running RestCallServicer loop, started by PerformStart, waits on _waitEvent and sends the
 * head of the queue. It removes that item only on success, or after a failure when RetrySeconds is
 * zero or less. MaxRequestFrequency throttles triggers against LastRequestDateTime, and
 * PerformStop cancels the loop and wakes it so it can exit.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.XPath;
using Annotations;
using FileWatch;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Nito.AsyncEx;
using Utils;
using Seldevel.Common;
using Seldevel.Model;
using Seldevel.Settings;
using Environment = System.Environment;

namespace Seldevel.Alerts.Actions
{
    [Obfuscation(ApplyToMembers = true)]
    public partial class WebRestCall : AlertAction
    {
        /// <summary>
        /// Signalled by PerformAction after each enqueue and by PerformStop. Only the servicer loop
        /// resets it, when it finds the queue empty, so it stays set while work remains.
        /// </summary>
        private readonly AsyncManualResetEvent _waitEvent = new AsyncManualResetEvent(false);
        /// <summary>
        /// Replaced by each PerformStart, so a cancelled token from an earlier stop does not stop a
        /// new loop.
        /// </summary>
        private CancellationTokenSource _cancelToken = new CancellationTokenSource();
        private String _RestAddress;
        private String _RestMethod;
        private String _RestDataType;
        private String _Body;
        private Int32 _RetrySeconds;
        private Boolean _DiscardDuplicateFailures;
        /// <summary>
        /// Minimum number of seconds between sent requests; zero or less disables throttling and
        /// counting.
        /// </summary>
        private double _MaxRequestFrequency;
        private DateTime _LastRequestDateTime;
        private Int32 _ConditionFailedCount;
        /// <summary>
        /// Written by PerformRestRequest and read by the servicer right after its await, to turn
        /// non-success status codes into failures.
        /// </summary>
        private Boolean _LastRequestSucceeded;
        /// <summary>
        /// Null until PerformStart. The head item stays in the queue until it is sent successfully
        /// or dropped, which is how retries resend the same request.
        /// </summary>
        private ConcurrentQueue<RestRequestIem> _restRequestQueue;

        public override String TypeID
        {
            get
            {
                return _t15101;
            }
        }

        public override String TypeName
        {
            get
            {
                return _t1511;
            }
        }

        public override Boolean CloudAccessible
        {
            get
            {
                return true;
            }
        }

        [Setting(DefaultValue = "https://api.rest-dummy.test/?hostname={{Host.PreferredName}}", Platform = ProductOS.NotSpecified, IsRequired = true)]
        public string RestAddress
        {
            get
            {
                return _RestAddress;
            } 
            set
            {
                _RestAddress = value;
            }
        }

        [Setting(DefaultValue = "GET", Platform = ProductOS.NotSpecified, IsRequired = true)]
        public string RestMethod
        {
            get
            {
                return _RestMethod;
            }

            set
            {
                _RestMethod = value;
            }
        }

        [Setting(DefaultValue = "Form", Platform = ProductOS.NotSpecified, IsRequired = true)]
        public string RestDataType
        {
            get
            {
                return _RestDataType;
            }

            set
            {
                _RestDataType = value;
            }
        }

        [Setting(DefaultValue = "example_only=true\ntarget_description={{Host.FullDisplayName}}\nmessage=Alert on {{DestinationHost.PreferredName}}!", Platform = ProductOS.NotSpecified, IsRequired = true)]
        public string Body
        {
            get
            {
                return _Body;
            }
            set
            {
                _Body = value;
            }
        }

        [Setting(DefaultValue = "60", Platform = ProductOS.NotSpecified, IsRequired = true)]
        public Int32 RetrySeconds
        {
            get
            {
                return _RetrySeconds;
            }

            set
            {
                _RetrySeconds = value;
            }
        }

        [Setting(DefaultValue = "true", Platform = ProductOS.NotSpecified, IsRequired = true)]
        public Boolean DiscardDuplicateFailures
        {
            get
            {
                return _DiscardDuplicateFailures;
            }

            set
            {
                _DiscardDuplicateFailures = value;
            }
        }
        
        [Setting(DefaultValue = 0, Platform = ProductOS.NotSpecified, IsRequired = true)]
        public double MaxRequestFrequency
        {
            get
            {
                return _MaxRequestFrequency;
            }
            set
            {
                _MaxRequestFrequency = value;
            }
        }

        /// <summary>
        /// Stamped with Clock.Now just before each send, including test sends and failed attempts;
        /// PerformAction compares it in universal time.
        /// </summary>
        public DateTime LastRequestDateTime
        {
            get
            {
                return _LastRequestDateTime;
            }
            set
            {
                _LastRequestDateTime = value;
            }
        }

        public Int32 ConditionFailedCount
        {
            get
            {
                return _ConditionFailedCount;
            }
            set
            {
                _ConditionFailedCount = value;
            }
        }
        
        /// <summary>
        /// Builds and sends one request outside the queue and throttle, blocking until it
        /// completes. Task.Run moves the awaits onto the thread pool rather than the caller's
        /// context. A response longer than 1000 characters is cut to its first 1000 and a suffix
        /// constant is appended.
        /// </summary>
        public override String PerformTestAlert()
        {
            var json = new JObject();

            var restRequestItem = CreateRestRequestItem();
            var responseString = Task.Run(() => PerformRestRequest(restRequestItem)).GetAwaiter().GetResult();

            if (responseString.Length > 1000)
            {
                responseString = responseString.Substring(0, 1000) + _t1512;
            }

            json[_t902] = responseString;
            json[_t900] = _t1073;

            return json.ToString();
        }

        /// <summary>
        /// Rebuilds the query part by part. Each value after an '=' at index 1 or later is
        /// unescaped, rendered and re-escaped; parts with no '=' or a leading '=' are copied
        /// unchanged. For example, with the default address the value {{Host.PreferredName}} is
        /// unescaped so the marker can be rendered, and a rendered value "web 01" is re-escaped as
        /// "web%2001".
        /// </summary>
        private RestRequestIem CreateRestRequestItem()
        {
            var builder = new UriBuilder(RestAddress);

            var parts = builder.Query.TrimStart('?').Split('&');
            var queryBuilder = new StringBuilder("");

            foreach (var part in parts)
            {
                if (String.IsNullOrEmpty(part)) continue;
                var index = part.IndexOf('=');

                // The separator constant goes before every kept part except the first, so skipped
                // empty parts such as those from "a=1&&b=2" leave no doubled separator.
                if (queryBuilder.Length > 0)
                    queryBuilder.Append(_t1513);

                if (index > 0)
                {
                    var value = Uri.UnescapeDataString(part.Substring(index + 1));

                    // With throttling off the template gets no data source; with it on, a default
                    // data source also carries the current ConditionFailedCount.
                    if (MaxRequestFrequency <= 0)
                    {
                        value = Uri.EscapeDataString(RenderTemplate(value, null, null));
                    }
                    else
                    {
                        var dataSource = CreateDefaultTemplateDataSource();
                        dataSource.ConditionFailedCount = ConditionFailedCount;
                        value = Uri.EscapeDataString(RenderTemplate(value, dataSource, null));
                    }

                    queryBuilder.Append(part.Substring(0, index) + _t1514 + value);
                }
                else
                    queryBuilder.Append(part);
            }

            builder.Query = queryBuilder.ToString();

            var address = builder.ToString();
            HttpContent data = null;

            // No body is built when RestMethod equals the _t1515 constant; for any other method
            // GetBody supplies the content.
            if (RestMethod != _t1515)
                data = GetBody(Body, RestDataType);
            
            return new RestRequestIem
            {
                Address = address,
                Data = data
            };
        }

        /// <summary>
        /// RestMethod is read at send time, not when the item was queued, so a later settings
        /// change applies to pending retries. User info in the address becomes an Authorization
        /// header whose parameter is the Base64 of its ASCII bytes. Non-success status codes do not
        /// throw; they are recorded in _LastRequestSucceeded. Errors from SendAsync do propagate.
        /// </summary>
        private async Task<String> PerformRestRequest(RestRequestIem restRequestItem)
        {
            HttpMethod method = new HttpMethod(RestMethod);
            var request = new HttpRequestMessage(method, restRequestItem.Address);
            var uri = new Uri(restRequestItem.Address);

            if (!String.IsNullOrEmpty(uri.UserInfo))
            {
                var userInfoBytes = Encoding.ASCII.GetBytes(uri.UserInfo);
                var userInfo = Convert.ToBase64String(userInfoBytes);
                request.Headers.Authorization = new AuthenticationHeaderValue(_t1516, userInfo);
            }

            if (restRequestItem.Data != null)
                request.Content = restRequestItem.Data;

            using (var client = HttpClientFactory.CreateHttpClient(_t1517))
            {
                // Set before sending, so the throttle window is measured from the last attempt,
                // whether or not it succeeds.
                LastRequestDateTime = Clock.Now;

                using (var response = await client.SendAsync(request))
                {
                    _LastRequestSucceeded = response.IsSuccessStatusCode;
                    // The result text holds the numeric and named status between constant
                    // fragments, then two newlines, then the body.
                    var responseStr =
                        _t1518 +
                        (int)response.StatusCode + _t1519 + response.StatusCode.ToString() + _t1520 + Environment.NewLine + Environment.NewLine;

                    try
                    {
                        responseStr += await response.Content.ReadAsStringAsync();
                    }
                    catch(Exception ex)
                    {
                        // If the body cannot be read, its error message is appended and returned
                        // rather than thrown.
                        responseStr += _t1521 + ex.Message;
                    }

                    return responseStr;
                }
            }
        }

        /// <summary>
        /// Each non-blank line is split at its first '=' only, so "a=b=c" yields key "a" and value
        /// "b=c". Keys are trimmed but values are not. A repeated key keeps its last value. A line
        /// that splits into one part stores the _t5 constant as its value. A value is rendered only
        /// if it contains the _t1522 marker.
        /// </summary>
        private FormUrlEncodedContent BodyAsFormContent(string body)
        {
            var parameters = new Dictionary<String, String>();
            var lines = body.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var line in lines)
            {
                if (String.IsNullOrEmpty(line.Trim())) continue;
                var valuePair = line.Split(new[] { '=' }, 2, StringSplitOptions.RemoveEmptyEntries);

                if (valuePair.Length == 2)
                {
                    if (valuePair[1].Contains(_t1522))
                        parameters[valuePair[0].Trim()] = RenderTemplate(valuePair[1], null, null);
                    else
                        parameters[valuePair[0].Trim()] = valuePair[1];
                }
                else
                    parameters[valuePair[0].Trim()] = _t5;
            }
            return new FormUrlEncodedContent(parameters);
        }

        /// <summary>
        /// Rewrites string values in place and recurses into everything else. Iterating a JProperty
        /// yields its value, so a nested array arrives here as a JArray, and the last branch
        /// recurses into its items. Non-string primitives also reach that branch, but they have no
        /// children, so nothing changes.
        /// </summary>
        private void RenderJsonAsTemplates(JToken input)
        {
            foreach (var token in input)
            {
                if (token is JProperty prop)
                {
                    if (prop.Value.Type == JTokenType.String &&
                        prop.Value.ToString().Contains(_t1523))
                    {
                        prop.Value = RenderTemplate(prop.Value.ToString(), null, null);
                    }
                    else if (prop.Value.Type == JTokenType.Object)
                    {
                        RenderJsonAsTemplates(prop);
                    }
                    else if (prop.Value.Type == JTokenType.Array)
                    {
                        RenderJsonAsTemplates(prop);
                    }
                }
                else if (token is JValue val && val.Type == JTokenType.String &&
                         val.ToString().Contains(_t1523))
                {
                    val.Value = RenderTemplate(val.ToString(), null, null);
                }
                else if (token != null)
                {
                    RenderJsonAsTemplates(token);
                }
            }
        }

        /// <summary>
        /// An empty type or the _t1524 constant selects form encoding, and each listed constant
        /// selects a fixed encoder. Any other string is used directly as the media type of a raw
        /// text body; for example, "text/csv" sends the rendered body with that type.
        /// </summary>
        private HttpContent GetBody(string body, String type = null)
        {
            if (String.IsNullOrEmpty(type) || type == _t1524)
                return BodyAsFormContent(body);

            switch (type)
            {
                case _t1525: return BodyAsJson(body);
                case _t1526: return BodyAsXML(body);
                case _t1527: return BodyAsStringType(body, _t1528);
                case _t1529: return BodyAsStringType(body, _t1530);
                default: return BodyAsStringType(body, type);
            }
        }

        private StringContent BodyAsJson(string body)
        {
            // JObject.Parse needs an object at the top level and throws on invalid JSON or a
            // top-level array. The rendered object is re-serialized without indentation.
            var jsonRequest = JObject.Parse(body);
            RenderJsonAsTemplates(jsonRequest);
            return new StringContent(JsonConvert.SerializeObject(jsonRequest), Encoding.UTF8, _t1531);
        }

        private StringContent BodyAsXML(string body)
        {
            var xmlRequest = new XmlDocument();
            // With XmlResolver cleared, LoadXml does not resolve external references while
            // parsing.
            xmlRequest.XmlResolver = null;
            xmlRequest.LoadXml(body);
            var xmlNavigator = xmlRequest.CreateNavigator();

            // Replaces the value of each node matched by the _t1532 query if it contains the
            // marker.
            var elements = xmlNavigator.Select(_t1532);
            foreach (XPathNavigator element in elements)
            {
                if (element.Value?.Contains(_t1533) ?? false)
                {
                    element.SetValue(RenderTemplate(element.Value, null, null));
                }
            }

            var elementAttributes = xmlNavigator.Select(_t1534);
            foreach (XPathNavigator elementAttribute in elementAttributes)
            {
                if (elementAttribute.HasAttributes)
                {
                    // The clone walks the attributes so the selection iterator's own position is
                    // not moved.
                    var clone = elementAttribute.Clone();
                    clone.MoveToFirstAttribute();
                    do
                    {
                        if (clone.Value?.Contains(_t1535) ?? false)
                        {
                            clone.SetValue(RenderTemplate(clone.Value, null, null));
                        }
                    } while (clone.MoveToNextAttribute());
                }
            }

            return new StringContent(xmlNavigator.OuterXml, Encoding.UTF8, _t1536);
        }

        /// <summary>
        /// The whole body is rendered as a single template, and only when it contains the _t1537
        /// marker.
        /// </summary>
        private StringContent BodyAsStringType(string body, string type)
        {
            if (body.Contains(_t1537))
            {
                body = RenderTemplate(body, null, null);
            }

            return new StringContent(body, Encoding.UTF8, type);
        }

        /// <summary>
        /// Each pass waits for the event, stops if cancelled, and peeks rather than dequeues so a
        /// failed item stays at the head. An empty queue resets the event and waits again.
        /// </summary>
        private async Task RestCallServicer()
        {
            while (!_cancelToken.IsCancellationRequested)
            {
                await _waitEvent.WaitAsync();

                if (_cancelToken.IsCancellationRequested)
                    break;

                if (!_restRequestQueue.TryPeek(out var item))
                {
                    _waitEvent.Reset();
                    continue;
                }

                try
                {
                    var result = await PerformRestRequest(item);
                    // A non-success status becomes an exception carrying the response text, so
                    // HTTP errors and transport errors share one failure path.
                    if (!_LastRequestSucceeded)
                        throw new HttpRequestException(result);
                    _restRequestQueue.TryDequeue(out item);
                }
                catch (Exception ex)
                {
                    TriggerContextException(ex);
                    // When RetrySeconds is greater than 0, the loop waits that long and then
                    // resends the same head item; when it is 0 or less, the failed item is
                    // dropped.
                    if (RetrySeconds > 0)
                    {
                        await Task.Delay(TimeSpan.FromSeconds(RetrySeconds), _cancelToken.Token);
                    }
                    else
                    {
                        _restRequestQueue.TryDequeue(out item);
                    }
                }
            }
        }

        /// <summary>
        /// Starts the servicer on first use if it has not been started. The description is set
        /// before the early returns, so suppressed triggers report it too. With
        /// DiscardDuplicateFailures on, any pending item, including a failing head in retry, causes
        /// new triggers to be ignored.
        /// </summary>
        public override void PerformAction(AlertRepeatMode state, Boolean didChange, ITraceEventArgs traceEventArgs)
        {
            if (_restRequestQueue == null)
                PerformStart();

            LastPerformResultDescription = _t2052;

            if (DiscardDuplicateFailures)
            {
                if (!_restRequestQueue.IsEmpty)
                    return;
            }

            if (MaxRequestFrequency > 0)
            {
                // For example, with MaxRequestFrequency 30 and a last send at t=0s, a trigger at
                // t=20s only increments ConditionFailedCount, while a trigger at t=31s resets it
                // to 0 and queues a request.
                if (LastRequestDateTime.ToUniversalTime() + TimeSpan.FromSeconds(MaxRequestFrequency) > traceEventArgs.TraceDate.ToUniversalTime())
                {
                    ConditionFailedCount++;
                    return;
                }

                ConditionFailedCount = 0;
            }

            var item = CreateRestRequestItem();
            _restRequestQueue.Enqueue(item);
            // Setting the event after the enqueue means the loop's peek will find the item once it
            // wakes.
            _waitEvent.Set();
        }

        protected override void PerformStart()
        {
            _restRequestQueue = new ConcurrentQueue<RestRequestIem>();
            _cancelToken = new CancellationTokenSource();
            // Runs the servicer in the background without awaiting it; PerformStart returns at
            // once.
            Task.Factory.StartNew(RestCallServicer, TaskCreationOptions.LongRunning);
        }

        protected override void PerformStop()
        {
            // The cancel comes before the Set so that a loop parked in WaitAsync wakes, sees the
            // cancellation and exits. Items still in the queue are left there.
            _cancelToken.Cancel();
            _waitEvent.Set();
        }

        /// <summary>
        /// One queued request: the fully rendered address and optional body content.
        /// </summary>
        private class RestRequestIem
        {
            public String Address { get; set; }
            public HttpContent Data { get; set; }
        }
    }
}
