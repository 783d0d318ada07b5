using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Remoting;

namespace MetaUI
{
    // The settings tree of an object (or of several, side by side under a nameless root) as the editor pages get it.
    [Obfuscation(ApplyToMembers = true)]
    [HasSurrogateType(typeof(JsonSurrogate<MetaSettings>))]
    public class MetaSettings
    {
        public MetaSetting Root { get; set; } = new MetaSetting();

        public MetaSettings()
        {
        }

        public MetaSettings(object settings)
        {
            Load(settings);
        }

        public MetaSetting this[string path] => GetSetting(path);

        // The setting at the path below the given node, or below the root.
        public MetaSetting GetSetting(string path, MetaSetting from = null)
        {
            return (from ?? Root).GetSetting(path);
        }

        public void Load(object settings)
        {
            Root = MetaSetting.FromObject(settings.GetType().Name, settings, settings.GetType());
        }

        // Links every node to its parent, as a tree read from JSON lacks them.
        public void Init()
        {
            Link(Root);
        }

        // Read as it crosses remoting (JsonSurrogate), it is linked so.
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            Init();
        }

        private static void Link(MetaSetting setting)
        {
            foreach (MetaSetting child in setting.Children)
            {
                child.Parent = setting;
                Link(child);
            }
        }

        public string Serialize(bool indented = false)
        {
            return JsonConvert.SerializeObject(Root, indented ? Formatting.Indented : Formatting.None);
        }

        public static MetaSettings Deserialize(string json)
        {
            MetaSettings settings = new MetaSettings { Root = JsonConvert.DeserializeObject<MetaSetting>(json) };
            settings.Init();
            return settings;
        }
    }
}
