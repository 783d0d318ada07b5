/*
 * Defines the argument objects for session, collector, target host, comment and host alert
 * notifications. Each is a bag of readable and writable properties with a private field behind it
 * and no logic. Each is marked with Remoting's JSONDeserializeConstructor construct type and
 * implements a matching interface, so a receiver gets the values through that interface.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Remoting;
using System;
using Seldevel.Controller;
using Seldevel.Persistence;

namespace Seldevel.Controller
{
    /// <summary>
    /// Reports a change of session persistence mode through its previous and current values.
    /// </summary>
    [System.Reflection.ObfuscationAttribute(ApplyToMembers = true)]
    [Remoting.ConstructClass(ConstructType.JSONDeserializeConstructor)]
    public class SessionPersistenceModeChangedEventArgs : ISessionPersistenceModeChangedEventArgs
    {
        private SessionPersistenceMode _oldMode;
        public SessionPersistenceMode OldMode
        {
            get { return _oldMode; }
            set { _oldMode = value; }
        }

        private SessionPersistenceMode _newMode;
        public SessionPersistenceMode NewMode
        {
            get { return _newMode; }
            set { _newMode = value; }
        }
    }

    /// <summary>
    /// Reports a change of dynamic DNS mode through its previous and current values.
    /// </summary>
    [System.Reflection.ObfuscationAttribute(ApplyToMembers = true)]
    [Remoting.ConstructClass(ConstructType.JSONDeserializeConstructor)]
    public class SessionDynamicDnsModeChangedEventArgs : ISessionDynamicDnsModeChangedEventArgs
    {
        private DynamicDnsMode _oldMode;
        public DynamicDnsMode OldMode
        {
            get { return _oldMode; }
            set { _oldMode = value; }
        }

        private DynamicDnsMode _newMode;
        public DynamicDnsMode NewMode
        {
            get { return _newMode; }
            set { _newMode = value; }
        }
    }


    /// <summary>
    /// Carries the collector's ID, the action taken, the resulting status, and a flag for whether
    /// this was its first start.
    /// </summary>
    [System.Reflection.ObfuscationAttribute(ApplyToMembers = true)]
    [Remoting.ConstructClass(ConstructType.JSONDeserializeConstructor)]
    public class CollectorStatusEventArgs : ICollectorStatusEventArgs
    {
        private string _collectorID;
        public string CollectorID
        {
            get { return _collectorID; }
            set { _collectorID = value; }
        }

        private CollectorAction _action;
        public CollectorAction Action
        {
            get { return _action; }
            set { _action = value; }
        }
        
        private CollectorStatus _newStatus;
        public CollectorStatus NewStatus
        {
            get { return _newStatus; }
            set { _newStatus = value; }
        }
        
        private bool _firstTimeStarted;
        public bool FirstTimeStarted
        {
            get { return _firstTimeStarted; }
            set { _firstTimeStarted = value; }
        }
    }

    /// <summary>
    /// Identifies a collector's target host both by numeric ID and by IP address; the address is
    /// exposed as IPAddress even though its field is named _hostAddress.
    /// </summary>
    [System.Reflection.ObfuscationAttribute(ApplyToMembers = true)]
    [Remoting.ConstructClass(ConstructType.JSONDeserializeConstructor)]
    public class TargetHostChangedArgs : ITargetHostChangedArgs
    {
        private string _collectorID;
        public string CollectorID
        {
            get { return _collectorID; }
            set { _collectorID = value; }
        }

        private Int32 _hostID;
        public Int32 HostID
        {
            get { return _hostID; }
            set { _hostID = value; }
        }

        private System.Net.IPAddress _hostAddress;
        public System.Net.IPAddress IPAddress
        {
            get { return _hostAddress; }
            set { _hostAddress = value; }
        }
    }


    /// <summary>
    /// Pairs a comment with the action applied to it and the ID of the collector it belongs to.
    /// </summary>
    [System.Reflection.ObfuscationAttribute(ApplyToMembers = true)]
    [Remoting.ConstructClass(ConstructType.JSONDeserializeConstructor)]
    public class CommentChangedArgs : ICommentChangeArgs
    {
        private Seldevel.Model.IComment _comment;
        public Seldevel.Model.IComment Comment
        {
            get { return _comment; }
            set { _comment = value; }
        }

        private Seldevel.Model.CommentAction _action;
        public Seldevel.Model.CommentAction Action
        {
            get { return _action; }
            set { _action = value; }
        }

        private string _collectorID;
        public string CollectorID
        {
            get { return _collectorID; }
            set { _collectorID = value; }
        }
    }
    /// <summary>
    /// Carries a host's numeric ID and whether that host currently has an alert.
    /// </summary>
    [System.Reflection.ObfuscationAttribute(ApplyToMembers = true)]
    [Remoting.ConstructClass(ConstructType.JSONDeserializeConstructor)]
    public class HostHasAlertChangedArgs : IHostHasAlertChangedArgs
    {
        private int _hostID;
        public int HostID
        {
            get { return _hostID; }
            set { _hostID = value; }
        }

        private bool _hasAlert;
        public bool HasAlert
        {
            get { return _hasAlert; }
            set { _hasAlert = value; }
        }
        
    }
}
