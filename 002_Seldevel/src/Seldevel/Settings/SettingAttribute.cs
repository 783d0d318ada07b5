/*
 * Attribute that marks a property as a setting and carries its default value, platform and copy
 * flag. Several of these attributes may sit on one property.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Globalization;
using aka;
using Seldevel.Common;

namespace Seldevel.Settings;

[Obfuscation(ApplyToMembers = true)]
[AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
public class SettingAttribute : Attribute
{
	public object DefaultValue;

	public ProductOS Platform;

	public bool CanCopy = true;

	public bool IsRequired;

	public SettingAttribute(object defaultValue, ProductOS platform = ProductOS.NotSpecified, bool canCopy = true)
	{
		DefaultValue = defaultValue;
		Platform = platform;
		CanCopy = canCopy;
	}

	/// <summary>
	/// Builds the default from text according to the target type. TimeSpan uses an exact format and
	/// DateTime uses invariant parsing. List&lt;string&gt; splits on commas without trimming, so
	/// "a, b" gives "a" and " b". Other types keep the raw string, and unparsable text throws from
	/// the constructor.
	/// </summary>
	public SettingAttribute(Type type, string defaultValue)
	{
		if (type == typeof(TimeSpan))
		{
			DefaultValue = TimeSpan.ParseExact(defaultValue, Messages2.DefaultDateFormat(), CultureInfo.InvariantCulture);
		}
		else if (type == typeof(DateTime))
		{
			DefaultValue = DateTime.Parse(defaultValue, CultureInfo.InvariantCulture);
		}
		else if (type == typeof(List<string>))
		{
			DefaultValue = new List<string>(defaultValue.Split(new char[1] { ',' }));
		}
		else
		{
			DefaultValue = defaultValue;
		}
	}

	public SettingAttribute()
	{
	}
}
