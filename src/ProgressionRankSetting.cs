using SimpleJSON;

/// <summary>
/// What reaching one progression (VIP) rank asks: the VIP experience (gems bought) and the
/// player rank, pets, gods, star-ups and evolutions shown as conditions. Kept by id in
/// ServerSettingManager.dict_ProgressionRankSetting.
/// </summary>
public class ProgressionRankSetting
{
	public int id;
	public int vipExp;
	public int rank;
	public int totalPets;
	public int totalGods;
	public int totalStarUp;
	public int totalEvolution;

	public ProgressionRankSetting(JSONNode node)
	{
		id = node["id"].AsInt;
		vipExp = node["vip_exp"].AsInt;
		rank = node["rank"].AsInt;
		totalPets = node["total_pets"].AsInt;
		totalGods = node["total_gods"].AsInt;
		totalStarUp = node["total_star_up"].AsInt;
		totalEvolution = node["total_evolution"].AsInt;
	}
}
