using System.Dynamic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using MetaUI;
using Remoting;

namespace ScreenService {
    // A page (or an action's result) as the screen server returns it, with the settings and working data it leaves.
    [ConstructClass(ConstructType.PerCall)]
    [ObfuscationAttribute(ApplyToMembers = true)]
    public class ScreenResponse : IScreenResponse {
        public string HTML { get; set; }

        public string SerializedTraits { get; set; }

        public string SerializedEditableSettings { get; set; }

        public string SerializedWorkingStateData { get; set; }

        public MetaSettings EditableSettings { get; set; }

        public ExpandoObject WorkingStateData { get; set; }

        public void BeforeSerialize() {
            SerializedWorkingStateData = WorkingStateData != null ? JsonConvert.SerializeObject(WorkingStateData, new ExpandoObjectConverter()) : string.Empty;
            SerializedEditableSettings = EditableSettings != null ? EditableSettings.Serialize(false) : string.Empty;
        }

        public void AfterDeserialize() {
            if (!string.IsNullOrEmpty(SerializedWorkingStateData)) {
                WorkingStateData = JsonConvert.DeserializeObject<ExpandoObject>(SerializedWorkingStateData, new ExpandoObjectConverter());
            }
            EditableSettings = !string.IsNullOrEmpty(SerializedEditableSettings) ? MetaSettings.Deserialize(SerializedEditableSettings) : null;
        }
    }
}
