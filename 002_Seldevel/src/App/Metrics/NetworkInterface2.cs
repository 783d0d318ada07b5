/*
 * Carries one network interface's description as plain fields, filled once from a
 * SentinelNetworkInterfaceData message by the constructor and readable or replaceable afterwards
 * through get and set methods.
 */
namespace App.Metrics
{
	public class NetworkInterface2
	{
		private int _ipv6Priority;
		public int GetIpv6Priority() { return _ipv6Priority; }
		public void SetIpv6Priority(int value) { _ipv6Priority = value; }
		private int _ipv4Priority;
		public int GetIpv4Priority() { return _ipv4Priority; }
		public void SetIpv4Priority(int value) { _ipv4Priority = value; }
		private string _name;
		public string GetName() { return _name; }
		public void SetName(string value) { _name = value; }
		private string _rawName;
		public string GetRawName() { return _rawName; }
		public void SetRawName(string value) { _rawName = value; }
		private string _type;
		/// <summary>
		/// Returns the type string and hides object.GetType(): calls through a NetworkInterface2
		/// reference get this string, but calls through an object reference get the runtime Type.
		/// </summary>
		public string GetType() { return _type; }
		public void SetType(string value) { _type = value; }
		private string _ipAddress;
		public string GetIpAddress() { return _ipAddress; }
		public void SetIpAddress(string value) { _ipAddress = value; }
		private string _status;
		public string GetStatus() { return _status; }
		public void SetStatus(string value) { _status = value; }
		private string _description;
		public string GetDescription() { return _description; }
		public void SetDescription(string value) { _description = value; }
		private string _id;
		public string GetId() { return _id; }
		public void SetId(string value) { _id = value; }
		private bool _connectedWith;
		public bool IsConnectedWith() { return _connectedWith; }
		public void SetConnectedWith(bool value) { _connectedWith = value; }
		private int _signalPercentage;
		public int GetSignalPercentage() { return _signalPercentage; }
		public void SetSignalPercentage(int value) { _signalPercentage = value; }
		private int _noisePercentage;
		public int GetNoisePercentage() { return _noisePercentage; }
		public void SetNoisePercentage(int value) { _noisePercentage = value; }
		/// <summary>
		/// Starts as an empty list the constructor leaves in place, so a new instance has no null
		/// here; GetAddresses returns the live list, so adding to it changes this instance, and
		/// SetAddresses may replace it with anything, null included.
		/// </summary>
		private System.Collections.Generic.List<string> _addresses = new System.Collections.Generic.List<string>();
		public System.Collections.Generic.List<string> GetAddresses() { return _addresses; }
		public void SetAddresses(System.Collections.Generic.List<string> value) { _addresses = value; }
		/// <summary>
		/// Copies each message field through its setter with no conversion or range check, so
		/// values such as SignalPercentage arrive exactly as sent.
		/// </summary>
		public NetworkInterface2(MagHubShared.Messaging.Messages.SentinelMessages.SentinelNetworkInterfaceData data)
		{
			SetName(data.Name);
			SetRawName(data.RawName);
			SetType(data.Type);
			SetIpAddress(data.IP);
			SetStatus(data.Status);
			SetDescription(data.Description);
			SetId(data.Id);
			SetConnectedWith(data.ConnectedWith);
			SetSignalPercentage(data.SignalPercentage);
			SetNoisePercentage(data.NoisePercentage);
			SetIpv4Priority(data.Ipv4Priority);
			SetIpv6Priority(data.Ipv6Priority);
		}
	}
}
