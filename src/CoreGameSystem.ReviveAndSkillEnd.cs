/*
 * These coroutines handle what follows an attack or skill: reviving sides through reborn buffs,
 * showing heal effects, restoring state after a skill cast, the enemy block death sequence and the
 * battle timeout. AttackEndRevive(Pet) waits for the pet's hit and skill animations to stop, runs
 * the parameterless revive pass, then may cast the pet's skill. It then polls the shared
 * waitAttackSkill flag, which AfterSkillCast clears. AfterSkillCast resets the skill flags, can
 * chain a normal attack and restarts the auto-cast delay. The coroutines coordinate through shared
 * fields such as _gameState, isSwapBlock and waitAttackSkill, mostly polled every 0.1 seconds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Spine;
using LitJson;
using GameEngine_Pet;
using GameEngine_Pet.Skill;

public partial class CoreGameSystem : MonoBehaviour
{
	IEnumerator AttackEndRevive(Pet pet)
	{
		WaitForSeconds wait3 = new WaitForSeconds (.1f);
		// This is a deadline one second ahead, so the loop ends once the animations stop or after
		// about ten 0.1 second polls, whichever comes first.
		float start = Time.time + 1f;
		while (pet.IsHitAnimating || pet.IsSkillPlaying) {
			if (Time.time >= start) {
				break;
			}
			yield return wait3;
		}
		// The revive pass runs to completion before the game-end check below.
		yield return StartCoroutine (AttackEndRevive ());

		if (!_gameEnd && !CheckLose()) {
			// In a PvP simulation the skill is skipped and nothing is awaited.
			if (m_IsPvPSimulation) {
				waitAttackSkill = false;
				petSkipSkillPlay(pet);
			} else {
				waitAttackSkill = petSkillPlay (pet);
			}

			if (waitAttackSkill) {
				// The sorting order is raised by one so the pet draws above its neighbours while
				// the skill plays. It is lowered by one afterwards, so the two changes must stay
				// paired.
				var mr = pet.SkeletonAnim.gameObject.GetComponent<MeshRenderer> ();
				mr.sortingOrder = mr.sortingOrder + 1;

				while (waitAttackSkill) {
					yield return wait3;
				}
				// These three extra waits give about 0.3 seconds after the flag clears before the
				// order is restored.
				yield return wait3;
				yield return wait3;
				yield return wait3;

				var mr2 = pet.SkeletonAnim.gameObject.GetComponent<MeshRenderer> ();
				mr2.sortingOrder = mr2.sortingOrder - 1;
			}

		}

	}

	/// <summary>
	/// 攻击结束后--对蛋进行重生
	/// </summary>
	/// <returns>The end revive.</returns>
	public IEnumerator AttackEndRevive()
	{
		WaitForSeconds wait3 = new WaitForSeconds (.1f);
		WaitForSeconds delayBigJesus = new WaitForSeconds(1);
		// Heal percentages are fractions that are later multiplied by max HP.
		float healPlayerHPPercent = 0.0f;
		float healEnemyHPPercent = 0;
		bool bigHealPlayerTeam = false;
		bool bigHealEnemyTeam = false;

		#region 計算玩家是否重生
		if (Mode.IsPlayerDead) {
			// Only the largest heal among triggering reborn buffs counts, so buffs of 0.3 and 0.5
			// give 0.5 and do not stack.
			foreach (BuffReborn buff in GetAllBuffs<BuffReborn> (true, false, true, true, true, true)) {
				if (buff.ShouldReborn ()) {
					healPlayerHPPercent = Mathf.Max (healPlayerHPPercent, buff.GetHeal ());
				}
			}
		}
		#endregion

		#region 計算敵人是否重生
		if (IsPVP && Mode.GetEnemyHP () <= 0) {
			foreach (BuffReborn buff in GetAllBuffs<BuffReborn> (false, true, true, true, true, true)) {
				if (buff.ShouldReborn ()) {
					healEnemyHPPercent = Mathf.Max (healEnemyHPPercent, buff.GetHeal ());
				}
			}
		} else {
			// When not in PvP, or in PvP with enemy HP above zero, enemy revival comes only from
			// the wtfJesus flag of visible dead pets. In that case healEnemyHPPercent stays 0.
			foreach (Pet p in _enemyPets) {
				if (p != null && !p.IsHidden && p.IsDead ()) {
					bigHealEnemyTeam |= p.wtfJesus;
				}
			}
		}
		#endregion

		bigHealPlayerTeam |= healPlayerHPPercent > 0;
		bigHealEnemyTeam |= healEnemyHPPercent > 0;

		#region Revive heal
		if (bigHealPlayerTeam) {
			// For example, a max HP of 1235 at 0.5 heals floor(617.5) = 617.
			healOnPlayer (Mathf.Floor (Mode.GetPlayerHPMax (true)  * healPlayerHPPercent),null);
		}
		// The team HP heal is applied only in PvP. In PvE each pet's own rebornHeal is used in the
		// display pass below.
		if (bigHealEnemyTeam && IsPVP) {
			healOnEnemyTeam ( Mathf.Floor ((Mode.GetEnemyHPMax (true) * healEnemyHPPercent)),null);
		}

		if (bigHealPlayerTeam || bigHealEnemyTeam) {
			yield return delayBigJesus;
			#region Display | HP
			if (bigHealPlayerTeam) {
				foreach (Pet p in _playerPets) {
					if (p != null && !p.IsHidden) {
						p.ImJesus (healPlayerHPPercent);
					}
				}
			}
			if (bigHealEnemyTeam) {
				foreach (Pet p in _enemyPets) {
					if ( p != null  && !p.IsHidden && p.IsDead ()) {
						// In PvE each dead enemy shows its own rebornHeal instead of the shared
						// percentage.
						p.ImJesus (IsPVP ? healEnemyHPPercent : p.rebornHeal);
					}
				}
			}
			#endregion
			yield return IsPVP ? wait3 : delayBigJesus;

		} 

		#endregion 

	}
	/// <summary>
	/// 显示效果 及 附带显示出回血数字
	/// </summary>
	/// <param name="pet">Pet.</param>
	/// <param name="prefab">Prefab.</param>
	/// <param name="heal">Heal.</param>
	IEnumerator ShowEffectAndStmaina(Pet pet,GameObject prefab,float heal)
	{ 
		// Quick PvP skips both the effect and the heal number.
		if (m_IsQuickPVPMode) {
			yield break;
		}
		WaitForSeconds wait3 = new WaitForSeconds (.1f);

		// The coroutine waits until the pet stops moving or tackling, so the effect attaches at
		// its resting position.
		while (pet._didMoved || pet._isTackling) {
			yield return wait3;
		}
		yield return wait3;

		// 先显示回血
		if (prefab != null) {
			GameObject effect = Instantiate (prefab);
			if (effect != null) {
				effect.transform.parent = pet.gameObject.transform;
				effect.transform.localPosition = new Vector3(0 , 0 , -10 );
				effect.transform.localScale = Vector3.one;

				Utility.ResetSpineShader (effect ,"Spine/Skeleton");
				Utility.ResetPariticlesShader(effect);

				SkeletonAnimation sa = effect.GetComponentInChildren<SkeletonAnimation> ();
				if (sa) {
					sa.state.SetAnimation (2, "Play", false);
				}
				Utility.ResetRenderOrder (effect, 10, true);
				var sounds = effect.GetComponentInChildren<AudioSource>();
				if(sounds!=null)
				{
					sounds.volume = Config.CurrentSetting[ConfigKey.kLocalSettingSFX].AsFloat;
				}
				// The effect is removed after 3 seconds, whatever its animation length.
				GameObject.Destroy (effect, 3f);
			}
		}

		// The number starts a quarter of the scaled sprite height up. For example, a height of 200
		// at scale 1.5 gives 75.
		var startPos = new Vector3 (0, pet.GetComponent<UISprite> ().localSize.y * pet.transform.localScale.y * 0.25f, -1);
		displayHealingPoints (Mathf.FloorToInt (heal), pet.transform.position , startPos, Vector3.one, null);
	}

	// Runs after a skill cast ends (its callers name it AfterSkillCast).
	IEnumerator AfterSkillCast(Pet pet)
	{
		pet.AttackOnTarget.Clear ();
		pet.GetAllBuffs<Status_Buff> (true, true, true).ForEach (buff => buff.AfterSkill ());

		newBuffStatusFromPet (pet);

		//if it's a dark's field.
		if(_top_field != null)
			_top_field.GetComponent<Field>().resumeDarkPlay();

		displayAvailableBlocks();
		// In swap mode this waits until other code clears isSwapBlock, then ends the swap.
		isSwapBlock = _gameState == GameState.GAME_SWAP_BLOCK;
		if (isSwapBlock) {
			WaitForSeconds wait = new WaitForSeconds (.1f);
			while (isSwapBlock) yield return wait;
			yield return wait;
			EndSwapBlock();
		}

		// The result is taken once here and reused by both the PvE and player branches below.
		bool isAllDead = isAllEnemyDead(true);

		if (!IsPVP) {
			_lastAnimationName = "SkillCastEnd";
			this.Mode.SkillCastEnd (pet);

			if (pet.IsPlayer) {
				if (IsCoopBattle && !switchToSingle) {
					Coop_SkillFinish ();
				} else if (isAllDead) {//沒人了可以進入工作!
					changeGameState (GameState.GAME_WORK);
				}
			} else {
				if (!_gameEnd && !CheckLose ()) {
					changeGameState (GameState.GAME_PLAYING);
				}
			}
		}

		if(!pet.IsEnemy)
		{
			if (IsCoopBattle && !switchToSingle) {
				if (isAllDead) {
					sendRoundEndLogData ();
				}
			} else if (_gameState != GameState.GAME_WORK) {
				if (!_skillOnBoard) {
					if (_gameState == GameState.GAME_ATTACKING && !isAllDead) {
						changeGameState (GameState.GAME_PLAYING);
						displayAvailableBlocks ();
					}
				} else {
					changeGameState (GameState.GAME_PLAYING);
				}
			}

			_skillOnBoard = false;
			AttackEndUI ();
		}
		bool doNormalAttack = false;
		// If any chase buff sets hitAgain, one extra normal attack runs after the damage container
		// is reset.
		foreach (BuffChaseAttack buff in pet.GetAllBuffs<BuffChaseAttack>(true, true, true)) {
			doNormalAttack |= buff.hitAgain;
		}

		if (doNormalAttack) {
			resetPetDmgContainer (pet, true);
			yield return StartCoroutine (AttackTurnNormal (pet));
		}

		pet.skillUsing = null;
		waitAttackSkill = false;
		playingSkill = false;
		// Auto-casting becomes possible again only after a 1.2 second delay.
		autoSkillCastWaitCorountine = StartCoroutine (CanCastSkillWithDelay (1.2f));
		coopWaitSkill = false;
		isAutoCalculating = false;
		if(!IsPVP)	Mode.actionTotal += 1;
	}

	/// <summary>
	/// The skull grows threefold over 0.5 seconds while the block is destroyed, then flies up and
	/// shrinks. Enemy HP bars are hidden while the grim reaper animation plays.
	/// </summary>
	IEnumerator EnemyBlockDeath(EnemyBlock b)
	{
		GameObject skull = new GameObject ();
		UISprite skullSprite = skull.AddComponent<UISprite> ();
		skullSprite.atlas = b._sprite.atlas;
		skullSprite.spriteName = b.spriteName;
		skullSprite.width = 100;
		skullSprite.height = 100;
		skull.transform.parent = _drawAfter.transform;
		skull.transform.localScale = Vector3.one;
		skull.transform.localPosition = b.gameObject.transform.localPosition;
		TweenScale.Begin (skull, 0.5f, new Vector3 (3f, 3f, 3f));
		SoundManger.PlaySound ("skull.mp3");
		destroyBlock (b);
		yield return new WaitForSeconds (0.75f);

		TweenPosition.Begin (skull, 0.25f, new Vector3 (0f, 260f, 0f));
		TweenScale.Begin (skull, 0.25f, new Vector3 (0.1f, 0.1f, 0.1f));
		yield return new WaitForSeconds (0.25f);

		Destroy (skull);
		foreach (Pet p in _enemyPets) {
			if (p != null) {
				p._hpBarGuage.gameObject.transform.parent.gameObject.SetActive (false);
			}
		}

		GameObject effectObject = Instantiate (prefabGrimReaper);
		effectObject.transform.parent = _drawAfter.transform;
		effectObject.transform.localPosition = new Vector3 (0, 0, -1000);
		effectObject.transform.localScale = Vector3.one;
		SkeletonAnimation sa = effectObject.GetComponentInChildren<SkeletonAnimation> ();
		if (sa) {
			sa.state.SetAnimation (EnemyBlock_Death_PlayAnimationTrackIndex, "SkillCast", false);
			sa.state.Event += this.Event;
			// Cleanup runs only in this End handler, so without a SkeletonAnimation the bars stay
			// hidden and the blocks are not refilled.
			sa.state.End += (state, trackIndex) => {
				Destroy (effectObject);
				_top_field.GetComponent<Field> ().resumeDarkPlay ();
				FillBlocks (true);
				foreach (Pet p in _enemyPets) {
					if (p != null) {
						p._hpBarGuage.gameObject.transform.parent.gameObject.SetActive (true);
					}
				}
				if (currentMode.IsPlayerDead) {
					StartCoroutine (GameOver (SocketReason.LoseDeath, currentMode.HasEaster, false));
				}
			};
		}
		// This starts at once and is paired with resumeDarkPlay in the End handler.
		_top_field.GetComponent<Field> ().darkPlay ();
	}

	IEnumerator BattleTimeOut()
	{
		showMsgBox = Utility.ShowAlertMessageBox (Localization.Get ("notice"), Localization.Get ("battle_timeout"), string.Empty, null, NGUIText.Alignment.Center, 0);
		showMsgBox.TouchBlocker (true);
		changeGameState (GameState.GAME_WORKING);
		// The loop waits frame by frame until this alert is closed or another alert replaces it.
		while (showMsgBox != null && Utility.lastAlert == showMsgBox) {
			yield return Utility.eof;
		}
		StartCoroutine (GameOver (SocketReason.TimeOver, false, false));
	}
}
