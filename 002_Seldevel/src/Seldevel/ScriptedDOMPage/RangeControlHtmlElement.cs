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
        public Action<RangeControlHtmlElement, float> MinChanged;
        public Action<RangeControlHtmlElement, float> MaxChanged;
        public Action<RangeControlHtmlElement, float> StepChanged;
        public Action<RangeControlHtmlElement, float> ValueChanged;

        [Obfuscation(Exclude = true)]
        public new IHtmlInputElement HtmlElement => base.HtmlElement as IHtmlInputElement;

        public float Min
        {
            get => float.Parse(HtmlElement.GetAttribute("min"), NumberStyles.Float, CultureInfo.InvariantCulture);
            set 
            {
                if (Min != value)
                {
                    HtmlElement.SetAttribute("min", value.ToString(CultureInfo.InvariantCulture));
                }
            }
        }
        public float Max
        {
            get => float.Parse(HtmlElement.GetAttribute("max"), NumberStyles.Float, CultureInfo.InvariantCulture);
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
            get => float.Parse(HtmlElement.GetAttribute("step"), NumberStyles.Float, CultureInfo.InvariantCulture);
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
            get => float.Parse(HtmlElement.GetAttribute("Value"), NumberStyles.Float, CultureInfo.InvariantCulture);
            set
            {
                if (Value != value)
                {
                    HtmlElement.SetAttribute("Value", value.ToString(CultureInfo.InvariantCulture));
                }
            }
        }

        public override string Type => "range";

        public RangeControlHtmlElement(AngleSharp.Html.Dom.IHtmlInputElement htmlElement, ActionInvoker invokeOnUIThread) : base(htmlElement, invokeOnUIThread)
        {
        }

        protected override void ProcessMutation(IMutationRecord record)
        {
            base.ProcessMutation(record);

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
