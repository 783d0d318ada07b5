using System;
using System.Numerics;
using System.Text;

namespace Seldevel.Utils {
	public static class GuidExtensions {
		const string Digits = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";

		/// <summary>
		/// The guid's 128 bits written with the 62 letters and digits.
		/// </summary>
		public static string ToBase62(this Guid guid) {
			var value = new BigInteger(guid.ToByteArray(), isUnsigned: true);
			var text = new StringBuilder();
			do {
				text.Insert(0, Digits[(int)(value % 62)]);
				value /= 62;
			} while (value > 0);
			return text.ToString();
		}

		/// <summary>
		/// The guid's 128 bits written with the 32 letters and digits of RFC 4648 (26 characters, no padding).
		/// </summary>
		public static string ToBase32(this Guid guid) {
			const string base32 = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";
			var text = new StringBuilder();
			int buffer = 0, bits = 0;
			foreach (byte b in guid.ToByteArray()) {
				buffer = (buffer << 8) | b;
				bits += 8;
				while (bits >= 5) {
					text.Append(base32[(buffer >> (bits - 5)) & 31]);
					bits -= 5;
				}
			}
			if (bits > 0)
				text.Append(base32[(buffer << (5 - bits)) & 31]);
			return text.ToString();
		}

		public static string NewBase32Guid() {
			return Guid.NewGuid().ToBase32();
		}
	}
}
