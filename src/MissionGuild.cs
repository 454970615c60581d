using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Counts the guild boss missions while the player fights the guild raid and posts each count that
/// changed as the mission's progress. The counts start from the scores the server last sent
/// (MainGameController.userGuildRaidMissionDict); mission "5" counts guild skill casts.
/// </summary>
public class MissionGuild : MonoBehaviour
{
	public const string MISSION_BATTLE_COUNT = "1";
	public const string MISSION_BATTLE_COMBO = "2";
	public const string MISSION_GOD_CAST = "3";
	public const string MISSION_PET_CAST = "4";
	public const string MISSION_GUILD_CAST = "5";
	public const string MISSION_TOTAL_DAMAGE = "6";

	public int battleCount;
	public int battleCombo;
	public int godCast;
	public int petCast;
	public int guildCast;
	public long totalDamage;

	/// <summary>
	/// Takes the counts from the player's current mission scores.
	/// </summary>
	public void Reload()
	{
		battleCount = Score(MISSION_BATTLE_COUNT);
		battleCombo = Score(MISSION_BATTLE_COMBO);
		godCast = Score(MISSION_GOD_CAST);
		petCast = Score(MISSION_PET_CAST);
		guildCast = Score(MISSION_GUILD_CAST);
		totalDamage = Score(MISSION_TOTAL_DAMAGE);
	}

	private static int Score(string missionId)
	{
		Dictionary<string, int> scores = MainGameController.RunningGame.userGuildRaidMissionDict;
		int score;
		return scores != null && scores.TryGetValue(missionId, out score) ? score : 0;
	}

	/// <summary>
	/// Posts the progress of every active mission whose count grew since the server's score.
	/// </summary>
	public void SendComplete()
	{
		Send(MISSION_BATTLE_COUNT, battleCount);
		Send(MISSION_BATTLE_COMBO, battleCombo);
		Send(MISSION_GOD_CAST, godCast);
		Send(MISSION_PET_CAST, petCast);
		Send(MISSION_GUILD_CAST, guildCast);
		Send(MISSION_TOTAL_DAMAGE, (int)System.Math.Min(totalDamage, int.MaxValue));
	}

	private void Send(string missionId, int progress)
	{
		GuildMissionSetting setting;
		if (!ServerSettingManager.Instance.dict_AllGuildMissionSetting.TryGetValue(missionId, out setting) || !setting.active || progress <= Score(missionId))
		{
			return;
		}
		if (MainGameController.RunningGame.userGuildRaidMissionDict == null)
		{
			MainGameController.RunningGame.userGuildRaidMissionDict = new Dictionary<string, int>();
		}
		MainGameController.RunningGame.userGuildRaidMissionDict[missionId] = progress;
		Hashtable postData = new Hashtable();
		postData["mission_id"] = missionId;
		postData["progress"] = progress;
		APIRequest.APICall(APIPath.UpdateGuildBossMission, NetworkHandler.HTTP_METHOD_POST, postData, null, null);
	}

	/// <summary>
	/// True when every active mission, from the given position of the mission list on, has reached
	/// its target score.
	/// </summary>
	public bool CheckComplete(int from)
	{
		int index = 0;
		foreach (GuildMissionSetting setting in ServerSettingManager.Instance.dict_AllGuildMissionSetting.Values)
		{
			if (index++ < from || !setting.active)
			{
				continue;
			}
			if (Score(setting.id) < setting.targetScore)
			{
				return false;
			}
		}
		return true;
	}
}
