/*
 * Accepts a template, renders through Render2, and exposes a ScriptEngine2 and a LiteHtmlSharp
 * Container as read-only properties.
 */
using FileWatch;
using LiteHtmlSharp;

namespace App.Metrics
{
    public interface IHtmlRenderer
    {
        void SetTemplate(string template);

        ScriptEngine2 Renderer { get; }

        Container HtmlContainer { get; }

        void Render2();
    }
}
