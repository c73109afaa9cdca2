/*
 * Parses JSON text into a tree of JSONNode subclasses and writes such a tree back out as JSON text
 * with no added whitespace. Parse walks the text with one index passed by ref through
 * ParseElement, ParseString, Take and Next, each advancing it past what it consumes, and nested
 * objects and arrays recurse through ParseElement. Writing goes the other way: ToString hands one
 * StringBuilder to WriteToStringBuilder, which each node type overrides and containers call on
 * their children. Implicit conversions let strings, bools and doubles stand in for nodes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

// Note on code style: Since this is an imported library, I'm not bothering to change the naming convention on it to our naming conventions.
namespace SimpleJSON
{
	public enum JSONNodeType
	{
		Array = 1,
		Object = 2,
		String = 3,
		Number = 4,
		NullValue = 5,
		Boolean = 6,
		None = 7,
		Custom = 0xFF,
	}
	public enum JSONTextMode
	{
		Compact,
		Indent
	}

	public abstract class JSONNode
	{
		/// <summary>
		/// \G pins the match to the index given to Match, so a literal must start exactly where the
		/// parser stands; "-0.5e3" matches whole, while "01" matches only "0" and the leftover "1"
		/// then fails as unexpected.
		/// </summary>
		static readonly Regex s_Literal = new Regex(@"\G(true|false|null|-?(0|[1-9][0-9]*)(\.[0-9]+)?([eE][+-]?[0-9]+)?)");

		/// <summary>
		/// Defaults to the node's JSON text; JSONString overrides it to give its raw text without
		/// quotes.
		/// </summary>
		public virtual string Value { get { return ToString(); } }
		public JSONObject AsObject { get { return this as JSONObject; } }

		internal abstract void WriteToStringBuilder(StringBuilder aSB);

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			WriteToStringBuilder(sb);
			return sb.ToString();
		}

		/// <summary>
		/// A null string becomes a JSONNull node rather than a null reference, so it later writes
		/// as null.
		/// </summary>
		public static implicit operator JSONNode(string s) { return s == null ? (JSONNode)new JSONNull() : new JSONString(s); }
		/// <summary>
		/// A JSONString gives its unquoted text, other nodes their JSON text; a JSONNumber of 2.5
		/// gives "2.5".
		/// </summary>
		public static implicit operator string(JSONNode d) { return d == null ? null : d.Value; }
		public static implicit operator JSONNode(bool b) { return new JSONBool(b); }
		public static implicit operator JSONNode(double n) { return new JSONNumber(n); }

		/// <summary>
		/// Only whitespace may follow the single top-level element; "[1] x" stops after "]" at
		/// index 3, skips the space and throws at index 4.
		/// </summary>
		public static JSONNode Parse(string aJSON)
		{
			int i = 0;
			JSONNode node = ParseElement(aJSON, ref i);
			SkipWhite(aJSON, ref i);
			if (i < aJSON.Length)
				throw Error(aJSON, i);
			return node;
		}

		/// <summary>
		/// Returned rather than thrown so callers write throw Error(...); the message names the
		/// character at i, or "end" past the text.
		/// </summary>
		static Exception Error(string aJSON, int i)
		{
			return new FormatException("JSON Parse: unexpected " + (i < aJSON.Length ? "'" + aJSON[i] + "'" : "end") + " at " + i);
		}

		static void SkipWhite(string aJSON, ref int i)
		{
			while (i < aJSON.Length && " \t\n\r".IndexOf(aJSON[i]) >= 0)
				i++;
		}

		// Skips white space, then takes the next character if it is c.
		static bool Next(string aJSON, ref int i, char c)
		{
			SkipWhite(aJSON, ref i);
			if (i >= aJSON.Length || aJSON[i] != c)
				return false;
			i++;
			return true;
		}

		// Skips white space, then takes the next character, which must be one of aChars.
		static char Take(string aJSON, ref int i, string aChars)
		{
			SkipWhite(aJSON, ref i);
			if (i >= aJSON.Length || aChars.IndexOf(aJSON[i]) < 0)
				throw Error(aJSON, i);
			return aJSON[i++];
		}

		static JSONNode ParseElement(string aJSON, ref int i)
		{
			// The first non-space character picks the value kind, so text starting with any other
			// character fails here.
			switch (Take(aJSON, ref i, "{[\"-0123456789tfn"))
			{
				case '{':
					JSONObject obj = new JSONObject();
					if (Next(aJSON, ref i, '}'))
						return obj;
					do
					{
						Take(aJSON, ref i, "\"");
						string key = ParseString(aJSON, ref i);
						Take(aJSON, ref i, ":");
						// Assigning through the indexer means a repeated key keeps only its last
						// value.
						obj[key] = ParseElement(aJSON, ref i);
					} while (Take(aJSON, ref i, ",}") == ',');
					return obj;
				case '[':
					JSONArray arr = new JSONArray();
					if (Next(aJSON, ref i, ']'))
						return arr;
					do
						arr.Add(ParseElement(aJSON, ref i));
					while (Take(aJSON, ref i, ",]") == ',');
					return arr;
				case '"':
					return new JSONString(ParseString(aJSON, ref i));
			}
			// Steps back over the character Take consumed so the regex sees the whole literal.
			Match m = s_Literal.Match(aJSON, --i);
			if (!m.Success)
				throw Error(aJSON, i);
			i += m.Length;
			switch (m.Value)
			{
				case "true": return new JSONBool(true);
				case "false": return new JSONBool(false);
				case "null": return new JSONNull();
				// Invariant culture keeps "." as the decimal point whatever the device locale.
				default: return new JSONNumber(double.Parse(m.Value, CultureInfo.InvariantCulture));
			}
		}

		// Reads a string's text after its opening quote, through its closing one.
		static string ParseString(string aJSON, ref int i)
		{
			StringBuilder sb = new StringBuilder();
			// A raw control character or running off the end leaves the loop and throws, so
			// strings must close on one line.
			while (i < aJSON.Length && aJSON[i] >= ' ')
			{
				char c = aJSON[i++];
				if (c == '"')
					return sb.ToString();
				if (c != '\\')
				{
					sb.Append(c);
					continue;
				}
				// The two strings are parallel: an escape letter at position k maps to the
				// character at k, so 'n' at 5 gives a newline.
				int k = i < aJSON.Length ? "\"\\/bfnrt".IndexOf(aJSON[i]) : -1;
				if (k >= 0)
				{
					sb.Append("\"\\/\b\f\n\r\t"[k]);
					i++;
				}
				else if (i + 5 <= aJSON.Length && aJSON[i] == 'u' && int.TryParse(aJSON.Substring(i + 1, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out int code))
				{
					// Four hex digits follow 'u'; "u0041" gives 'A' and moves i past all five
					// characters.
					sb.Append((char)code);
					i += 5;
				}
				else
					throw Error(aJSON, i);
			}
			throw Error(aJSON, i);
		}
	}

	public class JSONObject : JSONNode
	{
		Dictionary<string, JSONNode> m_Dict = new Dictionary<string, JSONNode>();

		public JSONNode this[string aKey]
		{
			// A missing key yields null instead of throwing.
			get { JSONNode node; return m_Dict.TryGetValue(aKey, out node) ? node : null; }
			set { m_Dict[aKey] = value; }
		}

		internal override void WriteToStringBuilder(StringBuilder aSB)
		{
			aSB.Append('{');
			string sep = "";
			foreach (KeyValuePair<string, JSONNode> pair in m_Dict)
			{
				aSB.Append(sep);
				JSONString.WriteQuoted(aSB, pair.Key);
				aSB.Append(':');
				pair.Value.WriteToStringBuilder(aSB);
				sep = ",";
			}
			aSB.Append('}');
		}
	}

	public class JSONArray : JSONNode
	{
		List<JSONNode> m_List = new List<JSONNode>();

		public void Add(JSONNode aItem) { m_List.Add(aItem); }

		internal override void WriteToStringBuilder(StringBuilder aSB)
		{
			aSB.Append('[');
			for (int i = 0; i < m_List.Count; i++)
			{
				if (i > 0)
					aSB.Append(',');
				m_List[i].WriteToStringBuilder(aSB);
			}
			aSB.Append(']');
		}
	}

	public class JSONString : JSONNode
	{
		string m_Data;

		public JSONString(string aData) { m_Data = aData; }
		public override string Value { get { return m_Data; } }

		internal override void WriteToStringBuilder(StringBuilder aSB) { WriteQuoted(aSB, m_Data); }

		internal static void WriteQuoted(StringBuilder aSB, string aText)
		{
			aSB.Append('"');
			foreach (char c in aText)
			{
				int k = "\"\\\b\f\n\r\t".IndexOf(c);
				if (k >= 0)
					aSB.Append('\\').Append("\"\\bfnrt"[k]);
				else if (c < ' ')
					aSB.Append("\\u").Append(((int)c).ToString("x4"));
				else
					aSB.Append(c);
			}
			aSB.Append('"');
		}
	}

	public class JSONNumber : JSONNode
	{
		double m_Data;

		public JSONNumber(double aData) { m_Data = aData; }

		/// <summary>
		/// "R" writes enough digits for the text to parse back to the same double.
		/// </summary>
		internal override void WriteToStringBuilder(StringBuilder aSB) { aSB.Append(m_Data.ToString("R", CultureInfo.InvariantCulture)); }
	}

	public class JSONBool : JSONNode
	{
		bool m_Data;

		public JSONBool(bool aData) { m_Data = aData; }

		internal override void WriteToStringBuilder(StringBuilder aSB) { aSB.Append(m_Data ? "true" : "false"); }
	}

	public class JSONNull : JSONNode
	{
		internal override void WriteToStringBuilder(StringBuilder aSB) { aSB.Append("null"); }
	}
}
