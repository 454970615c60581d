/*
 * Handles a tappable chapter area on the world map. Each frame, a left-button press is converted
 * through the parent camera to a world point, and a 2D raycast there invokes onClick only when it
 * hits this object's own collider. Start renames the object to its chapterId, which WorldMap reads
 * back as sender.name. ShowNameTag shows the localized name once finished reaches chapterId and
 * shows chapterHidden otherwise.
 */
using UnityEngine;
using UnityEngine.Events;

public class WorldMapArea : MonoBehaviour
{
    private Camera cam;

    public UIWidget widget;
    public UILabel nameTag;
    public int chapterId;

    public UnityEvent onClick;
    public string chapterName = string.Empty;
    public string chapterHidden = string.Empty;

    public Vector3 zoomPosition = Vector3.zero;
    public Vector3 zoomScale = Vector3.one;

    void Start()
    {
        cam = GetComponentInParent<Camera>();
        if (cam == null)
        {
            Debug.Log("Could not get camera");
        }

        this.name = chapterId.ToString();
    }

    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            if (cam != null)
            {
                Vector2 worldCoor = (Vector2)cam.ScreenToWorldPoint(Input.mousePosition);

                // A zero direction makes this a point test at the touched position.
                var hit = Physics2D.Raycast(worldCoor, Vector2.zero);
                if (hit.collider != null && hit.transform == this.transform)
                {
                    if (onClick != null) onClick.Invoke();
                }
            }
        }
    }

    internal void ShowNameTag(int finished)
    {
        if (finished >= chapterId)
        {
            chapterName = Localization.Get("map_name_" + chapterId.ToString());
            nameTag.text = chapterName;
        }
        else
        {
            nameTag.text = chapterHidden;
        }
    }
}
