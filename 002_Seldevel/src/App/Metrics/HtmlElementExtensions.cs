/*
 * Writes an integer to an element's "balloon-layout" attribute and parses it back; reading throws
 * if the attribute is missing or not an integer.
 */
namespace App.Metrics
{
    public static class HtmlElementExtensions
    {
        public static void SetIntAttribute(this AngleSharp.Html.Dom.IHtmlElement element, int value)
        {
            element.SetAttribute("balloon-layout", value.ToString());
        }

        public static int GetIntAttribute(this AngleSharp.Html.Dom.IHtmlElement element)
        {
            return int.Parse(element.GetAttribute("balloon-layout"));
        }
    }
}
