using UnityEngine;
using System.Collections;
using System.Collections.Generic;
#if UNITY_IPHONE && !UNITY_EDITOR
#endif
using UnityEngine.Assertions;
using UnityEngine.Events;

#region Manager

public class DownloadManager : MonoBehaviour
{
	internal static DownloadManager instance;

	public bool multiDownload = true;
	[Header("Config")]
	public bool disableInEditor = false;
	
	[Header("Runtime")]
	public int count = 0;
	public int wait = 0;
	public int dling = 0;
	
	void Start()
	{
	}
	
	void Update()
	{
		if(Application.isEditor)
		{
			gameObject.SetActive(!disableInEditor);
		}

		if(gameObject.activeInHierarchy)
		{
			count = transform.childCount;
		}
	}

    public Downloader Queue(string url, UnityAction<WWW> action)
    {
    	GameObject go = new GameObject("downloader");
        go.transform.SetParent(transform);

        Downloader dl = go.AddComponent<Downloader>();
        dl.url = url;
        dl.callback = action;

    	return dl;
    }
}

public static class DLM
{
	public static bool CheckedAssets = false;
	internal static YieldInstruction EOF = new WaitForEndOfFrame();
	internal static YieldInstruction W01 = new WaitForSeconds(0.1f);
	public static DownloadManager Global
	{
		get
		{
			if (DownloadManager.instance == null)
			{
				GameObject go = GameObject.Find("Download Manager");

				if (go != null)
				{
					DownloadManager.instance = go.AddMissingComponent<DownloadManager>();
					GameObject.DontDestroyOnLoad(go);
				}
			}

			if (DownloadManager.instance == null)
			{
				GameObject go = new GameObject("Download Manager");
				GameObject.DontDestroyOnLoad(go);
				DownloadManager DLM = go.AddComponent<DownloadManager>();
				DownloadManager.instance = DLM;
			}

			return DownloadManager.instance;
		}
	}
    
    public static Downloader Queue(string url, UnityAction<WWW> action = null)
    {
        return Global.Queue(url, action);
    }
}

#endregion Manager
