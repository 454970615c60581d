/*
 * Plays a timed mask animation on the UITexture's material. Flash activates the object, and each
 * render callback picks a mask texture from the current progress and passes the progress to the
 * shader as _t. The start time is stamped on the first render after Flash, so timing begins when
 * drawing does. Once progress reaches 1, the next render hides the object.
 */
using UnityEngine;

[RequireComponent(typeof(UITexture))]
public class BlockFlash : MonoBehaviour {
    public Texture[] textures = new Texture[0];
    UITexture s;
    public float duration = 0.25f;

    public bool isFlash, stamp;
    public float start, percent;

    void Awake() {
        s = GetComponent<UITexture>();
        if (s.material == null) {
            // Avoid using script when no use.
            enabled = false;
            return;
        }
        s.onRender += Set;
    }

    [ContextMenu("Flash")]
    public void Flash() {
        isFlash = true;
        stamp = false;
        percent = 0;
        gameObject.SetActive(true);
    }

    void Set(Material mat) {
        // Eleven frames, with progress 1 clamped onto the last one: percent 0.5 gives index 5, and
        // 1.0 gives 11, which becomes 10. textures therefore needs at least 11 entries.
        int index = (int)System.Math.Floor(percent * 11f);
        index = System.Math.Min(index, 10);
        mat.SetTexture("_Mask", textures[index]);
        if (isFlash) {
            if (!stamp) {
                start = Time.time;
                stamp = true;
            }
            percent = Mathf.Clamp01((Time.time - start) / duration);
            isFlash = percent >= 0 && percent < 1.0f;
        } else {
            FlashEnd();
            percent = 0;
        }
        mat.SetFloat("_t", percent);
    }

    void FlashEnd() {
        isFlash = false;
        gameObject.SetActive(false);
    }
}
