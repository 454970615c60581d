using UnityEngine;
using System.Collections;

public class AnimationManager : MonoBehaviour {
    /// <summary>
    /// Coroutine that must be run through StartCoroutine; it waits delay seconds, then places the
    /// level-up prefab at parentT's origin.
    /// </summary>
    public static IEnumerator PlayLevelUpAnimation(Transform parentT, float delay, Vector3 scale, int renderOrder = 2000) {
        yield return new WaitForSeconds(delay);

        GameObject lvUpObj = (GameObject)Instantiate(Resources.Load("Prefabs/Other/LvUp"));
        lvUpObj.transform.parent = parentT.transform;
        // Passing Vector3.zero for scale means the default scale of (3, 3, 1.5).
        lvUpObj.transform.localScale = scale == Vector3.zero ? new Vector3(3f, 3f, 1.5f) : scale;
        lvUpObj.transform.localPosition = Vector3.zero;
        Utility.ResetRenderOrder(lvUpObj, renderOrder, true);
        SkeletonAnimation skelAnim = lvUpObj.GetComponentInChildren<SkeletonAnimation>();
        if (skelAnim != null) {
            skelAnim.state.SetAnimation(0, "play", false);
            // The object is destroyed after four seconds only when a SkeletonAnimation was found;
            // otherwise it stays.
            Destroy(lvUpObj, 4f);
        }
    }
}
