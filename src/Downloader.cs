/*
 * Runs one WWW download as a coroutine on its own GameObject and tracks progress each frame. It
 * reports errors to the client log API, invokes callback with the finished WWW, and destroys its
 * GameObject when selfDestroy is set. A WWW assigned before Start is reused instead of being
 * created from url, and in that case size and downloaded are not updated.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;

#region Downloader
public class Downloader : MonoBehaviour
{
	[Header("Download")]
	public string url = string.Empty;
	public string filename = string.Empty;

	public WWW www = null;
	public int expectedSize = 0;
	public int size = 0;
	public int downloaded = 0;
	[Range(0f, 1f)]
	public float percent = 0f;

	public float delay = 0f;
	public bool isDone = false;
	public bool isError = false;
	public string error = string.Empty;
	public bool selfDestroy = true;

	public bool needCache = false;
	public string md5 = null;

	[Header("Callback")]
	public UnityAction<WWW> callback = null;

	private bool cancel = false;

	IEnumerator Start()
	{
		if(delay > 0)
		{
			yield return new WaitForSeconds(delay);
		}

		bool created = www != null;

		if(!created)
		{
			www = new WWW(url);
		}

		www.threadPriority = ThreadPriority.Normal;

		while(!(isDone = www.isDone))
		{
			percent = www.progress;

			if(!created)
			{
				size = www.size;
				downloaded = www.bytesDownloaded;
			}
			
			yield return DLM.EOF;
			
			// Cancel is checked only after a frame's yield, so at least one progress update
			// happens before the loop breaks.
			if(cancel) break;
		}

		if(!string.IsNullOrEmpty(www.error))
		{
			SendErrorLog(www.error);
		}

		// Completion waits frame by frame until md5 is non-empty, so the callback and self-destroy
		// are held back until other code sets md5.
		while(string.IsNullOrEmpty(md5))
		{
			yield return DLM.EOF;
		}

		if(cancel)
		{
			isError = true;
			error = "Canceled";
		}
		else
		{
			isError = !string.IsNullOrEmpty(www.error);
			error = www.error;

            if(callback != null)
            {
                callback.Invoke(www);
            }
		}

		if(selfDestroy)
		{
			Destroy(gameObject);
		}
	}

	public void Cancel()
	{
		cancel = true;
	}

	public void SendErrorLog(string error)
	{
		Hashtable data = new Hashtable();

		data["e"]       = "dl_assets";
		data["error"]   = error;

		APIRequest.APICall(APIPath.ClientLog, NetworkHandler.HTTP_METHOD_GET, data, null, null, 10f, false, false, false, null);
	}
}

#endregion Downloader
