/*
 * Marker attribute with no members, applied to template-facing properties.
 */
namespace Annotations
{
    public class TemplateExposedAttribute : System.Attribute
    {
        public TemplateExposedAttribute ()
        {
        }
    }
}
