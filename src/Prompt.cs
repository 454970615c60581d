/*
 * Shows one prompt badge on a UISprite according to a PromptType: hidden for None, a 20-pixel
 * coloured dot for the pet and god action types, or a larger rotating alert for GeneralAlert.
 * setupPromptType is the single entry point and resets the rotation tweens on each call.
 */
using UnityEngine;

public class Prompt : MonoBehaviour {

	[SerializeField]
	protected UIAtlas gernalAlertAtlas;

	[SerializeField]
	protected UIAtlas otherAlertAtlas;

	/// <summary>
	/// The last type applied by setupPromptType.
	/// </summary>
	public PromptInspector.PromptType type;


	// Use this for initialization
	void Start () {}
	
	// Update is called once per frame
	void Update () {}

	public void setupPromptType(PromptInspector.PromptType type)
	{
		// Activating first and disabling every rotation tween means a badge reused after a
		// GeneralAlert stops spinning, and the None case can still hide it.
		this.gameObject.SetActive( true );
		TweenRotation[] rotationTweens = GetComponents<TweenRotation>();
		foreach(TweenRotation tween in rotationTweens)
		{
			tween.enabled = false;
		}
		this.type = type;

		UISprite sprite = GetComponent<UISprite>();
		// Star-up types share green, summon types yellow, and pet quality-up and god level-up
		// share red; every PromptType value has a case.
		switch (type)
		{
		case PromptInspector.PromptType.None:
			this.gameObject.SetActive( false );
			break;
		case PromptInspector.PromptType.Pet_CanStartUp:
		case PromptInspector.PromptType.God_CanStartUp:
			sprite.width = sprite.height = 20;
			sprite.atlas = this.otherAlertAtlas;
			sprite.spriteName = "Alert_Green";
			break;
		case PromptInspector.PromptType.Pet_CanSummon:
		case PromptInspector.PromptType.God_CanSummon:
			sprite.width = sprite.height = 20;
			sprite.atlas = this.otherAlertAtlas;
			sprite.spriteName = "Alert_Yellow";
			break;
		case PromptInspector.PromptType.Pet_CanQualityUp:
		case PromptInspector.PromptType.God_CanLevelUp:
			sprite.width = sprite.height = 20;
			sprite.atlas = this.otherAlertAtlas;
			sprite.spriteName = "Alert_Red";
			break;
		// Only this case uses gernalAlertAtlas, a 30-pixel size and re-enabled rotation tweens.
		case PromptInspector.PromptType.GeneralAlert:
			sprite.width = sprite.height = 30;
			sprite.atlas = this.gernalAlertAtlas;
			sprite.spriteName = "Alert";
			foreach(TweenRotation tween in rotationTweens)
			{
				tween.enabled = true;
			}
			break;
		}
	}
}
