/*
 * Moves a dot along the group's listOn points at flySpeed points per second, interpolating between
 * consecutive points. When it runs past the last point, it hands itself back to the group through
 * PoolFly.
 */
using UnityEngine;

public class PathFlyDot : MonoBehaviour {
    public GroupDots group;
    public float step;

    internal void SetToBegin() {
        this.step = 0;
        if (this.group.listOn.Count > 0) {
            transform.localPosition = group.listOn[0].transform.localPosition;
        }

        GetComponent<UISprite>().color = group.flyColor;
    }

    void Update() {
        this.step += Time.deltaTime * this.group.flySpeed;
        var finished = false;
        if (this.group.listOn.Count >= 2) {
            // The integer part of step picks the segment and the fraction is the position within
            // it. For example, step 2.4 lies 40% of the way from point 2 to point 3.
            int index = Mathf.FloorToInt(this.step);
            var progress = this.step % 1;
            // With 4 points the last segment starts at index 2, so a step of 3 or more finishes.
            // Fewer than two points finish at once.
            if (index >= group.listOn.Count - 1) {
                finished = true;
            } else {
                var v1 = group.listOn[index].transform.localPosition;
                var v2 = group.listOn[index + 1].transform.localPosition;
                transform.localPosition = Vector3.Lerp(v1, v2, progress);
            }
        } else {
            finished = true;
        }

        if (finished) {
            this.group.PoolFly(this);
        }
    }
}
