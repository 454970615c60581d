/*
 * Plays Spine animations on an external SkeletonAnimation by pet event animation name, first
 * moving this object to a per-animation position, rotation and scale. The transforms come from an
 * inspector dictionary keyed by animation name and then by transform kind. Touch animations fall
 * back to their idle counterparts, and anything else falls back to zero offsets and unit scale.
 * SetAnimation replaces track 0 immediately, while PlayAnimation queues on the same track.
 */
using System;
using UniRx;
using UnityEngine;

/// <summary>
/// Concrete subclasses of the generic dictionary, so Unity can serialize them for the inspector.
/// </summary>
[Serializable]
public class PetEventAniTransformDictionary : SerializableDictionary<PetEventAnimationTransform, Vector3>
{
}
[Serializable]
public class PetEventAniNameTransformDictionary : SerializableDictionary<PetEventAnimationName, PetEventAniTransformDictionary>
{
}

public class PetEventAnimationProxy : MonoBehaviour
{
    #region Inspector Setting Fields
    /// <summary>
    /// 要覆蓋動畫時的Transform時使用。設定 Serializable Dictionary 的 Key 為動畫名稱。
    /// </summary>
    [SerializeField]
    public PetEventAniNameTransformDictionary animationTransformMaping;

    /// <summary>
    /// 設定為外部的 SkeletonAnimation Component。
    /// </summary>
    [SerializeField]
    public SkeletonAnimation skeleton;

    /// <summary>
    /// 是否要將每次換動畫的默認 Animation Mix 重置為 0。
    /// </summary>
    public bool resetMix = true;

    #endregion

    public Spine.TrackEntry SetAnimation(PetEventAnimationName ani, bool loop = true)
    {
        if (HasAnimation(ani))
        {
            Transform t = gameObject.transform;
            t.localPosition = GetTransformSetting(ani, PetEventAnimationTransform.Position);
            t.localRotation = Quaternion.Euler(GetTransformSetting(ani, PetEventAnimationTransform.Rotation));
            t.localScale = GetTransformSetting(ani, PetEventAnimationTransform.Scale);

            // A default mix of zero makes later animation changes switch without blending.
            if (resetMix) {
                skeleton.state.Data.DefaultMix = 0f;
            }            
            // Replaces whatever plays on track 0; the animation name is the enum member's name.
            var trackEntry = skeleton.state.SetAnimation(0, ani.ToString(), loop);
            trackEntry.time = 0f; // 預設使用這個 API 時 Time 會被設定到 ???，導致只會跑到最後一幀，強制改為 0 即可。
            return trackEntry;
        }
        return null;
    }

    public void PlayAnimation(PetEventAnimationName ani, bool loop = true, float delay = 0.3f)
    {
        if (HasAnimation(ani))
        {
            Transform t = gameObject.transform;
            t.localPosition = GetTransformSetting(ani, PetEventAnimationTransform.Position);
            t.localRotation = Quaternion.Euler(GetTransformSetting(ani, PetEventAnimationTransform.Rotation));
            t.localScale = GetTransformSetting(ani, PetEventAnimationTransform.Scale);

            if (resetMix)
            {
                skeleton.state.Data.DefaultMix = 0f;
            }
            
            // Queued on track 0 with the given delay instead of interrupting the current
            // animation, though the transform above is applied at once; unlike SetAnimation,
            // nothing is returned.
            skeleton.state.AddAnimation(0, ani.ToString(), loop, delay);
        }
    }

    public bool HasAnimation(PetEventAnimationName ani)
    {
        // False when no skeleton or state is set, or when the skeleton data has no animation with
        // the enum member's name; both play methods then do nothing.
        return skeleton != null && skeleton.state != null && skeleton.state.Data.skeletonData.FindAnimation(ani.ToString()) != null;
    }

    public Vector3 GetTransformSetting(PetEventAnimationName name, PetEventAnimationTransform transform)
    {
        if (animationTransformMaping.ContainsKey(name) &&
            animationTransformMaping[name].ContainsKey(transform))
        {
            return animationTransformMaping[name][transform];
        }
        

        // A touch animation without its own entry reuses the idle one, so X_touch looks up X_idle.
        // Every occurrence of touch is replaced, and Enum.Parse throws if the resulting name is
        // not a member.
        if (name.ToString().Contains("_touch"))
        {
            return GetTransformSetting(
                (PetEventAnimationName)Enum.Parse(typeof(PetEventAnimationName), name.ToString().Replace("touch", "idle")), 
                transform);
        }

        // Defaults are unit scale, and zero position and rotation.
        if (transform == PetEventAnimationTransform.Scale) return Vector3.one;
        return Vector3.zero;
    }
}
