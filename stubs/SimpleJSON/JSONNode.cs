// Stand-in for the SimpleJSON library: the node base type, with the parser and the members src/ calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace SimpleJSON
{
	public class JSONNode
	{
		public virtual JSONNode this[int aIndex] { get { return new JSONLazyCreator(this, null); } set { } }
		public virtual JSONNode this[string aKey] { get { return new JSONLazyCreator(this, aKey); } set { } }
		public virtual string Value { get { return ""; } set { } }
		public virtual int Count { get { return 0; } }
		public virtual IEnumerable<string> Keys { get { yield break; } }
		public virtual IEnumerable<JSONNode> Childs { get { yield break; } }
		public virtual Dictionary<string, JSONNode> JSONDict { get { return new Dictionary<string, JSONNode>(); } }

		public virtual void Add(string aKey, JSONNode aItem) { }
		public void Add(JSONNode aItem) { Add("", aItem); }
		public virtual JSONNode Remove(string aKey) { return null; }

		public virtual JSONArray AsArray { get { return this as JSONArray; } }
		public virtual JSONClass AsObject { get { return this as JSONClass; } }

		public virtual int AsInt
		{
			get
			{
				int v;
				if (int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out v)) return v;
				return (int)AsDouble;
			}
			set { Value = value.ToString(CultureInfo.InvariantCulture); }
		}

		public virtual long AsLong
		{
			get
			{
				long v;
				if (long.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out v)) return v;
				return (long)AsDouble;
			}
			set { Value = value.ToString(CultureInfo.InvariantCulture); }
		}

		public virtual float AsFloat
		{
			get { return (float)AsDouble; }
			set { Value = value.ToString("R", CultureInfo.InvariantCulture); }
		}

		public virtual double AsDouble
		{
			get
			{
				double v;
				if (double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v)) return v;
				return 0.0;
			}
			set { Value = value.ToString("R", CultureInfo.InvariantCulture); }
		}

		public virtual bool AsBool
		{
			get
			{
				bool v;
				if (bool.TryParse(Value, out v)) return v;
				return !string.IsNullOrEmpty(Value);
			}
			set { Value = value ? "true" : "false"; }
		}

		public static implicit operator JSONNode(string s) { return s == null ? null : new JSONData(s); }
		public static implicit operator string(JSONNode d) { return d == null ? null : d.Value; }
		public static implicit operator JSONNode(int n) { return new JSONData(n); }
		public static implicit operator JSONNode(bool b) { return new JSONData(b); }

		// A missing key (a lazy node) compares equal to null; anything else compares by reference.
		public static bool operator ==(JSONNode a, object b)
		{
			if (b == null && a is JSONLazyCreator) return true;
			if ((object)a == null && b is JSONLazyCreator) return true;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(JSONNode a, object b) { return !(a == b); }
		public override bool Equals(object obj) { return ReferenceEquals(this, obj); }
		public override int GetHashCode() { return base.GetHashCode(); }

		public override string ToString()
		{
			var sb = new StringBuilder();
			WriteTo(sb);
			return sb.ToString();
		}

		internal virtual void WriteTo(StringBuilder sb) { sb.Append("null"); }

		internal static void WriteString(StringBuilder sb, string s)
		{
			sb.Append('"');
			foreach (char c in s)
			{
				switch (c)
				{
					case '"': sb.Append("\\\""); break;
					case '\\': sb.Append("\\\\"); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					case '\b': sb.Append("\\b"); break;
					case '\f': sb.Append("\\f"); break;
					default:
						if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
						else sb.Append(c);
						break;
				}
			}
			sb.Append('"');
		}

		/// <summary>
		/// Writes the node as JSON text; SimpleJSON's own SaveToFile writes its binary format
		/// instead, so files saved here and files saved by the library cannot be read by each
		/// other's LoadFromFile.
		/// </summary>
		public void SaveToFile(string aFileName)
		{
			string dir = Path.GetDirectoryName(aFileName);
			if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
			File.WriteAllText(aFileName, ToString());
		}

		/// <summary>
		/// Reads JSON text, which matches SaveToFile here; SimpleJSON's LoadFromFile reads the
		/// library's binary format, not JSON text.
		/// </summary>
		public static JSONNode LoadFromFile(string aFileName)
		{
			return Parse(File.ReadAllText(aFileName));
		}

		public static JSONNode Parse(string aJSON)
		{
			if (aJSON == null) return null;
			int i = 0;
			SkipSpace(aJSON, ref i);
			if (i >= aJSON.Length) return null;
			JSONNode n = ParseValue(aJSON, ref i);
			SkipSpace(aJSON, ref i);
			if (i < aJSON.Length) throw new FormatException("JSON Parse: unexpected text at " + i);
			return n;
		}

		static void SkipSpace(string s, ref int i)
		{
			while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
		}

		static JSONNode ParseValue(string s, ref int i)
		{
			SkipSpace(s, ref i);
			if (i >= s.Length) throw new FormatException("JSON Parse: unexpected end");
			char c = s[i];
			if (c == '{')
			{
				var obj = new JSONClass();
				i++;
				SkipSpace(s, ref i);
				if (i < s.Length && s[i] == '}') { i++; return obj; }
				while (true)
				{
					SkipSpace(s, ref i);
					if (i >= s.Length || s[i] != '"') throw new FormatException("JSON Parse: key expected at " + i);
					string key = ParseString(s, ref i);
					SkipSpace(s, ref i);
					if (i >= s.Length || s[i] != ':') throw new FormatException("JSON Parse: ':' expected at " + i);
					i++;
					obj.Add(key, ParseValue(s, ref i));
					SkipSpace(s, ref i);
					if (i < s.Length && s[i] == ',') { i++; continue; }
					if (i < s.Length && s[i] == '}') { i++; return obj; }
					throw new FormatException("JSON Parse: ',' or '}' expected at " + i);
				}
			}
			if (c == '[')
			{
				var arr = new JSONArray();
				i++;
				SkipSpace(s, ref i);
				if (i < s.Length && s[i] == ']') { i++; return arr; }
				while (true)
				{
					arr.Add(ParseValue(s, ref i));
					SkipSpace(s, ref i);
					if (i < s.Length && s[i] == ',') { i++; continue; }
					if (i < s.Length && s[i] == ']') { i++; return arr; }
					throw new FormatException("JSON Parse: ',' or ']' expected at " + i);
				}
			}
			if (c == '"') return new JSONData(ParseString(s, ref i));
			int start = i;
			while (i < s.Length && ",:]}".IndexOf(s[i]) < 0 && !char.IsWhiteSpace(s[i])) i++;
			string token = s.Substring(start, i - start);
			if (token == "true" || token == "false") return new JSONData(token == "true");
			if (token == "null") return JSONData.Null();
			double d;
			if (!double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
				throw new FormatException("JSON Parse: bad token '" + token + "' at " + start);
			return JSONData.Number(token);
		}

		static string ParseString(string s, ref int i)
		{
			var sb = new StringBuilder();
			i++;
			while (i < s.Length)
			{
				char c = s[i++];
				if (c == '"') return sb.ToString();
				if (c != '\\') { sb.Append(c); continue; }
				if (i >= s.Length) break;
				char e = s[i++];
				switch (e)
				{
					case 'n': sb.Append('\n'); break;
					case 'r': sb.Append('\r'); break;
					case 't': sb.Append('\t'); break;
					case 'b': sb.Append('\b'); break;
					case 'f': sb.Append('\f'); break;
					case 'u':
						sb.Append((char)int.Parse(s.Substring(i, 4), NumberStyles.HexNumber));
						i += 4;
						break;
					default: sb.Append(e); break;
				}
			}
			throw new FormatException("JSON Parse: unterminated string");
		}
	}
}
