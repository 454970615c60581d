/*
 * Holds per-rarity costs read from a JSON node: spirit needed for pets, spirit needed for gods,
 * and gold. PetInspector reads PetSpiritNeeded and GodInspector reads PetGodSpiritNeeded as
 * star-soul thresholds.
 */
using SimpleJSON;

public class PetRaritySetting
{
	private int _petSpiritNeeded;
	private int _petGodSpiritNeeded;
	private int _petGoldNeeded;

	/// <summary>
	/// Each key is optional; a missing one leaves its field at 0, and a threshold of 0 is met by
	/// any star soul of 0 or more.
	/// </summary>
	public PetRaritySetting(JSONNode node)
	{
		if(node["pet_spirit_needed"] != null)
		{
			_petSpiritNeeded = node["pet_spirit_needed"].AsInt;
		}

		if(node["pet_god_spirit_needed"] != null)
		{
			_petGodSpiritNeeded = node["pet_god_spirit_needed"].AsInt;
		}

		if( node["gold_cost"] != null )
		{
			_petGoldNeeded = node["gold_cost"].AsInt;
		}
	}

	public int PetSpiritNeeded{get{return _petSpiritNeeded;}}
	public int PetGodSpiritNeeded{get{return _petGodSpiritNeeded;}}
	public int PetGoldNeeded{get{return _petGoldNeeded;}}
}
