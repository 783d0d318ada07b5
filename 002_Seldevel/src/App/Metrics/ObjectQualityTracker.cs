/*
 * Quality tracker whose per-client context value is typed as object.
 */
using Seldevel.Model;

namespace App.Metrics
{
    public class ObjectQualityTracker : QualityTracker<object>
    {
    }
}
