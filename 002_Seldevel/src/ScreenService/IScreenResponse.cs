/*
 * Contract for a screen response: HTML, serialized traits, and string forms of editable settings
 * and working state carry Member numbers 1, 2, 4 and 5, while EditableSettings and
 * WorkingStateData carry none. WorkingStateData is getter-only.
 */
using System.Dynamic;
using System.Reflection;
using MetaUI;
using Remoting;

namespace ScreenService
{
    [Obfuscation(ApplyToMembers = true)]
    [Contract(1)]
    public interface IScreenResponse
    {
        [Member(1)]
        string HTML { get; set; }

        [Member(2)]
        string SerializedTraits { get; set; }

        [Member(4)]
        string SerializedEditableSettings { get; set; }

        [Member(5)]
        string SerializedWorkingStateData { get; set; }

        MetaSettings EditableSettings { get; set; }

        ExpandoObject WorkingStateData { get; }

        [BeforeSerialize]
        void BeforeSerialize();

        [AfterDeserialize]
        void AfterDeserialize();
    }
}
