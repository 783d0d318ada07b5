/*
 * Serves screen pages by running HTML templates through a script engine. GetPage loads the page
 * text from the resource loader and builds a table of named values and callbacks for the script.
 * It then runs the template and packs the HTML, working data and editable settings into a
 * response. A per-call AlertScriptHelper holds the result and traits, so script callbacks can
 * change them while the template runs. DoAction takes the same path.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using App.Metrics;
using DeviceDiscovery;
using Events;
using FileWatch;
using LiteHtmlSharp;
using Newtonsoft.Json;
using Remoting;
using MetaUI;
using Seldevel;
using Seldevel.Service;
using Seldevel.PacketGenerator;
using Seldevel.Communicator;

namespace ScreenService {
    [ObfuscationAttribute(ApplyToMembers = true)]
    public class ScreenServer : RemotableService, IScreenService {
		private ResourceLoader _loader;
		private ScriptEngineHandler _onScriptAboutToLoad;

		/// <summary>
		/// Fixed objects handed to every script under their key. The setters below are instead
		/// called once per request to produce a fresh value.
		/// </summary>
		public Dictionary<string, object> ScriptAddins = new Dictionary<string, object>();
		public Dictionary<string, Func<object>> ScriptAddinSetters = new Dictionary<string, Func<object>>();

		[ObfuscationAttribute(ApplyToMembers = true)]
		protected internal class AlertScriptHelper {
			protected internal ScreenResponse Result;
            protected internal bool MetaDataSet;
			protected internal ResourceLoader _loader;
			protected internal string pageName;
			protected internal ScriptRunner template;
			protected internal IScreenRequest request;
            protected internal TraitTree Traits;

            /// <summary>
            /// Null clears the result's settings, and anything else is wrapped in MetaSettings. In
            /// both cases the value is pushed into the running engine, and MetaDataSet stops
            /// GetPage from filling in the request's settings afterwards.
            /// </summary>
            public void SetMetaData(object data) {
                if (data == null)  {
                    Result.EditableSettings = null;
                } else {
                    Result.EditableSettings = new MetaSettings(data);
                }
                this.template.Engine.SetValue(Global.EDITABLE_SETTINGS, Result.EditableSettings);
                MetaDataSet = true;
            }

            public void MergeTraitsFromFile(string Filename, string mergePath) {
                string traits = _loader.GetText(Filename);
                this.MergeTraitsFromString(traits, mergePath);
            }

            /// <summary>
            /// The first call parses the text as the whole traits tree. Later calls parse it as a
            /// separate tree and merge it at the trait found at mergePath, or with a null target
            /// when the path is empty. Byte order marks and zero-width spaces at either end are
            /// trimmed before parsing. Each parsed tree takes the settings current at that moment,
            /// and a later SetMetaData does not update it.
            /// </summary>
            public void MergeTraitsFromString(string traitStr, string mergePath) {
                if(this.Traits == null) {
                    traitStr = traitStr.Trim('\uFEFF', '\u200B');
                    this.Traits = JsonConvert.DeserializeObject<TraitTree>(traitStr);
                    Traits.Settings = Result.EditableSettings;
                } else {
                    Trait mergeTrait = null;
                    if(!string.IsNullOrEmpty(mergePath)) {
                        mergeTrait = this.Traits.Root[mergePath];
                    }
                    traitStr = traitStr.Trim('\uFEFF', '\u200B');
                    TraitTree mergeTree = JsonConvert.DeserializeObject<TraitTree>(traitStr);
                    mergeTree.Settings = Result.EditableSettings;
                    this.Traits.MergeTraits(mergeTree, mergeTrait);
                }
                this.template.Engine.SetValue(Global.TRAITS, Traits.Root);
            }
		}

		/// <summary>
		/// Each add or remove builds a new delegate list and installs it with CompareExchange only
		/// if the field still holds the snapshot. Otherwise it retries, so concurrent subscriptions
		/// are not lost.
		/// </summary>
		public event ScriptEngineHandler OnScriptAboutToLoad {
			add {
				ScriptEngineHandler local = this._onScriptAboutToLoad;
				ScriptEngineHandler combined;
				do {
					combined = local;
					var comparand = (ScriptEngineHandler)Delegate.Combine(combined, value);
					local = Interlocked.CompareExchange(ref _onScriptAboutToLoad, comparand, combined);
				}
				while(local != combined);
			}
			remove {
				ScriptEngineHandler local = this._onScriptAboutToLoad;
				ScriptEngineHandler combined;
				do {
					combined = local;
					var comparand = (ScriptEngineHandler)Delegate.Remove(combined, value);
					local = Interlocked.CompareExchange(ref _onScriptAboutToLoad, comparand, combined);
				}
				while(local != combined);
			}
		}

		public ScreenServer(ResourceLoader loader, IServerTransport transport) :
			base(transport, Seldevel.Communicator.ProtobufCommunicator.ScreenService, true) {
			this._loader = loader;
		}

		public ResourceLoader ResourceLoader {
			get {return this._loader;}
		}

		public bool DebugEnabled { get;set; }
		public IScreenResponse DoAction(IScreenRequest request) {
			return this.GetPage(request);
		}

		public IScreenResponse GetPage(IScreenRequest request) {
            AlertScriptHelper helper = new AlertScriptHelper();
            helper.Result = new ScreenResponse();
            helper.request = request;
            helper.MetaDataSet = false;
            helper.pageName = Path.GetFileNameWithoutExtension(request.Page);
            helper._loader = this._loader;
            Dictionary<string, object> args = new Dictionary<string, object>();

			// Dictionary.Add throws on a duplicate key, so addin names must not repeat between the
			// two maps or match any Global key added below.
			ScriptAddins.ToList().ForEach(x => args.Add(x.Key, x.Value));
			ScriptAddinSetters.ToList().ForEach(x => args.Add(x.Key, x.Value()));

            // A fresh helper has no traits yet, so this value is null until a merge callback
            // pushes the tree into the engine.
            args.Add(Global.TRAITS, helper.Traits?.Root);
            args.Add(Global.MERGE_TRAITSFILE_FUNC, new Action<string, string>(helper.MergeTraitsFromFile));
			args.Add(Global.MERGE_TRAITSDATA_FUNC, new Action<string, string>(helper.MergeTraitsFromString));
            args.Add(Global.ALERT_METADATA_SET_FUNC, new Action<object>(helper.SetMetaData));
            args.Add(Global.EDITABLE_SETTINGS, request.EditableSettings);
			args.Add(Global.ALERT_WORKING_DATA, request.WorkingStateData);
            args.Add(Global.ALERT_JSDATA, request.WorkingStateData);
            IDictionary<string, object> urlParams = (IDictionary<string, object>)request.RequestParams;
            // The query entry arrives as a list of lists and is replaced, in the request's own
            // params, by string pairs. For example, [["a",1],["b",2]] becomes
            // {{"a","1"},{"b","2"}}. An inner list may hold at most two items.
            if(urlParams != null && urlParams.ContainsKey(Global.QUERY_KEY)) {
                List<object> values = urlParams[Global.QUERY_KEY] as List<object>;
                string[][] stringVals = new string[values?.Count ?? 0][];
                for(int i = 0; i < stringVals.Length; i++) {
                    List<object> thing = values[i] as List<object>;
                    string[] stringVal = new string[2];
                    for(int j = 0; j < thing.Count; j++) {
                        object o = thing[j];
                        stringVal[j] = o.ToString();
                    }
                    stringVals[i] = stringVal;
                }
                urlParams[Global.QUERY_KEY] = stringVals;
            }
            args.Add(Global.ALERT_PARAMS, urlParams ?? new ExpandoObject());
            args.Add(Global.ALERT_EXCEPTION_KEY, HubConfiguration.ExceptionDisplayMode);
			args.Add(Global.SCREENSERVICE_PLATFORM, string.IsNullOrEmpty(request.ClientPlatform) ? ScriptEngine2.DefaultPlatform : request.ClientPlatform);


            // Interfaces are gathered only for non-alert pages. The list starts with a new
            // NetworkInterfaceData, and the empty handler drops discovery errors.
            if (!request.ForAlerts) {
                List<INetworkInterfaceData> interfaces = new List<INetworkInterfaceData>() { new NetworkInterfaceData() };
                interfaces.AddRange(NetworkHub.FindLocalInterfaces(ex => { }));
                args.Add(Global.ALERT_INTERFACES, interfaces);

			}

			helper.template = new ScriptRunner(this.DebugEnabled);
            // A page without an extension is treated as a folder. For example, "Dashboard" loads
            // "Dashboard/index.html" with the platform separator, and null loads "index.html".
            // pageName was already taken from the unchanged value.
            if(string.IsNullOrEmpty(Path.GetExtension(request.Page ?? string.Empty))) {
				request.Page = Path.Combine(request.Page ?? string.Empty, "index.html");
			}
            string html = this._loader.GetText(request.Page);
            // Handlers run after the text is loaded but before the template executes, so values
            // they set on the native engine are visible to the script.
            this._onScriptAboutToLoad?.Invoke(helper.template.Engine.GetNativeEngine(), this._loader, helper.template.GetOutput());
			helper.Result.HTML = helper.template.RunTemplate(request.Page, html, args, this._loader);
            helper.Result.WorkingStateData = request.WorkingStateData;
            // Empty or one-character output retries the whole request with the dashboard page. The
            // page check stops the recursion, so an empty dashboard is returned as it is.
            if((string.IsNullOrEmpty(helper.Result.HTML) || helper.Result.HTML.Length <= 1) && request.Page != "Dashboard/index.html") {
                request.Page = "Dashboard/index.html";
                return GetPage(request);
            }
            // If the script never called SetMetaData, the request's settings are echoed back with
            // the serialized traits. When there are no settings, they are cleared through
            // SetMetaData instead.
            if (!helper.MetaDataSet) {
                if (request.EditableSettings != null) {
                    helper.Result.EditableSettings = request.EditableSettings;
                    helper.Result.SerializedTraits = JsonConvert.SerializeObject(helper.Traits);
                    helper.MetaDataSet = true;
                } else {
                    helper.SetMetaData(request.EditableSettings);
                }
            }
			return helper.Result;
		}

		public string GetStringResource(string resource) {
			return this._loader.GetText(resource);
		}

		public byte[] GetBinaryResource(string resource) {
			return this._loader.ResolveBytes(resource);
		}
	}
}
