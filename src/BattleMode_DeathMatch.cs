/*
 * Runs a player-versus-player death match in which turns alternate between the two sides.
 * StartSystem seeds the core's random table, picks the player team, resolves the round limit and
 * sets mirrored side positions. StartBattle places the PVP icons and moves the game to GAME_WORK.
 * Each end-of-turn call flips isPlayerTurn, takes the next pet index from that side's order list,
 * and rebuilds the target lists of the team whose turn ended.
 */
using GameEngine_Pet;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class BattleMode_DeathMatch : BattleMode
{
	/// <summary>
	/// A non-empty value overrides the seed taken from deathMatchInfo.
	/// </summary>
	public string assigedSeed = string.Empty;

	private bool IgnoreRoundLimit;

	/// <summary>
	/// Holds pending pet indices for each side. When a list is empty, it is refilled from
	/// Utility.Range over the team size, and its front entry is removed into pIndex or eIndex.
	/// </summary>
	public List<int> pOrder = new List<int>();

	public List<int> eOrder = new List<int>();

	public int matchNumber;

	public bool isPlayerTurn;

	public int pIndex;

	public int eIndex;

	public override bool HasEaster
	{
		get
		{
			return false;
		}
	}

	public override string BGM
	{
		get
		{
			return "bgm_pvp.mp3";
		}
	}

	public override IEnumerator StartSystem()
	{
		{
			yield return this.StartCoroutine(base.StartSystem());
			this.core.isRandomTarget = true;
			string seed = this.assigedSeed;
			if (string.IsNullOrEmpty(seed))
			{
				seed = this.battle.deathMatchInfo.GetCurrentMatchSeed();
			}
			this.core._arcR.RenewTable(seed, 0);
			// When a PVP result is being generated, the core's existing team is reused. Otherwise
			// the match team is fetched and written back, so the core and this mode share it.
			if (this.core.IsGenPVPResult)
			{
				this.team = this.core._myTeam;
				
			}
			else
			{
				this.team = this.core._currentBattle.deathMatchInfo.GetCurrentMatchPlayerTeam();
				this.core._myTeam = this.team;
				}
			this.roundLimit = this.battle.deathMatchInfo.roundLimit;
			// A limit of zero or less disables the check. So does a UI that lacks the round-limit
			// widget, but with no UI at all a positive limit still applies.
			if (this.roundLimit <= 0)
			{
				this.IgnoreRoundLimit = true;
			}
			if (this.ui != null)
			{
				if (this.roundLimit > 0 && this.ui.roundLimit != null)
				{
					this.ui.roundLimit.limit = this.roundLimit;
				}
				else
				{
					if (this.ui.roundLimit != null)
					{
						this.ui.roundLimit.gameObject.SetActive(false);
					}
					this.IgnoreRoundLimit = true;
				}
			}
			this.plyPos = new Vector3[]
			{
				new Vector3(-120f, 287f, 300f),
				new Vector3(-150f, 181f, 200f),
				new Vector3(-220f, 348f, 400f),
				new Vector3(-240f, 100f, 100f)
			};
			this.enyPos = new Vector3[]
			{
				new Vector3(120f, 287f, 300f),
				new Vector3(150f, 181f, 200f),
				new Vector3(220f, 348f, 400f),
				new Vector3(240f, 100f, 100f)
			};
		}
	}

	public override IEnumerator StartBattle()
	{
		{
			yield return this.StartCoroutine(base.StartBattle());
			float[] x;
			float[] y;
			x = new float[] {-113f,-113f,-222f,-222f};
			y = new float[] {25f,-109f,72f,-160f};
			if (!this.core.m_IsQuickPVPMode)
			{
				foreach (Pet pet in this.core.GetPlayerTeam(true))
				{
					int listIndex = pet.listIndex;
					PetIconController_v2 battleIcon = pet.battleIcon;
					if (battleIcon != null)
					{
						// x and y are indexed by listIndex, so player pets must sit at indices 0
						// to 3.
						battleIcon.transform.localPosition = new UnityEngine.Vector3(x[listIndex], y[listIndex], 0f);
						battleIcon.setupIcon(pet.PetData, PetIconController_v2.Mode.BattleIconPVP, false, true, false);
					}
				}
			}
			this.core.changeGameState(GameState.GAME_WORK);
		}
	}

	public override void PlayerEndTurn()
	{
		this.isPlayerTurn = false;
		List<Pet> list = new List<Pet>(this.core.GetPlayerTeam(true));
		if (this.pOrder.Count <= 0)
		{
			this.pOrder.AddRange(Utility.Range(0, list.Count));
		}
		this.pIndex = this.pOrder[0];
		this.pOrder.RemoveAt(0);
		this.RenewTargets(list);
		if (this.ui != null && this.ui.roundLimit != null)
		{
			this.ui.roundLimit.SetRound(this.roundTotal);
		}
	}

	public override void EnemyEndTurn()
	{
		this.isPlayerTurn = true;
		List<Pet> list = new List<Pet>(this.core.GetEnemyTeam(true));
		if (this.eOrder.Count <= 0)
		{
			this.eOrder.AddRange(Utility.Range(0, list.Count));
		}
		this.eIndex = this.eOrder[0];
		this.eOrder.RemoveAt(0);
		this.RenewTargets(list);
		if (this.ui != null && this.ui.roundLimit != null)
		{
			this.ui.roundLimit.SetRound(this.roundTotal);
		}
	}

	/// <summary>
	/// Every pet gets all four own-side slots, while its enemy order is rotated to start at its
	/// position in the list. For example, the second and third pets get 1,2,3,0 and 2,3,0,1.
	/// Targeting buffs flagged withNormal then receive the new enemy order.
	/// </summary>
	private void RenewTargets(List<Pet> team)
	{
		int[] collection = new int[]
		{
			0,
			1,
			2,
			3
		};
		int num = 0;
		foreach (Pet current in team)
		{
			current.mySide.Clear();
			current.mySide.AddRange(collection);
			current.enSide.Clear();
			for (int i = num; i < 4; i++)
			{
				current.enSide.Add(i);
			}
			for (int j = 0; j < num; j++)
			{
				current.enSide.Add(j);
			}
			foreach (GameEngine_Pet.Skill.BuffTargeting current2 in current.GetAllBuffs<GameEngine_Pet.Skill.BuffTargeting>(true, true, true))
			{
				if (current2.withNormal)
				{
					current2.WhenRenewTargets(current.enSide);
				}
			}
			num++;
		}
	}

	public override bool IsOverRoundLimit()
	{
		// The limit triggers on exceeding it, not on reaching it: with a limit of 10, this returns
		// true from round 11.
		return this.roundTotal > this.roundLimit && !this.IgnoreRoundLimit;
	}
}
