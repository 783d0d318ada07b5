/*
 * Adds nothing to ClientSettings; it only provides a distinct derived type.
 */
using System.Reflection;

namespace Seldevel.Settings;

[Obfuscation(ApplyToMembers = true)]
public class WindowsClientSettings : ClientSettings
{
}
