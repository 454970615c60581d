using GameEngine_Battle;
using SimpleJSON;

/// <summary>
/// A co-op (boss) battle: the battle itself plus the boss's HP and the player who found it.
/// </summary>
public class CooperationBattleInfo : BattleObject
{
	public long BossCurrentHP;
	public long TotalHP;
	public string SourceUserName = string.Empty;

	public CooperationBattleInfo(JSONNode battleJson) : base(battleJson)
	{
		BossCurrentHP = battleJson["boss_current_hp"].AsLong;
		TotalHP = battleJson["boss_full_hp"].AsLong;
		SourceUserName = battleJson["source_user_name"].Value;
	}
}
