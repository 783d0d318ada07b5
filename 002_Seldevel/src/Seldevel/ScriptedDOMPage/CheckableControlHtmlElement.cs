/*
 * Wraps a checkbox or radio input whose checked state lives in the "checked" attribute. Setting
 * IsChecked to a new state edits that attribute, then notifies IsCheckedStateChanged listeners,
 * then raises the base change notification.
 */
using AngleSharp.Dom;
using AngleSharp.Html.Dom;
using App.Metrics;
using System;
using System.Reflection;

namespace Seldevel.ScriptedDOMPage
{
    [Obfuscation(ApplyToMembers = true)]
    public class CheckableControlHtmlElement : ControlHtmlElement
    {
        public CheckableControlHtmlElement(IHtmlInputElement htmlElement, ActionInvoker invokeOnUIThread) : base(htmlElement, invokeOnUIThread)
        {
            if (htmlElement.Type != "checkbox" && htmlElement.Type != "radio")
                throw new ArgumentException("Type must be checkbox or radio");
        }

        [Obfuscation(Exclude = true)]
        public new IHtmlInputElement HtmlElement => base.HtmlElement as IHtmlInputElement;

        public event Action<CheckableControlHtmlElement> IsCheckedStateChanged;

        public bool IsChecked
        {
            get => HtmlElement.HasAttribute("checked");
            set
            {
                // Comparing first means assigning the current state edits nothing and raises no
                // events.
                if(IsChecked != value)
                {
                    if (value)
                        HtmlElement.SetAttribute("checked", "checked");
                    else
                        HtmlElement.RemoveAttribute("checked");

                    IsCheckedStateChanged?.Invoke(this);
                    RaiseChanged();
                }
            }
        }

        public override string Type => "checkbox";

        /// <summary>
        /// Adds nothing to the base handling, so a "checked" attribute changed elsewhere raises no
        /// IsCheckedStateChanged here.
        /// </summary>
        protected override void ProcessMutation(IMutationRecord record)
        {
            base.ProcessMutation(record);
        }
    }
}
