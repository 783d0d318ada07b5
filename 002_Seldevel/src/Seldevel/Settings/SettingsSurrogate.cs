using ProtoBuf;

namespace Seldevel.Settings
{
    /// <summary>
    /// Settings crossing remoting whole (the Engine part of a server configuration too, which its contract leaves out), as
    /// the JSON they are stored as (SettingsBase.Serialize), read back by SettingsBase.Deserialize.
    /// </summary>
    [ProtoContract]
    public class SettingsSurrogate<T> where T : SettingsBase
    {
        [ProtoMember(1)]
        public string Json;

        public static implicit operator SettingsSurrogate<T>(T settings) => settings == null ? null : new SettingsSurrogate<T> { Json = settings.Serialize() };

        public static implicit operator T(SettingsSurrogate<T> surrogate) => surrogate?.Json == null ? null : SettingsBase.Deserialize<T>(surrogate.Json);
    }
}
