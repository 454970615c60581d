/*
 * Loads an asset bundle, instantiates its first prefab under this object, and logs the Spine
 * events found in the prefab's skeleton animations. Each event's string value is collected once in
 * played. LoadSpine(path) reads the bundle from the persistent data Assets folder and passes it to
 * LoadSpine(bundle), which first unloads any previous instance and bundle. searchEvent filters
 * events by a substring of their lowercased name; when empty, every event matches.
 */
using UnityEngine;
using System.Collections.Generic;

public class FoundSpineEvent : MonoBehaviour {
	
	public AssetBundle bundle;
	public string			file = string.Empty;
	public GameObject		go = null;

	public string			searchEvent = string.Empty;
	public List<string>	played = new List<string>();

	[ContextMenu("Load")]
	public void LoadSpine()
	{
		string bundlePath = Application.persistentDataPath + "/Assets/" + file;

		AssetBundle loaded = AssetsManager.LoadBundle(bundlePath);

		if(loaded != null)
		{
			LoadSpine(loaded);
		}
	}

	public void LoadSpine(AssetBundle bundle)
	{
		if(this.bundle != null)
		{
			// Unload destroys the old instance and calls Unload(true) on the old bundle, which
			// also frees assets loaded from it.
			Unload();
		}

		if(bundle != null)
		{
			this.bundle = bundle;

			string goKey = string.Empty;

			foreach(var item in bundle.GetAllAssetNames())
			{
				// The first asset name ending in .prefab is used; with none, nothing is
				// instantiated.
				if(item.EndsWith(".prefab"))
				{
					goKey = item;
					break;
				}
			}

			if(!string.IsNullOrEmpty(goKey))
			{
				GameObject prefab = bundle.LoadAsset<GameObject>(goKey);
				go = Instantiate(prefab);
				go.transform.parent = transform;
				go.transform.localPosition = Vector3.zero;
				go.transform.localScale = Vector3.one;
				go.transform.rotation = Quaternion.identity;
			}

			CheckSpineEvents();
		}
	}

	[ContextMenu("Unload")]
	public void Unload()
	{
		if(go != null)
		{
			Destroy(go);
		}

		if(bundle != null)
		{
			bundle.Unload(true);
		}
	}

	[ContextMenu("Check")]
	void CheckSpineEvents()
	{
		if(go == null)
			return;

		SkeletonAnimation sa = go.GetComponentInChildren<SkeletonAnimation>();

		if(sa == null)
		{
			Debug.Log("Data not found");
			return;
		}

		List<Spine.Animation> anis = new List<Spine.Animation>();

		// Any exception while reading the animations is swallowed and leaves the list empty, so
		// nothing is logged.
		try
		{
			anis.AddRange(sa.state.Data.SkeletonData.Animations);	
		}
		catch{}
	
		foreach(var only in anis)
		{
			foreach(Spine.Timeline timeline in only.Timelines)
			{
				Spine.EventTimeline subject = timeline as Spine.EventTimeline;
				
				if(subject != null)
				{
					foreach(Spine.Event evt in subject.Events)
					{
						// Only the event name is lowercased, so an uppercase letter in searchEvent
						// stops any match: "Hit" does not match "hit_fx".
						if(string.IsNullOrEmpty(searchEvent) || evt.Data.Name.ToLower().Contains(searchEvent))
						{
							string id = evt.String;
							
							Debug.Log(evt.Data.Name + ":" + id);

							if(!played.Contains(id))
							{
								played.Add(id);
							}
						}
					}
				}
			}
		}
	}
}
