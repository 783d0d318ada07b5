/*
 * Pairs a string id with a name under lowercase property names; both are stored exactly as
 * assigned, with no checks, so either may be null or empty.
 */
namespace SharedWebAPI.Models
{
    [global::System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class SettingsDTO
    {
        private string _id;
        private string _name;

        public string id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        public string name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }
    }
}
