// Stand-in for the SimpleJSON library: a leaf value (string, number, bool or the null literal).
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
	public class JSONData : JSONNode
	{
		enum Kind { String, Number, Bool, Null }

		string m_Data;
		Kind m_Kind;

		public JSONData(string aData) { m_Data = aData; m_Kind = Kind.String; }
		public JSONData(int aData) { AsInt = aData; }
		public JSONData(long aData) { AsLong = aData; }
		public JSONData(float aData) { AsFloat = aData; }
		public JSONData(double aData) { AsDouble = aData; }
		public JSONData(bool aData) { AsBool = aData; }

		internal static JSONData Number(string text) { var d = new JSONData(text); d.m_Kind = Kind.Number; return d; }
		// The null literal keeps the text "null" as its Value and is a node of its own (not == null).
		internal static JSONData Null() { var d = new JSONData("null"); d.m_Kind = Kind.Null; return d; }

		public override string Value
		{
			get { return m_Data; }
			set { m_Data = value; m_Kind = Kind.String; }
		}

		public override int AsInt { set { m_Data = value.ToString(CultureInfo.InvariantCulture); m_Kind = Kind.Number; } }
		public override long AsLong { set { m_Data = value.ToString(CultureInfo.InvariantCulture); m_Kind = Kind.Number; } }
		public override float AsFloat { set { m_Data = value.ToString("R", CultureInfo.InvariantCulture); m_Kind = Kind.Number; } }
		public override double AsDouble { set { m_Data = value.ToString("R", CultureInfo.InvariantCulture); m_Kind = Kind.Number; } }
		public override bool AsBool
		{
			get { return m_Kind == Kind.Number ? AsDouble != 0.0 : base.AsBool; }
			set { m_Data = value ? "true" : "false"; m_Kind = Kind.Bool; }
		}

		internal override void WriteTo(StringBuilder sb)
		{
			if (m_Kind == Kind.String) WriteString(sb, m_Data ?? "");
			else sb.Append(m_Data);
		}
	}
}
