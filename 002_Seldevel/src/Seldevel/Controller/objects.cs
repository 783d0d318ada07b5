/*
 * Declares plain property classes in Seldevel.Controller, each implementing its matching interface
 * with auto-properties and no logic, plus exception types that only pass a message to Exception.
 * None of these classes checks or defaults its values, so string and array properties start null
 * and numeric or Boolean ones start at zero or false until a caller sets them.
 */
using Archive;
using MagHubShared;
using MagHubShared.Messaging;
using MagHubShared.Messaging.Messages;
using MagHubShared.Messaging.Messages.SentinelMessages;
using Remoting;
using System;
using System.Reflection;

namespace Seldevel.Controller
{
	/// <summary>
	/// Only the two counts are carried, and nothing here checks that RunningSessions stays at or
	/// below SessionLimit, so a consumer must handle any pair of values.
	/// </summary>
	[ConstructClass(ConstructType.CodeVariable), ObfuscationAttribute(ApplyToMembers = true)]
	public class CloudConnectStatusBarArgs : ICloudConnectStatusBarArgs
	{
		public Int32 SessionLimit { get; set; }
		public Int32 RunningSessions { get; set; }
	}

	[ConstructClass(ConstructType.CodeVariable), ObfuscationAttribute(ApplyToMembers = true)]
	public class CloudConnectAgentConfig : ICloudConnectAgentConfig
	{
		public String MachineID { get; set; }
		public String AgentName { get; set; }
		public String ConfigLinkID { get; set; }
	}

	[ConstructClass(ConstructType.CodeVariable), ObfuscationAttribute(ApplyToMembers = true)]
	public class MaghubBetaMessageReceivedArgs : IMaghubBetaMessageReceivedArgs
	{
		public String Message { get; set; }
		public Boolean Disable { get; set; }
	}

	[ConstructClass(ConstructType.CodeVariable), ObfuscationAttribute(ApplyToMembers = true)]
	public class CloudConnectStatusChangedArgs : ICloudConnectStatusChangedArgs
	{
		public Boolean Enabled { get; set; }
	}

	[ConstructClass(ConstructType.CodeVariable), ObfuscationAttribute(ApplyToMembers = true)]
	public class AgentEnablementChangedArgs : IAgentEnablementChangedArgs
	{
		public Boolean Enabled { get; set; }
	}

	/// <summary>
	/// Pairs the refused session and sentinel IDs with a reason, a message and the limit in force;
	/// SessionLimit stays 0 unless the sender sets it.
	/// </summary>
	[ConstructClass(ConstructType.CodeVariable), ObfuscationAttribute(ApplyToMembers = true)]
	public class SessionRefusedArgs : ISessionRefusedArgs
	{
		public Int64 SessionID { get; set; }
		public Int64 SentinelID { get; set; }
		public SessionRefusedReason Reason { get; set; }
		public String Message { get; set; }
		public Int32 SessionLimit { get; set; }
	}

	/// <summary>
	/// Adds no members, so it can be caught apart from other exceptions; its only constructor takes
	/// a message, leaving no way to attach an inner exception.
	/// </summary>
	[ConstructClass(ConstructType.CodeVariable), ObfuscationAttribute(ApplyToMembers = true)]
	public class CloudConnectException : Exception
	{
		public CloudConnectException(String message) : base(message)
		{

		}
	}

	/// <summary>
	/// Setting FileBytes stores a reference to the caller's array, so later changes to that array
	/// show through this property.
	/// </summary>
	[ConstructClass(ConstructType.CodeVariable), ObfuscationAttribute(ApplyToMembers = true)]
	public class VersionUpdateArgs : IVersionUpdateArgs
	{
		public String Version { get; set; }
		public Byte[] FileBytes { get; set; }
	}	

	[ConstructClass(ConstructType.CodeVariable), ObfuscationAttribute(ApplyToMembers = true)]
	public class CloudConnectDeactivatedArgs : ICloudConnectDeactivatedArgs
	{
		public Boolean ShouldUninstall { get; set; }
	}

	[ConstructClass(ConstructType.CodeVariable), ObfuscationAttribute(ApplyToMembers = true)]
	public class SendSupportTicketArgs : ISendSupportTicketArgs
	{
		public String Name { get; set; }
		public String Email { get; set; }
		public String ProblemStatement { get; set; }
		public String WebClientLog { get; set; }
		public String Source { get; set; }
	}

	[ConstructClass(ConstructType.CodeVariable), ObfuscationAttribute(ApplyToMembers = true)]
	public class SidekickCommandCompletedArgs : ISidekickCommandCompletedArgs
	{
		public String Command { get; set; }
		public String ResultJSON { get; set; }
	}

	/// <summary>
	/// Start and End are independent values, and nothing here orders them.
	/// </summary>
	[ConstructClass(ConstructType.CodeVariable), ObfuscationAttribute(ApplyToMembers = true)]
	public class PingserverWebStatRequest : IPingserverWebStatRequest
	{
		public String ID { get; set; }
		public DateTime Start { get; set; }
		public DateTime End { get; set; }
	}

	/// <summary>
	/// Declares no members of its own, so an instance carries no data beyond its type.
	/// </summary>
	[ConstructClass(ConstructType.CodeVariable), ObfuscationAttribute(ApplyToMembers = true)]
	public class CloudConnectAccountUpdatedDelegateArgs : ICloudConnectAccountUpdatedDelegateArgs
	{
	}
}

namespace Annotations
{
	/// <summary>
	/// Like ConnectionException below, it has a single constructor that takes a message, so neither
	/// type can wrap an inner exception.
	/// </summary>
	public class ServiceException : Exception
	{
		public ServiceException(String message) : base(message)
		{
		}
	}

	public class ConnectionException : Exception
	{
		public ConnectionException(String message) : base(message)
		{

		}
	}
}
