using AngleSharp.Dom;

namespace Annotations
{
    public partial class DomPageHost
    {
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
    }
}
