/// <summary>
/// What a battle's coin reward is paid in; the number is the battle meta's coin_type.
/// </summary>
public enum CoinRewardType
{
	normal = 0,
	gold = 1,
	energy = 2,
	GACHA = 3,
}
