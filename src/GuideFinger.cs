/*
 * Plays the finger tween only while enabled, and on disable stops it and hides the sprite.
 */
using UnityEngine;

public class GuideFinger : MonoBehaviour {
	[SerializeField]
	private UISprite _sprite;
	[SerializeField]
	private UITweener _tweener;

	private void OnEnable(){
		_tweener.enabled = true;
	}

	private void OnDisable(){
		_tweener.enabled = false;
		_sprite.alpha = 0;
	}
}
