/*
 * Holds the request and response of a connection handshake. Each class turns itself into UTF-8
 * JSON bytes with Newtonsoft.Json and reads itself back through a matching static Deserialize. The
 * request carries version numbers, the app version and a peer description. The response carries
 * the negotiated API, a client ID or an error string, and a map from contract type names to
 * singleton contract IDs.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace Remoting
{
    [Obfuscation(ApplyToMembers = true)]
    public class HandshakeRequest
    {
        /// <summary>
        /// Server should reject handshake request if remoting version does not match it's own.
        /// </summary>
        public int RemotingVersion = 1;

        public string AppVersion;

        public string PeerDescription;

        public int APIVersion;

        public int LowestAPIVersion;

        public string[] MiscInfo;

        public byte[] Serialize()
        {
            // All public fields are written, including RemotingVersion, so its default of 1 is
            // sent unless the caller changes it.
            var strParams = JsonConvert.SerializeObject(this);
            return Encoding.UTF8.GetBytes(strParams);
        }

        public static HandshakeRequest Deserialize(byte[] bytes)
        {
            var strParams = Encoding.UTF8.GetString(bytes);
            // Json.NET builds the object through its field initializers first, so a field absent
            // from the JSON keeps its initial value. For example, a request without
            // RemotingVersion still reads back as 1.
            return JsonConvert.DeserializeObject<HandshakeRequest>(strParams);
        }
    }

    [Obfuscation(ApplyToMembers = true)]
    public class HandshakeResponse
    {
        public int NegotiatedAPI;

        public int ClientID;

        public string PeerDescription;

        public string Error;

        public string AppVersion;

        public string[] MiscInfo;

        /// <summary>
        /// Dictionary of Key: Service Contract Type, Value: Contract ID.
        /// </summary>
        public Dictionary<string, string> ServiceSingletons;

        public byte[] Serialize()
        {
            // Serializes every public field, ServiceSingletons included. A null dictionary is
            // written as JSON null, not as an empty object.
            var strParams = JsonConvert.SerializeObject(this);
            return Encoding.UTF8.GetBytes(strParams);
        }

        public static HandshakeResponse Deserialize(byte[] bytes)
        {
            var strParams = Encoding.UTF8.GetString(bytes);
            // Uses the same UTF-8 decoding as Serialize, so bytes from the other side must be
            // UTF-8 JSON for this type.
            return JsonConvert.DeserializeObject<HandshakeResponse>(strParams);
        }
    }
}
