/*
 * Pairs a button label with a value for the alert helpers, which show the label and return or
 * invoke the chosen value; both parts are fixed at construction.
 */
using System;
namespace Controls
{
    public class NamedValue<T0>
    {
        string _name;

        public string GetName()
        {
            return this._name;
        }

        private void SetName(string value)
        {
            this._name = value;
        }

        T0 _obj;

        public T0 GetValue()
        {
            return this._obj;
        }

        private void SetValue(T0 value)
        {
            this._obj = value;
        }

        public NamedValue(string name, T0 obj)
        {
            this.SetName(name);
            this.SetValue(obj);
        }

        public static NamedValue<T0> Create(string name, T0 obj)
        {
            return new NamedValue<T0>(name, obj);
        }
    }
    public class ActionButton : NamedValue<Action>
    {
        public ActionButton(string name, Action action) : base(name, action)
        {
        }
        public static new ActionButton Create(string name, Action action = null)
        {
            // A null action becomes an empty delegate, so invoking the chosen button never meets
            // null.
            return new ActionButton(name, action ?? new Action(delegate { }));
        }
    }
}
