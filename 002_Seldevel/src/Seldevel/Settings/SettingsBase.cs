/*
 * Gives settings classes reflection-driven behavior over public properties marked with
 * SettingAttribute. The constructor assigns each such property its default: a matching-OS
 * attribute beats NotSpecified, and a value registered through UpdatePropDefault overrides both.
 * Serialize writes only properties that differ from their default and recurses into nested objects
 * and lists, so a file holds just the changes. The Deserialize methods let Json.NET build the
 * object, whose constructor sets the defaults first so absent keys keep them, and then call
 * Initialize.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Seldevel.Licensing;
using System.Dynamic;

using Newtonsoft.Json.Linq;

namespace Seldevel.Settings
{
    using Newtonsoft.Json;

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;


    [Obfuscation(ApplyToMembers = true)]
    public abstract class SettingsBase
    {
        /// <summary>
        /// Every marked property is assigned, including null for a reference type that has no
        /// default.
        /// </summary>
        public SettingsBase()
        {
            var type = GetType();

            var props = type
                .GetProperties()
                .Where(prop => prop.IsDefined(typeof(SettingAttribute)));

            foreach (var prop in props)
            {
                var defaultValue = GetPropertyDefault(prop);
                if (defaultValue != null && !prop.PropertyType.IsInstanceOfType(defaultValue))
                {
                    defaultValue = Convert.ChangeType(defaultValue, prop.PropertyType);
                }

                prop.SetValue(this, defaultValue);
            }
        }

        /// <summary>
        /// NotSpecified attributes keep overwriting one another, so the last one wins, until an
        /// attribute for the current OS is found and ends the loop. That makes an OS match win in
        /// any order: with NotSpecified "5" and a matching "10", the result is 10.
        /// </summary>
        private object GetPropertyDefault(PropertyInfo property)
        {
            object defaultValue = null;
            var attributes = property.GetCustomAttributes(typeof(SettingAttribute), false);
            foreach (SettingAttribute attr in attributes)
            {
                if (attr.Platform == Common.ProductOS.NotSpecified)
                    defaultValue = attr.DefaultValue;
                else if (attr.Platform == global::Caching.AppEnvironment.Current().GetProductOS())
                {
                    defaultValue = attr.DefaultValue;
                    break;
                }
            }
            object updatedDefault;
            if (UpdatedDefaults.TryGetValue(DefaultKey(property), out updatedDefault))
                defaultValue = updatedDefault;
            return ToPropertyType(defaultValue, property.PropertyType);
        }

        // Defaults changed by UpdatePropDefault (attribute instances are made anew on every read, so they cannot hold them)
        private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, object> UpdatedDefaults = new System.Collections.Concurrent.ConcurrentDictionary<string, object>();

        /// <summary>
        /// The key uses the declaring type, so an updated default is process-wide and also applies
        /// to subclasses that inherit the property.
        /// </summary>
        private static string DefaultKey(PropertyInfo prop) => prop.DeclaringType.FullName + "." + prop.Name;

        // A default given as a string, another number type or nothing, as a value of the property's type, so it compares equal to that value
        private static object ToPropertyType(object value, System.Type type)
        {
            if (value == null)
                return type.GetTypeInfo().IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value))
                return value;
            if (type.GetTypeInfo().IsEnum)
                return value is string ? Enum.Parse(type, (string)value) : Enum.ToObject(type, value);
            // For example, "00:05:00" parses to five minutes regardless of the current culture.
            if (type == typeof(TimeSpan) && value is string)
                return TimeSpan.Parse((string)value, System.Globalization.CultureInfo.InvariantCulture);
            return Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Affects objects constructed later and the serialization of existing ones. An existing
        /// object keeps its old value, but if that value equals the old default it now differs from
        /// the new default and gets written. propName has to name a public property of the runtime
        /// type.
        /// </summary>
        protected void UpdatePropDefault(string propName, object defaultValue)
        {
            var type = GetType();
            var prop = type.GetProperty(propName);
            UpdatedDefaults[DefaultKey(prop)] = defaultValue;
        }

        /// <summary>
        /// Called after every Deserialize and by SettingStorage.LoadSettings on fresh instances.
        /// </summary>
        public virtual void Initialize() { }

        public virtual void OnSerializing() { }

        public virtual void OnSerialized() { }

        public string Serialize()
        {
            var serialized = SerializeAsJObject();
            var str = JsonConvert.SerializeObject(serialized, Formatting.Indented);

            return str;
        }

        public JObject SerializeAsJObject()
        {
            var parent = new JObject();
            LoadJObject(GetType(), this, parent);

            return parent;
        }

        /// <summary>
        /// Values of these types are written directly as JSON values.
        /// </summary>
        private bool IsPrimitive(System.Type type)
        {
            return type.GetTypeInfo().IsPrimitive ||
                type == typeof(decimal) ||
                type == typeof(string) ||
                type == typeof(TimeSpan) ||
                type == typeof(DateTime) ||
                type.GetTypeInfo().IsEnum;
        }

        /// <summary>
        /// Covers generic types whose value implements IList; arrays are not generic and go to the
        /// nested-object path.
        /// </summary>
        private static bool IsList(System.Type type, Object value)
        {
            return type.GetTypeInfo().IsGenericType && value is IList;
        }

        /// <summary>
        /// Fill JObject using reflection. Only add non-default values.
        /// </summary>
        private void LoadJObject(System.Type type, Object value, JObject parent)
        {
            // The runtime type replaces the declared one, so properties added by a subclass are
            // included.
            if (value != null)
                type = value.GetType();

            if (value != null && value is SettingsBase)
            {
                ((SettingsBase)value).OnSerializing();
            }

            var props = type
                .GetProperties()
                .Where(prop => prop.IsDefined(typeof(SettingAttribute)));

            foreach (var prop in props)
            {
                // don't serialize default settings
                var defaultValue = GetPropertyDefault(prop);

                var v = prop.GetValue(value);

                // Defaults are already converted to the property type, so a "5" default compares
                // equal to 5.0 and is skipped. A list property with a null default and an empty
                // list value is written as [].
                if (!Equals(defaultValue, v))
                {
                    if (IsPrimitive(prop.PropertyType))
                    {
                        parent.Add(prop.Name, new JValue(v));
                    }
                    else if (IsList(prop.PropertyType, v))
                    {
                        var vlist = (IEnumerable)v;
                        var jArr = new JArray();
                        foreach (var item in vlist)
                        {
                            // Nulls and primitive items become plain values; other items are
                            // walked recursively, which writes only their own marked, non-default
                            // properties.
                            if (item == null || IsPrimitive(item.GetType()))
                            {
                                jArr.Add(new JValue(item));
                                continue;
                            }
                            var jobj = new JObject();
                            LoadJObject(item.GetType(), item, jobj);
                            jArr.Add(jobj);
                        }
                        parent.Add(prop.Name, jArr);
                    }
                    else if (v is JObject)
                    {
                        parent.Add(prop.Name, (JObject)v);
                    }
                    else if (v is ExpandoObject)
                    {
                        // Expando objects are converted whole; their members have no defaults to
                        // compare against.
                        var obj = JObject.FromObject(v);
                        parent.Add(prop.Name, obj);
                    }
                    else
                    {
                        var jobj = new JObject();
                        LoadJObject(prop.PropertyType, v, jobj);
                        parent.Add(prop.Name, jobj);
                    }
                }
            }

            if (value != null && value is SettingsBase)
            {
                ((SettingsBase)value).OnSerialized();
            }
        }

        /// <summary>
        /// Copies only properties whose attribute allows it, and requires the exact same runtime
        /// type. The copy is shallow, so reference values end up shared between both objects.
        /// </summary>
        public virtual void CopyFrom(SettingsBase copyFrom)
        {
            if (copyFrom.GetType() != this.GetType())
                throw new Exception("Source is not of same type!");

            var props = GetType()
                .GetProperties()
                .Where(prop => prop.IsDefined(typeof(SettingAttribute)));

            foreach (var prop in props)
            {
                // Only the first attribute's CanCopy counts when a property carries several
                // attributes.
                var attr = (SettingAttribute)prop
                    .GetCustomAttributes(typeof(SettingAttribute), false)
                    .FirstOrDefault();

                if (attr.CanCopy)
                {
                    prop.SetValue(this, prop.GetValue(copyFrom));
                }
            }
        }

        public static T Deserialize<T>(string json)
            where T : SettingsBase
        {
            var settings = JsonConvert.DeserializeObject<T>(json);
            settings.Initialize();

            return settings;
        }

        public static T Deserialize<T>(JObject json)
            where T : SettingsBase
        {
            var settings = json.ToObject<T>();
            settings.Initialize();

            return settings;
        }

        /// <summary>
        /// The type must derive from SettingsBase, because Initialize is called on the result.
        /// </summary>
        public static object Deserialize(JObject json, Type type)
        {
            var settings = json.ToObject(type);
            (settings as SettingsBase).Initialize();

            return settings;
        }

        public static object Deserialize(string json, Type type)
        {
            var settings = JsonConvert.DeserializeObject(json, type);
            (settings as SettingsBase).Initialize();

            return settings;
        }

        /// <summary>
        /// Only keys present in the JSON overwrite values, and Initialize is not called.
        /// </summary>
        public static void DeserializeInto(string json, object intoObject)
        {
            JsonConvert.PopulateObject(json, intoObject);
        }
    }
}
