namespace App.Metrics
{
    public static class HtmlElementExtensions
    {
        public static void SetIntAttribute(this AngleSharp.Dom.Html.IHtmlElement element, int value)
        {
            element.SetAttribute("balloon-layout", value.ToString());
        }

        public static int GetIntAttribute(this AngleSharp.Dom.Html.IHtmlElement element)
        {
            return int.Parse(element.GetAttribute("balloon-layout"));
        }
    }
}
