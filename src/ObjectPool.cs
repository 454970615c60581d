using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A fixed set of copies of one prefab, made up front and handed out again and again, so effects
/// are not instantiated during a battle. A copy is free while it is hidden: its user hides it when
/// done with it (RecycleBlockDestroyEffect) or gives it back with Push. Pop gives null when every
/// copy is in use.
/// </summary>
public class ObjectPool : MonoBehaviour
{
	private List<GameObject> pool = new List<GameObject>();

	public void Prepare(GameObject prefab, int size)
	{
		for (int i = 0; i < size; i++)
		{
			GameObject obj = Instantiate(prefab);
			obj.SetActive(false);
			obj.transform.SetParent(transform);
			pool.Add(obj);
		}
	}

	public T Pop<T>() where T : Component
	{
		foreach (GameObject obj in pool)
		{
			if (obj == null || obj.activeSelf)
				continue;
			obj.SetActive(true);
			return obj.GetComponent<T>();
		}
		return null;
	}

	public void Push(Component obj)
	{
		GameObject go = obj.gameObject;
		go.SetActive(false);
		go.transform.SetParent(transform);
	}
}
