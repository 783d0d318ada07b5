/*
 * Maps between the five session data classes and their SessionDataType values in both directions.
 * The generic and instance overloads both reduce to the Type overload. An unmapped type or enum
 * value throws ArgumentException instead of returning a default.
 */
using MagHubShared.SessionSyncState;
using System;

namespace MagHubShared.Messaging.Messages.SentinelMessages
{
    public static class SessionDataTypeMapping
    {
        public static SessionDataType GetSessionDataType<T>() where T : ISentinelMessageIncrementingData
        {
            return GetSessionDataType(typeof(T));
        }


        public static SessionDataType GetSessionDataType(ISentinelMessageIncrementingData data)
        {
            // Uses the runtime type of the object, so a null argument throws
            // NullReferenceException here.
            return GetSessionDataType(data.GetType());
        }


        public static SessionDataType GetSessionDataType(Type dataType)
        {
            // Exact type equality, not IsAssignableFrom, so a class derived from one of these five
            // does not match and falls through to the exception.
            if (dataType == typeof(SampleSetMessageData))
            {
                return SessionDataType.SampleSet;
            }
            if (dataType == typeof(RouteMessageData))
            {
                return SessionDataType.Route;
            }
            if (dataType == typeof(HostMessageData))
            {
                return SessionDataType.Host;
            }
            if (dataType == typeof(CommentMessageData))
            {
                return SessionDataType.CommentUpdate;
            }
            if (dataType == typeof(ExceptionBundleMessageData))
            {
                return SessionDataType.ExceptionBundle;
            }

            throw new ArgumentException("Type " + dataType.FullName + " is not associated with a SessionDataType");
        }


        /// <summary>
        /// Inverse of GetSessionDataType, and the two must be edited together; for example Route
        /// gives RouteMessageData, which maps back to Route.
        /// </summary>
        public static Type GetTypeForSessionData(SessionDataType dataType)
        {
            switch (dataType)
            {
                case SessionDataType.Host:
                    return typeof(HostMessageData);
                case SessionDataType.Route:
                    return typeof(RouteMessageData);
                case SessionDataType.SampleSet:
                    return typeof(SampleSetMessageData);
                case SessionDataType.CommentUpdate:
                    return typeof(CommentMessageData);
                case SessionDataType.ExceptionBundle:
                    return typeof(ExceptionBundleMessageData);
            }

            // Reached for any value outside the five cases, for example an undefined integer cast
            // to SessionDataType.
            throw new ArgumentException($"{nameof(SessionDataType)} {dataType} is not associated with a class type");
        }
    }
}
