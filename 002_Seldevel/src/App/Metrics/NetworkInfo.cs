/*
 * Holds a name and an array of NetworkInterface2 entries, both stored and returned as given by
 * paired accessor methods.
 */
namespace App.Metrics {
	public class NetworkInfo {
		private string _name;
		public string GetName() { return _name; }
		public void SetName(string name) { _name = name; }
		private NetworkInterface2[] _interfaces;
		public NetworkInterface2[] GetInterfaces() { return _interfaces; }
		public void SetInterfaces(NetworkInterface2[] interfaces) { _interfaces = interfaces; }
	}
}
