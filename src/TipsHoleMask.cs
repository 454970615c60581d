using UnityEngine;

/// <summary>
/// The tutorial's dark mask with a see-through hole over what the tip is about. One is shared; once
/// destroyed, the next SharedHoleMask call makes a new one.
/// </summary>
public class TipsHoleMask : MonoBehaviour
{
	public UIWidget hole;

	private static TipsHoleMask instance;

	public static TipsHoleMask SharedHoleMask()
	{
		if (instance == null)
		{
			GameObject parent = GameObject.Find("Camera");
			GameObject obj = Instantiate(Resources.Load("Prefabs/Other/TipsHoleMask")) as GameObject;
			if (parent)
				obj.transform.parent = parent.transform;
			obj.transform.localPosition = Vector3.zero;
			obj.transform.localScale = Vector3.one;
			instance = obj.GetComponent<TipsHoleMask>();
		}
		return instance;
	}

	public Vector2 HolePosition
	{
		get { return new Vector2(hole.transform.localPosition.x, hole.transform.localPosition.y); }
		set { hole.transform.localPosition = new Vector3(value.x, value.y, hole.transform.localPosition.z); }
	}

	public Vector2 HoleSize
	{
		get { return new Vector2(hole.width, hole.height); }
		set
		{
			hole.width = Mathf.RoundToInt(value.x);
			hole.height = Mathf.RoundToInt(value.y);
		}
	}
}
