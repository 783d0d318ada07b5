using System;
using System.Reflection;
using Seldevel.Settings;

namespace Seldevel.Common
{
	// Settings kept under their own name in a SettingsFile; defaults, copying and JSON are SettingsBase's.
	[Obfuscation(ApplyToMembers = true)]
	public abstract class SerializableSettings : SettingsBase
	{
		public string Name { get; private set; }

		protected SerializableSettings(string name)
		{
			Name = name;
		}
	}

	// A SettingAttribute whose default is written as text (converted to the property's type).
	[Obfuscation(ApplyToMembers = true)]
	public class SerializableSettingAttribute : SettingAttribute
	{
		public SerializableSettingAttribute()
		{
		}

		public SerializableSettingAttribute(string defaultValue)
			: base(defaultValue)
		{
		}
	}
}
