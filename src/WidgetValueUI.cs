/*
 * Keeps container sized to title and value side by side: its width is their widths summed, and its
 * height is the taller of the two. Update checks this every frame and calls resize on any
 * mismatch, and resize then notifies valueUIResized.
 */
using UnityEngine;

public class WidgetValueUI : MonoBehaviour {

    public ResizeDelegate valueUIResized;
	// Use this for initialization
	void Start () { 
	
	}
	
	// Update is called once per frame
	void Update () {
        if (container.width != title.width + value.width || container.height != Mathf.Max (title.height , value.height))
        {
            resize();
        }
	
	}

    public void resize() 
    {
        // A title of 100×30 and a value of 60×40 give a container of 160×40.
        container.width = title.width + value.width;
        container.height = Mathf.Max (title.height , value.height);
        if (valueUIResized != null)
        {
            valueUIResized();
        }
    }

    public UIWidget container;
    [SerializeField]
    protected UIWidget title;
    [SerializeField]
    protected UIWidget value;

    public delegate void ResizeDelegate();
}
