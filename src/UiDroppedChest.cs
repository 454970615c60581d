/*
 * Drop display for chests that spawns the chest prefab and plays the chest sound.
 */
using UnityEngine;

public class UiDroppedChest : UiDropped
{
	protected override SoundManger.SoundEffectType sound { get { return SoundManger.SoundEffectType.battle_treasure_chest; } }

	protected override GameObject DropIcon()
	{
		return Instantiate(prefabs.chest);
	}
}
