/*
 * Keeps one list of ten deactivated copies per prefab name and creates each list on first request.
 * Each copy is parked under one shared holder object, which PoolObject creates if it does not
 * exist yet.
 */
using UnityEngine;
using System.Collections.Generic;

public class ObjectPoolManager
{	
	protected const int POOL_SIZE = 10;
	
	protected Dictionary<string, List<GameObject>> _objectPoolList;
	protected GameObject _pool;

	public ObjectPoolManager()
	{
		_objectPoolList = new Dictionary<string, List<GameObject>>();
	}

	void Start()
	{
		_pool = new GameObject("ObjectPool");
	}

	public List<GameObject> GetPool(GameObject prefab)
	{
		// Lists are keyed by prefab.name, so two different prefabs with the same name share one
		// list.
		if (!_objectPoolList.ContainsKey(prefab.name))
		{
			List<GameObject> pool = new List<GameObject>();
			for (int i = 0; i < POOL_SIZE; i++)
			{
				GameObject go = GameObject.Instantiate(prefab) as GameObject;
				PoolObject(go);
				pool.Add(go);		
			}
			_objectPoolList.Add(prefab.name, pool);
			
		}
		return _objectPoolList[prefab.name];
	}

	public void PoolObject(GameObject go)
	{
		if (_pool == null)
		{
			_pool = new GameObject("ObjectPool");
		}

		if (go != null)
		{
			go.SetActive (false);
			go.transform.parent = _pool.transform;
		}
	}

}
