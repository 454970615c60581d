/*
 * Draws a pointer trail effect: each frame it moves the trail object to the mouse or touch
 * position in world space and switches effects by gesture. A fresh press emits a burst from circle
 * and records the screen start point. Once the pointer is at least lenAsDrag pixels from that
 * point, the gesture counts as a drag until release, which enables the trail and the moving
 * starsTail. Holding still instead enables starsStay.
 */
using UnityEngine;

public class FingerTrail : MonoBehaviour {

    public Camera cam;
    public TrailRenderer trail;
    public ParticleSystem circle;
    public ParticleSystem starsTail;
    public ParticleSystem starsStay;
    public bool isPress = false;
    public bool isHold = false;
    public bool isDrag = false;
    public float lastPress = 0f;

    public float dragLen = 0f;
    public float lenAsDrag = 50f;

    public Vector2 startPoint = Vector2.zero;

    // Use this for initialization
    void Start () {
        trail.sortingOrder = 250;
        // The drag threshold is a tenth of the screen width, e.g. 108 pixels on a 1080-wide
        // screen.
        lenAsDrag = Screen.width * 0.1f;
    }
	
	// Update is called once per frame
	void Update () {
        isHold = Input.GetMouseButton(0);
        bool isMove = false;

        if (isHold)
        {
            if (isPress == false) // first press
            {
                UpdatePosition();
                circle.Emit(3);
                lastPress = Time.time;
                startPoint = cam.WorldToScreenPoint(trail.transform.position);
            }
            else // hold
            {
                Vector3 lastPos = trail.transform.position;
                UpdatePosition();
                float trailLen = Vector2.Distance(lastPos, trail.transform.position);
                dragLen = Vector2.Distance(startPoint, cam.WorldToScreenPoint(trail.transform.position));

                isMove = trailLen.CompareTo(0) != 0;

                // The tail is rotated only for moves of at least 0.05 world units, so tiny jitter
                // does not spin it.
                if (trailLen.CompareTo(0.05f) >= 0)
                {
                    Vector3 dir = (trail.transform.position - lastPos).normalized;
                    
                    // Vector2.Angle is unsigned (0 to 180), so upward motion is mirrored to 360
                    // minus the angle, then 180 is added. Moving right gives 0 and ends as 180;
                    // moving up gives 90, then 270, then 450.
                    float angle = Vector2.Angle(Vector2.right, dir);
                    if (dir.y.CompareTo(0) > 0)
                        angle = 360f - angle;
                    angle += 180;

                    starsTail.transform.rotation = Quaternion.Euler(angle, 90, 90);
                }

                isDrag |= dragLen.CompareTo(lenAsDrag) >= 0;
            }
        }
        else
        {
            isDrag = false;
        }

        trail.enabled = isHold && isDrag;
        starsTail.enableEmission = isHold == false || isDrag == false ? false : isMove;
        starsStay.enableEmission = isHold == true && isMove == false;

        // Stored last so the next frame can tell a fresh press from a continued hold.
        isPress = isHold;
    }

    void UpdatePosition()
    {
        Vector3 posViewport = cam.ScreenToViewportPoint(Input.mousePosition);
        // -5 is passed as the camera-relative depth for the viewport-to-world conversion.
        Vector3 posTrail = new Vector3(posViewport.x, posViewport.y, -5);
        trail.transform.position = cam.ViewportToWorldPoint(posTrail);
    }
}
