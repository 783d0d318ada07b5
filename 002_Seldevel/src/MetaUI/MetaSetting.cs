using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Seldevel.Settings;

namespace MetaUI
{
    // One node of a settings tree the editor pages work on: a value (String … Timespan), a list (its items are the
    // children) or a group (None: the settings of an object, by property name). Paths name nodes from here, dot-separated.
    [Obfuscation(ApplyToMembers = true)]
    public class MetaSetting
    {
        public string Name { get; set; }

        public MetaSettingType Type { get; set; }

        public object Value { get; set; }

        public List<MetaSetting> Children { get; set; } = new List<MetaSetting>();

        [JsonIgnore]
        public MetaSetting Parent { get; set; }

        [JsonIgnore]
        public string ValueStr => Value?.ToString();

        public event SettingChangedHandler OnChange;

        public MetaSetting this[string path] => GetSetting(path);

        public MetaSetting GetSetting(string path)
        {
            MetaSetting setting = this;
            foreach (string name in path.Split('.'))
            {
                setting = setting.Children.FirstOrDefault(c => c.Name == name);
                if (setting == null)
                {
                    return null;
                }
            }
            return setting;
        }

        public T GetValue<T>()
        {
            return (T)ConvertValue(Value, typeof(T));
        }

        public void SetValue(object value)
        {
            Value = value;
            OnChange?.Invoke(this);
        }

        public void AddChild(MetaSetting child)
        {
            child.Parent = this;
            Children.Add(child);
        }

        // Adds the setting, or the part of it this node's child of the same name lacks; reset replaces that child whole.
        public void AddWithChildren(MetaSetting setting, bool reset)
        {
            MetaSetting existing = Children.FirstOrDefault(c => c.Name == setting.Name);
            if (existing == null || reset)
            {
                if (existing != null)
                {
                    Children.Remove(existing);
                }
                AddChild(setting);
                return;
            }
            foreach (MetaSetting child in setting.Children.ToList())
            {
                existing.AddWithChildren(child, false);
            }
        }

        public MetaSetting Copy(MetaSetting target, bool shallow)
        {
            target.Name = Name;
            target.Type = Type;
            target.Value = Value;
            if (!shallow)
            {
                foreach (MetaSetting child in Children)
                {
                    target.AddChild(child.Copy(new MetaSetting(), false));
                }
            }
            return target;
        }

        // Writes the children's values into the object's properties (or dictionary entries) of the same names.
        public void Save(object target)
        {
            if (target is IDictionary<string, object> entries)
            {
                foreach (MetaSetting child in Children)
                {
                    entries.TryGetValue(child.Name, out object current);
                    entries[child.Name] = child.ToObject(current, current?.GetType() ?? typeof(object));
                }
                return;
            }
            foreach (MetaSetting child in Children)
            {
                PropertyInfo property = target.GetType().GetProperties().FirstOrDefault(p => p.Name == child.Name && p.CanRead && p.GetIndexParameters().Length == 0);
                if (property == null)
                {
                    continue;
                }
                object value = child.ToObject(property.GetValue(target), property.PropertyType);
                if (property.CanWrite)
                {
                    property.SetValue(target, value);
                }
            }
        }

        private object ToObject(object current, Type type)
        {
            switch (Type)
            {
                case MetaSettingType.None:
                    object group = current ?? (type == typeof(object) ? new ExpandoObject() : Activator.CreateInstance(type));
                    Save(group);
                    return group;
                case MetaSettingType.List:
                    Type listType = type.IsArray ? typeof(List<>).MakeGenericType(type.GetElementType())
                        : type.IsInterface && type.IsGenericType ? typeof(List<>).MakeGenericType(type.GetGenericArguments()[0])
                        : type.IsInterface || type == typeof(object) ? typeof(List<object>) : type;
                    Type itemType = listType.IsGenericType ? listType.GetGenericArguments()[0] : typeof(object);
                    IList list = (IList)Activator.CreateInstance(listType);
                    foreach (MetaSetting child in Children)
                    {
                        list.Add(child.ToObject(null, itemType));
                    }
                    return type.IsArray ? listType.GetMethod("ToArray").Invoke(list, null) : list;
                default:
                    return ConvertValue(Value, type);
            }
        }

        private static object ConvertValue(object value, Type type)
        {
            if (value == null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            return JToken.FromObject(value).ToObject(type);
        }

        // The node of a value, read as the editor pages get it: the settings of an object are its [Setting] properties, or
        // with MetaSettingOption(OptOut) all it can write, less the [MetaSettingIgnore] ones.
        internal static MetaSetting FromObject(string name, object value, Type type)
        {
            type = value?.GetType() ?? type;
            MetaSetting setting = new MetaSetting { Name = name, Type = TypeOf(type) };
            if (setting.Type == MetaSettingType.List)
            {
                foreach (object item in (IEnumerable)value ?? new object[0])
                {
                    setting.AddChild(FromObject((item?.GetType() ?? typeof(object)).Name, item, typeof(object)));
                }
            }
            else if (setting.Type != MetaSettingType.None)
            {
                setting.Value = type.IsEnum ? value.ToString() : value;
            }
            else if (value is IDictionary<string, object> entries)
            {
                foreach (KeyValuePair<string, object> entry in entries)
                {
                    setting.AddChild(FromObject(entry.Key, entry.Value, typeof(object)));
                }
            }
            else if (value != null)
            {
                bool optOut = type.GetCustomAttribute<MetaSettingOptionAttribute>(true)?.Inclusion == MemberInclusion.OptOut;
                foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (property.CanRead && property.GetIndexParameters().Length == 0 && !property.IsDefined(typeof(MetaSettingIgnoreAttribute))
                        && (optOut ? property.CanWrite : property.IsDefined(typeof(SettingAttribute))))
                    {
                        setting.AddChild(FromObject(property.Name, property.GetValue(value), property.PropertyType));
                    }
                }
            }
            return setting;
        }

        private static MetaSettingType TypeOf(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string) || type.IsEnum) return MetaSettingType.String;
            if (type == typeof(bool)) return MetaSettingType.Bool;
            if (type == typeof(short)) return MetaSettingType.Int16;
            if (type == typeof(int)) return MetaSettingType.Int32;
            if (type == typeof(long)) return MetaSettingType.Int64;
            if (type == typeof(ushort)) return MetaSettingType.UInt16;
            if (type == typeof(uint)) return MetaSettingType.UInt32;
            if (type == typeof(ulong)) return MetaSettingType.UInt64;
            if (type == typeof(float)) return MetaSettingType.Float;
            if (type == typeof(double)) return MetaSettingType.Double;
            if (type == typeof(decimal)) return MetaSettingType.Decimal;
            if (type == typeof(DateTime)) return MetaSettingType.DateTime;
            if (type == typeof(TimeSpan)) return MetaSettingType.Timespan;
            if (type == typeof(byte)) return MetaSettingType.Byte;
            if (typeof(IDictionary<string, object>).IsAssignableFrom(type)) return MetaSettingType.None;
            if (typeof(IEnumerable).IsAssignableFrom(type)) return MetaSettingType.List;
            return MetaSettingType.None;
        }
    }
}
