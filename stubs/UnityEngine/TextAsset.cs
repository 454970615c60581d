// Stand-in for the Unity engine: TextAsset, text or bytes read from a file
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] data;

		internal TextAsset(byte[] bytes) { data = bytes; }

		public string text { get { return Encoding.UTF8.GetString(data); } }

		public byte[] bytes { get { return data; } }

		public override string ToString() { return text; }
	}
}
