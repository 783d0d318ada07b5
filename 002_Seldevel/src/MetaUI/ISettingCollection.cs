/*
 * Untyped settings collection contract: items go in and come out as object through a non-generic
 * IEnumerator, alongside Clear, CreateElement and a string ElementName. SettingChangedHandler
 * passes the MetaSetting concerned.
 */
using System.Collections;
using System.Reflection;

namespace MetaUI
{
    [Obfuscation(ApplyToMembers = true)]
    public interface ISettingCollection
    {
        string ElementName { get; }

        void Clear();

        void Insert(object item);

        object CreateElement();

        IEnumerator GetEnumerator();
    }

    [Obfuscation(ApplyToMembers = true)]
    public delegate void SettingChangedHandler(MetaSetting setting);
}
