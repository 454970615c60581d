/*
 * Builds the back button's slide positions: SetDock fills fixed upper and lower in/out points,
 * swaps in the customize pair for the lower ones when flagged, and keeps posA and posB unless they
 * are still zero, defaulting them to the upper pair. isEnable reads and writes the collider's
 * enabled flag.
 */
using UnityEngine;

public class NavBackButton : NavTweenSlide
{
	public UIWidget widget;
	public BoxCollider box;
	public UIEventTrigger eventTrigger;

	public bool isCustomize;
	public Vector3 customizeposIn;
	public Vector3 customizeposOut;

	public override void SetDock (bool onBottom = false)
	{
		Transform ScreenAnchor = MainSceneController.Instance.ScreenAnchor.BottomLeft.transform;
		Vector3 defaultPos = transform.position;			
		
		posUpIn = new Vector3(-435, -428, 0);
		posUpOut = new Vector3(-320, -428, 0);
		posDnIn = new Vector3(-435, -533, 0);
		posDnOut = new Vector3(-320, -533, 0);

		// The flag is cleared here, so the customize positions apply only to this one SetDock
		// call; the next call falls back to the fixed lower points.
		if (isCustomize)
		{
			isCustomize = false;
			posDnIn = customizeposIn;
			posDnOut = customizeposOut;
		}

		transform.position = defaultPos;	

		if(posA == Vector3.zero)
		{
			posA = posUpIn;
		}
		
		if(posB == Vector3.zero)
		{
			posB = posUpOut;
		}

		isOnScreenBottom = onBottom;
	}

	/// <summary>
	/// Shows the button at once, without the slide.
	/// </summary>
	public void DirectMoveIn()
	{
		Visible(true, false);
	}

	/// <summary>
	/// Hides the button at once, without the slide.
	/// </summary>
	public void DirectMoveOut()
	{
		Visible(false, false);
	}

	public bool isEnable
	{
		get
		{
			return box.enabled;
		}
		set
		{
			box.enabled = value;
		}
	}
}
