/*
 * Display settings subtype that passes its base configuration straight to DisplaySettings.
 */
using System.Reflection;

namespace Seldevel.Settings;

[Obfuscation(ApplyToMembers = true)]
public class WindowsDisplaySettings : DisplaySettings
{
	public WindowsDisplaySettings(BaseConfiguration baseSettings)
		: base(baseSettings)
	{
	}
}
