/*
 * Subclasses CharacterBackpackPage and keeps the base didAppear behaviour unchanged.
 */
using UnityEngine;
using SimpleJSON;

public class CharacterBackpackPageGuide : CharacterBackpackPage {
	GameObject _fingerObj;

	public override void didAppear() {
		base.didAppear();
	}
}
