using System;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace Seldevel.Alerts
{
    /// <summary>
    /// A kind of alert part the alert system can make: its ID and name, how to make one and the package of
    /// resources (manifest, editor page, meta data, client script) its editor uses.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class AlertComponentType<T>
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public Func<T> Constructor { get; set; }
        public JObject Package { get; set; }
        public string Path { get; set; }
        public string EditorIncludeFilename { get; set; }
        public string MetaIncludeFilename { get; set; }
        public string ClientJSFilename { get; set; }
    }

    [Obfuscation(ApplyToMembers = true)]
    public class AlertActionType : AlertComponentType<AlertAction>
    {
        public bool CloudAccessible { get; set; }
    }

    [Obfuscation(ApplyToMembers = true)]
    public class AlertConditionType : AlertComponentType<AlertCondition>
    {
    }
}
