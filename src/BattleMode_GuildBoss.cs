/*
 * Runs the guild boss raid battle mode on top of the linked-block battle, adding raid buffs, a
 * four-hour session timeout, round limits and guild mission counters. StartSystem reads the saved
 * difficulty and starts the timer, and StartBattle then wires the coop socket callbacks, applies
 * boosts already buffered on the socket and shows the raid UI before handing off to the base
 * battle. Socket battle updates from other players are queued in battleUpdates and drained on each
 * StepRound. Members holds fetched guild contributions, and JoinerDamage derives per-joiner totals
 * from it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class GuildBoss_RankingData
{
	public long TotalDamage = 0;
	public string nickName = string.Empty;
	public string PetId = string.Empty;

	public GuildBoss_RankingData Clone()
	{
		GuildBoss_RankingData ret = new GuildBoss_RankingData();
		ret.nickName = nickName;
		ret.PetId = PetId;
		ret.TotalDamage = TotalDamage;
		return ret;
	}
}

public class GuildBoss_RankingCompare : IComparer<GuildBoss_RankingData>
{
	/// <summary>
	/// Sorts by damage in descending order: for x=100 and y=300 it returns a positive value, so y
	/// comes first.
	/// </summary>
	public int Compare(GuildBoss_RankingData x, GuildBoss_RankingData y)
	{
		return y.TotalDamage.CompareTo(x.TotalDamage);
	}
}

public class BattleMode_GuildBoss : BattleMode_LinkGame
{
	public UIPanel uiPanel = null;
	public GuildBossRanking ranking = null;
	public GuildRaidSkillData raidBoostData = null;
	public RaidUI raidUi = null;
	public bool raidBoostUsed = false;
	public MissionGuild missionMarker = null;

	public int currentDifficulty = 0;

	public Dictionary<string, GuildBoss_RankingData> members = new Dictionary<string, GuildBoss_RankingData>();
	public Dictionary<string, GuildBoss_RankingData> joiners = new Dictionary<string, GuildBoss_RankingData>();

	public List<JSONNode> battleUpdates = new List<JSONNode>();

	public Dictionary<string, RaidBuff> raidBuffs = new Dictionary<string, RaidBuff>();

	public DateTime entryTime = DateTime.Now;
	public TimeSpan timeLimit = TimeSpan.FromHours(4);

	// Easter eggs do not appear on this stage.
	public override bool HasEaster { get { return false; } }
	public override string BGM { get { return "bgm_guildboss.mp3"; } }
	public override bool EnablePassRound { get { return Config.passRoundEnable; } }

	/// <summary>
	/// A boost is offered only if none was used this session, the local user has no active buff,
	/// boost data has loaded and that data has no running buff end time.
	/// </summary>
	public bool CouldRaidBoost()
	{
		return !raidBoostUsed &&
			!raidBuffs.ContainsKey(me.UserID) &&
			raidBoostData != null &&
			!(raidBoostData.buffEndTime > 0);
	}

	public IEnumerable<T> GetRaidBuffs<T>() where T : RaidBuff
	{
		foreach (RaidBuff i in raidBuffs.Values)
			if (i is T)
				yield return i as T;
	}

	/// <summary>
	/// Boosts that have already expired or belong to another difficulty are ignored. Buffs are
	/// keyed by user, so a newer boost from the same user replaces the older one.
	/// </summary>
	public void AddRaidBuff(CoopBossSocket.RaidBoost boost)
	{
		if (boost != null && !string.IsNullOrEmpty(boost.user) &&
			boost.endTime > GameTime.Instance.ServerUnixForCountDown &&
                boost.difficulty == currentDifficulty)
        {
			RaidBuff buff = RaidBuff.Create(boost);

			if (buff != null)
			{
				buff.belong = boost.user;
				buff.endTime = boost.endTime;
				raidBuffs[boost.user] = buff;
			}
		}
	}

	public void ChangeRaidBoost()
	{
		// Clearing first makes CouldRaidBoost return false until a response arrives. If the
		// request fails or the node is absent, the data stays null.
		raidBoostData = null;

		APIRequest req = new APIRequest(APIPath.DrawGuildRaidCurrentUserBuff, NetworkHandler.HTTP_METHOD_GET);
		APIRequester.Instance.SendAPIRequestWithResponse(req, delegate (JSONNode responseJSONNode) {
			try
			{
				if (responseJSONNode["user_buff_data"] != null)
				{
					raidBoostData = new GuildRaidSkillData(responseJSONNode["user_buff_data"]);
				}
			}
			catch {}
		}, delegate (WWW www, APIError error) {
		}, null, 10f, false);
	}

	public override IEnumerator StartSystem()
	{
		yield return StartCoroutine(base.StartSystem());

		// Without a saved key, currentDifficulty keeps its current value (0 by default), and
		// AddRaidBuff then accepts only boosts with that difficulty.
		if (PlayerPrefs.HasKey("CurrentGuildRaidDifficulty"))
		{
			currentDifficulty = PlayerPrefs.GetInt("CurrentGuildRaidDifficulty");
		}

		// The timeout is measured from here, so the four-hour window starts when the mode starts
		// rather than when the object was built.
		entryTime = DateTime.Now;
		timeLimit = TimeSpan.FromHours(4);

		ui.btnPause.gameObject.SetActive(true);
		EventDelegate.Set(ui.btnPause.onClick, core.OnPauseTapped);
		ui.btnSemiAuto.gameObject.SetActive(EnableAutoBattle);
		ui.btnAuto.gameObject.SetActive(EnableAutoBattle);
		ui.btnPass.gameObject.SetActive(EnablePassRound);

		CoopBossSocket.Instance.onSkillActive = raidUi.AddRaidBuff;
		CoopBossSocket.Instance.onSkillActiveUpdate = null;
	}

	static APIRequester.OnAPIFailedResponse onFail;

	public override IEnumerator StartBattle()
	{
		GuildCoopBattleObject gcbo = battle as GuildCoopBattleObject;
		CoopBossSocket socket = CoopBossSocket.Instance;
		socket.onPlayerJoin = OnPlayerJoin;
		socket.onPlayerQuit = OnPlayerQuit;
		socket.onBattleUpdate = OnBattleUpdate;

		missionMarker = gameObject.AddComponent<MissionGuild>();
		missionMarker.Reload();
		missionMarker.battleCount++;
		missionMarker.SendComplete();

		// A roundLimitBoss of 0 leaves the round limit and its widget unchanged.
		if (battle.Meta.roundLimitBoss > 0)
		{
			roundLimit.Value = battle.Meta.roundLimitBoss;

			if (ui.roundLimit != null)
			{
				ui.roundLimit.widget.gameObject.SetActive(true);
				ui.roundLimit.limit = roundLimit.Value;
				ui.roundLimit.SetRound(1);
				raidUi.uiBuffs.widget.width = 250;
			}
		}

		if (battle.Meta.enemyExtraAttackDataList.Count > 0 && ui.extraEnemyAttack != null)
		{
			ui.extraEnemyAttack.widget.gameObject.SetActive(true);
			ui.extraEnemyAttack.SetPercent(0);

			// With no round limit shown, the extra-attack gauge takes over the round-limit
			// widget's position.
			if (battle.Meta.roundLimitBoss == 0 && ui.roundLimit != null)
			{
				ui.extraEnemyAttack.widget.transform.localPosition = ui.roundLimit.widget.transform.localPosition;
			}
		}

		if (gcbo != null)
			raidBoostData = gcbo.boostData;

        // Boosts the socket received before this point are applied first. Later ones arrive
        // through onBoost.
        foreach (CoopBossSocket.RaidBoost boost in CoopBossSocket.Instance.boosts)
        {
            AddRaidBuff(boost);
        }

		CoopBossSocket.Instance.onBoost = AddRaidBuff;

		raidUi.gameObject.SetActive(true);

		// ranking score는 주지 않고 player join 으로만 해결, 기존 길드 멤버들도 player_join으로 받아서 처리한다.
		yield return new WaitForEndOfFrame();

		// A join message the socket stored before this handler was attached is replayed once, then
		// cleared so it is not handled twice.
		if (socket.joinNode != null)
		{
			OnPlayerJoin(socket.joinNode);
			socket.joinNode = null;
		}

		yield return StartCoroutine(base.StartBattle());
	}

	public override bool AfterBlocksDestroy()
	{
		// Only combos of at least 3 are reported, and the mission keeps the highest combo seen.
		if (combo >= 3)
		{
			missionMarker.battleCombo = Mathf.Max(combo, missionMarker.battleCombo);
			missionMarker.SendComplete();
		}

		return base.AfterBlocksDestroy();
	}

	public override void SkillCast(Pet pet)
	{
		base.SkillCast(pet);

		if (pet.IsPlayer)
		{
			if (pet.IsGod)
				missionMarker.godCast++;
			else
				missionMarker.petCast++;

			missionMarker.SendComplete();
		}
	}

	public override void StepRound()
	{
		base.StepRound();

		// The timeout applies only once joined, and it returns before queued battle updates are
		// processed.
		if (core.isJoined && CheckTimeout())
		{
			core.TimeoutQuitGame();
			return;
		}

		if (battleUpdates.Count > 0)
			StartCoroutine(OnBattleUpdate());
	}

	public bool CheckTimeout()
	{
		// With entry at 10:00 and a four-hour limit, this becomes true at exactly 14:00.
		return DateTime.Now.Subtract(entryTime).CompareTo(timeLimit) >= 0;
	}

	public IEnumerator GetRankingScore()
	{
		APIRequest req = new APIRequest(APIPath.GetGuildBossBattle, NetworkHandler.HTTP_METHOD_GET);

		bool wait = true;

		// Entries are keyed by display name, so duplicate names overwrite and a missing name maps
		// to an empty-string key. Contribution is scaled by 100, so a contribution of 5 becomes
		// 500 damage.
		APIRequester.Instance.SendAPIRequestWithResponse(req, delegate(JSONNode responseJSONNode) {
			if (responseJSONNode["guild_contribution_list"] != null)
			{
				JSONArray l = responseJSONNode["guild_contribution_list"].AsArray;

				foreach (JSONNode i in l)
				{
					string name = string.Empty;
					int contribution = 0;
					string pet = string.Empty;

					if (i["display_name"] != null)
						name = i["display_name"].Value;

					if (i["contribution"] != null)
						contribution = i["contribution"].AsInt;

					if (i["leader_pet"] != null && i["leader_pet"]["pet_id"] != null)
						pet = i["leader_pet"]["pet_id"].Value;

					members[name] = new GuildBoss_RankingData() { nickName = name, TotalDamage = contribution * 100, PetId = pet };
				}
			}
			wait = false;
		}, delegate(WWW www, APIError apiError) {
			wait = false;
		}, null, 10f, false);

		while (wait)
			yield return null;
	}

	public void OnPlayerJoin(JSONNode jn)
	{
		if (jn != null)
		{
			// The message content is not read; the count comes from the socket's own joiner list.
			raidUi.memberCount.text = CoopBossSocket.Instance.joiners.Count.ToString();
		}
	}

	public void OnPlayerQuit(JSONNode jn)
	{
		if (jn != null && jn["player_count"] != null)
		{
			raidUi.memberCount.text = jn["player_count"].AsInt.ToString();
		}
	}

	public void JoinerDamage(string key, long add, string pet = "")
	{
		if (!string.IsNullOrEmpty(key))
		{
			// A first-time joiner starts from a copy of their member record. Unknown keys get a
			// fresh record stored in both maps, so members[key] below always exists.
			if (!joiners.ContainsKey(key))
			{
				if (members.ContainsKey(key))
					joiners[key] = members[key].Clone();
				else
					joiners[key] = members[key] = new GuildBoss_RankingData();
			}

			// Calls do not accumulate: each call sets the total to the member's stored total plus
			// add, so 500 stored and add 200 gives 700 every time.
			joiners[key].TotalDamage = members[key].TotalDamage + add;

			if (!string.IsNullOrEmpty(pet))
				joiners[key].PetId = pet;
		}
	}

	void OnBattleUpdate(JSONNode jn)
	{
		// The local player's own updates are skipped, and only updates with a nickname and wave_id
		// are queued for the next StepRound.
		if (jn["user_id"] != null && jn["user_id"].Value == me.UserID)
			return;

		if (jn["nickname"] != null && jn["wave_id"] != null)
		{
			battleUpdates.Add(jn);
		}
	}

	public IEnumerator OnBattleUpdate()
	{
		// The snapshot is taken and the queue cleared, so updates arriving after this point wait
		// for a later round.
		yield return new WaitForEndOfFrame(); // 다른 이펙트 출력을 한 뒤 처리하기

		List<JSONNode> copy = new List<JSONNode>(battleUpdates);
		battleUpdates.Clear();

		copy.Clear();
	}

	public override bool ShouldDisableBoardTouch()
	{
		bool ret = base.ShouldDisableBoardTouch();
		// Board touch is blocked while the boost UI is visible or its coroutine is still running.
		ret |= raidUi.uiBoost.gameObject.activeInHierarchy;
		ret |= raidUi.uiBoost.co != null;
		return ret;
	}

	public override bool IsOverRoundLimit()
	{
		// A limit of 0 means no limit. With a limit of 20, round 21 counts as over.
		return roundLimit > 0 && roundTotal > roundLimit;
	}
}
