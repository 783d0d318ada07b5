using AngleSharp.Html.Dom;

namespace Seldevel.ScriptedDOMPage
{
    public partial class TextBoxControlHtmlElement
    {
        // An input's value attribute, a textarea's content.
        public string Text
        {
            get => IsTextArea ? HtmlElement.TextContent : HtmlElement.GetAttribute("value");
            set
            {
                if (Text != value)
                {
                    if (IsTextArea)
                        HtmlElement.TextContent = value;
                    else
                        HtmlElement.SetAttribute("value", value);
                }
            }
        }
    }
}
