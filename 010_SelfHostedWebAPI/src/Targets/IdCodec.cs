using System;
using System.Text;

namespace Targets
{
    /// <summary>
    /// Writes an id of the engine (a summary's unique id) with the 32 letters and digits of RFC 4648 (no padding), so
    /// it can stand in the web interface's ids and paths, and reads it back.
    /// </summary>
    public static class IdCodec
    {
        private const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

        public static string ToBase32(string id)
        {
            StringBuilder text = new StringBuilder();
            int buffer = 0, bits = 0;
            foreach (byte b in Encoding.UTF8.GetBytes(id))
            {
                buffer = (buffer << 8) | b;
                bits += 8;
                while (bits >= 5)
                {
                    text.Append(Alphabet[(buffer >> (bits - 5)) & 31]);
                    bits -= 5;
                }
            }
            if (bits > 0)
                text.Append(Alphabet[(buffer << (5 - bits)) & 31]);
            return text.ToString();
        }

        public static string FromBase32(string text)
        {
            byte[] bytes = new byte[text.Length * 5 / 8];
            int buffer = 0, bits = 0, count = 0;
            foreach (char c in text.ToUpperInvariant())
            {
                int value = Alphabet.IndexOf(c);
                if (value < 0)
                    throw new FormatException(c + " is not a base32 digit");
                buffer = (buffer << 5) | value;
                bits += 5;
                if (bits >= 8)
                {
                    bytes[count++] = (byte)(buffer >> (bits - 8));
                    bits -= 8;
                }
            }
            return Encoding.UTF8.GetString(bytes, 0, count);
        }
    }
}
