/*
 * Exposes a range input's min, max, step and value attributes as floats. When an attribute is
 * absent they fall back to 0, 100, 1 and the midpoint of Min and Max. Setters write
 * invariant-culture text only when the parsed value differs. Attribute mutations reach
 * ProcessMutation, which runs the base handling and then invokes the delegate matching the changed
 * attribute with its freshly parsed value.
 */
using AngleSharp.Dom;
using AngleSharp.Html.Dom;
using App.Metrics;
using System;
using System.Globalization;
using System.Reflection;

namespace Seldevel.ScriptedDOMPage
{
    [Obfuscation(ApplyToMembers = true)]
    public class RangeControlHtmlElement : ControlHtmlElement
    {
        /// <summary>
        /// These are plain public delegate fields rather than events, so any holder can replace or
        /// invoke them; each is invoked only from ProcessMutation.
        /// </summary>
        public Action<RangeControlHtmlElement, float> MinChanged;
        public Action<RangeControlHtmlElement, float> MaxChanged;
        public Action<RangeControlHtmlElement, float> StepChanged;
        public Action<RangeControlHtmlElement, float> ValueChanged;

        [Obfuscation(Exclude = true)]
        public new IHtmlInputElement HtmlElement => base.HtmlElement as IHtmlInputElement;

        public float Min
        {
            get => ParseAttribute("min", 0f);
            set 
            {
                // The comparison uses the parsed value, defaults included: with no min attribute,
                // setting Min to 0 writes nothing.
                if (Min != value)
                {
                    HtmlElement.SetAttribute("min", value.ToString(CultureInfo.InvariantCulture));
                }
            }
        }
        public float Max
        {
            get => ParseAttribute("max", 100f);
            set
            {
                if (Max != value)
                {
                    HtmlElement.SetAttribute("max", value.ToString(CultureInfo.InvariantCulture));
                }
            }
        }
        public float Step
        {
            get => ParseAttribute("step", 1f);
            set
            {
                if (Step != value)
                {
                    HtmlElement.SetAttribute("step", value.ToString(CultureInfo.InvariantCulture));
                }
            }
        }

        public float Value
        {
            // With no value attribute the default is the midpoint, e.g. min 10 and max 20 give 10
            // + (20 - 10) / 2 = 15.
            get => ParseAttribute("Value", Min + (Max - Min) / 2f);
            set
            {
                if (Value != value)
                {
                    HtmlElement.SetAttribute("Value", value.ToString(CultureInfo.InvariantCulture));
                }
            }
        }

        private float ParseAttribute(string name, float defaultValue)
        {
            var text = HtmlElement.GetAttribute(name);
            // Invariant culture keeps "1.5" readable whatever the thread culture; text that is not
            // a number makes float.Parse throw.
            return text == null ? defaultValue : float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        public override string Type => "range";

        public RangeControlHtmlElement(AngleSharp.Html.Dom.IHtmlInputElement htmlElement, ActionInvoker invokeOnUIThread) : base(htmlElement, invokeOnUIThread)
        {
        }

        protected override void ProcessMutation(IMutationRecord record)
        {
            base.ProcessMutation(record);

            // Child-list and other mutation kinds are ignored; only the four attribute names below
            // invoke anything.
            if (record.Type == "attributes")
            {
                switch (record.AttributeName)
                {
                    case "min":
                        MinChanged?.Invoke(this, Min);
                        break;
                    case "max":
                        MaxChanged?.Invoke(this, Max);
                        break;
                    case "step":
                        StepChanged?.Invoke(this, Step);
                        break;
                    case "value":
                        ValueChanged?.Invoke(this, Value);
                        break;
                }
            }
        }
    }
}
