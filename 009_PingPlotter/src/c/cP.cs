namespace c
{
	/// <summary>The texts of the Cloud Connect and agent confirmations.</summary>
	public class cP
	{
		public static readonly cP A = new cP();

		public string yb => "Clear this computer's PingPlotter Cloud configuration? It stops reporting to PingPlotter Cloud.";

		public string yC => "Reset this agent? It forgets its PingPlotter Cloud configuration and its targets.";

		public string yc => "Stop this agent? It stops tracing and reporting to PingPlotter Cloud until it is started again.";

		public string yD => "Connect this agent with the configuration at ";

		public string yd => "This computer is already set up for PingPlotter Cloud. Clear its configuration to use the new one?";
	}
}
