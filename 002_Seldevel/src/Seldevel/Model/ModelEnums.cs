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

	[ System.Reflection.ObfuscationAttribute( ApplyToMembers = true ) ]
	[ Contract( 1 ) ]
	public enum         CommentAction
	{
		None   = 0,
		Update = 1,
		Create = 2,
		Delete = 3,
	}

	[ Flags ]
	[ System.Reflection.ObfuscationAttribute( ApplyToMembers = true ) ]
	public enum         GridType
	{
		None         = 0,
		SingleTarget = 1,
		Summary      = 2,
	}
}
