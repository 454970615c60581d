/*
 * Configures a cooperative link-match battle. After the base setup, StartSystem marks every co-op
 * member as INIT, builds a four-slot turn queue from the member list, and toggles the battle UI
 * controls. Passing a round is always disabled, and HasEaster follows the meta's AllowRespawn
 * flag. The Easter step resets the co-op match timer and board before replaying any pending reborn
 * event.
 */
using GameEngine_Pet;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

public class BattleMode_Coop : BattleMode_LinkGame
{
	public override bool EnablePassRound
	{
		get
		{
			return false;
		}
	}

	public override bool HasEaster
	{
		get
		{
			return this.battle.Meta.AllowRespawn;
		}
	}

	public override IEnumerator StartSystem()
	{
		{
			yield return this.StartCoroutine(base.StartSystem());
			int count = this.battle.coopMembers.Count;
			foreach (string current in this.battle.coopMembers)
			{
				this.core.coopMembers[current] = BattleUserState.INIT;
			}
			// The queue always receives exactly four entries. With one member or none, the local
			// user fills all four slots, even if that user is not in coopMembers.
			if (count <= 1)
			{
				string userID = this.me.UserID;
				this.core.coopQueue.Add(userID);
				this.core.coopQueue.Add(userID);
				this.core.coopQueue.Add(userID);
				this.core.coopQueue.Add(userID);
			}
			else if (count == 2)
			{
				// Two members alternate: A, B, A, B.
				this.core.coopQueue.Add(this.battle.coopMembers[0]);
				this.core.coopQueue.Add(this.battle.coopMembers[1]);
				this.core.coopQueue.Add(this.battle.coopMembers[0]);
				this.core.coopQueue.Add(this.battle.coopMembers[1]);
			}
			else if (count == 3)
			{
				// Three members give A, B, C, A, so the first member also takes the fourth slot.
				this.core.coopQueue.Add(this.battle.coopMembers[0]);
				this.core.coopQueue.Add(this.battle.coopMembers[1]);
				this.core.coopQueue.Add(this.battle.coopMembers[2]);
				this.core.coopQueue.Add(this.battle.coopMembers[0]);
			}
			else if (count >= 4)
			{
				// Members after the fourth are never queued.
				this.core.coopQueue.Add(this.battle.coopMembers[0]);
				this.core.coopQueue.Add(this.battle.coopMembers[1]);
				this.core.coopQueue.Add(this.battle.coopMembers[2]);
				this.core.coopQueue.Add(this.battle.coopMembers[3]);
			}
			this.ui.btnSemiAuto.gameObject.SetActive(this.EnableAutoBattle);
			this.ui.btnAuto.gameObject.SetActive(this.EnableAutoBattle);
			this.ui.btnPass.gameObject.SetActive(this.EnablePassRound);
			this.ui.battleWave.ui.gameObject.SetActive(true);
			this.ui.battleWave.ui.transform.localPosition = new UnityEngine.Vector3(250f, 530f, 0f);
			this.ui.battleWave.wave.text = string.Empty;
			this.ui.dropChest.widget.gameObject.SetActive(true);
			this.ui.dropCoins.widget.gameObject.SetActive(true);
			this.ui.dropCoins.change.transform.parent.gameObject.SetActive(this.battle.StageId == "1003");
		}
	}

	public override IEnumerator StartBattle()
	{
		yield return this.StartCoroutine(base.StartBattle());
		this.SetupPetsPosition(4);
	}

	public override IEnumerator Easter()
	{
		{
			yield return this.StartCoroutine(base.Easter());
			// The cast relies on core being a Coop_LinkMatch. The timer reset, pop and block
			// display finish before the reborn event is replayed.
			Coop_LinkMatch core = this.core as Coop_LinkMatch;
			core.Coop_ResetTimer();
			core.PopAll(false);
			core.displayAvailableBlocks();
			if (this.core.rebornIOEvent != null)
			{
				yield return this.StartCoroutine(this.core.OnGameState(this.core.rebornIOEvent, true));
			}
		}
	}
}
