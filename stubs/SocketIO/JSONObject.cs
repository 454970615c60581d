// Stand-in for the socket.io client's JSONObject: the JSON value its events carry, with the members src/ calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

public class JSONObject
{
	internal enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

	internal Type type = Type.NULL;
	public List<JSONObject> list;
	internal List<string> keys;
	// The text of a string; for a number or bool, its JSON text.
	public string str;
	public float f;
	public bool b;

	public JSONObject() { }

	// Parses JSON text; empty text gives a null value.
	public JSONObject(string json)
	{
		if (string.IsNullOrEmpty(json)) return;
		int i = 0;
		CopyFrom(Parse(json, ref i));
	}

	public static JSONObject CreateStringObject(string value)
	{
		return new JSONObject { type = Type.STRING, str = value };
	}

	public bool IsArray { get { return type == Type.ARRAY; } }
	public int Count { get { return list == null ? 0 : list.Count; } }

	// A missing key or index gives null.
	public JSONObject this[string key] { get { return GetField(key); } }

	public JSONObject this[int index] { get { return list != null && index >= 0 && index < list.Count ? list[index] : null; } }

	public bool HasField(string name) { return type == Type.OBJECT && keys.IndexOf(name) >= 0; }

	public JSONObject GetField(string name)
	{
		if (type != Type.OBJECT) return null;
		int i = keys.IndexOf(name);
		return i < 0 ? null : list[i];
	}

	public void GetField(ref string field, string name)
	{
		JSONObject v = GetField(name);
		if (v != null && v.str != null) field = v.str;
	}

	public void GetField(ref float field, string name)
	{
		JSONObject v = GetField(name);
		if (v != null && (v.type == Type.NUMBER || v.type == Type.STRING && v.IsNumeric())) field = v.f;
	}

	public string GetString(string name, string fallback = "")
	{
		JSONObject v = GetField(name);
		return v != null && v.str != null ? v.str : fallback;
	}

	public int GetInt(string name, int fallback)
	{
		JSONObject v = GetField(name);
		return v != null && (v.type == Type.NUMBER || v.IsNumeric()) ? (int)v.f : fallback;
	}

	public bool GetBool(string name, bool fallback)
	{
		JSONObject v = GetField(name);
		if (v == null) return fallback;
		if (v.type == Type.BOOL) return v.b;
		if (v.type == Type.NUMBER) return v.f != 0;
		bool parsed;
		return v.type == Type.STRING && bool.TryParse(v.str, out parsed) ? parsed : fallback;
	}

	void AddField(string name, JSONObject value)
	{
		// When an array becomes an object here, its items are dropped; the socket.io JSONObject
		// keeps them and gives each its index as a key.
		if (type != Type.OBJECT)
		{
			type = Type.OBJECT;
			keys = new List<string>();
			list = new List<JSONObject>();
		}
		keys.Add(name);
		list.Add(value ?? new JSONObject());
	}

	public void AddField(string name, string value) { AddField(name, CreateStringObject(value)); }
	public void AddField(string name, int value) { AddField(name, Number(value)); }

	public void SetField(string name, JSONObject value)
	{
		// The value is replaced where it stands, so the field keeps its position; the library's
		// SetField removes the old field and adds the new one at the end.
		if (HasField(name)) list[keys.IndexOf(name)] = value ?? new JSONObject();
		else AddField(name, value);
	}

	static JSONObject Number(double value)
	{
		return new JSONObject { type = Type.NUMBER, f = (float)value, str = value.ToString("R", CultureInfo.InvariantCulture) };
	}

	bool IsNumeric()
	{
		double d;
		return str != null && double.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out d);
	}

	void CopyFrom(JSONObject o)
	{
		type = o.type;
		list = o.list;
		keys = o.keys;
		str = o.str;
		f = o.f;
		b = o.b;
	}

	public override string ToString()
	{
		var sb = new StringBuilder();
		Write(sb);
		return sb.ToString();
	}

	void Write(StringBuilder sb)
	{
		switch (type)
		{
			case Type.STRING:
				WriteString(sb, str ?? "");
				break;
			case Type.NUMBER:
			case Type.BOOL:
				sb.Append(str);
				break;
			case Type.OBJECT:
				sb.Append('{');
				for (int i = 0; i < list.Count; i++)
				{
					if (i > 0) sb.Append(',');
					WriteString(sb, keys[i]);
					sb.Append(':');
					list[i].Write(sb);
				}
				sb.Append('}');
				break;
			case Type.ARRAY:
				sb.Append('[');
				for (int i = 0; i < list.Count; i++)
				{
					if (i > 0) sb.Append(',');
					list[i].Write(sb);
				}
				sb.Append(']');
				break;
			default:
				sb.Append("null");
				break;
		}
	}

	static void WriteString(StringBuilder sb, string s)
	{
		sb.Append('"');
		foreach (char c in s)
		{
			if (c == '"' || c == '\\') sb.Append('\\').Append(c);
			else if (c == '\n') sb.Append("\\n");
			else if (c == '\r') sb.Append("\\r");
			else if (c == '\t') sb.Append("\\t");
			else if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
			else sb.Append(c);
		}
		sb.Append('"');
	}

	static void SkipSpace(string s, ref int i)
	{
		while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
	}

	static JSONObject Parse(string s, ref int i)
	{
		SkipSpace(s, ref i);
		if (i >= s.Length) throw new FormatException("JSONObject: unexpected end");
		char c = s[i];
		var o = new JSONObject();
		if (c == '{' || c == '[')
		{
			bool isObject = c == '{';
			o.type = isObject ? Type.OBJECT : Type.ARRAY;
			o.list = new List<JSONObject>();
			if (isObject) o.keys = new List<string>();
			i++;
			SkipSpace(s, ref i);
			char close = isObject ? '}' : ']';
			if (i < s.Length && s[i] == close) { i++; return o; }
			while (true)
			{
				if (isObject)
				{
					SkipSpace(s, ref i);
					o.keys.Add(ParseString(s, ref i));
					SkipSpace(s, ref i);
					if (i >= s.Length || s[i] != ':') throw new FormatException("JSONObject: ':' expected at " + i);
					i++;
				}
				o.list.Add(Parse(s, ref i));
				SkipSpace(s, ref i);
				if (i < s.Length && s[i] == ',') { i++; continue; }
				if (i < s.Length && s[i] == close) { i++; return o; }
				throw new FormatException("JSONObject: ',' or '" + close + "' expected at " + i);
			}
		}
		if (c == '"')
		{
			o.type = Type.STRING;
			// Escapes are decoded into str here, and ToString escapes them again; the library's
			// JSONObject keeps a string's escapes in str as written and writes str back unchanged.
			o.str = ParseString(s, ref i);
			double d;
			if (double.TryParse(o.str, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) o.f = (float)d;
			return o;
		}
		int start = i;
		while (i < s.Length && ",:]}".IndexOf(s[i]) < 0 && !char.IsWhiteSpace(s[i])) i++;
		string token = s.Substring(start, i - start);
		if (token == "null") return o;
		if (token == "true" || token == "false")
		{
			o.type = Type.BOOL;
			o.b = token == "true";
			o.str = token;
			return o;
		}
		double n;
		if (!double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out n))
			throw new FormatException("JSONObject: bad token '" + token + "' at " + start);
		o.type = Type.NUMBER;
		o.f = (float)n;
		o.str = token;
		return o;
	}

	static string ParseString(string s, ref int i)
	{
		if (i >= s.Length || s[i] != '"') throw new FormatException("JSONObject: string expected at " + i);
		var sb = new StringBuilder();
		i++;
		while (i < s.Length)
		{
			char c = s[i++];
			if (c == '"') return sb.ToString();
			if (c != '\\') { sb.Append(c); continue; }
			char e = s[i++];
			switch (e)
			{
				case 'n': sb.Append('\n'); break;
				case 'r': sb.Append('\r'); break;
				case 't': sb.Append('\t'); break;
				case 'b': sb.Append('\b'); break;
				case 'f': sb.Append('\f'); break;
				case 'u': sb.Append((char)int.Parse(s.Substring(i, 4), NumberStyles.HexNumber)); i += 4; break;
				default: sb.Append(e); break;
			}
		}
		throw new FormatException("JSONObject: unterminated string");
	}
}
