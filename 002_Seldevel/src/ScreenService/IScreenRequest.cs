/*
 * Contract for a screen request: page name, client platform and string forms of editable settings,
 * working state and request parameters are Members 1 to 5, while EditableSettings, the two
 * ExpandoObject views and ForAlerts carry no Member number. BeforeSerialize and AfterDeserialize
 * are marked with matching attributes.
 */
using System.Dynamic;
using System.Reflection;
using MetaUI;
using Remoting;

namespace ScreenService
{
    [Contract(1)]
    [Obfuscation(ApplyToMembers = true)]
    public interface IScreenRequest
    {
        [Member(1)]
        string Page { get; set; }

        [Member(2)]
        string SerializedEditableSettings { get; set; }

        MetaSettings EditableSettings { get; set; }

        [Member(3)]
        string SerializedWorkingStateData { get; set; }

        /// <summary>
        /// Getter-only, so through this interface callers can change the ExpandoObject's contents
        /// but can't replace it; RequestParams below is the same.
        /// </summary>
        ExpandoObject WorkingStateData { get; }

        [Member(4)]
        string SerializedRequestParams { get; set; }

        ExpandoObject RequestParams { get; }

        [Member(5)]
        string ClientPlatform { get; set; }

        [BeforeSerialize]
        void BeforeSerialize();

        [AfterDeserialize]
        void AfterDeserialize();

        bool ForAlerts { get; set; }
    }
}
