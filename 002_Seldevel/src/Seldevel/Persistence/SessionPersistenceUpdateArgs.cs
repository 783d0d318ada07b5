using Remoting;

namespace Seldevel.Persistence
{
    /// <summary>
    /// Holds the parameters used to call the update event of a client.
    /// </summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    [ConstructClass((ConstructType)3)]
    public class SessionPersistenceUpdateArgs : ISessionPersistenceUpdateArgs
    {
        /// <summary>
        /// Plain backing fields, with no validation or change notification on set.
        /// </summary>
        private string sessionId;

        private SessionPersistenceUpdateType updateType;
        public string SessionID { get => this.sessionId; set => this.sessionId = value; }
        public SessionPersistenceUpdateType UpdateType { get => this.updateType; set => this.updateType = value; }
    }
}
