/*
 * Kinds of skill parameter, named like the SKILL_PARAMETER_IMPORT slots but without the 1/2
 * suffix.
 */
namespace GameEngine_Pet.Classes
{
	public enum SKILL_PARAMETER_TYPE
	{
		Characteristic,
		Property,
		Rune,
		Value,
		PlayerAction,
		AbilityValue,
		Buff,
	}
}
