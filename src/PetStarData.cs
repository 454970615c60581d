/*
 * Holds one star step of a pet: its id, the star spirit needed to rank up and to summon, an
 * ability bonus, and whether the solid passive skill opens. The numeric values live in SecretInt
 * and SecretFloat fields and are written through their Value members.
 */
using SimpleJSON;

public class PetStarData
{
	/// <summary>
	/// Keys are read without presence checks; solid_passive_open maps 0 to false and any other
	/// value to true.
	/// </summary>
	public PetStarData(JSONNode node)
	{
		ID = node["id"].AsInt;
		StarSoul_needed.Value = node["star_spirit_need"].AsInt;
		Summon_star_spirit_need.Value = node["summon_star_spirit_need"].AsInt;
		AbilityAddition.Value = node["ability_addition"].AsFloat;
		IsSolidSkillOpen = node["solid_passive_open"].AsInt == 0 ? false : true;
	}
	
	/// <summary>
	/// IsSolidSkillOpen is not set here and stays false, which is why Clone copies it separately.
	/// </summary>
	public PetStarData(int id, int starSoul_needed, int summon_star_spirit_need, float abilityAddition)
	{
		ID = id;
		StarSoul_needed.Value = starSoul_needed;
		Summon_star_spirit_need.Value = summon_star_spirit_need;
		AbilityAddition.Value = abilityAddition;
	}

	public int ID{
		get;
		protected set;
	}

	public bool IsSolidSkillOpen {
		get;
		private set;
	}
	
	/// <summary>
	/// These initializers run before either constructor body, so each constructor's Value
	/// assignment replaces the starting 10, 10 and 0.
	/// </summary>
	public SecretInt StarSoul_needed = 10;
	public SecretInt Summon_star_spirit_need = 10;
	public SecretFloat AbilityAddition = 0.0f;
	
	public PetStarData Clone(){
		// The Secret fields are passed where ints and a float are expected, relying on conversions
		// out of those types; the solid skill flag is copied afterwards because this constructor
		// leaves it false.
		PetStarData data = new PetStarData( ID, StarSoul_needed, Summon_star_spirit_need, AbilityAddition);
		data.IsSolidSkillOpen = this.IsSolidSkillOpen;
		return data;
	}
}
