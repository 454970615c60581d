/*
 * Loads remote textures, audio clips, skill JSON and asset bundles over WWW, each public method
 * starting a coroutine on a single persistent component and reporting through a caller-supplied
 * UniRx Subject. Relative paths are joined to the server domain by FullPath. The coroutines push
 * at most one value and then call OnCompleted, so callers must treat completion without a value as
 * a failed load. Loaded sound effects are kept in a dictionary keyed by the relative path, letting
 * later requests for the same effect finish immediately.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using SimpleJSON;
using UniRx;
using UnityEngine;
using Application = UnityEngine.Application;
using AssetBundle = UnityEngine.AssetBundle;
using AudioType = UnityEngine.AudioType;

public class FileManager : MonoBehaviour
{
    /// <summary>
    /// Caches are keyed by the relative path that PathToKey recovers from the full URL.
    /// </summary>
    private Dictionary<string, AudioClip> bgmDict = new Dictionary<string, AudioClip>();
    private Dictionary<string, AudioClip> sfxDict = new Dictionary<string, AudioClip>();

    /// <summary>
    /// Server root with any trailing slash removed, so a path such as "/sfx/a.wav" joins with
    /// exactly one slash.
    /// </summary>
    private string domain = APIPath.SERVER_URL.TrimEnd('/');

    private static FileManager _instance;

    /// <summary>
    /// Lazily finds or creates the "_fileManager" object, adds the component if missing and marks
    /// it DontDestroyOnLoad, so coroutines keep running across scene loads.
    /// </summary>
    public static FileManager Instance
    {
        get
        {
            if (_instance == null)
            {
                var obj = GameObject.Find("_fileManager");
                if (obj == null)
                {
                    obj = new GameObject("_fileManager");
                }
                _instance = obj.AddMissingComponent<FileManager>();
                DontDestroyOnLoad(obj);
            }
            return _instance;
        }
    }

    public void LoadImage(Subject<Texture2D> promise, string path, TextureWrapMode wrap = TextureWrapMode.Clamp,
        FilterMode filter = FilterMode.Bilinear, int aniso = 4)
    {
        if (!String.IsNullOrEmpty(path))
        {
            var fullPath = FullPath(path);
            StartCoroutine(LoadTextureFromUrlPath(promise, fullPath, wrap, filter, aniso));
        }
    }

    public void LoadSound(Subject<AudioClip> promise, string path, SoundManger.SoundType type)
    {
        // Only sound effects consult the cache before loading; a hit emits the stored clip and
        // completes synchronously.
        if (type == SoundManger.SoundType.Sfx)
        {
            if (sfxDict.ContainsKey(path))
            {
                promise.OnNext(sfxDict[path]);
                promise.OnCompleted();
                return;
            }
            LoadSound(promise, path, "/sfx/", sfxDict);
        }
        else
        {
            LoadSound(promise, path, "/bgm/", bgmDict);
        }
    }

    /// <summary>
    /// The path is used as the URL unchanged, unlike the other loaders, which prefix the domain
    /// through FullPath.
    /// </summary>
    public void LoadSkill(Subject<JSONNode> promise, string path)
    {
        if (!String.IsNullOrEmpty(path))
        {
            StartCoroutine(LoadSkillFromUrlPath(promise, path));
        }
    }

    public void LoadAssetBundle(Subject<AssetBundle> promise, string path)
    {
        if (!String.IsNullOrEmpty(path))
        {
            var fullPath = FullPath(path);
            StartCoroutine(LoadAssetBundleFromUrlPath(promise, fullPath));
        }
    }
    
    private void LoadSound(Subject<AudioClip> promise, string path, string key, Dictionary<string, AudioClip> dict)
    {
        if (!String.IsNullOrEmpty(path))
        {
            // The audio type comes from the extension and is case-sensitive: ".wav" and ".ogg" are
            // recognized, and anything else stays UNKNOWN.
            var audioType = AudioType.UNKNOWN;
            if (Path.GetExtension(path).Equals(".wav"))
            {
                audioType = AudioType.WAV;
            }
            else if (Path.GetExtension(path).Equals(".ogg"))
            {
                audioType = AudioType.OGGVORBIS;
            }

            var fullPath = FullPath(path);
            StartCoroutine(LoadSoundFromUrlPath(promise, fullPath, key, audioType, dict));
        }
    }

    private IEnumerator LoadTextureFromUrlPath(Subject<Texture2D> texPromise, string fullPath,
        TextureWrapMode wrap = TextureWrapMode.Clamp, FilterMode filter = FilterMode.Bilinear, int aniso = 4)
    {
        var www = new WWW(fullPath);
        yield return www;
        if (www != null && www.isDone)
        {
            // Both branches complete, so subscribers always receive OnCompleted.
            var tex = AssetsManager.CreateTextureFromMemory(www.bytes, wrap, filter, aniso);
            texPromise.OnNext(tex);
            texPromise.OnCompleted();
        }
        else
        {
            texPromise.OnCompleted();
        }
    }

    private IEnumerator LoadSoundFromUrlPath(Subject<AudioClip> soundPromise, string path, string key,
        AudioType audioType, Dictionary<string, AudioClip> dict)
    {
        var www = new WWW(path);
        yield return www;
        if (www != null && www.isDone && String.IsNullOrEmpty(www.error))
        {
            var sound = WWWAudioExtensions.GetAudioClip(www, false, true, audioType);
            if (sound != null)
            {
                // Clips with zero length are neither cached nor emitted; the promise still
                // completes below.
                if (sound.length.CompareTo(0) > 0)
                {
                    dict[PathToKey(path)] = sound;
                    soundPromise.OnNext(sound);
                }
            }
        }
        soundPromise.OnCompleted();
    }

    private IEnumerator LoadSkillFromUrlPath(Subject<JSONNode> skillPromise, string path)
    {
        var www = new WWW(path);
        yield return www;

        if (www != null && www.isDone && String.IsNullOrEmpty(www.error))
        {
            string text = www.text;
            // The response text goes through ThreadSave.GetValue with its _key and _iv before
            // being parsed as JSON.
            string decodeText = ThreadSave.GetValue(text, ThreadSave._key, ThreadSave._iv);
            var jsonNode = JSONNode.Parse(decodeText);
            skillPromise.OnNext(jsonNode);
        }

        skillPromise.OnCompleted();
    }

    private IEnumerator LoadAssetBundleFromUrlPath(Subject<AssetBundle> assetBundlePromise, string path)
    {
        var www = new WWW(path);
        yield return www;
        if (www != null && www.isDone && String.IsNullOrEmpty(www.error))
        {
            var assetBundle = www.assetBundle;
            assetBundlePromise.OnNext(assetBundle);
        }
        assetBundlePromise.OnCompleted();
    }
    
    /// <summary>
    /// Removes the first occurrence of the domain, so FullPath("/sfx/a.wav") maps back to
    /// "/sfx/a.wav", the same key LoadSound checks; a path without the domain is returned
    /// unchanged.
    /// </summary>
    private string PathToKey(string path)
    {
        int index = path.IndexOf(domain);
        if (index != -1)
        {
            return path.Remove(index, domain.Length);
        }
        else
        {
            return path;    
        }
    }

    public string FullPath(string path)
    {
        return domain + path;
    }
}
