using System;
using System.Drawing;
using System.Reflection;
using AngleSharp.Dom;
using AngleSharp.Html.Dom;
using Annotations;
using App.Metrics;
using LiteHtmlSharp;

namespace Seldevel.ScriptedDOMPage
{
    // A form control of a DOM page (input, button, select, textarea) that the host shows as a native control. It is
    // marked with its ident (DomPageHost.ControlIdentAttribute), follows the element's changes (ProcessMutation, on the
    // invoker's thread) and raises Clicked and Changed for the page's onclick and onchange scripts.
    [Obfuscation(ApplyToMembers = true)]
    public abstract class ControlHtmlElement
    {
        private static int lastTagIdent;

        private readonly ActionInvoker invokeOnUIThread;
        private readonly MutationObserver observer;

        public IHtmlElement HtmlElement { get; }

        public int LiteHtmlTagIdent { get; }

        public Container LiteHtmlContainer { get; set; }

        public abstract string Type { get; }

        public string ID => HtmlElement.Id;

        public string OnClickExpression => HtmlElement.GetAttribute("onclick");

        public string OnChangeExpression => HtmlElement.GetAttribute("onchange");

        public bool IsDisabled => HtmlElement.HasAttribute("disabled");

        // Where the renderer put the element.
        public Point Position { get; private set; }

        public Size Size { get; private set; }

        public event Action<ControlHtmlElement> Clicked;
        public event Action<ControlHtmlElement> Changed;
        public event Action<ControlHtmlElement, Point> RenderedPositionChanged;
        public event Action<ControlHtmlElement, Size> SizeChanged;
        public event Action<ControlHtmlElement> RemovedFromDom;
        public event Action<ControlHtmlElement> IsDisabledStateChanged;
        public event Action<ControlHtmlElement, IHtmlElement, string> AttributeChanged;
        public event Action<ControlHtmlElement> GainedFocus;

        protected ControlHtmlElement(IHtmlElement htmlElement, ActionInvoker invokeOnUIThread)
        {
            HtmlElement = htmlElement;
            this.invokeOnUIThread = invokeOnUIThread;
            LiteHtmlTagIdent = System.Threading.Interlocked.Increment(ref lastTagIdent);
            htmlElement.SetAttribute(DomPageHost.ControlIdentAttribute, LiteHtmlTagIdent.ToString());
            htmlElement.AddEventListener("click", (sender, ev) => Clicked?.Invoke(this));
            observer = new MutationObserver((records, o) => Invoke(() =>
            {
                foreach (IMutationRecord record in records)
                {
                    ProcessMutation(record);
                }
            }));
            observer.Connect(htmlElement, true, true, true, true, null, null, null);
        }

        private void Invoke(Action action)
        {
            if (invokeOnUIThread == null)
            {
                action();
            }
            else
            {
                invokeOnUIThread(action);
            }
        }

        protected virtual void ProcessMutation(IMutationRecord record)
        {
        }

        protected void RaiseChanged()
        {
            Changed?.Invoke(this);
        }

        public void SetRect(int x, int y, int width, int height)
        {
            Position = new Point(x, y);
            Size = new Size(width, height);
            RenderedPositionChanged?.Invoke(this, Position);
            SizeChanged?.Invoke(this, Size);
        }

        public void DoAttributeChanged(ControlHtmlElement control, IHtmlElement element, string attributeName)
        {
            AttributeChanged?.Invoke(control, element, attributeName);
            if (attributeName == "disabled")
            {
                IsDisabledStateChanged?.Invoke(control);
            }
        }

        // The element takes the page's focus (its native control follows), or gives it up.
        public void Focus()
        {
            HtmlElement.DoFocus();
            GainedFocus?.Invoke(this);
        }

        public void Blur()
        {
            HtmlElement.DoBlur();
        }

        public void TriggerRemovedFromDom()
        {
            observer.Disconnect();
            RemovedFromDom?.Invoke(this);
        }
    }
}
