/*
 * Wraps a textarea or an input of type text, url, number or password. Child-list changes and value
 * attribute mutations raise TextChanged with the current Text and then the base change
 * notification. Placeholder mutations raise PlaceHolderChanged.
 */
using AngleSharp.Dom;
using AngleSharp.Html.Dom;
using App.Metrics;
using System;
using System.Linq;
using System.Reflection;

namespace Seldevel.ScriptedDOMPage
{
    [Obfuscation(ApplyToMembers = true)]
    public partial class TextBoxControlHtmlElement : ControlHtmlElement
    {
        public event Action<TextBoxControlHtmlElement, string> TextChanged;

        public Action<TextBoxControlHtmlElement, string> PlaceHolderChanged;

        public string Placeholder
        {
            get => HtmlElement.GetAttribute("Placeholder");
            set
            {
                // The setter raises PlaceHolderChanged itself, separately from any placeholder
                // mutation later handled in ProcessMutation.
                if (Placeholder != value)
                {
                    HtmlElement.SetAttribute("Placeholder", value);
                    PlaceHolderChanged?.Invoke(this, value);
                }
            }
        }

        public bool IsTextArea => HtmlElement is IHtmlTextAreaElement;

        public override string Type => "text";

        /// <summary>
        /// Null for a textarea, which is not an input element.
        /// </summary>
        public string InputType => (HtmlElement as IHtmlInputElement)?.Type;

        public TextBoxControlHtmlElement(AngleSharp.Html.Dom.IHtmlElement htmlElement, ActionInvoker invokeOnUIThread) 
            : base(htmlElement, invokeOnUIThread)
        {
            // && binds tighter than ||. This rejects anything that is neither an input nor a
            // textarea, and also inputs of other types, e.g. type "email".
            if (!(HtmlElement is IHtmlInputElement) && !(HtmlElement is IHtmlTextAreaElement) ||
                (HtmlElement is IHtmlInputElement) && 
                !new[] { "text", "url", "number", "password" }.Contains((HtmlElement as IHtmlInputElement).Type))
                throw new ArgumentException("Must be a HTML Text/TextArea Element");
        }

        protected override void ProcessMutation(IMutationRecord record)
        {
            base.ProcessMutation(record);

            // childList catches a textarea whose text lives in its child nodes.
            if (record.AttributeName == "value" || record.Type == "childList")
            {
                TextChanged?.Invoke(this, Text);
                RaiseChanged();
            }
            else if (record.AttributeName == "placeholder")
            {
                PlaceHolderChanged?.Invoke(this, Placeholder);
            }
        }
    }
}
