using System.Collections.Generic;

/// <summary>
/// One shared table per type of setting or record, keyed by each entry's GenKey.
/// </summary>
public class InfoManagerOf<T> where T : IStructWithKey
{
	private static InfoManagerOf<T> _instance;

	public static InfoManagerOf<T> instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new InfoManagerOf<T>();
			}
			return _instance;
		}
	}

	public Dictionary<string, T> InfoMap = new Dictionary<string, T>();

	/// <summary>
	/// An entry with the same key replaces the earlier one.
	/// </summary>
	public void AddOrUpdate(T info)
	{
		InfoMap[info.GenKey()] = info;
	}

	public void AddOrUpdate(IEnumerable<T> infos)
	{
		foreach (T info in infos)
		{
			AddOrUpdate(info);
		}
	}

	/// <summary>
	/// The entry kept under the key, or the type's default (null for a class) when there is none.
	/// </summary>
	public T Get(string key)
	{
		T info;
		if (key != null && InfoMap.TryGetValue(key, out info))
			return info;
		return default(T);
	}

	public void Remove(string key)
	{
		InfoMap.Remove(key);
	}

	public void Remove(IEnumerable<T> infos)
	{
		foreach (T info in infos)
		{
			InfoMap.Remove(info.GenKey());
		}
	}

	public void Clear()
	{
		InfoMap.Clear();
	}
}
