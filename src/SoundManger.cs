/*
 * Plays and caches game audio through one persistent manager object that owns three AudioSources:
 * looping background music, one-shot effects and voice. Static entry points go through Instance,
 * which builds the object, its sources and their volumes on first use. Clips are looked up by file
 * name in bgmDict or sfxDict; on a miss, a coroutine loads the file from the persistent assets
 * directory (trying .ogg, .wav, then .mp3) or from Resources, stores it, and then plays it.
 * Background music starts through the PlayBGM coroutine, tracked in coBGM so that a newer request
 * cancels an older pending one. Asset bundles loaded by Preload fill the same dictionaries, and
 * UnloadAll releases them.
 */
using UnityEngine;
using System.Collections;
using System;
using System.IO;
using UniRx;
using System.Text;
using System.Collections.Generic;
using Newtonsoft.Json;

using Debug = UnityEngine.Debug;

public class SoundManger : MonoBehaviour
{
    //editor
    public AudioSource _bgmAudioSource;
    public AudioSource _sfxAudioSource;
    public AudioSource voiceSource;

    public AudioSource BGAudioSource {
        get { return _bgmAudioSource; }
    }

    /// <summary>
    /// File names for PlayBackgroundMusic(string); a miss loads from the "/bgm/" folder, e.g.
    /// PersistentAssetsDirectory + "/bgm/" + "bgm_main.mp3".
    /// </summary>
    public static string LandingBackgroundMusicName = "bgm_landing.mp3";
    public static string MainSceneBackgroundMusicName = "bgm_main.mp3";
    public static string BattleSceneBackgroundMusicName = "battle_1.mp3";
    public static string BossWaveBackgroundMusicName = "bgm_boss.mp3";
    public static string PlayRoomMusic = "bgm_playroom.mp3";



    private static SoundManger _instance;

    /// <summary>
    /// 对外的访问类接口
    /// </summary>
    public static SoundManger Instance
    {
        // Lazily builds the singleton: it reuses a scene object named "_soundManager" or creates
        // one, then adds the component if it is missing. Each missing source is created on its own
        // child object. Volumes are applied only after all three sources exist, so each one gets
        // its setting. The object is kept across scene loads, so this block runs once per session
        // unless the object is destroyed.
        get
        {
            if (_instance == null)
            {
                GameObject gameObj = GameObject.Find("_soundManager");
                if (gameObj == null)
                {
                    gameObj = new GameObject("_soundManager");
                }
                _instance = NGUITools.AddMissingComponent<SoundManger>(gameObj);

                //加载场景音效组件
                if (_instance._bgmAudioSource == null)
                {
                    GameObject BGM_GameObject = new GameObject("BGM");
                    BGM_GameObject.transform.parent = gameObj.transform;
                    BGM_GameObject.transform.Reset();
                    _instance._bgmAudioSource = BGM_GameObject.AddComponent<AudioSource>();
                    // This is only a default; PlayBGM sets loop on every play from its isLoop
                    // argument.
                    _instance._bgmAudioSource.loop = true;
                }

                if (_instance._sfxAudioSource == null)
                {
                    GameObject sfx_GameObject = new GameObject("SFX");
                    sfx_GameObject.transform.parent = gameObj.transform;
                    sfx_GameObject.transform.Reset();
                    _instance._sfxAudioSource = sfx_GameObject.AddComponent<AudioSource>();
                    _instance._sfxAudioSource.loop = false;
                }

                if (_instance.voiceSource == null)
                {
                    GameObject sfx_GameObject = new GameObject("Voice");
                    sfx_GameObject.transform.parent = gameObj.transform;
                    sfx_GameObject.transform.Reset();
                    _instance.voiceSource = sfx_GameObject.AddComponent<AudioSource>();
                    _instance.voiceSource.loop = false;
                }

                _instance.ResetVolumn();

                UnityEngine.Object.DontDestroyOnLoad(gameObj);
            }
            return _instance;
        }
    }

    /// <summary>
    /// Copies the BGM, SFX and voice volume settings onto their sources and skips any null source.
    /// Call it again after those settings change, because the sources do not read them on their
    /// own.
    /// </summary>
    public void ResetVolumn() {
        if (_bgmAudioSource != null) {
            _bgmAudioSource.volume = Config.CurrentSetting[ConfigKey.kLocalSettingBGM].AsFloat;
        }
        if (_sfxAudioSource != null) {
            _sfxAudioSource.volume = Config.CurrentSetting[ConfigKey.kLocalSettingSFX].AsFloat;
        }
        if (voiceSource != null) {
            voiceSource.volume = Config.CurrentSetting[ConfigKey.kLocalSettingVoice].AsFloat;
        }
    }

    /// <summary>
    /// 播放東西
    /// </summary>
    /// <param name="soundName">Sound name.</param>
    public static void PlaySound(string soundName)
    {
        // A cached clip plays at once; otherwise it plays after loading from "/sfx/".
        Instance.PlaySoundWithName(soundName);
    }

    public static void PlaySound(SoundEffectType key)
    {
        // None is the "no sound" value and is dropped here without touching Instance.
        if (key != SoundEffectType.None)
        {
            Instance.PlaySoundWithKey(key);
        }
    }

    /// <summary>
    /// 播放背景音乐
    /// </summary>
    /// <param name="key"></param>
    /// <param name="isLoop"></param>
    public static void PlayBackgroundMusic(SoundEffectType key, bool isLoop = true)
    {
        // The key must have an entry in dict_SoundEffectFileNameMapping, because the lookup uses
        // the indexer, which throws KeyNotFoundException when the key is absent.
        Instance.PlayBackgroundMusicWithKey(key, isLoop);
    }


    public static void PlayBackgroundMusic(string soundName)
    {
        Instance.PlayBackgroundMusicWithName(soundName);
    }

    public static void StopBackgroundMusic()
    {
        Instance.StopCurrentBackgroundMusic();
    }

    public static void PauseBackgroundMusic()
    {
        Instance.PauseCurrentBackgroundMusic();
    }

    public static void ResumeBackgroundMusic()
    {
        Instance.ResumeCurrentBackgroundMusic();
    }



    /// <summary>
    /// Only lowers the volume; the clip keeps playing silently. The volume stays at 0 until
    /// PlayBackgroundMusicWithName sets it from the settings again.
    /// </summary>
    public static void BGM_FadeOut(float durnation = 1.0f)
    {
        Instance.StartCoroutine(Instance.BGM_VolumnFade(0f, durnation));
    }


    /// <summary>
    /// Interpolates the BGM volume once per frame from its current level to vol over durnation
    /// seconds of Time.time. For example, with a start of 0.8, a target of 0 and a duration of 1,
    /// at 0.5 s the progress is 0.5 and the volume is 0.4. With a duration of 0 or less the loop
    /// never runs and the volume jumps straight to vol. Because it uses Time.time, the fade follows
    /// Time.timeScale.
    /// </summary>
    public IEnumerator BGM_VolumnFade(float vol, float durnation)
    {
        var wait = new WaitForEndOfFrame();
        var start = _bgmAudioSource.volume;
        var starttime = Time.time;
        var endtime = starttime + durnation;
        float progress;
        while (Time.time.CompareTo(endtime) < 0)
        {
            progress = Mathf.InverseLerp(starttime, endtime, Time.time);
            _bgmAudioSource.volume = Mathf.Lerp(start, vol, progress);
            yield return wait;
        }
        // Sets the exact target, since the last loop step can stop short of progress 1.
        _bgmAudioSource.volume = vol;
    }


	/// <summary>
	/// Affects only the voice source; BGM and SFX keep playing.
	/// </summary>
	public void StopSource()
	{
		if (voiceSource != null) {
            voiceSource.Stop();
            voiceSource.clip = null;
		}
	}

    public void PreloadBattleUse () {
    }

    /// <summary>
    /// Loads into sfxDict in the background without playing. Empty names and names already cached
    /// are skipped.
    /// </summary>
    public void PreloadSoundWithName(string soundName)
    {
        soundName = soundName.RemoveNewLine();
        if (!string.IsNullOrEmpty(soundName) && !sfxDict.ContainsKey(soundName)) {
            StartCoroutine(LoadSFX(soundName));
        }
    }

    /// <summary>
    /// Plays at once on a cache hit; on a miss it starts a load and plays when the load finishes,
    /// so the sound is late by the load time.
    /// </summary>
    private void PlaySoundWithName(string soundName)
    {
        soundName = soundName.ReplaceNewLine();
        if (!string.IsNullOrEmpty(soundName))
        { 
            if (sfxDict.ContainsKey(soundName))
            {
                AudioClip clip = sfxDict[soundName];
                PlayClip(clip);
            }
            else
            {
                StartCoroutine(playSoundAfterLoaded(soundName));
            }
        }
    }

    private void PlaySoundWithKey(SoundEffectType key)
    {
        if (dict_SoundEffectFileNameMapping.ContainsKey(key))
        {
            string soundName = dict_SoundEffectFileNameMapping[key];
            PlaySoundWithName(soundName);
        }
    }

    /// <summary>
    /// PlayOneShot lets effects overlap on the one SFX source. While the loading screen is shown
    /// the clip is dropped, not queued.
    /// </summary>
    public void PlayClip(AudioClip clip)
    {
        if (_sfxAudioSource != null && clip != null && !SceneLoading.isShowLoading) {
            _sfxAudioSource.PlayOneShot(clip);
        }
    }

    private void PlayBackgroundMusicWithKey(SoundEffectType key, bool isLoop = true)
    {
        PlayBackgroundMusicWithName(dict_SoundEffectFileNameMapping[key], isLoop);
    }


    /// <summary>
    /// Starts BGM by file name. It does nothing when the same name is already playing, and
    /// otherwise stops the current track first. Cached clips play through PlayBGM; uncached ones
    /// load first through playBgMusicAfterLoaded.
    /// </summary>
    private void PlayBackgroundMusicWithName(string soundName, bool isLoop = true)
    {
        // Removes newlines, then trims stray '\r' or '\n' at the ends, so names read from data
        // files match dictionary keys.
        soundName = soundName.Replace(Environment.NewLine, string.Empty).Trim(new char[] { '\r', '\n' });
        if (_bgmAudioSource == null)
        {
            // This fallback source sits on the manager object itself, not on a "BGM" child, and it
            // keeps AudioSource's default loop setting until PlayBGM sets it.
            _bgmAudioSource = this.gameObject.AddComponent<AudioSource>();
        }
        else if (_bgmAudioSource.isActiveAndEnabled && _bgmAudioSource.isPlaying)
        {
            // A repeated request for the playing track returns here, so its isLoop argument is
            // ignored and the track does not restart.
            if (playingBgm == soundName) return;
            StopBackgroundMusic();
        }

        _bgmAudioSource.volume = Config.CurrentSetting[ConfigKey.kLocalSettingBGM].AsFloat;
        if (bgmDict.ContainsKey(soundName))
        {
            // Only the latest request may start playback; cancelling the older PlayBGM keeps it
            // from overwriting this one after the loading screen closes.
            if (coBGM != null) {
                StopCoroutine(coBGM);
            }
            coBGM = StartCoroutine(PlayBGM(soundName, isLoop));
        }
        else
        {
            // This load is not kept in coBGM; the coroutine takes over coBGM only when it reaches
            // PlayBGM.
            StartCoroutine(playBgMusicAfterLoaded(soundName, isLoop));
        }
    }

    /// <summary>
    /// Handle of the PlayBGM coroutine that is waiting or running; null when none is pending.
    /// </summary>
    Coroutine coBGM;
    /// <summary>
    /// Waits out the loading screen, then plays the clip and records its name in playingBgm.
    /// playingBgm is cleared first, so a clip missing by then (for example, unloaded meanwhile)
    /// leaves it empty.
    /// </summary>
    IEnumerator PlayBGM(string soundName, bool isLoop) {
        while (SceneLoading.isShowLoading) {
            yield return null;
        }
        playingBgm = string.Empty;
        if (_bgmAudioSource != null && bgmDict.ContainsKey(soundName)) {
            AudioClip clip = bgmDict[soundName];
            // StopCurrentBackgroundMusic disables the source, so it must be enabled again before
            // Play.
            _bgmAudioSource.enabled = true;
            _bgmAudioSource.clip = clip;
            _bgmAudioSource.loop = isLoop;
            _bgmAudioSource.Play();
            playingBgm = soundName;
        }
        isBGMPause = false;
        coBGM = null;
    }

    /// <summary>
    /// Stops the current back ground music.
    /// </summary>
    public void StopCurrentBackgroundMusic()
    {
        if (_bgmAudioSource != null)
        {
            _bgmAudioSource.Stop();
            _bgmAudioSource.enabled = false;
        }
        isBGMPause = false;
        playingBgm = string.Empty;
    }

    /// <summary>
    /// Set by pause; cleared by resume, stop and each PlayBGM run.
    /// </summary>
    public bool isBGMPause = false;

    /// <summary>
    /// 暫停現在的BGM
    /// Pauses the back ground music.
    /// </summary>
    public void PauseCurrentBackgroundMusic()
    {
        // Unlike resume, this has no null check, so the BGM source must exist.
        isBGMPause = true;
        _bgmAudioSource.Pause();
    }

    /// <summary>
    /// 恢復現在的BGM
    /// Resumes the current back ground music.
    /// </summary>
    public void ResumeCurrentBackgroundMusic()
    {
        isBGMPause = false;
        if (_bgmAudioSource != null)
        {
            _bgmAudioSource.UnPause();
        }
    }


    /// <summary>
    /// Unlike StopSource, this assumes voiceSource is not null.
    /// </summary>
    public void StopVoice() {
        voiceSource.Stop();
        voiceSource.clip = null;
    }

    /// <summary>
    /// StartCoroutine runs PlayClip up to its first yield before the volume line, so a cached clip
    /// is already playing when the voice volume is applied.
    /// </summary>
    public void PlayVoice(string audio, bool cache = false) {
        
        StartCoroutine(PlayClip(voiceSource, audio, cache));
        voiceSource.volume = Config.CurrentSetting[ConfigKey.kLocalSettingVoice].AsFloat;
    }

    /// <summary>
    /// These paths start with '/' because they are appended directly to
    /// Config.PersistentAssetsDirectory or Config.ResourceAssetsDirectory.
    /// </summary>
    public string PetSkillVoicePath(string petId) {
        return string.Format("/voice/voice_skill_{0}.mp3", petId);
    }

    public string PetSummonVoicePath(string petId) {
        return string.Format("/sfx/Pet_Summon_Voice_{0}.mp3", petId);
    }

    public string GodSummonVoicePath(string id) {
        return string.Format("/sfx/God_Summon_Voice_{0}.mp3", id);
    }

    /// <summary>
    /// True if the exact file exists under the persistent directory, or a clip of that name without
    /// its extension loads from Resources. Only the given extension is checked on disk, unlike
    /// PlayClip's .ogg, .wav and .mp3 fallbacks. The Resources check loads the clip synchronously.
    /// </summary>
    public bool VoiceExists (string audio) {
        string filePath = (Config.PersistentAssetsDirectory + audio.Trim(new char[] { '\r', '\n' })).Replace(Environment.NewLine, string.Empty);
        string res = (Config.ResourceAssetsDirectory + audio.Trim(new char[] { '\r', '\n' })).Replace(Environment.NewLine, string.Empty);
        // Resources paths carry no file extension, so passing null removes it: for example
        // ".../voice/voice_skill_7.mp3" becomes ".../voice/voice_skill_7".
        res = Path.ChangeExtension(res, null);
        var clip = Resources.Load<AudioClip>(res);
        return File.Exists(filePath) || clip != null;
    }

    /// <summary>
    /// Finds a clip in this order: sfxDict (only when cache is true), the exact file, then the same
    /// name as .ogg, .wav or .mp3, and finally Resources. For example, if
    /// "/voice/voice_skill_7.mp3" is missing but the .ogg exists, the .ogg is streamed. A found
    /// clip plays on source, or as a one-shot on voiceSource when source is null. With cache true,
    /// the clip is stored in sfxDict under the untrimmed audio string.
    /// </summary>
    public IEnumerator PlayClip(AudioSource source, string audio, bool cache = false) {
        if (audio == null) {
            Utility.Log(string.Format("PlayClip() audio = null!"));
            yield break;
        }

        string file_name = audio.Trim(new char[] { '\r', '\n' }).Replace(Environment.NewLine, string.Empty);
        string filePath = Config.PersistentAssetsDirectory + file_name;

        AudioClip clip = null;
        if (cache && sfxDict.ContainsKey(audio)) {
            clip = sfxDict[audio];
        } else if (File.Exists(filePath)) {
            AudioType type = AudioType.MPEG;
            // The extension check is case-sensitive, so ".WAV" or any other extension is decoded
            // as MPEG.
            if (Path.GetExtension(filePath).Equals(".wav")) {
                type = AudioType.WAV;
            } else if (Path.GetExtension(filePath).Equals(".ogg")) {
                type = AudioType.OGGVORBIS;
            }
            // LoadSoundToAudioClip plays and caches the clip itself, so this method stops here.
            yield return StartCoroutine(LoadSoundToAudioClip(source, audio, filePath, type, cache));
            yield break;
        } else {
            string wav = Path.ChangeExtension(filePath, ".wav");
            string mp3 = Path.ChangeExtension(filePath, ".mp3");
            string ogg = Path.ChangeExtension(filePath, ".ogg");

            if (File.Exists(ogg)) {
                filePath = ogg;
                yield return StartCoroutine(LoadSoundToAudioClip(source, audio, filePath, AudioType.OGGVORBIS, cache));
                yield break;
            }

            if (File.Exists(wav)) {
                filePath = wav;
                yield return StartCoroutine(LoadSoundToAudioClip(source, audio, filePath, AudioType.WAV, cache));
                yield break;
            }

            if (File.Exists(mp3)) {
                filePath = mp3;
                yield return StartCoroutine(LoadSoundToAudioClip(source, audio, filePath, AudioType.MPEG, cache));
                yield break;
            }

            var res = Config.ResourceAssetsDirectory + file_name;
            res = Path.ChangeExtension(res, null);
            // An asynchronous load keeps the frame from blocking, unlike the synchronous
            // Resources.Load in LoadSound.
            var task = Resources.LoadAsync<AudioClip>(res);
            yield return task;

            var loadedClip = task.asset as AudioClip;
            if (loadedClip == null) {
                Utility.Log(string.Format("Play clip error: clip == null!, audio = {0}", filePath));
                yield break;
            } else if (loadedClip != null && loadedClip.length > 0) {
                // Plays a copy, so destroying the cached clip later does not touch the Resources
                // asset.
                clip = GameObject.Instantiate<AudioClip>(loadedClip);
            }
        }

        // Zero-length clips are skipped so that a broken asset is never played or cached.
        if (clip != null && clip.length > 0) {
            if (source != null)
            {
                source.clip = clip;
                source.Play();
            }
            else
            {
                voiceSource.PlayOneShot(clip);
            }

            if (cache) {
                sfxDict[audio] = clip;
            }
        }
    }

    /// <summary>
    /// Streams a file from the persistent directory into dict under key. The type comes from the
    /// text after the last '.', so the path must contain a '.'. If it has none, LastIndexOf returns
    /// -1 and Substring throws.
    /// </summary>
    IEnumerator LoadSoundFromWeb(string key, string folder, Dictionary<string, AudioClip> dict)
    {
        string url = Config.PersistentAssetsDirectory + folder + key.RemoveNewLine();
        int index = url.LastIndexOf('.');
        var audioType = AudioType.MPEG;
        var ext = url.Substring(index);
        if (ext.Equals(".wav"))
        {
            audioType = AudioType.WAV;
        } else if (ext.Equals(".ogg")) {
            audioType = AudioType.OGGVORBIS;
        }

        yield return StartCoroutine(LoadSoundWWW(url, key, audioType, dict));
    }

    /// <summary>
    /// Loads key from folder into dict, trying the exact file, then .ogg, .wav, .mp3, then
    /// Resources. If nothing is found, dict is left unchanged and callers detect the miss by
    /// checking the key.
    /// </summary>
    IEnumerator LoadSound(string key, string folder, Dictionary<string, AudioClip> dict)
    {
        string url = Config.PersistentAssetsDirectory + folder + key.RemoveNewLine();
        if (File.Exists(url))
        {
            AudioType audioType = AudioType.MPEG;
            if (Path.GetExtension(url).Equals(".wav"))
            {
                audioType = AudioType.WAV;
            } else if (Path.GetExtension(url).Equals(".ogg")) {
                audioType = AudioType.OGGVORBIS;
            }

            yield return StartCoroutine(LoadSoundWWW(url, key, audioType, dict));
        }
        else
        {
            string wav = Path.ChangeExtension(url, ".wav");
            string mp3 = Path.ChangeExtension(url, ".mp3");
            string ogg = Path.ChangeExtension(url, ".ogg");

            if (File.Exists(ogg))
            {
                url = ogg;
                yield return StartCoroutine(LoadSoundWWW(url, key, AudioType.OGGVORBIS, dict));
                yield break;
            }

            if (File.Exists(wav))
            {
                url = wav;
                yield return StartCoroutine(LoadSoundWWW(url, key, AudioType.WAV, dict));
                yield break;
            }

            if (File.Exists(mp3))
            {
                url = mp3;
                yield return StartCoroutine(LoadSoundWWW(url, key, AudioType.MPEG, dict));
                yield break;
            }



            // The Resources fallback loads synchronously, so on a cache miss it can stall the
            // frame.
            var res = Config.ResourceAssetsDirectory + folder + key.RemoveNewLine();
            res = Path.ChangeExtension(res, null);

            var audio = Resources.Load<AudioClip>(res);
            if (audio == null)
            {
                yield break;
            }
            else if (audio != null)
            {
                var length = audio.length;
                if (length > 0)
                {
                    // refresh hideflags by new an other instance
                    dict[key] = GameObject.Instantiate<AudioClip>(audio);
                }
            }
        }
    }

    /// <summary>
    /// Streams a local file through WWW and plays it like PlayClip's last step. A failed request or
    /// an empty clip ends without any log or playback.
    /// </summary>
    public IEnumerator LoadSoundToAudioClip(AudioSource source, string audio, string path, AudioType audioType, bool cache)
    {
        string PREFIX = "file:///";
        WWW www = new WWW(PREFIX + path);
        yield return www;
        if (www != null && www.isDone && string.IsNullOrEmpty(www.error)) {
            // Arguments are: not 3D, stream while loading, and the decoder type chosen by the
            // caller.
            AudioClip clip = www.GetAudioClip(false, true, audioType);
            if (clip != null) {
                var length = clip.length;
                if (length > 0) {
                    if (source != null)
                    {
                        source.clip = clip;
                        source.Play();
                    }
                    else
                    {
                        voiceSource.PlayOneShot(clip);
                    }

                    if (cache) {
                        sfxDict[audio] = clip;
                    }
                }
            }
        }

    }        

    /// <summary>
    /// Stores the clip in dict only when the request succeeds and the clip has a positive length;
    /// otherwise dict is left unchanged.
    /// </summary>
    public IEnumerator LoadSoundWWW(string path, string key, AudioType audioType, Dictionary<string, AudioClip> dict)
    {
        string PREFIX = "file:///";
        WWW www = new WWW(PREFIX + path);
        yield return www;
        if (www != null && www.isDone && string.IsNullOrEmpty(www.error))
        {
            AudioClip audio = www.GetAudioClip(false, true, audioType);
            if (audio != null)
            {
                var length = audio.length;
                if (length > 0)
                {
                    dict[key] = audio;
                }
            }
        }
    }

    /// <summary>
    /// Only Bgm loads from "/bgm/" into bgmDict; Sfx and Unknown both load from "/sfx/" into
    /// sfxDict.
    /// </summary>
    public void LoadSound(Subject<AudioClip> promise, string path, SoundType type)
    {
        if(type == SoundType.Bgm)
            StartCoroutine(LoadSound(promise, "/bgm/", path, bgmDict));
        else
            StartCoroutine(LoadSound(promise, "/sfx/", path, sfxDict));
    }
    IEnumerator LoadSound(Subject<AudioClip> soundPromise, string folder, string key, Dictionary<string, AudioClip> dict)
    {
        yield return StartCoroutine(LoadSound(key, folder, dict));
        // The subject receives a clip only if the load above stored the key; it always completes.
        AudioClip clip;
        if (dict.TryGetValue(key, out clip))
        {
            soundPromise.OnNext(clip);
        }
        soundPromise.OnCompleted();
    }


    public IEnumerator LoadSFX(string key)
    {
        return LoadSound(key, "/sfx/", sfxDict);
    }


    public IEnumerator LoadBGM(string key)
    {
        return LoadSound(key, "/bgm/", bgmDict);
    }

    /// <summary>
    /// Clips keyed by file name as passed in, or by the asset's file name when they come from
    /// Preload.
    /// </summary>
    public Dictionary<string, AudioClip> bgmDict = new Dictionary<string, AudioClip>();
    public Dictionary<string, AudioClip> sfxDict = new Dictionary<string, AudioClip>();
    /// <summary>
    /// Bundles kept open by asset path so that UnloadAll can release them.
    /// </summary>
    public Dictionary<string, AssetBundle> soundBundles = new Dictionary<string, AssetBundle>();
    /// <summary>
    /// Name of the track PlayBGM last started; empty when stopped or when that play failed.
    /// </summary>
    public string playingBgm = string.Empty;
    /// <summary>
    /// Maps effect keys to "/sfx/" file names, and several keys share one file. None, block_refill,
    /// longPress_addfragment and longPress_stop have no entry: PlaySound by key does nothing for
    /// them, and PlayBackgroundMusic by key throws.
    /// </summary>
    protected Dictionary<SoundEffectType, string> dict_SoundEffectFileNameMapping = new Dictionary<SoundEffectType, string> {
        {SoundEffectType.func_summon, "s97.wav"}, //系統功能-召喚音效-742262703
        {SoundEffectType.func_achievement_reach, "s45.wav"}, //系統功能-成就-達成條件音效-709932400
        {SoundEffectType.battle_connet_new_rune, "tick3.wav"}, //戰鬥-連字接珠音效-686583932
        {SoundEffectType.battle_roll_back_rune, "s31.wav"}, //戰鬥-連字回退珠音效-543458477
        {SoundEffectType.battle_success, "s95_2.wav"}, //戰鬥-戰鬥成功-1端子-608487058
        {SoundEffectType.battle_fail_01, "s99_1.wav"}, //戰鬥-戰敗-1端子-609461528
        {SoundEffectType.battle_fail_02, "s99_1.wav"}, //戰鬥-戰敗-1端子-609461528
        {SoundEffectType.battle_remove_rune, "block-destroy-1_2.wav"}, //戰鬥-消除珠-生命珠-1端子-608907804
        {SoundEffectType.battle_turn_end, "s33.wav"}, //戰鬥-回合結束-590585469
        {SoundEffectType.battle_boss_wave, "s42.wav"}, //戰鬥-特殊戰-708819131
        {SoundEffectType.battle_skill_ready, "s09.wav"}, //戰鬥-寵物別/神蹟技能-技能CD完成-順位4-1端子-570433627
        {SoundEffectType.battle_treasure_chest, "s46.wav"}, //戰鬥-扭蛋機-掉寶箱-1端子-709930092
        {SoundEffectType.battle_get_coin, "s47.wav"}, //戰鬥-扭蛋機-撿硬幣-1端子-709929583
        {SoundEffectType.battle_god_btn_click, "s48.wav"}, //戰鬥-神蹟技能圖示-按下-1端子-709930104
        {SoundEffectType.battle_skill_cut_scene, "s49.wav"}, //戰鬥-釋放神蹟技能-會秀的表演-1端子-709930103
        {SoundEffectType.battle_get_crown, "s91.wav"}, //戰鬥-戰鬥結果-得到王冠-1端子-611567615
        {SoundEffectType.battle_retry_btn_click, "s92.wav"}, //戰鬥-戰鬥結果-再來一次按鈕-1端子-611567249
        {SoundEffectType.battle_result_add_exp, "s93.wav"}, //戰鬥-戰鬥結果-裝飾文字-結果經驗-1端子-611567185
        {SoundEffectType.battle_acc_rank_up, "s94_1.wav"}, //戰鬥-戰鬥結果-神仰等級變化-1端子-611566289
        {SoundEffectType.battle_buff01, "s34_1.wav"}, //戰鬥-正面/正向狀態音效-順位1-長度1-611569118
        {SoundEffectType.battle_debuff01, "s35_1.wav"}, //戰鬥-負面/反向狀態音效-順位1-長度1-611469651
        {SoundEffectType.battle_buff02, "s36_1.wav"}, //戰鬥-正面/正向狀態音效-順位2-長度2-611470533
        {SoundEffectType.battle_debuff02, "s37_1.wav"}, //戰鬥-負面/反向狀態音效-順位2-長度2-611470559
        {SoundEffectType.battle_rune_bomb, "s38_o.wav"}, //戰鬥-特殊珠-爆炸珠-長度1-543318564
        {SoundEffectType.battle_rune_thunder, "lightning-4.wav"}, //戰鬥-特殊珠-雷擊珠-長度1-543756237
        {SoundEffectType.battle_rune_line, "s40_1.wav"}, //戰鬥-特殊珠-A字珠-長度3-544154481
        {SoundEffectType.battle_hp_recover, "s41_1.wav"}, //戰鬥-特殊珠-治癒珠-長度1-544154859
        {SoundEffectType.battle_continue, "s43.wav"}, //戰鬥-續關-543458573
        {SoundEffectType.btn_blocked, "s01.wav"}, //系統功能-按鈕無效-72100574
        {SoundEffectType.btn_valueChange, "s02.wav"}, //系統功能-小按鈕-有影響到值的-72109602
        {SoundEffectType.btn_confirm, "s08_1.wav"}, //系統功能-按鈕-確認-72110848
        {SoundEffectType.btn_cancel, "s04_1.wav"}, //系統功能-按鈕-取消-72553601
        {SoundEffectType.popup_show_alert, "s05.wav"}, //系統功能-跳出訊息-警告型-72556070
        {SoundEffectType.popup_show_normal, "s05.wav"}, //系統功能-跳出訊息-一般型-72556070
        {SoundEffectType.page_change, "s06_1.wav"}, //系統功能-換頁-72555038
        {SoundEffectType.btn_footer, "s07_1.wav"}, //系統功能-底下大顆按鈕-72555584
        {SoundEffectType.btn_nonFooter, "s08_1.wav"}, //系統功能-非底下的大顆按鈕-72555552
        {SoundEffectType.popup_close, "s09_1.wav"}, //系統功能-跳出訊息-關閉-72556067
        {SoundEffectType.btn_back, "s10.wav"}, //系統功能-按鈕-回退(取消型按鈕)-72566864
        {SoundEffectType.func_dailyReward_clear, "s100.wav"}, //系統功能-每日獎勵達成回滿-609460178
        {SoundEffectType.reward_getOnce, "s11_1.wav"}, //系統功能-領取獎勵-單一-72557305
        {SoundEffectType.reward_getAll, "s12_2.wav"}, //系統功能-領取獎勵-全領-72557179
        {SoundEffectType.reward_seal, "s13_1.wav"}, //系統功能-領取獎勵-封存畫面-72557216
        {SoundEffectType.func_pet_levelUp, "s14.wav"}, //系統功能-神印-升等-72557345
        {SoundEffectType.func_pet_qualityUp, "s15.wav"}, //系統功能-神印-提升品階-72558817
        {SoundEffectType.func_pet_potentia, "s16.wav"}, //系統功能-神印-技能潛力-72558112
        {SoundEffectType.func_pet_starUp, "s17.wav"}, //系統功能-神印-提升星等-72558122
        {SoundEffectType.func_summon_backpack, "s18.wav"}, //系統功能-召喚-背包已滿-72558107
        {SoundEffectType.func_god_starUp, "s19.wav"}, //系統功能-神仰-神蹟階級提升-72573657
        {SoundEffectType.func_god_levelUp_normal, "s20.wav"}, //系統功能-神仰-升等-一般予-72573625
        {SoundEffectType.func_god_levelUp_bigPoint, "s21.wav"}, //系統功能-神仰-升等-一次大量神意-72573535
        {SoundEffectType.btn_changeTeam, "s25.wav"}, //系統功能-小地圖-換隊伍或換公會塔-72568793
        {SoundEffectType.func_buy_success, "s23.wav"}, //系統功能-購買成功-72553242
        {SoundEffectType.func_buy_fail, "s24.wav"}, //系統功能-購買失敗-72553251
        {SoundEffectType.func_guild_buildingEXP, "s22.wav"}, //系統功能-公會建築-增加經驗-72571883
        {SoundEffectType.func_guild_buildingLevelUp, "s26.wav"}, //系統功能-公會建築-等級提升-72571884
        {SoundEffectType.func_guild_worship, "s27_1.wav"}, //系統功能-公會建築-獻祭-72571917
        {SoundEffectType.btn_battle, "s28.wav"}, //系統功能-開始戰鬥-72554110
        {SoundEffectType.btn_guild_editor, "s29_1.wav"}, //系統功能-公會編輯按鈕-72571564
        {SoundEffectType.story_shake, "s1000.wav"}, //敘事專用-震盪音效-610460370
    };

    /// <summary>
    /// Two calls for the same uncached name each start a load; each stores under the same key, the
    /// later clip replacing the earlier one in sfxDict.
    /// </summary>
    private IEnumerator playSoundAfterLoaded(string soundName) {
        if (!sfxDict.ContainsKey(soundName)) {
            yield return StartCoroutine(LoadSFX(soundName));
        }

        if (sfxDict.ContainsKey(soundName))
        {
            PlayClip(sfxDict[soundName]);
        }
        else {
            // The warning is limited to the editor, so missing sounds are silent in builds.
            if (Application.isEditor) {
                Debug.LogWarning("Sound(SFX) Not Found:" + soundName);
            }
        }
    }

    /// <summary>
    /// Like PlayBackgroundMusicWithName's cached branch, this replaces any pending PlayBGM, so when
    /// several loads finish, the last one wins.
    /// </summary>
    private IEnumerator playBgMusicAfterLoaded(string soundName, bool isLoop) {
        if (!bgmDict.ContainsKey(soundName))
        {
            yield return StartCoroutine(LoadBGM(soundName));
        }

        if (bgmDict.ContainsKey(soundName))
        {
            if (coBGM != null) {
                StopCoroutine(coBGM);
            }
            coBGM = StartCoroutine(PlayBGM(soundName, isLoop));
        } else {
            if (Application.isEditor) {
                Debug.LogWarning("Sound(BGM) Not Found:" + soundName);
            }
        }
    }

    /// <summary>
    /// Only yields one frame and loads nothing.
    /// </summary>
    public IEnumerator LoadSoundBundle() {
        yield return null;
    }

    /// <summary>
    /// Reads a whole bundle file into memory and registers each clip in it by file name. Assets
    /// whose directory ends in "bgmusic" go to bgmDict, all others to sfxDict. Existing entries
    /// with the same name are overwritten. A path already loaded or not on disk is ignored.
    /// </summary>
    public void Preload(string path)
    {
        if (!soundBundles.ContainsKey(path) && File.Exists(path))
        {
            byte[] bytes = File.ReadAllBytes(path);
            var bundle = AssetBundle.LoadFromMemory(bytes);
            var assets = bundle.GetAllAssetNames();
            foreach (string assetName in assets)
            {
                FileInfo info = new FileInfo(assetName);
                string key = info.Name;
                var audio = bundle.LoadAsset<AudioClip>(assetName);
                if (audio != null)
                {
                    if (info.DirectoryName.EndsWith("bgmusic"))
                    {
                        bgmDict[key] = audio;
                    }
                    else
                    {
                        sfxDict[key] = audio;
                    }
                }
            }

            // The bundle stays loaded so its clips remain valid until UnloadAll.
            soundBundles[path] = bundle;
        }
    }

    /// <summary>
    /// Unloading bundles with true destroys their clips, even the one that may be playing.
    /// UnloadBGM then keeps the playing entry. If that entry's clip came from a bundle it now
    /// compares equal to null under Unity's object equality, so it is removed and the music is
    /// stopped. Clips loaded from files stay playing.
    /// </summary>
    public void UnloadAll()
    {
        foreach (var pair in soundBundles) {
            pair.Value.Unload(true);
        }
        soundBundles.Clear();

        UnloadBGM();
        UnloadSFX();

        if (bgmDict.ContainsKey(playingBgm) && bgmDict[playingBgm] == null)
        {
            bgmDict.Remove(playingBgm);
            StopCurrentBackgroundMusic();
        }
    }

    public void UnloadSFX()
    {
        foreach (var pair in sfxDict)
        {
            Destroy(pair.Value);
        }
        sfxDict.Clear();
    }

    /// <summary>
    /// Destroys every cached BGM clip except the one named by playingBgm. Keys are collected first
    /// because removing from a dictionary while enumerating it throws.
    /// </summary>
    public void UnloadBGM()
    {
        List<string> toDelete = new List<string>();
        foreach (var pair in bgmDict)
        {
            if (!pair.Key.Equals(playingBgm))
            {
                Destroy(pair.Value);
                toDelete.Add(pair.Key);
            }
        }
        foreach (var s in toDelete)
        {
            bgmDict.Remove(s);
        }
    }

    /// <summary>
    /// ContextMenu adds this to the component's menu in the Unity inspector, for debugging.
    /// </summary>
    [ContextMenu("PrintLoadedSound")]
    public void PrintLoadedSound()
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("BGM:" + bgmDict.Count);
        foreach (string name in bgmDict.Keys)
        {
            sb.AppendLine(name);
        }
        Debug.Log(sb.ToString());
        // Empties the builder so the SFX list is logged on its own.
        sb.Length = 0;
        sb.AppendLine("SFX:" + sfxDict.Count);
        foreach (string name in sfxDict.Keys)
        {
            sb.AppendLine(name);
        }
        Debug.Log(sb.ToString());
    }

    /// <summary>
    /// Selects the folder and dictionary in LoadSound(Subject, string, SoundType).
    /// </summary>
    public enum SoundType
    {
        Unknown,
        Sfx,
        Bgm
    }

    #region Difine BGM & Sound Effect

    /// <summary>
    /// 遊戲中音效實體鍵enum
    /// </summary>
    public enum SoundEffectType
    {
        /// <summary>
        /// The "no sound" value; PlaySound(SoundEffectType) ignores it.
        /// </summary>
        None,

        func_summon, //系統功能-召喚音效-742262703
        func_achievement_reach, //系統功能-成就-達成條件音效-709932400
        battle_connet_new_rune, //戰鬥-連字接珠音效-686583932
        battle_roll_back_rune, //戰鬥-連字回退珠音效-543458477
        battle_success, //戰鬥-戰鬥成功-1端子-608487058
        battle_fail_01, //戰鬥-戰敗-1端子-609461528
        battle_fail_02, //戰鬥-戰敗-1端子-609461528
        battle_remove_rune, //戰鬥-消除珠-生命珠-1端子-608907804
        battle_turn_end, //戰鬥-回合結束-590585469
        battle_boss_wave, //戰鬥-特殊戰-708819131
        battle_skill_ready, //戰鬥-寵物別/神蹟技能-技能CD完成-順位4-1端子-570433627
        battle_treasure_chest, //戰鬥-扭蛋機-掉寶箱-1端子-709930092
        battle_get_coin, //戰鬥-扭蛋機-撿硬幣-1端子-709929583
        battle_god_btn_click, //戰鬥-神蹟技能圖示-按下-1端子-709930104
        battle_skill_cut_scene, //戰鬥-釋放神蹟技能-會秀的表演-1端子-709930103
        battle_get_crown, //戰鬥-戰鬥結果-得到王冠-1端子-611567615
        battle_retry_btn_click, //戰鬥-戰鬥結果-再來一次按鈕-1端子-611567249
        battle_result_add_exp, //戰鬥-戰鬥結果-裝飾文字-結果經驗-1端子-611567185
        battle_acc_rank_up, //戰鬥-戰鬥結果-神仰等級變化-1端子-611566289
        battle_buff01, //戰鬥-正面/正向狀態音效-順位1-長度1-611569118
        battle_debuff01, //戰鬥-負面/反向狀態音效-順位1-長度1-611469651
        battle_buff02, //戰鬥-正面/正向狀態音效-順位2-長度2-611470533
        battle_debuff02, //戰鬥-負面/反向狀態音效-順位2-長度2-611470559
        battle_rune_bomb, //戰鬥-特殊珠-爆炸珠-長度1-543318564
        battle_rune_thunder, //戰鬥-特殊珠-雷擊珠-長度1-543756237
        battle_rune_line, //戰鬥-特殊珠-A字珠-長度3-544154481
        battle_hp_recover, //戰鬥-特殊珠-治癒珠-長度1-544154859
        battle_continue, //戰鬥-續關-543458573

        btn_blocked, //系統功能-按鈕無效-72100574
        btn_valueChange, //系統功能-小按鈕-有影響到值的-72109602
        btn_confirm, //系統功能-按鈕-確認-72110848
        btn_cancel, //系統功能-按鈕-取消-72553601
        popup_show_alert, //系統功能-跳出訊息-警告型-72556070
        popup_show_normal, //系統功能-跳出訊息-一般型-72556070
        page_change, //系統功能-換頁-72555038
        btn_footer, //系統功能-底下大顆按鈕-72555584
        btn_nonFooter, //系統功能-非底下的大顆按鈕-72555552
        popup_close, //系統功能-跳出訊息-關閉-72556067
        btn_back, //系統功能-按鈕-回退(取消型按鈕)-72566864
        func_dailyReward_clear, //系統功能-每日獎勵達成回滿-609460178
        reward_getOnce, //系統功能-領取獎勵-單一-72557305
        reward_getAll, //系統功能-領取獎勵-全領-72557179
        reward_seal, //系統功能-領取獎勵-封存畫面-72557216
        func_pet_levelUp, //系統功能-神印-升等-72557345
        func_pet_qualityUp, //系統功能-神印-提升品階-72558817
        func_pet_potentia, //系統功能-神印-技能潛力-72558112
        func_pet_starUp, //系統功能-神印-提升星等-72558122
        func_summon_backpack, //系統功能-召喚-背包已滿-72558107
        func_god_starUp, //系統功能-神仰-神蹟階級提升-72573657
        func_god_levelUp_normal, //系統功能-神仰-升等-一般予-72573625
        func_god_levelUp_bigPoint, //系統功能-神仰-升等-一次大量神意-72573535
        btn_changeTeam, //系統功能-小地圖-換隊伍或換公會塔-72568793
        func_buy_success, //系統功能-購買成功-72553242
        func_buy_fail, //系統功能-購買失敗-72553251
        func_guild_buildingEXP, //系統功能-公會建築-增加經驗-72571883
        func_guild_buildingLevelUp, //系統功能-公會建築-等級提升-72571884
        func_guild_worship, //系統功能-公會建築-獻祭-72571917
        btn_battle, //系統功能-開始戰鬥-72554110
        btn_guild_editor, //系統功能-公會編輯按鈕-72571564
        story_shake, //敘事專用-震盪音效-610460370
        /// <summary>
        /// These keys have no file mapping, so they produce no sound through PlaySound by key.
        /// </summary>
        block_refill,
        longPress_addfragment,
        longPress_stop,
    }
    #endregion

}
