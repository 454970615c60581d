// Stand-in for the NGUI library: UI2DSprite, a widget showing a Unity Sprite
using UnityEngine;

public class UI2DSprite : UIBasicSprite
{
	[SerializeField] Sprite mSprite;

	/// <summary>A sprite that replaces sprite2D on the next update.</summary>
	public Sprite nextSprite;

	public Sprite sprite2D
	{
		get { return mSprite; }
		set { mSprite = value; }
	}

	public Texture mainTexture
	{
		get { return mSprite != null ? mSprite.texture : null; }
	}

	void Update()
	{
		if (nextSprite != null)
		{
			sprite2D = nextSprite;
			nextSprite = null;
		}
	}
}
