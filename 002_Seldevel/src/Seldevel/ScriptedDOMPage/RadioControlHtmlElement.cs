/*
 * Narrows the checkable wrapper to radio inputs and exposes the input's name attribute as its
 * group name.
 */
using AngleSharp.Html.Dom;
using App.Metrics;
using System;
using System.Reflection;

namespace Seldevel.ScriptedDOMPage
{
    [Obfuscation(ApplyToMembers = true)]
    public class RadioControlHtmlElement : CheckableControlHtmlElement
    {
        [Obfuscation(Exclude = true)]
        public new IHtmlInputElement HtmlElement => base.HtmlElement;
        public string GroupName
        {
            get => HtmlElement.Name;
            set
            {
                // Assigning the current name does nothing, and no event is raised either way.
                if(GroupName != value)
                {
                    HtmlElement.Name = value;
                }
            }
        }

        public override string Type => "radio";

        public RadioControlHtmlElement(IHtmlInputElement htmlElement, ActionInvoker invokeOnUIThread) : base(htmlElement, invokeOnUIThread)
        {
            // The base constructor already accepts checkbox or radio, so this check only turns
            // away checkboxes.
            if (htmlElement.Type != "radio")
                throw new ArgumentException("Type must be checkbox or radio");
        }
    }
}
