// Stand-in for the NGUI library: HUDText, floating texts shown over an object for a while
using System.Collections.Generic;
using UnityEngine;

public class HUDText : MonoBehaviour
{
	class Entry
	{
		public string text;
		public Color color;
		public float until;
	}

	readonly List<Entry> mList = new List<Entry>();

	/// <summary>Shows a number or text in the colour for the given seconds.</summary>
	public void Add(object obj, Color c, float stayDuration = 1f)
	{
		mList.Add(new Entry { text = obj != null ? obj.ToString() : "", color = c, until = Time.time + stayDuration });
	}

	void Update()
	{
		mList.RemoveAll(e => Time.time > e.until);
	}
}
