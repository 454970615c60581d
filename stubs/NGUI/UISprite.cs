// Stand-in for the NGUI library: UISprite, a widget showing a named sprite of an atlas
using UnityEngine;

public class UISprite : UIBasicSprite
{
	[SerializeField] UIAtlas mAtlas;
	[SerializeField] string mSpriteName;

	public UIAtlas atlas
	{
		get { return mAtlas; }
		set { mAtlas = value; }
	}

	public string spriteName
	{
		get { return mSpriteName; }
		set { mSpriteName = value; }
	}

	public UISpriteData GetAtlasSprite()
	{
		return mAtlas != null ? mAtlas.GetSprite(mSpriteName) : null;
	}

	/// <summary>Swaps the atlas for the downloaded bundle's copy (the game's KeepAtlas.MapAtlas).</summary>
	public void UpgradeBundleAtlas()
	{
		NGUIGameLink.Call("KeepAtlas", "MapAtlas", new[] { typeof(UISprite) }, this);
	}

	/// <summary>Sizes the sprite to its atlas sprite.</summary>
	public void MakePixelPerfect()
	{
		UISpriteData sd = GetAtlasSprite();
		if (sd != null) SetDimensions(sd.width, sd.height);
	}
}
