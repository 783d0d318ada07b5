/*
 * Carries a license payload together with its product name and id, a hash, a status and a source.
 * It converts these to and from text. ToText writes versioned key lines that Parse reads back
 * through n.A, and Payload line breaks are swapped for Messages2.dq() so the payload fits on one
 * line. Encode and LoadEncoded handle a Base64 form with only the hash, status and product id.
 * SetPayload builds Payload from a header and body, and ExtractHeader and ExtractBody slice it
 * back apart.
 */
using System;
using System.Collections.Generic;
using System.Text;
using aka;
using FileWatch;
using Seldevel.Licensing;

namespace DeviceDiscovery
{
    public class LicenseToken : IEquatable<LicenseToken>
    {
		/// <summary>
		/// Written as the first line by both Encode and ToText.
		/// </summary>
		private const int FormatVersion = 1;

		public string Payload;

		public string ProductId;

		public string ProductName;

		public string Hash;

		public LicenseStatusMode StatusMode;

		public string Source;

        /// <summary>
        /// Example: "Tool:42" sets ProductName to "Tool" and ProductId to "42". Empty segments are
        /// dropped, extra segments are ignored, and fewer than two segments leave both fields
        /// unchanged.
        /// </summary>
        public void ParseNameValue(string text)
        {
            string[] parts = text.Split(new char[1] { ':' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length >= 2)
            {
                ProductId = parts[1];
                ProductName = parts[0];
            }
        }

		public string FormatNameValue()
		{
			return string.Format(Messages2.dL(), new object[2] { ProductName, ProductId });
		}

        [System.Runtime.CompilerServices.SpecialName]
        public bool HasPayload() => !string.IsNullOrEmpty(Payload);

		/// <summary>
		/// Skips four characters past the first marker's start. The length is the second marker's
		/// index minus 4, and the Messages2.m() sequences are removed from the result.
		/// </summary>
		public string ExtractHeader()
		{
			int start = Payload.IndexOf(Messages2.dl()) + 4;
			int length = Payload.IndexOf(Messages2.dM()) - 4;
			string text = Payload.Substring(start, length);
			return text.Replace(Messages2.m(), Messages2.F());
		}

		public string ExtractBody()
		{
			int start = Payload.IndexOf(Messages2.dM()) + 4;
			string text = Payload.Substring(start);
			return text.Replace(Messages2.m(), Messages2.F());
		}

		/// <summary>
		/// Both parts must be non-empty; otherwise Payload becomes null and HasPayload returns
		/// false.
		/// </summary>
		public void SetPayload(string header, string body)
		{
			if (!string.IsNullOrEmpty(header) && !string.IsNullOrEmpty(body))
			{
				Payload = string.Format(Messages2.dm(), header, body);
			}
			else
			{
				Payload = null;
			}
		}

		public void LoadEncoded(string encoded)
		{
			if (string.IsNullOrEmpty(encoded))
			{
				return;
			}
			byte[] bytes = Convert.FromBase64String(encoded);
			string decoded = Encoding.UTF8.GetString(bytes);
			Dictionary<string, string> dictionary = n.A(decoded);
			// Hash is overwritten, becoming null when the key is absent, before the product id is
			// compared.
			dictionary.TryGetValue(Messages2.Dz(), out Hash);
			string productId;
			// A null id on either side compares as Messages2.F(). On a mismatch the method returns
			// before reading the status, so StatusMode keeps its old value.
			if (dictionary.TryGetValue(Messages2.dN(), out productId) && (ProductId ?? Messages2.F()) != (productId ?? Messages2.F()))
			{
				return;
			}
			string statusText = string.Empty;
			if (dictionary.TryGetValue(Messages2.dn(), out statusText))
			{
				// When parsing fails, the out argument sets StatusMode to its default value, 0.
				Enum.TryParse<LicenseStatusMode>(statusText, out StatusMode);
			}
		}

		public string Encode()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.AppendLine(Messages2.dO() + FormatVersion);
			stringBuilder.AppendLine(Messages2.@do() + Hash);
			stringBuilder.AppendLine(Messages2.dP() + StatusMode);
			stringBuilder.AppendLine(Messages2.dp() + ProductId);
			byte[] bytes = Encoding.UTF8.GetBytes(stringBuilder.ToString());
			return Convert.ToBase64String(bytes);
		}

        [System.Runtime.CompilerServices.SpecialName]
        public bool HasProductId() => !string.IsNullOrEmpty(ProductId);

		/// <summary>
		/// A field-by-field copy. All fields are strings or an enum, so the copy shares no mutable
		/// state.
		/// </summary>
		public LicenseToken Clone()
		{
			return new LicenseToken
			{
				Payload = Payload,
				ProductId = ProductId,
				ProductName = ProductName,
				Hash = Hash,
				StatusMode = StatusMode,
				Source = Source
			};
		}

		/// <summary>
		/// Source is not compared, so tokens that differ only in Source count as equal.
		/// </summary>
		public bool Equals(LicenseToken other)
		{
			return other != null && other.Payload == Payload && other.ProductId == ProductId && other.StatusMode == StatusMode && other.ProductName == ProductName && other.Hash == Hash;
		}

		public string ToText()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.AppendLine(Messages2.dO() + FormatVersion);
			if (Payload != null)
			{
				// Omitted entirely when Payload is null, and Parse then leaves Payload null.
				stringBuilder.AppendLine(Messages2.dQ() + Payload.Replace(Messages2.m(), Messages2.dq()));
			}
			stringBuilder.AppendLine(Messages2.dR() + ProductId);
			stringBuilder.AppendLine(Messages2.dr() + ProductName);
			stringBuilder.AppendLine(Messages2.@do() + Hash);
			stringBuilder.AppendLine(Messages2.dP() + StatusMode);
			return stringBuilder.ToString();
		}

		public static LicenseToken Parse(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				// Empty input gives a token with every field at its default.
				return new LicenseToken();
			}
			Dictionary<string, string> dictionary = n.A(text);
			LicenseToken token = new LicenseToken();
			if (dictionary.TryGetValue(Messages2.dS(), out token.Payload))
			{
				token.Payload = token.Payload.Replace(Messages2.dq(), Messages2.m());
			}
			// TryGetValue sets the field to null when the key is absent.
			dictionary.TryGetValue(Messages2.ds(), out token.ProductId);
			dictionary.TryGetValue(Messages2.dT(), out token.ProductName);
			dictionary.TryGetValue(Messages2.Dz(), out token.Hash);
			dictionary.TryGetValue(Messages2.dj(), out token.Source);
			string value = string.Empty;
			if (dictionary.TryGetValue(Messages2.dn(), out value))
			{
				Enum.TryParse<LicenseStatusMode>(value, out token.StatusMode);
			}
			return token;
		}
    }
}
