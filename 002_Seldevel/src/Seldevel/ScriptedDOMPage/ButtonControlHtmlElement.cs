using AngleSharp.Dom;
using AngleSharp.Html.Dom;
using App.Metrics;
using System;
using System.Reflection;

namespace Seldevel.ScriptedDOMPage
{
    [Obfuscation(ApplyToMembers = true)]
    public class ButtonControlHtmlElement : ControlHtmlElement
    {
        /// <summary>
        /// The constructor guarantees the element is one of these two, so exactly one of these
        /// properties is non-null.
        /// </summary>
        private IHtmlButtonElement AsButtonElement => HtmlElement is IHtmlButtonElement ? HtmlElement as IHtmlButtonElement : null;
        private IHtmlInputElement AsInputElement => HtmlElement is IHtmlInputElement ? HtmlElement as IHtmlInputElement : null;

        public event Action<ControlHtmlElement, string> ValueChanged;

        public string Value
        {
            // An input reports its attribute. A button reports the attribute when it is non-empty,
            // otherwise its text content.
            get => AsInputElement != null ? AsInputElement.GetAttribute("Value") :
                (string.IsNullOrEmpty(AsButtonElement.GetAttribute("Value")) ? AsButtonElement.TextContent : AsButtonElement.GetAttribute("Value"));
            set
            {
                // Assigning the current value changes nothing and raises no event.
                if (Value != value)
                {
                    // Writes to the same place the getter reads from, so a button without a value
                    // attribute has its text replaced.
                    if (AsInputElement != null)
                        AsInputElement.SetAttribute("Value", value);
                    else if (!string.IsNullOrEmpty(AsButtonElement.GetAttribute("Value")))
                        AsButtonElement.SetAttribute("Value", value);
                    else
                        AsButtonElement.TextContent = value;

                    ValueChanged?.Invoke(this, value);
                }
            }
        }

        public override string Type => "button";

        public ButtonControlHtmlElement(AngleSharp.Html.Dom.IHtmlElement htmlElement, ActionInvoker invokeOnUIThread) 
            : base(htmlElement, invokeOnUIThread)
        {
            // Accepts any button element, but an input element only when its type is "button".
            if (!(htmlElement is IHtmlInputElement) && !(htmlElement is IHtmlButtonElement) ||
                ((htmlElement is IHtmlInputElement) && ((htmlElement as IHtmlInputElement).Type != "button")))
                throw new ArgumentException("Must be a HTML Button/Input Element");
        }

        public void Click()
        {
            (AsInputElement as IHtmlElement)?.DoClick();
            (AsButtonElement as IHtmlElement)?.DoClick();
        }

        protected override void ProcessMutation(IMutationRecord record)
        {
            base.ProcessMutation(record);

            // Reports changes made directly in the DOM, passing the value re-read through the
            // getter.
            if (record.Type == "attributes" && record.AttributeName == "value")
            {
                ValueChanged?.Invoke(this, Value);
            }
            else if (record.Type == "characterData")
            {
                ValueChanged?.Invoke(this, Value);
            }
        }
    }
}
