using UnityEngine;

/// <summary>
/// The scene's storage object; while one is present, downloaded data is loaded after the download
/// steps.
/// </summary>
public class StorageManager : MonoBehaviour
{
	public static StorageManager Instance { get; private set; }

	void Awake()
	{
		Instance = this;
	}

	void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}
}
