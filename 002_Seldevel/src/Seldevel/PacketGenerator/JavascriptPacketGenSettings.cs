/*
 * Settings type with a single ExpandoObject property, marked as a setting, so that any dynamic
 * members can be stored for a packet generator.
 */
using System.Dynamic;

namespace Seldevel.PacketGenerator
{
    [System.Reflection.ObfuscationAttribute(ApplyToMembers = true)]
    public class JavascriptPacketGenSettings : Seldevel.Settings.SettingsBase, IPacketGeneratorSettings
    {
        private ExpandoObject settings;
        [Seldevel.Settings.Setting] public ExpandoObject Settings { get => settings; set => settings = value; }
    }
}
