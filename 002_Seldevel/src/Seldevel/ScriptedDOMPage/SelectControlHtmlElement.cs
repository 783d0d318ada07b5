/*
 * Wraps a select element, reading its options and selection from the option children's "selected"
 * attributes. DOM mutations that touch the children, the selected, sel-option or editable
 * attributes lead to CheckOptionsChanged. That method compares a fresh option snapshot and the
 * selected index with the last ones seen and raises OptionsChanged and SelectedIndexChanged for
 * whichever differs. It then raises the base change notification once if anything did. The
 * SelectedOptionIndex and Text setters raise their own events directly.
 */
using AngleSharp.Dom;
using AngleSharp.Html.Dom;
using App.Metrics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Seldevel.ScriptedDOMPage
{
    /// <summary>
    /// The HTML &lt;select&gt; element represents a control that provides a menu of options.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class SelectControlHtmlElement : ControlHtmlElement
    {
        /// <summary>
        /// int.MaxValue never equals a real index or -1, so the first check always raises
        /// SelectedIndexChanged.
        /// </summary>
        private int _lastSelectedIndexChange = int.MaxValue;
        /// <summary>
        /// Starts empty, so the first check raises OptionsChanged only if the select already has
        /// options.
        /// </summary>
        private List<SelectOption> _lastOptions = new List<SelectOption>();

        [Obfuscation(Exclude = true)]
        public new IHtmlSelectElement HtmlElement => base.HtmlElement as IHtmlSelectElement;

        public event Action<SelectControlHtmlElement> OptionsChanged;
        public event Action<SelectControlHtmlElement> SelectedIndexChanged;
        public event Action<SelectControlHtmlElement, string> TextChanged;

        /// <summary>
        /// Builds a new list on each call, one entry per option in DOM order.
        /// </summary>
        public List<SelectOption> GetOptions()
        {
            List<SelectOption> result = new List<SelectOption>();
            foreach (IHtmlOptionElement e in HtmlElement.Options)
                result.Add(SelectOption.FromElement(e));

            return result;
        }

        public int OptionCount => HtmlElement.Options.Length;

        public bool IsEditable
        {
            get => HtmlElement.HasAttribute("editable");
            set
            {
                if (IsEditable != value)
                {
                    if (value)
                        HtmlElement.SetAttribute("editable", "editable");
                    else
                        HtmlElement.RemoveAttribute("editable");
                }
            }
        }

        /// <summary>
        /// The wrapping lambda is not kept, so a callback added here cannot be removed with -=.
        /// </summary>
        public void SubscribeSelectedIndexChange(Action<ControlHtmlElement> callback)
        {
            SelectedIndexChanged += c => callback(c);
        }

        public SelectControlHtmlElement(AngleSharp.Html.Dom.IHtmlElement htmlElement, ActionInvoker invokeOnUIThread) 
            : base(htmlElement, invokeOnUIThread)
        {
            if (!(htmlElement is IHtmlSelectElement))
                throw new ArgumentException("Must be a HTML Select Element");
        }

        private void CheckOptionsChanged()
        {
            List<SelectOption> options = GetOptions();
            bool isChanged = false;
            // Example: a last snapshot of [A, B] and a current [A, B, C] differ in count, so the
            // snapshot is replaced and OptionsChanged fires; equal counts fall through to pairwise
            // AreSame.
            if (options.Count != _lastOptions.Count) isChanged = true;
            else
            {
                for(int i = 0; i < options.Count; i++)
                {
                    if (!options[i].AreSame(_lastOptions[i])) isChanged = true;
                }
            }

            if (isChanged)
            {
                _lastOptions = options;
                OptionsChanged?.Invoke(this);
            }

            int index = SelectedOptionIndex;
            if (_lastSelectedIndexChange != index)
            {
                _lastSelectedIndexChange = index;
                SelectedIndexChanged?.Invoke(this);
                isChanged = true;
            }

            // One RaiseChanged covers both kinds of change, so an option edit plus a selection
            // move notifies once.
            if (isChanged) base.RaiseChanged();
        }

        protected override void ProcessMutation(IMutationRecord record)
        {
            base.ProcessMutation(record);
            if (record.Type == "childList" || record.AttributeName == "selected" || record.AttributeName == "sel-option")
            {
                CheckOptionsChanged();
            }

            // Compared case-insensitively; the null-conditional covers childList records, which
            // carry no attribute name.
            if (record.AttributeName?.ToLower() == "editable")
            {
                CheckOptionsChanged();
            }
        }


        /// <summary>
        /// Gets the value of the currently selected option
        /// </summary>
        public string SelectionOptionValue
        {
            get => HtmlElement.Options.Where(o => o.HasAttribute("selected"))
                    ?.FirstOrDefault()?.Value;
        }

        public string Text
        {
            // Reads the select's own "Value" attribute, which among the code here only the Text
            // setter writes.
            get => HtmlElement?.GetAttribute("Value");
            set
            {
                if (Text != value)
                {
                    if(HtmlElement != null)
                        HtmlElement.SetAttribute("Value", value);
                    TextChanged?.Invoke(this, value);
                    RaiseChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the currently selected option. If this value is -1, no option is selected.
        /// </summary>
        public int SelectedOptionIndex
        {
            // Index of the first option carrying the selected attribute, or -1 when none does.
            get => HtmlElement.Options.ToList().FindIndex(o => o.HasAttribute("selected"));

            set
            {
                if (SelectedOptionIndex != value)
                {
                    // A value outside 0..count-1 matches no option, so every selected attribute is
                    // removed; setting -1 on three options leaves the getter returning -1.
                    for (int i = 0; i < HtmlElement.Options.Count(); i++)
                    {
                        if (i == value)
                        {
                            HtmlElement.Options.ElementAt(i).SetAttribute("selected", "selected");
                        }
                        else
                        {
                            HtmlElement.Options.ElementAt(i).RemoveAttribute("selected");
                        }
                    }
                    SelectedIndexChanged?.Invoke(this);
                    RaiseChanged();
                }
            }
        }

        public override string Type => "select";
    }
}
