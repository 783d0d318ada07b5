using System.Reflection;
using AngleSharp.Html.Dom;

namespace Seldevel.ScriptedDOMPage
{
    // One option of a select control, as the host lists it.
    [Obfuscation(ApplyToMembers = true)]
    public class SelectOption
    {
        public string Text;

        public string Value;

        public bool Selected;

        public static SelectOption FromElement(IHtmlOptionElement element)
        {
            return new SelectOption { Text = element.Text, Value = element.Value, Selected = element.HasAttribute("selected") };
        }

        public bool AreSame(SelectOption other)
        {
            return Text == other.Text && Value == other.Value && Selected == other.Selected;
        }
    }
}
