/*
 * Zooms an orthographic camera toward a pet. ZoomTo animates the zoom field over duration along a
 * curve. Whenever zoom differs from the previous frame, Update recenters the camera on the pet and
 * sets orthographicSize to zoom.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(Camera))]
public class ZoomToPet : MonoBehaviour {
    public Camera cam;
    public Pet pet;
    [Range(0.33f, 1)]
    public float zoom = 1;
    public AnimationCurve curve;
    public Vector3 offset = new Vector3(0, -100, 0);
    /// <summary>
    /// Starts equal to the default zoom of 1, so Update does nothing until zoom changes.
    /// </summary>
    float last = 1;
    public float duration = 0.3f;

    void Start() {
        if (cam == null) {
            cam = GetComponent<Camera>();
        }
    }

    void Update() {
        if (pet != null && zoom.CompareTo(last) != 0) {
            last = zoom;
            // Maps zoom 1 to 0 and zoom 0.33 to 1. For example, zoom 0.665 gives 0.5.
            float fixRate = (1 - zoom) / (1 - 0.33f);
            cam.transform.position = pet.transform.position;

            float x = cam.transform.localPosition.x;
            float y = cam.transform.localPosition.y;
            // At zoom 1 the camera sits at local 0,0. At full zoom it sits on the pet plus offset.
            x = (x + offset.x) * fixRate;
            y = (y + offset.y) * fixRate;
            // z is set to 0 here.
            cam.transform.localPosition = new Vector3(x, y);
            cam.orthographicSize = zoom;
        }
    }

    [ContextMenu("Zoom In")]
    public void ZoomIn() {
        if (pet != null) {
            ZoomTo(pet, 0.333f);
        }
    }

    [ContextMenu("Zoom Out")]
    public void ZoomOut() {
        if (pet != null) {
            ZoomTo(pet, 1f);
        }
    }

    public void ZoomTo(Pet pet, float zoom) {
        // Stops any running Zooming so that two coroutines never write zoom at once.
        StopAllCoroutines();
        this.pet = pet;
        // Starts from the current zoom, so an interrupted zoom carries on smoothly from where it
        // stopped.
        StartCoroutine(Zooming(this.zoom, zoom, duration));
    }

    public IEnumerator Zooming(float from, float to, float dur, float pass = 0) {
        var wait = new WaitForEndOfFrame();
        var start = Time.time;
        var end = start + dur;
        var progress = 0f;
        zoom = from;
        while (Time.time.CompareTo(end) < 0) {
            progress = Mathf.InverseLerp(start, end, Time.time);
            progress = curve.Evaluate(progress);
            zoom = Mathf.Lerp(from, to, progress);
            yield return wait;
        }
        // Sets the exact target, because the loop exits before progress reaches 1.
        zoom = to;
    }
}
