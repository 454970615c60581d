/*
 * Plays one-shot sound effects and voice lines by adding a fresh AudioSource to this object for
 * each request and loading the clip through SoundManger. Sources that start playing within a
 * second are tracked in sources. Update destroys them once they finish, and the pause flag keeps
 * paused sources from being treated as finished.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Object = UnityEngine.Object;


public class PlaySFX : MonoBehaviour
{
		public List<AudioSource> sources = new List<AudioSource> ();
		bool isPause;
	
		public AudioSource Play (string file, bool cache = false)
		{
				if (file != null) {
						file = file.Trim (new char[]{'\r', '\n'});
				}
				if (string.IsNullOrEmpty (file)) {
						return null;
				}
				// A new component per call lets several sounds overlap. SFX and Voice set its
				// volume right after this returns, before the clip has loaded.
				var source = gameObject.AddComponent<AudioSource> ();
				if (source != null) {
						StartCoroutine (Play (source, file, cache));
				}
				return source;
		}

		public AudioSource SFX (string file)
		{
				var audio = Play (file, true);
				if (audio != null) {
						audio.volume = Config.CurrentSetting [ConfigKey.kLocalSettingSFX].AsFloat;
				}
				return audio;
		}

		public void StopSFX (AudioSource source)
		{
				source.Stop ();
				source.clip = null;
				Destroy (source);
		}

		public void Voice (string file)
		{
				var audio = Play (file, false);
				if (audio != null) {
						audio.volume = Config.CurrentSetting [ConfigKey.kLocalSettingVoice].AsFloat;
				} 
		}

		IEnumerator Play (AudioSource source, string file, bool cache = false)
		{
				yield return StartCoroutine (SoundManger.Instance.PlayClip (source, file, cache));
				bool wait = true;
				float s = Time.time;
				// Polls once per frame, for up to one second, for playback to begin. A clip that
				// never starts has its source destroyed instead of tracked.
				while (wait) {
						if (source.isPlaying) {
								wait = false;
								break;
						}
						if ((Time.time - s) >= 1) {
								break;
						}
						yield return null;
				}
				if (source.isPlaying) {
						sources.Add (source);
				} else {
						Destroy (source);
				}
		}

		int iDel = 0;

		void Update ()
		{
				iDel = 0;
				while (iDel < sources.Count) {
						if (sources [iDel] == null) {
								sources.RemoveAt (iDel);
						} else if (sources [iDel].clip == null || (!sources [iDel].isPlaying && !isPause)) {
								sources [iDel].Stop ();
								sources [iDel].clip = null;
								Destroy (sources [iDel]);
								sources.RemoveAt (iDel);
						} else {
								iDel++;
						}
				}
		}
		
		public void StopAll ()
		{
				// Clearing isPause lets the next Update destroy the stopped sources.
				isPause = false;
				foreach (var source in sources) {
						source.Stop ();
				}
		}
	
		public void PauseAll ()
		{
				isPause = true;
				foreach (var source in sources) {
						source.Pause ();
				}
		}
	
		public void ResumeAll ()
		{
				isPause = false;
				foreach (var source in sources) {
						source.Play ();
				}
		}
}
