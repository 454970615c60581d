/*
 * Drives one Spine skeleton for a companion character. Each animation name maps to per-speed time
 * scales and to position, rotation and scale overrides, which are edited in serialized
 * dictionaries and fall back to built-in defaults when a mapping is absent. PlayAnimation and
 * SetAnimation look the clip up by its enum name, apply the transform overrides to this object,
 * then queue or replace the clip on track 0. FetchSoundEffect scans the skeleton data for
 * PlaySound events to fill SoundMap, and PlaySoundAuto uses that map to run a repeating
 * random-sound loop held in autoPlaySoundStream.
 */
using UnityEngine;
using System.Collections.Generic;
using UniRx;
using System;

public class CompanionAnimationProxy : MonoBehaviour
{
    /// <summary>
    /// Per-animation table of time scales keyed by speed. GetSpeedSetting reads it and falls back
    /// to the default for that speed when either key is missing.
    /// </summary>
    [SerializeField]
    public CompanionAniNameDictionary animationSpeedMaping;
    /// <summary>
    /// Per-animation position, rotation and scale overrides read by GetTransformSetting. Rotation
    /// holds Euler degrees, which are passed to Quaternion.Euler.
    /// </summary>
    [SerializeField]
    public CompanionAniNameTransformDictionary animationTransformMaping;
    /// <summary>
    /// Animation whose settings UpdateEditorPlaySpeed and UpdateEditorTransform apply.
    /// </summary>
    public CompanionAnimationName showCase;
    public CompanionAnimationSpeed showSpeed;

    public int EpisodeId = 1;

    /// <summary>
    /// Seconds added after the random 0 to 1.5 second wait before each auto-played sound. With the
    /// default of 1, sounds come every 1 to 2.5 seconds.
    /// </summary>
    public float PlaySoundSpeed = 1;

    /// <summary>
    /// Maps an animation name to the PlaySound event strings found in it. FetchSoundEffect fills
    /// it, and an animation with no such events maps to an empty list.
    /// </summary>
    private Dictionary<string,List<string>> SoundMap = new Dictionary<string, List<string>>();

    public bool IsDebugMode;
    [SerializeField]
    public SkeletonAnimation skeleton;

    /// <summary>
    /// The running sound loop. It is disposed before each new PlaySoundAuto run, so a proxy has one
    /// loop at a time.
    /// </summary>
    private IDisposable autoPlaySoundStream;

    /// <summary>
    /// Reads 0 and ignores writes while no skeleton is assigned.
    /// </summary>
    public float PlaybackSpeed { 
        get
        {
            if (skeleton != null)
                return skeleton.timeScale;
            return 0;
        } 
        set
        {
            if (skeleton != null)
                skeleton.timeScale = value;
        }
    }

    private CompanionAnimationName lastShowCase;
    private bool IsClicking;
    public float GetSpeedSetting(CompanionAnimationName name, CompanionAnimationSpeed speed)
    {
        if (animationSpeedMaping.ContainsKey(name) && animationSpeedMaping[name].ContainsKey(speed))
        {
            return animationSpeedMaping[name][speed];
        }

        return CompanionAniDefaultSetting.GetDefaultSpeed(speed);
    }

    /// <summary>
    /// Lookup order: first the animation's own entry, then for Train_Touch the Train_Idle settings
    /// and for End_ani the Lv3_ani settings, each checked by these same rules, then the default for
    /// the transform kind. Example: Train_Touch with no Position entry uses Train_Idle's Position,
    /// or the default Position if that is absent too.
    /// </summary>
    public Vector3 GetTransformSetting(CompanionAnimationName name, CompanionAnimationTransform transform)
    {
        if (animationTransformMaping.ContainsKey(name) && animationTransformMaping[name].ContainsKey(transform))
        {
            return animationTransformMaping[name][transform];
        }

        if (name == CompanionAnimationName.Train_Touch)
        {
            return GetTransformSetting(CompanionAnimationName.Train_Idle, transform);
        }

        if (name == CompanionAnimationName.End_ani)
        {
            return GetTransformSetting(CompanionAnimationName.Lv3_ani, transform);
        }

        return CompanionAniDefaultSetting.GetDefaultTransform(transform);
    }

    public bool HasAnimation(CompanionAnimationName ani)
    {
        // Checks the skeleton, then its state, then the animation named by the enum's ToString
        // text, so callers can pass any name without their own null checks.
        return skeleton != null && skeleton.state != null && skeleton.state.Data.skeletonData.FindAnimation(ani.ToString()) != null;
    }

    public void PlaySoundAuto(CompanionAnimationName ani)
    {
        // Sounds are fetched lazily on first use. If the skeleton yields no animations, the map
        // stays empty and the fetch runs again on each call.
        if (SoundMap.Count == 0)
        {
            FetchSoundEffect();
        }

        // Stopping the old loop first means a new call replaces it rather than adding a second
        // one. If the name has no sounds, the loop simply ends here.
        if (autoPlaySoundStream != null)
        {
            autoPlaySoundStream.Dispose();
        }

        var key = ani.ToString();
        if (SoundMap.ContainsKey(key))
        {
            List<string> l = SoundMap[key];
            if (l == null || l.Count == 0)
                return;
            // One cycle waits a random 0 to 1.5 seconds, drops the tick if the object is inactive,
            // waits PlaySoundSpeed more, then stops the current sfx and plays a random entry.
            // Completion calls PlaySoundAuto again, so the loop keeps repeating through inactive
            // periods, where ticks are only skipped, until it is disposed or the object is
            // destroyed.
            autoPlaySoundStream = Observable.Timer(TimeSpan.FromSeconds(UnityEngine.Random.Range(0f, 1.5f))).TakeWhile(x => this.gameObject.activeInHierarchy).Delay(TimeSpan.FromSeconds(PlaySoundSpeed)).Do(x =>
            {
                // Checked again because the object can be deactivated during the PlaySoundSpeed
                // delay.
                if (this.gameObject.activeInHierarchy)
                {
                    SoundManger.Instance._sfxAudioSource.Stop();
                    // Random.Range with ints excludes the upper bound, so the index runs from 0 to
                    // Count - 1.
                    var targetIndex = l[UnityEngine.Random.Range(0, l.Count)];
                    SoundManger.PlaySound(targetIndex);
                }
            }).DoOnCompleted(() =>
            {
                PlaySoundAuto(ani);
            }).Subscribe().AddTo(this);

        }
    }

    /// <summary>
    /// Queues a looping clip on track 0 to start after the current one, using delay as the Spine
    /// AddAnimation delay. The transform overrides take effect at once, before the queued clip
    /// begins.
    /// </summary>
    public void PlayAnimation(CompanionAnimationName ani, float delay = 0.3f)
    {
        if (HasAnimation(ani))
        {
            Transform trans = this.gameObject.transform;
            trans.localPosition = GetTransformSetting(ani, CompanionAnimationTransform.Position);
            trans.localRotation = Quaternion.Euler(GetTransformSetting(ani, CompanionAnimationTransform.Rotation));
            trans.localScale = GetTransformSetting(ani, CompanionAnimationTransform.Scale);
            // A zero default mix makes switches that have no configured mix cut over without
            // blending.
            skeleton.state.Data.DefaultMix = 0;
            skeleton.state.AddAnimation(0, ani.ToString(), true, delay);
        }
    }

    /// <summary>
    /// Unlike PlayAnimation, this replaces whatever plays on track 0 at once and restarts the new
    /// entry from time 0.
    /// </summary>
    public void SetAnimation(CompanionAnimationName ani, bool loop = true)
    {
        if (HasAnimation(ani))
        {
            Transform trans = this.gameObject.transform;
            trans.localPosition = GetTransformSetting(ani, CompanionAnimationTransform.Position);
            trans.localRotation = Quaternion.Euler(GetTransformSetting(ani, CompanionAnimationTransform.Rotation));
            trans.localScale = GetTransformSetting(ani, CompanionAnimationTransform.Scale);
            skeleton.state.Data.DefaultMix = 0;
            var entry = skeleton.state.SetAnimation(0, ani.ToString(), loop);
            entry.time = 0;
        }
    }

    public void FetchSoundEffect()
    {
        if (skeleton == null)
            return;
        var state = skeleton.state;
        if (state != null)
        {
            // A fresh map replaces the old one. Exceptions are swallowed, so a failure part way
            // leaves only the animations read before it.
            SoundMap = new Dictionary<string, List<string>>();
            try
            {
                // Every animation gets an entry, even an empty list, and PlaySoundAuto's
                // empty-list check relies on that.
                foreach (var ani in state.Data.SkeletonData.Animations)
                {
                    List<string> l = new List<string>();
                    foreach (var t in ani.Timelines)
                    {
                        if (t is Spine.EventTimeline)
                        {
                            var et = t as Spine.EventTimeline;
                            // Each frame of an event timeline holds one event. Only events named
                            // PlaySound contribute, adding their string payload in frame order.
                            for (var i = 0; i < et.FrameCount; ++i)
                            {
                                var e = et.Events[i];
                                if (e.Data.name == "PlaySound")
                                {
                                    l.Add(e.String);
                                }
                            }
                        }
                        
                    }
                    SoundMap[ani.name] = l;
                }
            }
            catch (Exception)
            {
                
            }
            
        }
    }

	// Use this for initialization
	void Start () {
    }

    public void UpdateEditorPlaySpeed(CompanionAnimationSpeed speed)
    {
        if (skeleton != null)
        {
            // The speed row comes from showCase, not from the animation currently playing.
            skeleton.timeScale = GetSpeedSetting(showCase, speed);
        }
    }

    public void UpdateEditorTransform()
    {
        // Same transform steps as SetAnimation, applied for showCase without touching the
        // skeleton.
        Transform trans = this.gameObject.transform;
        trans.localPosition = GetTransformSetting(showCase, CompanionAnimationTransform.Position);
        trans.localRotation = Quaternion.Euler(GetTransformSetting(showCase, CompanionAnimationTransform.Rotation));
        trans.localScale = GetTransformSetting(showCase, CompanionAnimationTransform.Scale);

    }

    // Update is called once per frame
    void Update () {

        if (!IsDebugMode)
        {
            return;
        }
    }
}
