/*
 * Carries a screen page request across the remoting boundary. Dynamic data lives in ExpandoObject
 * and MetaSettings properties, and BeforeSerialize and AfterDeserialize copy it to and from the
 * string properties that travel on the wire. The sender must call BeforeSerialize and the receiver
 * AfterDeserialize for the dynamic values to arrive.
 */
using System.Dynamic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using MetaUI;
using Remoting;

namespace ScreenService {
    [ConstructClass(ConstructType.PerCall)]
    [ObfuscationAttribute(ApplyToMembers = true)]
    public class ScreenRequest : IScreenRequest {
        public string Page {
            get {
                return this._page;
            }
            // Assigning the current value returns early and leaves ForAlerts unchanged. Any new
            // value recomputes ForAlerts from whether it contains Global.Alerts, so a changing
            // value must not be null.
            set {
                if (this._page == value) return;
                this._page = value;
                this.ForAlerts = value.Contains(Global.Alerts);
            }
        }
        public string SerializedEditableSettings {get; set; }

        public MetaSettings EditableSettings {get; set;}

        //This is what will be serialized for the wire
        public string SerializedWorkingStateData {get; set; }

        //This works within C#
        public ExpandoObject WorkingStateData {
            get {
                return this._workingStateData;
            }
            set {
                this._workingStateData = value;
            }
        }

        public string SerializedRequestParams {get; set; }

        public string ClientPlatform {get; set; }

        
        //This works within C#
        public ExpandoObject RequestParams {get; set; }

        public bool ForAlerts { get; set; }
        
        /// <summary>
        /// Starts as an empty object, so a request that never sets working data still serializes as
        /// an empty JSON object rather than an empty string.
        /// </summary>
        private ExpandoObject _workingStateData = new ExpandoObject();
        private string _page;

        /// <summary>
        /// Each null object becomes an empty string, which AfterDeserialize treats as nothing to
        /// restore.
        /// </summary>
        public void BeforeSerialize() {
            if(this.WorkingStateData != null) {
                this.SerializedWorkingStateData = JsonConvert.SerializeObject(this.WorkingStateData, new ExpandoObjectConverter());
            } else {
                this.SerializedWorkingStateData = string.Empty;
            }
            if(RequestParams != null) { 
                SerializedRequestParams = JsonConvert.SerializeObject(RequestParams, new ExpandoObjectConverter());
            } else {
                SerializedRequestParams = string.Empty;
            }

            if (this.EditableSettings != null) {
                this.SerializedEditableSettings = this.EditableSettings.Serialize(false);
            } else {
                this.SerializedEditableSettings = string.Empty;
            }
        }

        /// <summary>
        /// ExpandoObjectConverter turns nested JSON objects into ExpandoObjects and arrays into
        /// List&lt;object&gt;. Empty working data or params leave the current values in place,
        /// while empty settings reset EditableSettings to null.
        /// </summary>
        public void AfterDeserialize() {
            if(!string.IsNullOrEmpty(this.SerializedWorkingStateData)) {
                this.WorkingStateData = JsonConvert.DeserializeObject<ExpandoObject>(this.SerializedWorkingStateData, new ExpandoObjectConverter());
            }
            if(!string.IsNullOrEmpty(this.SerializedRequestParams)) {
                this.RequestParams = JsonConvert.DeserializeObject<ExpandoObject>(this.SerializedRequestParams, new ExpandoObjectConverter());
            }
            if (!string.IsNullOrEmpty(this.SerializedEditableSettings)) {
                this.EditableSettings = MetaSettings.Deserialize(this.SerializedEditableSettings);
            } else {
                this.EditableSettings = null;
            }
        }
    }
}
