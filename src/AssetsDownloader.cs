/*
 * Downloads and installs a game's asset updates from coroutines on a Unity MonoBehaviour.
 * CheckDownload asks the server for the asset list, fills dlPaths with CMS files and then zip
 * patches, and drops entries that the asset.json record or AssetsManager already shows as current.
 * StartDowload then runs DownloadAssets, which picks SingleDownload or MultiDownload by
 * Config.dlMulti. Each finished file is MD5-checked and saved by WriteFile, then noted in
 * runtimeDict and in dl.json so a crashed session can resume, and any failure shows a retry dialog
 * and restarts the pass. CheckDownload must run first because it sets dlUrl, pathHash and
 * pathCrash, and when Config.dlAllUnzip is set, UnZip runs last and fills the final tenth of
 * percent.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Security.Cryptography;
using System;
using System.Text;

public class AssetsDownloader : MonoBehaviour
{
	/// <summary>
	/// Path of asset.json, which maps each filename to its url without the query string; it is set
	/// by CheckDownload and rewritten by StartDowload.
	/// </summary>
	public string pathHash;
	/// <summary>
	/// Path of dl.json, which holds runtimeDict (the files finished in the current session);
	/// StartDowload deletes it once every file is done.
	/// </summary>
	public string pathCrash;

	public bool callingApi = false;
	public bool downloading = false;

	/// <summary>
	/// Number of entries in the current pass; the download loops run up to this count rather than
	/// to the list's length.
	/// </summary>
	public int needDownload = 0;

	public int downloaded = 0;

	public bool hasError = false;
	/// <summary>
	/// Set by WriteFile when a write failure looks like lack of storage; ShowRetryWarning then
	/// shows the no-space message, and each download pass clears it.
	/// </summary>
	public static bool isIsolatedStorageException = false;

	/// <summary>
	/// Base download path from the server, forced to end with "/" so relative urls can be appended
	/// directly.
	/// </summary>
	public static string dlUrl = string.Empty;
	private string curDownloadFailFileName;
	/// download progress bar percent
	[Range(0.0f, 1.0f)]
	public float percent = 0f;

	[Range(0.0f, 1.0f)]
	public float percentFile = 0f;

	public int finalAssetVersion = 0;

	/// <summary>
	/// Counts finished downloads in MultiDownload; once past 60 it triggers
	/// Resources.UnloadUnusedAssets and resets to zero.
	/// </summary>
	public long dlCountForUnload;

	/// <summary>
	/// One download entry: url is relative to dlUrl and may carry a query string, md5 is the
	/// expected lowercase hex digest, size is the expected byte count.
	/// </summary>
	public class DL{
		public string filename;
		public string url;
		public string md5;
		public int size;
	}

	public List<DL> dlPaths = new List<DL>();
	/// <summary>
	/// Zip patches by filename, kept so UnZip can queue a zip again in dlPaths when extraction
	/// fails.
	/// </summary>
	public Dictionary<string, DL> zipDlps = new Dictionary<string, AssetsDownloader.DL>();
	private Dictionary<string,string> downDict = new Dictionary<string, string> ();
	private Dictionary<string,string> hashDict = new Dictionary<string, string> ();
	/// <summary>
	/// Filenames finished in this session, each mapped to "1"; the download loops skip these on
	/// resume.
	/// </summary>
	public Dictionary<string,string> runtimeDict = new Dictionary<string, string> ();

	/// <summary>
	/// Either a localization key or the downloader's error text; ShowRetryWarning formats it and
	/// then clears it.
	/// </summary>
	public string errorMessage = string.Empty;

	/// <summary>
	/// Calls the assets API until it succeeds, then prunes dlPaths against local state and records
	/// each kept entry's key in hashDict.
	/// </summary>
	public IEnumerator CheckDownload(bool preface = false)
	{
		AssetsManager.Create();

		bool wait = true;
		bool anyErr = false;

		// A failed call sets anyErr and the loop repeats the request with no retry limit.
		do {
			wait = true;
			anyErr = false;

			callingApi = true;

			Hashtable hash = new Hashtable();
			hash ["lang"] = Config.Language;
			// A preface request asks for everything from version 0 and leaves DLM.CheckedAssets
			// unset.
			if (preface)
			{
				hash.Add("asset_v", "0");
				hash.Add("is_preface", "true");
			}
			else
			{
				hash.Add ("asset_v", Config.CurrentSetting[ConfigKey.kAssetVersion].Value);
			}
			
			APIRequest.APICall (APIPath.AssetsDownload, NetworkHandler.HTTP_METHOD_GET, hash, delegate(SimpleJSON.JSONNode json) {
				dlUrl = json ["download_path"].Value;
				if(!dlUrl.EndsWith("/")){
					dlUrl += "/";
				}
				int assetVersion = Config.CurrentSetting[ConfigKey.kAssetVersion].AsInt;

				finalAssetVersion = assetVersion;

				// try cms
				CheckCms(json ["cms_upload"]);
				CheckZip(json ["asset"]);
							
				wait = false;
				if (!preface)
				{
					DLM.CheckedAssets = true;
				}

			}, delegate {
				anyErr = true;
				wait = false;
			}, 10f);
			
			// Waits until a callback has fired and no alert is showing.
			while(wait || Utility.lastAlert != null)
			{
				yield return DLM.EOF;
			}

			callingApi = false;

		} while(anyErr);

		if(!anyErr)
		{
			hashDict.Clear();
			runtimeDict.Clear();
			
			pathHash = Application.persistentDataPath  + "/asset.json";
			pathCrash = Application.persistentDataPath + "/dl.json";

			if(File.Exists(pathHash)){
				hashDict = LitJson.JsonMapper.ToObject<Dictionary<string,string>>(File.ReadAllText(pathHash));
			}
			// With any earlier local state, entries are pruned; on a first install everything is
			// kept and hashDict is seeded with each full url.
			if(AssetsManager.HasAssetDict() || hashDict.Count > 0 || File.Exists(pathCrash))
			{
				try
				{
					if(File.Exists(pathCrash)){
						runtimeDict = LitJson.JsonMapper.ToObject<Dictionary<string,string>>(File.ReadAllText(pathCrash));
					}

					for(int i=0; i<dlPaths.Count; )
					{
						var dl = dlPaths[i];
						
						// The key is the url without its query, e.g. "ui.zip?123": '?' is at 6, 6
						// < 9, so the key becomes "ui.zip"; a trailing lone '?' is kept.
						string md5 = dl.url;
						bool isZip = md5.Contains(".zip");
						if(md5.Contains("?"))
						{
							int a = md5.IndexOf('?');
							if(a >= 0 && a < md5.Length-1){
								md5 = md5.Substring(0, md5.IndexOf('?'));
							}
						}
						
						// Non-zip files must also still exist on disk; zips are not checked there
						// because UnZip deletes them after extracting.
						bool isOk = hashDict.ContainsKey(dl.filename) && hashDict[dl.filename].Equals(md5);

						if(!isZip)
						{
							string path = Application.persistentDataPath + "/Assets/" + dl.filename;
							isOk &= File.Exists(path);
						}

						// Assetmanager
						isOk |= AssetsManager.IsAssetExistFromHash(dl.filename, md5);
						
						if(isOk)
						{
							// An entry that is current is dropped unless Config.dlKeepSession is
							// set and runtimeDict has its key.
							if(!Config.dlKeepSession || !runtimeDict.ContainsKey(md5))
							{
								// i is not advanced after a removal, because the next entry has
								// shifted into slot i.
								dlPaths.RemoveAt(i);
								continue;
							}
						}

						// Kept entries get their new key now, so the asset.json written after a
						// successful download lists them.
						hashDict[dl.filename] = md5;
						++i;
					}
				}
				catch{
					// Any read or parse failure empties hashDict, but dlPaths keeps whatever
					// pruning was done up to that point.
					hashDict.Clear();
				}
			}else{
				hashDict.Clear();
				foreach(DL dl in dlPaths)
				{
					hashDict[dl.filename] = dl.url;
				}
			}

			yield break;
		}
	}

	/// <summary>
	/// Reads only the first element of the asset array; each patch row is [filename, url, md5,
	/// size], and its version becomes finalAssetVersion.
	/// </summary>
	private void CheckZip (SimpleJSON.JSONNode json)
	{
		if(null != json && json.Count > 0)
		{
			var v = json[0];
			var assetPatches = json[0]["asset_patchs"].AsArray;

			finalAssetVersion = v["version"].AsInt;

			for(int i=0,len=assetPatches.Count; i<len; ++i)
			{
				var data = assetPatches[i].AsArray;
				DL d = new DL()
				{
					filename = data[0].Value,
					url = data[1].Value,
					size = data[3].AsInt,
					md5 = data[2].Value
				};
				dlPaths.Add(d);

				zipDlps[d.filename] = d;
			}
		}
	}

	private SimpleJSON.JSONNode LoadAssetJson(string path)
	{
		string str = AssetsManager.LoadJson(path);
		if(str != null){
			return SimpleJSON.JSON.Parse(str);
		}
		return null;
	}

	/// <summary>
	/// Each upload row is [filename, url, hash, size]; the row is recorded in downDict and queued
	/// in dlPaths.
	/// </summary>
	private void CheckCms (SimpleJSON.JSONNode json)
	{
		if(null != json && json["upload_files"] != null)
		{
			var uploadFiles = json["upload_files"].AsArray;
			for (int i = 0; i < uploadFiles.Count; i++) 
			{
				var uploadFile = uploadFiles[i].AsArray;
				string url = uploadFile[1].Value;
				string filename = uploadFile[0].Value;
				string hashID = uploadFile[2].Value;
				int size = 0;
				size = uploadFile[3].AsInt;

				downDict[filename] = url;
				dlPaths.Add(new DL(){ filename= filename, url = url, md5 = hashID, size = size});
			}
		}
	}

	/// <summary>
	/// Download errors are retried inside DownloadAssets, so this continues only once every file
	/// has succeeded; it then saves hashDict and removes dl.json.
	/// </summary>
	public IEnumerator StartDowload()
	{
		var startTime = Time.time;
		UserActivityStream.Instance.OnDownloadStart.OnNext(finalAssetVersion);
		UserActivityStream.Instance.StartDownload(finalAssetVersion, dlPaths.Count);
		yield return StartCoroutine(DownloadAssets(0));
		if(downloaded > 0){
			var json = LitJson.JsonMapper.ToJson(hashDict);
			File.WriteAllText(pathHash, json);
		}
		UserActivityStream.Instance.FinishDownload(finalAssetVersion, dlPaths.Count, Time.time - startTime);
		File.Delete(pathCrash);
	}

	public void DeleteCrashRecord()
	{
		try{
			File.Delete(pathCrash);
		}catch{
		}
	}
		
	/// <summary>
	/// Sums the expected sizes and shows them as MB or KB: 5,767,168 bytes gives mb 5, which shows
	/// "5 MB"; 300,000 gives mb 0 and kb 292; a total of 0 is shown as 1 MB.
	/// </summary>
	public IEnumerator ShowDownloadWarning()
	{
		var bytesToDownload = 0L;
		foreach (var pathInfo in dlPaths) {
			bytesToDownload += pathInfo.size;
		}

		Debug.LogFormat("Total download:{0}", bytesToDownload);
		Hashtable h = new Hashtable ();
		h ["e"] = "dlg_assets_show";
		h ["size"] = bytesToDownload.ToString(); 
		APIRequest.APICall (APIPath.ClientLog, NetworkHandler.HTTP_METHOD_GET, h);

		int mb = (int)(bytesToDownload >> 20);
		int kb = (int)(bytesToDownload % (1 << 20)) >> 10;
		if (mb == 0 && kb == 0) {
			mb = 1;
		}
		var des = Localization.Format("download_warning", new object[]{ mb > 0 ? mb : kb, mb > 0 ? "MB" : "KB"});

		var wait = true;
		Utility.ShowAlertMessageBox(Localization.Get("notice"), des, string.Empty, delegate {
			wait = false;

			Hashtable hash = new Hashtable();
			hash["e"] = "dlg_assets_ok";
			hash["size"] = bytesToDownload.ToString();
			APIRequest.APICall (APIPath.ClientLog, NetworkHandler.HTTP_METHOD_GET, hash);
		});
		// Polls once a second until the dialog's callback clears wait.
		while(wait)
		{
			yield return new WaitForSeconds(1f);
		}
	}

	/// <summary>
	/// Picks the message: no-space first, then an unknown error naming the last file, else
	/// errorMessage used as a localization key.
	/// </summary>
	public IEnumerator ShowRetryWarning()
	{
		if(isIsolatedStorageException)
		{
			errorMessage = Localization.Get("download_error_nospace");
		}
		else if(string.IsNullOrEmpty(errorMessage))
		{
			errorMessage = Localization.Format("download_check_network", new string[]{Localization.Get("download_error_unknown")}) + "\n  (" + curDownloadFailFileName + ")";
		}else{
			errorMessage = Localization.Format("download_check_network", new string[]{Localization.Get(errorMessage)});
		}

		var wait = true;
		var alert = Utility.ShowAlertMessageBox(Localization.Get("download_fail"), errorMessage, Localization.Get("download_retry"), delegate {
			wait = false;
		});
		while(wait)
		{
			yield return null;
		}
		errorMessage = string.Empty;
		yield return new WaitForSeconds(1f);
	}



	/// <summary>
	/// Removes leftover .tmp files, then downloads a copy of dlPaths, in parallel when
	/// Config.dlMulti is above 1.
	/// </summary>
	private IEnumerator DownloadAssets(int index)
	{
		DirectoryInfo di = new DirectoryInfo (Config.PersistentAssetsDirectory);
		FileInfo[] tmpFiles = di.GetFiles("*.tmp", SearchOption.AllDirectories);
		for(int i=0;i<tmpFiles.Length;++i){
			tmpFiles[i].Delete();
		}

		needDownload = 0;

		if(dlPaths.Count > 0)
		{
			needDownload = dlPaths.Count;
			downloaded = 0;
			if(Config.dlMulti > 1)
			{
				yield return StartCoroutine(MultiDownload(new List<DL>(dlPaths), false));
			}
			else
			{
				yield return StartCoroutine(SingleDownload(new List<DL>(dlPaths), false));
			}
		}
	}

	/// <summary>
	/// Resumes at the index equal to the number of entries already in runtimeDict, so those
	/// finished entries are expected to lead the list.
	/// </summary>
	public IEnumerator SingleDownload(List<DL> list, bool hidden = false)
	{
		bool anyErr = false;
		downloaded = 0;
		isIsolatedStorageException = false;
		for (int j = 0; j < needDownload; ++j) {
			if(runtimeDict.ContainsKey(list[j].filename))
			{
				downloaded++;
			}
		}
		int i = downloaded;

		if(needDownload <= 0)
		{
			percent = 0f;
		}
		else if(list.Count <= 0){
			percent = 1f;
		}else{
			percent = Mathf.Clamp01((float)i / needDownload);
		}
		if(Config.dlAllUnzip)
		{
			//after download
			percent *= 0.9f;
		}

		for(; i<needDownload; ++i)
		{
			DL dl = list[i];
			string url = dl.url;

			// Each file owns a band of percent: file 2 of 10 spans 0.2 to 0.3, or 0.18 to 0.27
			// when dlAllUnzip scales by 0.9.
			var _percent = Mathf.Clamp01((float)i / needDownload);
			var percentP1 = Mathf.Clamp01((float)(i + 1) / needDownload);

			if(Config.dlAllUnzip)
			{
				_percent *= 0.9f;
				percentP1 *= 0.9f;
			}

			Downloader dlr = GetDownloader(dl);
			dlr.md5 = dl.md5 ?? new string ('0', 32);
			dlr.expectedSize = dl.size;
			// With selfDestroy off, this coroutine can still read dlr.www after isDone and
			// destroys the downloader itself.
			dlr.selfDestroy = false;
			Log (dlr.filename, "dl", "start");

			percentFile = 0;

			while(!dlr.isDone)
			{
				percentFile = dlr.percent;

				percent
					= Mathf.Lerp(_percent, percentP1, percentFile);
				yield return DLM.EOF;
			}

			anyErr |= dlr.isError;

			// A response shorter than the expected size counts as an error even when the request
			// reported none.
			anyErr |= dlr.www.bytesDownloaded < dlr.expectedSize;
			if(!anyErr)
			{
				anyErr = WriteFile(dlr, dl.filename);
			}
			
			if(!anyErr)
			{
				runtimeDict[dl.filename] = "1";
				// Writing dl.json after every file lets a restart skip everything saved so far.
				File.WriteAllText(pathCrash, LitJson.JsonMapper.ToJson(runtimeDict));
				Config.saveCurrentSetting();
				downloaded++;
				percent = percentP1;
			}
			errorMessage = dlr.error;
			Destroy(dlr.gameObject);

			if(anyErr)
			{
				break;
			}
			else
			{
				Resources.UnloadUnusedAssets();
				yield return DLM.EOF;
			}
		}
		
		if(anyErr)
		{
			if(!hidden)
			{
				yield return StartCoroutine(ShowRetryWarning());
			}
			// The retry restarts with the same list and always with hidden false, so later
			// failures show the dialog.
			yield return StartCoroutine(SingleDownload(list, false));
			yield break;
		}
		
		yield break;
	}

	/// <summary>
	/// Keeps up to Config.dlMulti downloaders in flight, keyed by filename; each frame it fills
	/// free slots, collects finished ones, and recomputes percent.
	/// </summary>
	public IEnumerator MultiDownload(List<DL> list, bool hidden = false)
	{
		isIsolatedStorageException = false;
		Dictionary<string,Downloader> loading = new Dictionary<string, Downloader>();

		bool anyErr = false;
		int index = 0;

		string persistentPos = Config.PersistentAssetsDirectory + "/";
		percent = 0f;
		downloaded = 0;
		// Each file's share of percent, e.g. 0.25 for four files; in-flight files add their
		// partial progress times this share.
		float fileP = 1f/needDownload;

		do{

			while(index < needDownload && loading.Count < Config.dlMulti)
			{
				DL dl = list[index];

				// Files already in runtimeDict count as downloaded without a request.
				if(runtimeDict.ContainsKey(dl.filename)){
					downloaded ++;
				}else{
					Downloader dlr = GetDownloader(dl);
					Log (dlr.filename, "dl", "start");
					dlr.md5 = dl.md5 ?? new string ('0', 32);
					dlr.expectedSize = dl.size;
					dlr.selfDestroy = false;
					loading[dl.filename] = dlr;
				}
				index++;
			}
			
			bool anyDecompress = false;

			// Keys are copied because entries are removed from loading inside the loop.
			var loadingKeys = new List<string>(loading.Keys);
			foreach(var filename in loadingKeys)
			{
				var dlr = loading[filename];
				if(null == dlr)
				{
					loading.Remove(filename);
					continue;
				}

				if(dlr.isDone){
					anyErr |= dlr.isError;
					anyErr |= dlr.www.bytesDownloaded < dlr.expectedSize;
					if(!anyErr)
					{
						anyErr = WriteFile(dlr, filename);
					}

					if(anyErr)
					{
						UnityEngine.Debug.LogFormat("Download Fail:{0}", dlr.url);
						curDownloadFailFileName = dlr.filename;
					}
					else{
						runtimeDict[filename] = "1";
						downloaded ++;
						anyDecompress = true;
						curDownloadFailFileName = dlr.filename;
					}

					dlCountForUnload++;
					GameObject.Destroy(dlr.gameObject);
					loading.Remove(filename);
					if(dlCountForUnload > 60){
						Resources.UnloadUnusedAssets();
						dlCountForUnload = 0;
					}
				}

			}

			if(anyErr)
			{
				// On any error, every in-flight downloader is cancelled and set to destroy itself,
				// and the last error text is kept for the dialog.
				foreach (var item in loading) {
					var dlr = item.Value;
					if(null != dlr)
					{
						// fail reason
						if (dlr.isError) {
							errorMessage = dlr.error;
						}
						
						dlr.selfDestroy = true;
						dlr.Cancel();
					}
				}
				loading.Clear();
				index = 0;
				if(!hidden)
				{
					if(isIsolatedStorageException)
					{
						yield return StartCoroutine(ShowRetryWarning());
					}
					else
					{
						yield return StartCoroutine(ShowRetryWarning());
					}
				}
			}
			else
			{
				if (anyDecompress) {
					// dl.json is rewritten at most once per frame, and only when a file finished
					// during that frame.
					File.WriteAllText(pathCrash, LitJson.JsonMapper.ToJson(runtimeDict));
					Config.saveCurrentSetting ();
				}
			}
			yield return DLM.EOF;

			if(anyErr)
			{
				// The restart rescans the whole list; files recorded in runtimeDict are counted
				// again without being downloaded.
				yield return StartCoroutine(MultiDownload(list, hidden));
				yield break;
			}
			
			percent = (float)downloaded / needDownload;
			foreach (var item in loading) {
				percent += item.Value.percent * fileP;
			}
			
			percent = Mathf.Clamp01(percent);
			if(Config.dlAllUnzip)
			{
				percent *= 0.9f;
			}
		}while(downloaded < needDownload);
	}

	/// <summary>
	/// Only the two named zips send a client log event, e.g. "dl_localization_start".
	/// </summary>
	private void Log(string filename, string prefix = "dl", string suffix = "start")
	{
		string t = string.Empty;
		switch(filename) {
		case "Localization.zip": t = "localization"; break;
		case "loadingPets.zip": t = "loadingpets"; break;
		}
		
		if (!string.IsNullOrEmpty(t)) {
			Hashtable h = new Hashtable ();
			h ["e"] = string.Format("{0}_{1}_{2}", prefix, t, suffix);
			APIRequest.APICall (APIPath.ClientLog, NetworkHandler.HTTP_METHOD_GET, h);
		}
	}

	/// <summary>
	/// Turns "/a//b.zip" into "a/b.zip" and prefixes dlUrl; the request starts once the WWW is
	/// created.
	/// </summary>
	private Downloader GetDownloader(DL dl)
	{
		string url = dl.url;

		url = url.Replace("//", "/");
		if(url.StartsWith("/")){
			url = url.Substring(1);
		}
		url = dlUrl + url;

		
		Downloader dlr = DLM.Queue(url);
		dlr.filename = dl.filename;
		
		dlr.www = new WWW(url);
		return dlr;
	}

	/// <summary>
	/// Compares a lowercase hex digest of the body with dlr.md5 by exact string match; any
	/// exception counts as a mismatch.
	/// </summary>
	public static bool CheckMD5Match(Downloader dlr)
	{
		try{
			StringBuilder sb = new StringBuilder();
			using (var md5 = MD5.Create())
			{
				byte[] hash = md5.ComputeHash(dlr.www.bytes);
				for (int i = 0; i < hash.Length; i++)
				{
					sb.Append(hash[i].ToString("x2").ToLower());
				}
			}
			
			return sb.ToString() == dlr.md5;
		}catch (Exception) {
			return false;
		}
	}

	/// <summary>
	/// A separator is added after the root so that "Assets2/x" does not count as inside "Assets";
	/// the comparison is case-sensitive, and an empty baseDir means the current directory.
	/// </summary>
	private static bool IsInsideFolder(string baseDir, string path)
	{
		string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir).TrimEnd('/', '\\') + Path.DirectorySeparatorChar;
		string full = Path.GetFullPath(path);
		return full.StartsWith(root, StringComparison.Ordinal);
	}

	/// <summary>
	/// Returns true on failure and sets dlr.error to a localization key for the checks; MD5 is
	/// verified before anything is written.
	/// </summary>
	private static bool WriteFile(Downloader dlr, string file)
	{
		bool e = false;
		
		try{
			if(!CheckMD5Match(dlr)){
				dlr.isError = true;
				dlr.error = "download_error_md5";
				return true;
			}
			
			if(!file.StartsWith("/"))
			{
				file = "/" + file;
			}
			
			bool unzip = file.Contains(".zip");
			if(unzip)
			{
				// With dlAllUnzip the zip is only stored here and extracted later by UnZip;
				// otherwise it is extracted at once.
				if(Config.dlAllUnzip)
				{
					string path = Config.PersistentAssetsDirectory + file;
					if(!IsInsideFolder(Config.PersistentAssetsDirectory, path))
					{
						dlr.isError = true;
						dlr.error = "download_error_write";
						return true;
					}
					File.WriteAllBytes(path, dlr.www.bytes);
				}
				else
				{
					// "/packs/ui.zip" becomes "zipped_file_packs_ui.zip" in the temporary cache,
					// and it is deleted after extraction.
					string fullPath = Application.temporaryCachePath + "/" + "zipped_file_" + file.Substring(1).Replace('/', '_');
					if(!IsInsideFolder(Application.temporaryCachePath, fullPath))
					{
						dlr.isError = true;
						dlr.error = "download_error_write";
						return true;
					}
					
					File.WriteAllBytes(fullPath, dlr.www.bytes);
					
					ZipUtil.Unzip(fullPath, Config.PersistentAssetsDirectory);
					File.Delete(fullPath);
				}
			}
			else
			{
			if (file.EndsWith(".png") || file.EndsWith(".jpg") || file.EndsWith("jpeg"))
				{
				Texture2D texture = dlr.www.texture;
				// A missing texture, or one of 8 by 8 pixels, is rejected as
				// download_error_question.
				if (texture == null || (texture.width == 8 && texture.height == 8))
					{
						dlr.isError = true;
						dlr.error = "download_error_question";
						return true;
					}
				}
				
				string realPath = Config.PersistentAssetsDirectory + file;
				if(!IsInsideFolder(Config.PersistentAssetsDirectory, realPath))
				{
					dlr.isError = true;
					dlr.error = "download_error_write";
					return true;
				}
				FileInfo fileInfo = new FileInfo(realPath);
				if(fileInfo.Exists)
				{
					fileInfo.Delete();
				}
				if(!fileInfo.Directory.Exists){
					fileInfo.Directory.Create();
				}
				File.WriteAllBytes(realPath, dlr.www.bytes);
			}
		}catch (Exception ex){
			if(ex is IsolatedStorageException)
			{
				isIsolatedStorageException |= true;
			}
			else
			{
				// Uses the low 16 bits of the HRESULT; either of the two listed codes is treated
				// like an IsolatedStorageException.
				var hr = System.Runtime.InteropServices.Marshal.GetHRForException(ex) & 0xFFFF;
				isIsolatedStorageException |= (hr == 39 || hr == 112);
			}
			e = true;
		}
		
		return e;
	}

	/// <summary>
	/// Downloads a single file with no MD5 or size check, writes it under the assets directory, and
	/// records it in runtimeDict and dl.json; failures are set only on dlr.
	/// </summary>
	public IEnumerator HiddenDownload(string url, string file)
	{
		string persistentPos = Config.PersistentAssetsDirectory + "/" + file;
		url = url.Replace("//", "/");
		if(url.StartsWith("/")){
			url = url.Substring(1);
		}
		url = dlUrl + url;

		Downloader dlr = DLM.Queue(url);
		dlr.www = new WWW(url);

		percentFile = 0;

		while(!dlr.isDone)
		{
			percentFile = dlr.percent;
			yield return DLM.EOF;
		}


		if(!dlr.isError)
		{
			try{
				if(!IsInsideFolder(Config.PersistentAssetsDirectory, persistentPos))
				{
					dlr.isError = true;
					dlr.error = "download_error_write";
				}
				else
				{
					File.WriteAllBytes(persistentPos, dlr.www.bytes);
					runtimeDict[file] = "1";
					File.WriteAllText(pathCrash, LitJson.JsonMapper.ToJson(runtimeDict));
				}
			}catch{
				dlr.isError = true;
				dlr.error = "download_error_write";
			}
		}
		
	}

	/// <summary>
	/// Extracts each top-level zip once; a failure queues the zip's entry in dlPaths again, sets
	/// hasError, and stops the loop.
	/// </summary>
	public IEnumerator UnZip(DownloadDisplay display = null, bool updateLabel = false)
	{
		DirectoryInfo di = new DirectoryInfo (Config.PersistentAssetsDirectory);
		FileInfo[] files = di.GetFiles("*.zip", SearchOption.TopDirectoryOnly);
		percent = 0.9f;
		int total = files.Length;
		int current = 0;

		// delete tmp files.
		var helper = new List<string>();
		// Partial files with the .tmp or .PendingOverwrite extension are removed before
		// extraction.
		helper.AddRange(Directory.GetFiles(Config.PersistentAssetsDirectory + "/", "*.tmp", SearchOption.AllDirectories));
		helper.AddRange(Directory.GetFiles(Config.PersistentAssetsDirectory + "/", "*.PendingOverwrite", SearchOption.AllDirectories));
		foreach(var filename in helper)
		{
			File.Delete(filename);
		}

		foreach (var item in files) {

			int tryCount = 1;
			bool isDone = false;
			do{
				try{
					ZipUtil.Unzip(item.FullName, di.FullName);
					isDone = true;
					break;
				}catch(Exception e){
					Debug.LogWarning(e);
					tryCount--;

					if(zipDlps.ContainsKey(item.Name))
					{
						dlPaths.AddUnqiue(zipDlps[item.Name]);
					}
				}
			}while(tryCount > 0);

			// The zip is deleted whether or not extraction worked, so a failed one has to be
			// downloaded again.
			item.Delete();

			if(isDone)
			{
				current++;
				// For example, 3 of 4 zips gives 0.75 × 0.1 + 0.9 = 0.975.
				percent = Mathf.Clamp01((float)current / total) * 0.1f + 0.9f;
				if(display != null && Config.dlZipGroup > 0)
				{
					// Shows the number of complete groups of Config.dlZipGroup extracted so far.
					display.unzip = Mathf.FloorToInt((float)current / Config.dlZipGroup);
					if(updateLabel)
					{
						display.label.text = Localization.Format("unzip") + (percent*100).ToString("00.00") + "%";
						display.progress.value = percent;
					}
				}

				Log(item.Name, "dl", "end");
			}else{
				hasError = true;
				errorMessage = "download_error_write";
				break;
			}
			yield return DLM.EOF;
		}
		
		yield break;
	}
}
