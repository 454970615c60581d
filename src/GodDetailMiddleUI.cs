/*
 * Holds the middle-section sprite references of the god detail page; its Set method takes a god
 * and changes none of them.
 */
using UnityEngine;

public class GodDetailMiddleUI : DetailMiddleUI {
	public GodDetailPage_v2 detail;

	[Header("- UI -")]
	public UISprite rare;
	public UISprite zoom;
	public UISprite book;
	public UISprite voice;

	public void Set(GameEngine_Pet.GodBaseInfo god)
	{
	}
}
