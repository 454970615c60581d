// Stand-in for the SimpleJSON library: the node a missing key or index gives; it equals null and joins its parent once written to.
using System.Text;

namespace SimpleJSON
{
	internal class JSONLazyCreator : JSONNode
	{
		JSONNode m_Node;
		string m_Key;

		public JSONLazyCreator(JSONNode aNode, string aKey) { m_Node = aNode; m_Key = aKey; }

		void Set(JSONNode aVal)
		{
			if ((object)m_Node == null) return;
			if (m_Key == null) m_Node.Add(aVal);
			else m_Node.Add(m_Key, aVal);
			m_Node = null;
		}

		public override JSONNode this[int aIndex]
		{
			get { return new JSONLazyCreator(this, null); }
			set { var tmp = new JSONArray(); tmp.Add(value); Set(tmp); }
		}

		public override JSONNode this[string aKey]
		{
			get { return new JSONLazyCreator(this, aKey); }
			set { var tmp = new JSONClass(); tmp.Add(aKey, value); Set(tmp); }
		}

		public override void Add(string aKey, JSONNode aItem)
		{
			// Adding with a key makes an object here, without one an array.
			if (string.IsNullOrEmpty(aKey)) { var a = new JSONArray(); a.Add(aItem); Set(a); }
			else { var o = new JSONClass(); o.Add(aKey, aItem); Set(o); }
		}

		public override string Value { get { return ""; } set { Set(new JSONData(value)); } }
		public override int AsInt { set { Set(new JSONData(value)); } }
		public override long AsLong { set { Set(new JSONData(value)); } }
		public override float AsFloat { set { Set(new JSONData(value)); } }
		public override double AsDouble { set { Set(new JSONData(value)); } }
		public override bool AsBool { set { Set(new JSONData(value)); } }
		public override JSONArray AsArray { get { var tmp = new JSONArray(); Set(tmp); return tmp; } }
		public override JSONClass AsObject { get { var tmp = new JSONClass(); Set(tmp); return tmp; } }

		internal override void WriteTo(StringBuilder sb) { sb.Append("null"); }

		public override string ToString() { return ""; }
	}
}
