// Stand-in for the SimpleJSON library: a JSON array.
using System.Collections.Generic;
using System.Text;

namespace SimpleJSON
{
	public class JSONArray : JSONNode, IEnumerable<JSONNode>
	{
		List<JSONNode> m_List = new List<JSONNode>();

		public override JSONNode this[int aIndex]
		{
			get
			{
				if (aIndex < 0 || aIndex >= m_List.Count) return new JSONLazyCreator(this, null);
				return m_List[aIndex];
			}
			set
			{
				if (aIndex < 0 || aIndex >= m_List.Count) m_List.Add(value);
				else m_List[aIndex] = value;
			}
		}

		public override JSONNode this[string aKey]
		{
			get { return new JSONLazyCreator(this, aKey); }
			set { m_List.Add(value); }
		}

		public override int Count { get { return m_List.Count; } }
		public override IEnumerable<JSONNode> Childs { get { return m_List.ToArray(); } }

		public override void Add(string aKey, JSONNode aItem) { m_List.Add(aItem); }

		// The elements read as numbers.
		public new List<int> AsInt()
		{
			// The library's JSONArray has no such method; here it hides the inherited AsInt
			// property, giving each element's number and 0 for a null element.
			var list = new List<int>();
			foreach (JSONNode n in m_List) list.Add(n == null ? 0 : n.AsInt);
			return list;
		}



		public IEnumerator<JSONNode> GetEnumerator() { return ((IEnumerable<JSONNode>)m_List.ToArray()).GetEnumerator(); }
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }

		internal override void WriteTo(StringBuilder sb)
		{
			sb.Append('[');
			for (int i = 0; i < m_List.Count; i++)
			{
				if (i > 0) sb.Append(',');
				if (m_List[i] == null) sb.Append("null");
				else m_List[i].WriteTo(sb);
			}
			sb.Append(']');
		}
	}
}
