using System;
using AngleSharp.Dom;
using B;
using FileWatch;
using LiteHtmlSharp;
using Seldevel.ScriptedDOMPage;

namespace Annotations
{
    public partial class DomPageHost
    {
        private EngineCallback linkContentReader;
        private Action resetHandler;
        private Action<string> magnetoConfigTester;
        private Action sentinelConfigTester;

        // What the app's pages ask of it (help, Cloud Connect, feedback, the data folder).
        public event Action HelpRequested;
        public event Action HelpLinkRequested;
        public event Action AutoSentinelLinkRequested;
        public event Action BuyCloudConnect;
        public event Action DisableCloudConnect;
        public event Action BrowseCustomDataFolder;
        public event Action SubmitFeedback;

        // Takes the page's HTML as its document: its form controls get their bindings, controls added or removed later
        // are followed, and the document goes to the renderer.
        public void SetTemplate(string template)
        {
            CleanBeforeDomClear();
            htmlDocument = htmlParser.ParseDocument(template);
            AttachControls(htmlDocument.DocumentElement);
            new MutationObserver(HtmlMutation).Connect(htmlDocument.DocumentElement, true, true, null, null, null, null, null);
            RenderDocument();
        }

        // The page host as the app's HTML views (Ui.HtmlScrollView) use it: the page's script engine is its document
        // (the values and functions the page's scripts see); the page's controls can be had by id (getControl).
        public const string GetControlFunction = "getControl";

        public ScriptEngine2 GetDocument() => Renderer;

        public void SetDocument(ScriptEngine2 document) => Engine = document;

        public Container GetContainer() => HtmlContainer;

        // A new script engine, for the next page; its buttons ask for Cloud Connect by these functions.
        public void Refresh()
        {
            Render2();
            Renderer.SetValue(GetControlFunction, new Func<string, ControlHtmlElement>(GetControlForId));
            Renderer.SetValue("buyCloudConnect", new Action(() => BuyCloudConnect?.Invoke()));
            Renderer.SetValue("disableCloudConnect", new Action(() => DisableCloudConnect?.Invoke()));
        }

        public void NavigateTo(string html) => SetTemplate(html);

        public void UpdateLayout() => RefreshControlRects();

        public EngineCallback GetRenderer() => linkContentReader;

        public void SetEngineCallback(EngineCallback callback) => linkContentReader = callback;

        public void SetControlGeneratedHandler(Action<ControlHtmlElement> handler) => ControlCreated += handler;

        public void SetResetHandler(Action handler) => resetHandler = handler;

        public void SetTestConfigurationHandler(Action<string> magnetoConfigTest) => magnetoConfigTester = magnetoConfigTest;

        public void SetTestConfigurationHandler(Action sentinelConfigTest) => sentinelConfigTester = sentinelConfigTest;
    }
}
