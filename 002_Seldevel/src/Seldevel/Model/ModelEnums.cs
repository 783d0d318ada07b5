using System;
using Remoting;

namespace Seldevel.Model
{
	[ System.Reflection.ObfuscationAttribute( ApplyToMembers = true ) ]
	public enum         ColumnAlignment
	{
		Left   = 0,
		Center = 1,
		Right  = 2,
	}

	// Callers' other names: Added/ADD = Create, Edited/EDIT = Update, Deleted/DELETE = Delete.
	[ System.Reflection.ObfuscationAttribute( ApplyToMembers = true ) ]
	[ Contract( 1 ) ]
	public enum         CommentAction
	{
		/// <summary>
		/// Update is 1 and Create is 2, so the numbers don't follow create, update, delete order.
		/// </summary>
		None   = 0,
		Update = 1,
		Create = 2,
		Delete = 3,
	}

	// Callers' other names: PingGrid, Ping, MTR, Table, Combined = Summary; TracerouteGrid, Traceroute, Trace, Time, Graph, RoundTrip, TimeGraph, Host = SingleTarget; Medium = both.
	[ Flags ]
	[ System.Reflection.ObfuscationAttribute( ApplyToMembers = true ) ]
	public enum         GridType
	{
		/// <summary>
		/// This is a flags enum, so SingleTarget | Summary is 3, the value for both grids. Test it
		/// with HasFlag or &amp;, because 3 equals neither named member.
		/// </summary>
		None         = 0,
		SingleTarget = 1,
		Summary      = 2,
	}
}
