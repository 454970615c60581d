/*
 * Drop display for coins that spawns the coins prefab and plays the coin sound.
 */
using UnityEngine;

public class UiDroppedCoins : UiDropped
{
	protected override SoundManger.SoundEffectType sound { get { return SoundManger.SoundEffectType.battle_get_coin; } }

	protected override GameObject DropIcon()
	{
		return Instantiate(prefabs.coins);
	}
}
