/*
 * Keeps an AngleSharp DOM alongside a LiteHtml container and binds form elements to control
 * wrappers, using an integer ident attribute shared by both. Elements reached by AttachControls
 * become controls stored in controlsByTagIdent, and each one gets a MutationObserver whose records
 * drive attach, detach and attribute updates. LiteHtml asks ShouldCreateElement and then
 * CreateElement to link its own elements back to those controls by ident. Clicks, changes and
 * protocol anchor clicks push an argument and then evaluate a script expression on the engine, so
 * Render2 must have run first. The Process methods only forward to the public events and
 * callbacks.
 */
using AngleSharp;
using AngleSharp.Dom;
using AngleSharp.Html.Dom;
using AngleSharp.Browser;
using AngleSharp.Common;
using AngleSharp.Html.Parser;
using aka;
using App.Metrics;
using FileWatch;
using LiteHtmlSharp;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Seldevel.ScriptedDOMPage;
using Seldevel.Utils;

namespace Annotations
{
    public partial class DomPageHost : IHtmlRenderer
    {
        /// <summary>
        /// The value is an integer ident. It joins an AngleSharp element, the matching LiteHtml
        /// element and the entry in controlsByTagIdent, and every lookup runs it through int.Parse,
        /// which throws on text that is not a number.
        /// </summary>
        public const string ControlIdentAttribute = "data-control-ident";

        private Container liteHtmlContainer;
        /// <summary>
        /// Shared by the Renderer getter and the write-only Engine setter. It stays null until
        /// Render2 assigns it, so any evaluation before that throws.
        /// </summary>
        private ScriptEngine2 expressionEvaluator;
        private HtmlParser htmlParser;
        private IHtmlDocument htmlDocument;

        public Container HtmlContainer { get => liteHtmlContainer; private set => liteHtmlContainer = value; }
        public ScriptEngine2 Renderer { get => expressionEvaluator; }
        public ScriptEngine2 Engine { set => expressionEvaluator = value; }

        public event Action<ControlHtmlElement> ControlCreated;
        public event Action<ControlHtmlElement> ControlLocated;
        public event Action<string> NewContentRequested;
        public event Action RefreshRequested;
        public event Action<string> AlertRequested;
        public event Action AddMessageRequested;
        public Action Rendered;
        public Action Loaded;
        public Action Resized;
        public Action Closed;
        public Action Focused;
        public Action Blurred;
        public Action Exited;

        private StringTransform timer;
        private Type[] callbackHolderTypes;
        private ActionInvoker actionInvoker;

        public StringTransform Timer { get => timer; set => timer = value; }

        /// <summary>
        /// The method is lazy: each pair of WebName and Encoding is produced only as the caller
        /// enumerates.
        /// </summary>
        private static IEnumerable<Tuple<string, Encoding>> GetBuiltInEncodings()
        {
            Encoding[] encodings = new[] { Encoding.UTF7, Encoding.UTF8, Encoding.UTF32, Encoding.ASCII, Encoding.Unicode, Encoding.BigEndianUnicode };
            foreach (Encoding encoding in encodings)
            {
                yield return Tuple.Create(encoding.WebName, encoding);
            }
        }

        /// <summary>
        /// Registry of live controls keyed by LiteHtmlTagIdent. Add throws on a duplicate ident, so
        /// binding the same element twice fails.
        /// </summary>
        Dictionary<int, ControlHtmlElement> controlsByTagIdent = new Dictionary<int, ControlHtmlElement>();

        /// <summary>
        /// The parser gets the synchronous event loop, so any work AngleSharp queues on its loop
        /// runs inline on the caller's thread. A null container throws on the first callback
        /// assignment.
        /// </summary>
        public DomPageHost(Container ctr, ActionInvoker invoker, Type[] callbackHolders)
        {
            callbackHolderTypes = callbackHolders;
            HtmlContainer = ctr;
            actionInvoker = invoker;
            HtmlContainer.ShouldCreateElementCallback = ShouldCreateElement;
            HtmlContainer.CreateElementCallback = CreateElement;
            HtmlContainer.AnchorClicked += LiteHtmlAnchorClicked;
            htmlParser = new HtmlParser(new HtmlParserOptions(), BrowsingContext.New(AngleSharp.Configuration.Default.With<IEventLoop>(context => new SynchronousEventLoop())));
        }

        private void LiteHtmlAnchorClicked(string href)
        {
            // The prefix test ignores case, but Split matches the prefix exactly. For "prefix" +
            // "save", the empty leading entry is dropped and [0] is "save". The argument pushed is
            // the whole href with the arg prefix, and it is pushed before evaluation so the script
            // can read it.
            if(href.StartsWith(Messages2.ProtocolPrefix, StringComparison.OrdinalIgnoreCase))
            {
                string action = href.Split(new[] { Messages2.ProtocolPrefix }, 2, StringSplitOptions.RemoveEmptyEntries)[0];
                Renderer.PushArgument(Messages2.ArgVarPrefix + href);
                Renderer.Evaluate(action);
            }
        }

        [Obfuscation(ApplyToMembers = true)]
        private class SynchronousEventLoop : IEventLoop
        {
            private class FinishedCancellable : ICancellable
            {
                public bool IsCompleted => true;

                public bool IsRunning => false;

                public void Cancel() { }
            }

            public void CancelAll() { }

            public void Shutdown() { }

            public void Spin() { }

            ICancellable IEventLoop.Enqueue(Action<System.Threading.CancellationToken> action, TaskPriority priority)
            {
                action(System.Threading.CancellationToken.None);
                return new FinishedCancellable();
            }
        }

        /// <summary>
        /// Maps names and code pages to the encodings reported by Encoding.GetEncodings. Names are
        /// lower-cased, so lookups ignore case, and a later entry with the same key overwrites an
        /// earlier one.
        /// </summary>
        private class CodePageProvider : EncodingProvider
        {
            private static bool registered;
            private readonly Dictionary<string, Encoding> encodingsByName = new Dictionary<string, Encoding>();
            private readonly Dictionary<int, Encoding> encodingsByCodePage = new Dictionary<int, Encoding>();

            private CodePageProvider()
            {
                foreach (EncodingInfo info in Encoding.GetEncodings())
                {
                    // Entries whose GetEncoding throws NotSupportedException are left out of both
                    // tables, and enumeration continues.
                    try
                    {
                        Encoding encoding = info.GetEncoding();
                        encodingsByName[info.Name.ToLowerInvariant()] = encoding;
                        encodingsByCodePage[info.CodePage] = encoding;
                    }
                    catch (NotSupportedException)
                    {
                    }
                }
            }

            public override Encoding GetEncoding(int codepage)
            {
                Encoding encoding;
                // An unknown code page falls back to UTF-8 rather than null, so every request gets
                // an encoding back.
                if (!encodingsByCodePage.TryGetValue(codepage, out encoding))
                {
                    return Encoding.UTF8;
                }
                return encoding;
            }

            public override Encoding GetEncoding(string name)
            {
                Encoding encoding;
                if (!encodingsByName.TryGetValue(name.ToLowerInvariant(), out encoding))
                {
                    return Encoding.UTF8;
                }
                return encoding;
            }

            public static void RegisterProvider()
            {
                // The static flag lets repeated calls register only one provider instance per
                // process.
                if (!registered)
                {
                    registered = true;
                    Encoding.RegisterProvider(new CodePageProvider());
                }
            }
        }

        /// <summary>
        /// Copies LiteHtml layout into each control by its tag ident. A control that LiteHtml has
        /// no ElementInfo for keeps its previous rect.
        /// </summary>
        public void RefreshControlRects()
        {
            foreach (ControlHtmlElement control in controlsByTagIdent.Values)
            {
                ElementInfo elementInfo = HtmlContainer.Document.GetElementInfo(control.LiteHtmlTagIdent);
                if(elementInfo != null)
                {
                    control.SetRect(elementInfo.PosX, elementInfo.PosY, elementInfo.Width, elementInfo.Height);
                }
            }
        }

        public void Render2()
        {
            // Replaces any earlier engine. The exposed types are four fixed ones plus the callback
            // holders. A null callbackHolderTypes makes Concat throw ArgumentNullException.
            Engine = new ScriptEngine2(null, new[] { typeof(string), typeof(DomPageHost), typeof(TimeSpanParser), typeof(AngleSharp.Configuration)}.Concat(callbackHolderTypes), false);
            Renderer.PushArgument(Messages2.EmptyFormState);
        }

        public void RenderDocument()
        {
            // Needs htmlDocument to be set, and LiteHtml receives the serialized root element, not
            // the live DOM.
            HtmlContainer.Render(htmlDocument.DocumentElement.OuterHtml);
        }

        /// <summary>
        /// Runs only when a document exists. Each control is told it is leaving the DOM before the
        /// map is emptied, so no control survives the clear without that notice.
        /// </summary>
        private void CleanBeforeDomClear()
        {
            if(htmlDocument != null)
            {
                foreach(ControlHtmlElement control in controlsByTagIdent.Values)
                {
                    control.TriggerRemovedFromDom();
                }
                controlsByTagIdent.Clear();
            }
        }

        private INode[] ParseFragment(IElement e, string content)
        {
            // The content is parsed in the context of e. The nodes are copied to an array before
            // appending, so the returned set stays fixed while AppendChild moves each node under
            // e.
            INodeList nodeList = htmlParser.ParseFragment(content, e);
            INode[] nodes = nodeList.ToArray();
            foreach(INode n in nodes)
            {
                e.AppendChild(n);
            }
            return nodes;
        }

        /// <summary>
        /// Depth-first search with the node before its children. An element that has the attribute
        /// but is not registered does not stop the search; its children are still checked.
        /// </summary>
        private ControlHtmlElement FindInElementChildren(INode child)
        {
            IHtmlElement el = child as IHtmlElement;
            if(el != null && el.HasAttribute(ControlIdentAttribute))
            {
                ControlHtmlElement element;
                if (controlsByTagIdent.TryGetValue(int.Parse(el.GetAttribute(ControlIdentAttribute)), out element))
                {
                    return element;
                }
            }
            return child.ChildNodes.Select(FindInElementChildren).FirstOrDefault(x => x != null);
        }

        private ControlHtmlElement TotalParseFragment(IElement e, string content)
        {
            INode[] nodes = ParseFragment(e, content);
            // Returns the first registered control among the new nodes in document order, or null
            // when none of them is bound.
            return nodes.Select(FindInElementChildren).FirstOrDefault(x => x != null);
        }

        private class ElementEntry
        {
            public int Order;
            public IElement Element;
        }

        /// <summary>
        /// With an invoker, the processing is handed to it; without one it runs directly on the
        /// calling thread.
        /// </summary>
        private void HtmlMutation(IMutationRecord[] records, MutationObserver observer)
        {
            if (actionInvoker == null)
            {
                ProcessMutations(records, observer);
                return;
            }
            actionInvoker.Invoke(() => ProcessMutations(records, observer));
        }

        /// <summary>
        /// Every HtmlElement in the subtree is offered for binding, the root first and then its
        /// descendants in order.
        /// </summary>
        private void AttachControls(INode node)
        {
            if (node is IHtmlElement)
            {
                AttachControlElement(node as IHtmlElement);
            }
            foreach (INode nchild in node.ChildNodes)
            {
                AttachControls(nchild);
            }
        }

        /// <summary>
        /// Mirrors AttachControls for removal. A registered control is notified and then dropped
        /// from the map, and children are walked whether or not the node itself was a control.
        /// </summary>
        private void ProcessRemovedExpression(INode node)
        {
            if (node is IHtmlElement)
            {
                var elem = node as IHtmlElement;
                if (elem.HasAttribute(ControlIdentAttribute) && controlsByTagIdent.TryGetValue(int.Parse(elem.GetAttribute(ControlIdentAttribute)), out var ctrl))
                {
                    ctrl.TriggerRemovedFromDom();
                    controlsByTagIdent.Remove(ctrl.LiteHtmlTagIdent);
                }
            }
            foreach (INode nchild in node.ChildNodes)
            {
                ProcessRemovedExpression(nchild);
            }
        }

        private void ProcessMutations(IMutationRecord[] records, MutationObserver observer)
        {
            // Only "childList" and "attributes" records have an effect; any other record type is
            // ignored.
            foreach (IMutationRecord record in records)
            {
                if (record.Type == "childList")
                {
                    if (record.Added != null)
                    {
                        foreach (INode node in record.Added)
                        {
                            AttachControls(node);
                        }
                    }

                    if (record.Removed != null)
                    {
                        foreach (INode node in record.Removed)
                        {
                            ProcessRemovedExpression(node);
                        }
                    }
                }
                else if (record.Type == "attributes")
                {
                    var elem = record.Target as IHtmlElement;
                    // The attribute change goes only to the control registered for the target
                    // element, along with the changed attribute's name.
                    if (elem != null && elem.HasAttribute(ControlIdentAttribute) && controlsByTagIdent.TryGetValue(int.Parse(elem.GetAttribute(ControlIdentAttribute)), out var ctrl))
                    {
                        ctrl.DoAttributeChanged(ctrl, elem, record.AttributeName);
                    }
                }
            }
        }

        void AttachControlElement(IHtmlElement htmlElement)
        {
            // Returns null for elements that are not controls, and then nothing is wired or
            // registered.
            ControlHtmlElement childBinding = CreateHtmlControlBinding(htmlElement);
            if (childBinding != null)
            {
                childBinding.LiteHtmlContainer = HtmlContainer;
                childBinding.Clicked += _Scriptable_OnClicked;
                childBinding.Changed += _Scriptable_OnChange;


                // The control is registered before ControlCreated fires, so handlers can already
                // look it up by ident.
                controlsByTagIdent.Add(childBinding.LiteHtmlTagIdent, childBinding);
                ControlCreated?.Invoke(childBinding);

                var mutationObserver = new MutationObserver(HtmlMutation);
                // Under AngleSharp's Connect order (childList, subtree, attributes), this observes
                // only attribute changes on this element, not its subtree.
                mutationObserver.Connect(htmlElement, false, false, true, null, null, null, null);
            }
        }
        private void _Scriptable_OnChange(ControlHtmlElement dsp)
        {
            // An empty or null expression is a no-op. Otherwise, for ID "age", the argument "age"
            // + ArgVarChanged is pushed and then the expression is evaluated.
            if(!string.IsNullOrEmpty(dsp.OnChangeExpression))
            {
                Renderer.PushArgument(dsp.ID + Messages2.ArgVarChanged);
                Renderer.Evaluate(dsp.OnChangeExpression);
            }
        }
        private void _Scriptable_OnClicked(ControlHtmlElement dsp)
        {
            // Same pattern as change handling, with the ArgVarClicked suffix.
            if(!string.IsNullOrEmpty(dsp.OnClickExpression))
            {
                Renderer.PushArgument(dsp.ID + Messages2.ArgVarClicked);
                Renderer.Evaluate(dsp.OnClickExpression);
            }
        }

        private ControlHtmlElement CreateHtmlControlBinding(IHtmlElement htmlElement)
        {
            if (htmlElement is IHtmlInputElement inputEl)
            {
                // Submit inputs are bound as text boxes. "file" throws ArgumentException, and any
                // other type, such as "hidden", returns null and stays unbound.
                string type = inputEl.Type;
                switch (type)
                {
                    case "text":
                    case "password":
                    case "search":
                    case "submit":
                        return new TextBoxControlHtmlElement(inputEl, actionInvoker);
                    case "checkbox":
                        return new CheckableControlHtmlElement(inputEl, actionInvoker);
                    case "radio":
                        return new RadioControlHtmlElement(inputEl, actionInvoker);
                    case "button":
                        return new ButtonControlHtmlElement(inputEl, actionInvoker);
                    case "range":
                       return new RangeControlHtmlElement(inputEl, actionInvoker);
                    case "file":
                        throw new ArgumentException("This type of control HtmlTag (file) is not supported.");
                    default:
                        return null;
                }
            }
            else if (htmlElement is IHtmlTextAreaElement)
            {
                return new TextBoxControlHtmlElement(htmlElement, actionInvoker);
            }
            else if (htmlElement is IHtmlSelectElement)
            {
                return new SelectControlHtmlElement(htmlElement, actionInvoker);
            }
            else if (htmlElement is IHtmlButtonElement)
            {
                return new ButtonControlHtmlElement(htmlElement, actionInvoker);
            }
            return null;
        }
        private bool ShouldCreateElement(string tag)
        {
            // The comparison ignores case. Only these four tags make LiteHtml call CreateElement.
            string tagName = tag.ToLowerInvariant();
            if(tagName == "input" || tagName == "button" || tagName == "textarea" || tagName == "select")
                return true;
            return false;
        }
        /// <summary>
        /// LiteHtml passes attributes as newline-separated name=value lines. For
        /// "type=text\ndata-control-ident=7", the loop reaches the ident line, and if 7 is
        /// registered it raises ControlLocated and returns 7. The first ident line decides, and 0
        /// means no control.
        /// </summary>
        private int CreateElement(string tag, string attributes, ElementInfo elementInfo)
        {
            if (string.IsNullOrEmpty(attributes))
            {
                return 0;
            }
            string[] commands = attributes.Split('\n');
            foreach (string command in commands)
            {
                // Splitting on '=' keeps only the text between the first and second '='. Lines
                // with no '=' are skipped.
                var pair = command.Split('=');
                if (pair.Length > 1)
                {
                    string property = pair[0].ToLower();
                    if (property == ControlIdentAttribute)
                    {
                        int litehtmlTagIdent = int.Parse(pair[1]);
                        if (controlsByTagIdent.TryGetValue(litehtmlTagIdent, out var element))
                        {
                            ControlLocated?.Invoke(element);
                            return litehtmlTagIdent;
                        }
                        else
                        {
                            return 0;
                        }
                    }
                }
            }
            return 0;
        }
        /// <summary>
        /// This and the other Process methods raise their event or callback only when something is
        /// attached; with no subscribers they do nothing.
        /// </summary>
        void ProcessRefreshRequested()
        {
            RefreshRequested?.Invoke();
        }
        void ProcessAlertRequested(string val)
        {
            AlertRequested?.Invoke(val);
        }
        void ProcessRendered()
        {
            Rendered?.Invoke();
        }
        void ProcessFocused()
        {
            Focused?.Invoke();
        }
        void ProcessResized()
        {
            Resized?.Invoke();
        }
        void ProcessClosed()
        {
            Closed?.Invoke();
        }
        void ProcessLoaded()
        {
            Loaded?.Invoke();
        }
        void ProcessAddMessageRequested()
        {
            AddMessageRequested?.Invoke();
        }

        private IElement[] QuerySelectorAll(string selector)
        {
            // Returns an array snapshot, so later DOM changes do not alter the result.
            return htmlDocument.QuerySelectorAll(selector).ToArray();
        }

        private ControlHtmlElement GetControlForId(string id)
        {
            // Linear scan over the map. If several controls share an ID, which one comes back
            // depends on dictionary order.
            ControlHtmlElement el = controlsByTagIdent.Values.FirstOrDefault(x => x.ID == id);
            return el;
        }

        private ControlHtmlElement GetControlForSelector(string selector)
        {
            // Only the first element matching the selector is checked. If that element is not
            // bound, the result is null even when a later match is a control.
            IElement qs = htmlDocument.QuerySelector(selector);
            ControlHtmlElement el = controlsByTagIdent.Values.FirstOrDefault(x => x.HtmlElement == qs);
            return el;
        }

        private ControlHtmlElement[] GetControlForSelectorAll(string selector)
        {
            // Keeps document order and drops matched elements that have no control.
            return htmlDocument.QuerySelectorAll(selector).Select(GetControlForElement).Where(x => x != null).ToArray();
        }

        private ControlHtmlElement GetControlForElement(IElement e)
        {
            // Matches by the element reference the control holds, not by ident.
            ControlHtmlElement el = controlsByTagIdent.Values.FirstOrDefault(x => x.HtmlElement == e);
            return el;
        }

        void ProcessBlurred()
        {
            Blurred?.Invoke();
        }
        void ProcessExited()
        {
            Exited?.Invoke();
        }
    }
}
