using System;
using System.Collections.Generic;

// The Key=Value text parser the licence token reads with.
public static class n
{
	/// <summary>
	/// The pairs of a text of Key=Value lines; a value runs from the first '=' to the end of its line.
	/// </summary>
	public static Dictionary<string, string> A (string text)
	{
		Dictionary<string, string> values = new Dictionary<string, string> ();
		foreach (string line in text.Split ('\n')) {
			int split = line.IndexOf ('=');
			if (split > 0) {
				values [line.Substring (0, split)] = line.Substring (split + 1).TrimEnd ('\r');
			}
		}
		return values;
	}
}
