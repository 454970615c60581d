using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A fixed set of copies of one prefab, made up front and handed out and taken back, so effects
/// are not instantiated during a battle. Pop gives null when every copy is in use.
/// </summary>
public class ObjectPool : MonoBehaviour
{
	private Stack<GameObject> pool = new Stack<GameObject>();

	public void Prepare(GameObject prefab, int size)
	{
		for (int i = 0; i < size; i++)
		{
			GameObject obj = Instantiate(prefab);
			obj.SetActive(false);
			obj.transform.SetParent(transform);
			pool.Push(obj);
		}
	}

	public T Pop<T>() where T : Component
	{
		while (pool.Count > 0)
		{
			GameObject obj = pool.Pop();
			if (obj == null)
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
		pool.Push(go);
	}
}
