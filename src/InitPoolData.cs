using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds the battle's object pool ahead of play: the prefabs named in a folder's "PoolList" text
/// (one Resources path a line) are queued, then made one a frame, kept inactive until used.
/// </summary>
public static class InitPoolData
{
	static readonly Queue<string> createQueue = new Queue<string>();

	/// <summary>
	/// The pooled copies, by prefab path.
	/// </summary>
	public static readonly Dictionary<string, List<GameObject>> pool = new Dictionary<string, List<GameObject>>();

	public static void InitPoolFromResource(string folder)
	{
		TextAsset list = Resources.Load<TextAsset>(folder + "PoolList");
		if (list == null)
		{
			return;
		}
		foreach (string line in list.text.Split('\n'))
		{
			string path = line.Trim();
			if (path.Length > 0)
			{
				createQueue.Enqueue(path);
			}
		}
	}

	/// <summary>
	/// Makes the queued prefabs, one a frame, telling progress the share done (0 to 1).
	/// </summary>
	public static IEnumerator BuildPoolFromCreateQueue(Action<float> progress)
	{
		int total = createQueue.Count;
		int done = 0;
		while (createQueue.Count > 0)
		{
			string path = createQueue.Dequeue();
			GameObject prefab = Resources.Load<GameObject>(path);
			if (prefab != null)
			{
				GameObject obj = UnityEngine.Object.Instantiate(prefab) as GameObject;
				obj.SetActive(false);
				if (!pool.ContainsKey(path))
				{
					pool[path] = new List<GameObject>();
				}
				pool[path].Add(obj);
			}
			done++;
			if (progress != null)
			{
				progress((float)done / total);
			}
			yield return null;
		}
	}
}
