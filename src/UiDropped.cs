/*
 * Spawns a drop icon at a position in the battle UI, bounces it with a squash and stretch, and
 * flies it to the counter icon. It then plays the subclass sound and adds the reward to count and
 * its number label. Subclasses choose the icon prefab and the sound.
 */
using System.Collections;
using UnityEngine;

abstract public class UiDropped : MonoBehaviour
{
	public BattlePrefabs prefabs;

	public BattleUI ui;

	[Header("- UI -")]
	public UIWidget widget;
	public UISprite icon;
	public NumberLabel change;

	public int count;

	protected abstract GameObject DropIcon();

	protected virtual SoundManger.SoundEffectType sound { get { return SoundManger.SoundEffectType.None; } }

	internal void SetDropIcon(string name)
	{
		// Renames the sprite on the coins prefab itself, so coin icons spawned later use the new
		// name.
		var widget = prefabs.coins.GetComponentInChildren<UISprite>();
		if (widget != null)
			widget.spriteName = name;
	}

	internal void Drop(Vector3 pos, int value)
	{
		if (value <= 0)
			return;
		
		var go = DropIcon();
		// After the transform is reset, pos is read as a local position under top_UI.
		go.transform.parent = ui.top_UI;
		go.transform.Reset();
		go.transform.localPosition = pos;

		StartCoroutine(PlayDrop(go, value));
	}

	protected IEnumerator PlayDrop(GameObject go, int rewardAmount = 1)
	{
		var start = Vector3.zero;
		start.x += Random.Range(-30, 30);
		// Integer Range excludes its maximum, so the hop is -30 to 29 on x and 11 to 30 upward.
		start.y -= Random.Range(-30, -10);

		yield return new WaitForSeconds(0.1f);
		var tp = CommonMethod.moveTo(go, go.transform.localPosition + start, 0.15f);
		tp.tweenGroup = 1;

		CommonMethod.scaleTo(go, new Vector3(0.8f, 1.2f, 0f), 0.15f);
		yield return new WaitForSeconds(0.15f);
		CommonMethod.scaleTo(go, new Vector3(1.2f, 0.8f, 00f), 0.05f);
		yield return new WaitForSeconds(0.05f);
		CommonMethod.scaleTo(go, new Vector3(1f, 1f, 0f), 0.02f);

		yield return new WaitForSeconds(0.5f);

		float duration = 0.4f;
		UITweener.Method func = UITweener.Method.EaseOut;
		TweenPosition.Begin(go, duration, ui.icon.transform.position, true);
		CommonMethod.scaleTo(go, new Vector3(0.2f, 0.2f, 1f), duration - 0.1f, 0.1f, UITweener.Style.Once, func);

		yield return new WaitForSeconds(duration);
		SoundManger.PlaySound(sound);
		CommonMethod.scaleTo(go, Vector3.zero, 0.15f);
		CommonMethod.scaleTo(change.gameObject, new Vector3(1.2f, 1.2f, 1f), 0.15f);

		yield return new WaitForSeconds(0.15f);
		Destroy(go);
		// Count rises only after the icon has been destroyed.
		count += rewardAmount;
		change.SetNumberTo(this.count);
		CommonMethod.scaleTo(change.gameObject, new Vector3(1f, 1f, 1f), 0.1f);
	}
}
