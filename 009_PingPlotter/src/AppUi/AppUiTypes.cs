/*
 * Declares UI-level types: a delegate that supplies grid rows, two flag enums naming single bits
 * and masks, a menu entry that pairs a label with a callback, and a set of negative status codes.
 * Several names in the flag enums share a value, so `ToString` and `Enum.GetName` may report any
 * one of them.
 */
using System;
using System.Collections.Generic;
using Controls;

namespace AppUi
{
	public delegate IReadOnlyList<GridRowView> ItemListProvider();

	[Flags]
	public enum ViewFlags : ushort
	{
		Bit0 = 1,
		Bit1 = 2,
		Bit2 = 4,
		Bit3 = 8,
		Bit6 = 64,
		Bit4 = 16,
		Bit5 = 32,
		Bit7 = 128,
		/// <summary>
		/// Equals Bit12 | Bit13 | Bit14 | Bit15, so it selects the top four bits of the 16-bit
		/// value.
		/// </summary>
		Bits12To15Mask = 61440,
		Bit12 = 4096,
		Bit13 = 8192,
		Bit15 = 32768,
		Bit14 = 16384
	}

	[Flags]
	public enum AttributeFlags : uint
	{
		None = 0u,
		Bit12 = 4096u,
		Bit13 = 8192u,
		Bit0 = 1u,
		Bit0Alt = 1u,
		Bit24 = 16777216u,
		NoneAlt = 0u,
		Bit30 = 1073741824u,
		Bit31 = 2147483648u,
		Bits30And31 = 3221225472u,
		Bits30And31Alt = 3221225472u,
		Bits0To23Mask = 16777215u,
		Bit0Copy = 1u,
		Bit1 = 2u,
		Bit2 = 4u,
		Bit3 = 8u,
		Bit4 = 16u,
		Bit5 = 32u,
		Bit6 = 64u,
		Bit7 = 128u,
		Bit31Alias = 2147483648u,
		Bit30Alias = 1073741824u,
		Bit29 = 536870912u,
		Bit28 = 268435456u,
		Bit27 = 134217728u,
		Bit26 = 67108864u,
		Bit25 = 33554432u,
		Bit23 = 8388608u,
		Bit22 = 4194304u,
		Bit21 = 2097152u,
		Bit20 = 1048576u,
		/// <summary>
		/// Together with Bits0To19Mask it makes Bits0To23Mask; Bits20To31Mask is the bitwise
		/// complement of Bits0To19Mask.
		/// </summary>
		Bits20To23Mask = 15728640u,
		Bits0To19Mask = 1048575u,
		Bits20To31Mask = 4293918720u,
		Bit31Second = 2147483648u,
		Bit30Second = 1073741824u,
		Bit29Second = 536870912u,
		Bit28Second = 268435456u,
		Bit0Third = 1u,
		Bit1Second = 2u,
		Bit2Second = 4u,
		Bit3Second = 8u
	}

	public struct MenuActionEntry
	{
		public string Label;
		public Action Callback;
	}

	public enum StatusCode : short
	{
		MinusOne = -1,
		MinusTwo = -2,
		MinusThree = -3,
		MinusFour = -4,
		MinusFive = -5,
		MinusSix = -6,
		MinusSeven = -7,
		MinusEight = -8,
		MinusNine = -9,
		MinusTen = -10,
		MinusTwelve = -12
	}
}
