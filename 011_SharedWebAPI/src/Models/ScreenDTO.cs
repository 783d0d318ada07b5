/*
 * Carries an HTML string and a serialized traits string under lowercase property names. Neither is
 * parsed or checked here, so both stay null until assigned and pass through unchanged.
 */
namespace SharedWebAPI.Models
{
    [global::System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class ScreenDTO
    {
        private string _html;
        private string _serializedTraits;

        public string html
        {
            get
            {
                return _html;
            }
            set
            {
                _html = value;
            }
        }

        public string serializedTraits
        {
            get
            {
                return _serializedTraits;
            }
            set
            {
                _serializedTraits = value;
            }
        }
    }
}
