/*
 * Kinds of material, from NO_TYPE (0) through coins, exp, item and pet.
 */
namespace GameEngine_Battle
{
	public enum MaterialType
	{
		NO_TYPE,
		COINS,
		EXP,
		Item,
		Pet,
	}
}
