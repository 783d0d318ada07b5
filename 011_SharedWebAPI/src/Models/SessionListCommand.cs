/*
 * Bundles a command type, an array of id strings and an optional ping server id. PingServerId is
 * nullable, so null marks it absent rather than zero, and IDs keeps the caller's array, so later
 * edits to that array show through.
 */
namespace SharedWebAPI.Models
{
    [global::System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class SessionListCommand
    {
        SessionListCommandType _type;
        string[] _ids;
        int? _pingServerId;

        public SessionListCommandType Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }
        public string[] IDs
        {
            get
            {
                return _ids;
            }
            set
            {
                _ids = value;
            }
        }
        public int? PingServerId
        {
            get
            {
                return _pingServerId;
            }
            set
            {
                _pingServerId = value;
            }
        }
    }
}
