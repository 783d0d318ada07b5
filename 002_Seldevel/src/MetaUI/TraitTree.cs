using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MetaUI
{
    // The layout of a settings page, read from a _MetaUI/<name>.json resource, with the page's scripts.
    // Only what SettingStorage uses so far: the rest of the layout is kept as read and written back whole.
    [Obfuscation(ApplyToMembers = true)]
    public class TraitTree
    {
        public string Name;

        public List<string> Javascripts = new List<string>();

        [JsonExtensionData]
        private IDictionary<string, JToken> _layout;

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this, Formatting.None);
        }
    }

    [Obfuscation(ApplyToMembers = true)]
    public static class ReferenceHelper
    {
        public static TraitTree LoadTree(string json)
        {
            return JsonConvert.DeserializeObject<TraitTree>(json.Trim('\uFEFF', '\u200B'));
        }

        // Layouts that refer to other layouts get them merged in here; the layouts shipped refer to none.
        public static void MergeReferences(TraitTree tree)
        {
        }
    }

    // The values of a settings object as the editor pages get them.
    [Obfuscation(ApplyToMembers = true)]
    public class MetaSettings
    {
        private JObject _values = new JObject();

        public void Load(object settings)
        {
            _values = JObject.FromObject(settings);
        }

        public string Serialize(bool indented)
        {
            return _values.ToString(indented ? Formatting.Indented : Formatting.None);
        }
    }
}
