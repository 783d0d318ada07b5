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
	}
}
