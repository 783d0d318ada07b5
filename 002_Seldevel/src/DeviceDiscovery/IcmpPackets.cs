using System;

namespace DeviceDiscovery
{
	public static class IcmpPackets
	{
		public enum IcmpType : byte
		{
			EchoReply              = 0,
			EchoRequest            = 8,
			TimestampRequest       = 13,
			TimestampReply         = 14,
			InformationRequest     = 15,
			InformationReply       = 16,
			Unassigned2            = 2,
			DestinationUnreachable = 3,
			SourceQuench           = 4,
			Redirect               = 5,
			TimeExceeded           = 11,
			ParameterProblem       = 12,
		};

		public enum Icmpv6Type : byte
		{
			DestinationUnreachable  = 1,
			PacketTooBig            = 2,

			TimeExceeded            = 3,
			ParameterProblem        = 4,

			EchoRequest             = 128,
			EchoReply               = 129,
			MulticastListenerQuery  = 130,
			MulticastListenerReport = 131,
			MulticastListenerDone   = 132,
			RouterSolicitation      = 133,
			RouterAdvertisement     = 134,
			NeighborSolicitation    = 135,
			NeighborAdvertisement   = 136,
		};
		public const short IcmpHeaderLength = 8;
		public const byte DefaultPayloadSize = 32;
		public const short
			Ipv4HeaderLength = 20,
			Ipv4IcmpLength = 28,
			Ipv6IcmpLength = 48,
			Ipv6HeaderLength = 40,
			Ipv6ExtendedLength = 48,
			EchoHeaderLength = 8;
		public class Icmpv6Packet
		{
			public Icmpv6Type Type;
			public byte Code;
			public ushort Checksum;
			public ushort Identifier;
			public ushort Sequence;
			public byte[] Payload;

			public byte[] ToBytes()
			{
				var b = new byte[IcmpHeaderLength + Payload.Length];
				b[0] = (byte)Type;
				b[1] = Code;
				System.Buffer.BlockCopy(Payload, 0, b, IcmpHeaderLength, Payload.Length);
				System.Buffer.BlockCopy(BitConverter.GetBytes(Identifier), 0, b, 4, 2);
				System.Buffer.BlockCopy(BitConverter.GetBytes(Sequence), 0, b, 6, 2);
				return b;
			}
		}

		public class IcmpPacket
		{
			public IcmpType Type;
			public byte Code;
			public ushort Identifier;
			public ushort Sequence;
			public byte[] Payload;

			public byte[] ToBytes()
			{
				var b = new byte[IcmpHeaderLength + Payload.Length];
				b[0] = (byte)Type;
				b[1] = Code;
				System.Buffer.BlockCopy(Payload, 0, b, IcmpHeaderLength, Payload.Length);
				System.Buffer.BlockCopy(BitConverter.GetBytes(Identifier), 0, b, 4, 2);
				System.Buffer.BlockCopy(BitConverter.GetBytes(Sequence), 0, b, 6, 2);

				ulong ck = 0;
				int i = 0;
				for (; i < b.Length - 1; i += 2)
					ck = unchecked(ck + BitConverter.ToUInt16(b, i));
				if (i != b.Length)
					ck = unchecked(ck + b[i]);
				ck = (ck >> 16)
						+ (ck & 0xFFFFUL);
				ck = unchecked(ck + (ck >> 16));
				ushort c = (ushort)~ck;
				System.Buffer.BlockCopy(BitConverter.GetBytes(c), 0, b, 2, 2);

				return b;
			}
		}
	}
}
