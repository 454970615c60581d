// Stand-in for the SimpleJSON library: a JSON object (keys kept in insertion order).
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SimpleJSON
{
	public class JSONClass : JSONNode, IEnumerable<KeyValuePair<string, JSONNode>>
	{
		List<KeyValuePair<string, JSONNode>> m_Items = new List<KeyValuePair<string, JSONNode>>();

		int IndexOf(string aKey)
		{
			for (int i = 0; i < m_Items.Count; i++)
				if (m_Items[i].Key == aKey) return i;
			return -1;
		}

		public override JSONNode this[string aKey]
		{
			get
			{
				int i = IndexOf(aKey);
				return i < 0 ? new JSONLazyCreator(this, aKey) : m_Items[i].Value;
			}
			set { Add(aKey, value); }
		}

		public override JSONNode this[int aIndex]
		{
			get
			{
				if (aIndex < 0 || aIndex >= m_Items.Count) return new JSONLazyCreator(this, null);
				return m_Items[aIndex].Value;
			}
			set
			{
				if (aIndex < 0 || aIndex >= m_Items.Count) return;
				m_Items[aIndex] = new KeyValuePair<string, JSONNode>(m_Items[aIndex].Key, value);
			}
		}

		public override int Count { get { return m_Items.Count; } }
		public override IEnumerable<string> Keys { get { return m_Items.Select(p => p.Key).ToArray(); } }
		public override IEnumerable<JSONNode> Childs { get { return m_Items.Select(p => p.Value).ToArray(); } }

		public override Dictionary<string, JSONNode> JSONDict
		{
			get
			{
				var d = new Dictionary<string, JSONNode>();
				foreach (var p in m_Items) d[p.Key] = p.Value;
				return d;
			}
		}

		// An empty or null key adds the item under a fresh key, as the library does.
		public override void Add(string aKey, JSONNode aItem)
		{
			if (string.IsNullOrEmpty(aKey)) aKey = System.Guid.NewGuid().ToString();
			int i = IndexOf(aKey);
			if (i >= 0) m_Items[i] = new KeyValuePair<string, JSONNode>(aKey, aItem);
			else m_Items.Add(new KeyValuePair<string, JSONNode>(aKey, aItem));
		}

		public override JSONNode Remove(string aKey)
		{
			int i = IndexOf(aKey);
			if (i < 0) return null;
			JSONNode tmp = m_Items[i].Value;
			m_Items.RemoveAt(i);
			return tmp;
		}



		/// <summary>
		/// Enumerates a copy of the items, so adding or removing keys inside a foreach does not
		/// throw, unlike the library's enumerator over its dictionary.
		/// </summary>
		public IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator() { return ((IEnumerable<KeyValuePair<string, JSONNode>>)m_Items.ToArray()).GetEnumerator(); }
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }

		internal override void WriteTo(StringBuilder sb)
		{
			sb.Append('{');
			for (int i = 0; i < m_Items.Count; i++)
			{
				if (i > 0) sb.Append(',');
				WriteString(sb, m_Items[i].Key);
				sb.Append(':');
				if (m_Items[i].Value == null) sb.Append("null");
				else m_Items[i].Value.WriteTo(sb);
			}
			sb.Append('}');
		}
	}
}
