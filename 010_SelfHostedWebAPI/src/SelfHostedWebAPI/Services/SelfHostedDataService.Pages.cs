/*
 * Builds screen pages and summary DTOs for the web layer by forwarding to
 * _selfHostedPingServerService. GetPage turns optional JSON strings for settings, request
 * parameters and working state into objects. It then rewrites entries in the working state's
 * collection, adding a parsed number and a session id looked up from the first part of each entry.
 * Finally it sends everything as one ScreenRequest. The three static helpers read members, write
 * members and call string methods by runtime name through DLR call sites. GetSummaryAsDTO creates
 * a summary, fetches it back by a query built from its id, and maps it to a SummaryDTO.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Extensions.Logging;

using Newtonsoft.Json;
using Nito.AsyncEx;

using MetaUI;

using Seldevel;
using Seldevel.Controller;
using Seldevel.Model;

using MagHubShared;
using ScreenResources;

using SharedWebAPI.Models;
using SharedWebAPI.Services;


using ScreenService;

using AddressChecks;
using Targets;
using Strings;

namespace SelfHostedWebAPI.Services
{
    public partial class SelfHostedDataService : IWebDataService
    {
        public async Task<IScreenResponse> GetPage(string screenName, string requestParams, string workingState, string editableSettings)
        {
            // Stays null when editableSettings is null or empty, so the request then carries no
            // EditableSettings.
            MetaSettings settings = null;
            if (!string.IsNullOrEmpty(editableSettings))
            {
                settings = new MetaSettings();
                settings.Root = JsonConvert.DeserializeObject<MetaSetting>(editableSettings);
            }
            dynamic jsonobjectparams = requestParams == null ? (dynamic)new System.Dynamic.ExpandoObject() : (dynamic)JsonConvert.DeserializeObject<System.Dynamic.ExpandoObject>(requestParams);
            dynamic jsonobjectws = workingState == null ? (dynamic)new System.Dynamic.ExpandoObject() : (dynamic)JsonConvert.DeserializeObject<System.Dynamic.ExpandoObject>(workingState);

            // ExpandoObject implements IDictionary<string, object>, so keys written here change
            // jsonobjectws, the object passed on in the request.
            var workingStateFields = (IDictionary<string, object>)jsonobjectws;
            string entriesKey = StringDecoder.GetString109();
            // The && stops the member from being read when the key is absent; the > 0 comparison
            // binds at runtime on the dynamic result.
            if (workingStateFields.ContainsKey(entriesKey) && GetDynamicMember(workingStateFields[entriesKey], StringDecoder.GetString110()) > 0)
            {
                foreach (object entry in (IEnumerable)workingStateFields[entriesKey])
                {
                    // Calls the static string method named by StringDecoder.GetString111() on the
                    // entry's member; the result is used as a bool, so it must be one at runtime.
                    dynamic isEmpty = InvokeStringMethod(StringDecoder.GetString111(), GetDynamicMember(entry, StringDecoder.GetString112()));

                    if (!isEmpty)
                    {
                        string[] vals;
                        // StringSplitOptions.None keeps empty parts, so an entry ending in the
                        // separator still yields two parts with an empty second one. Only exactly
                        // two parts are processed; any other count leaves the entry unchanged.
                        vals = (GetDynamicMember(entry, StringDecoder.GetString112()) as string).Split(new string[] { StringDecoder.GetString043() }, StringSplitOptions.None);
                        if (vals.Length == 2)
                        {
                            // int.Parse throws on a non-numeric second part, which fails the whole
                            // GetPage call.
                            SetDynamicMember(entry, StringDecoder.GetString113(), int.Parse(vals[1]));
                            // Lookups are awaited one entry at a time, in collection order.
                            SetDynamicMember(entry, StringDecoder.GetString114(), (await _selfHostedPingServerService.GetVMforCollector(vals[0])).GetSessionId());
                        }
                    }
                }
                // This runs after the loop, so the first entry object copied here already holds
                // any members the loop set.
                workingStateFields[StringDecoder.GetString115()] = ((dynamic)workingStateFields[entriesKey])[0];
            }

            var toReturn = _selfHostedPingServerService.GetPage(new ScreenRequest
            {
                Page = screenName,
                RequestParams = jsonobjectparams,
                WorkingStateData = jsonobjectws,
                EditableSettings = settings,
                ClientPlatform = StringDecoder.GetString116()
            });
            return toReturn;
        }

        /// <summary>
        /// Builds a new call site on every call, the same as reading target.memberName through
        /// dynamic. It throws RuntimeBinderException when the member cannot be bound.
        /// </summary>
        private static dynamic GetDynamicMember(object target, string memberName)
        {
            var site = CallSite<Func<CallSite, object, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.GetMember(CSharpBinderFlags.None, memberName, typeof(SelfHostedDataService), new[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
            return site.Target(site, target);
        }

        /// <summary>
        /// On an ExpandoObject, setting a member that does not exist adds it.
        /// </summary>
        private static void SetDynamicMember(object target, string memberName, object value)
        {
            var site = CallSite<Func<CallSite, object, object, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.SetMember(CSharpBinderFlags.None, memberName, typeof(SelfHostedDataService), new[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
            site.Target(site, target, value);
        }

        /// <summary>
        /// The IsStaticType and UseCompileTimeType flags make typeof(string) the receiver type, so
        /// this binds string.methodName(argument) as a static call.
        /// </summary>
        private static dynamic InvokeStringMethod(string methodName, object argument)
        {
            var site = CallSite<Func<CallSite, Type, object, object>>.Create(Microsoft.CSharp.RuntimeBinder.Binder.InvokeMember(CSharpBinderFlags.None, methodName, null, typeof(SelfHostedDataService), new[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
            return site.Target(site, typeof(string), argument);
        }

        public async Task<SummaryDTO> GetSummaryAsDTO(string name)
        {
            var summary = _selfHostedPingServerService.CreateNewSummary(name);
            // The same query string is returned as the DTO's UniqueID, so callers can reuse it to
            // fetch this summary.
            string hostQuery = StringDecoder.GetString028() + IdCodec.ToBase32(summary.UniqueID);
            var uniqueSummary = await _selfHostedPingServerService.GetSummary(hostQuery);
            // CanClose and CanChangeTargets are always true. Editable is false whenever
            // _currentUserService is null.
            return new SummaryDTO
            {
                Name = uniqueSummary.GetName(),

                CanClose = true,

                TargetCount = uniqueSummary.GetHosts().Count(),

                CanChangeTargets = true,

                IsAllTargets = uniqueSummary.IsAllTargets(),
                UniqueID = hostQuery,

                Editable = _currentUserService == null ? false : await _currentUserService.HasSummaryManagementClaim()
            };
        }
    }
}
