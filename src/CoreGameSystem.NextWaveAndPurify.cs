using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using Spine.Unity;
using UniRx;
using GameEngine_Pet.Skill;

public partial class CoreGameSystem : MonoBehaviour
{
	/// <summary>
	/// Advances to the next wave: clears leftover enemies, waits out a lose/continue cycle, unloads
	/// unused enemy assets, spawns the new wave and plays entry banners. Clears coNextWave when it
	/// finishes.
	/// </summary>
	protected virtual IEnumerator NextWave()
	{
		if (autoSkillCastWaitCorountine != null)
		{
			StopCoroutine(autoSkillCastWaitCorountine);
			autoSkillCastWaitCorountine = null;
		}
		_petCanCastSkill = false;

		if (nextWaveBlock == null && Mode.wave < Mode.waveTotal && IsGenPVPResult == false)
		{
			nextWaveBlock = (GameObject)Instantiate(Resources.Load("Prefabs/Other/NextWaveBlock"), _top_UI.gameObject.transform);
		}
		int mode_wave = Mode.wave;
		GenItemByCombo();
		Mode.NextWave();
		// Re-read after Mode.NextWave so the checks below use the new wave number.
		mode_wave = Mode.wave;
		MoveReset(false);
		Mode.ComboReset(true);
		targetedPets.Clear();
		// Cleanup only runs from wave 2 onward; the first call has no previous wave to clear.
		if (1 < mode_wave)
		{
			List<string> playerPetIds = new List<string>();
			List<string> enemyPetIds = new List<string>();
			foreach (Pet pet in _playerPets)
			{
				if ((UnityEngine.Object)pet != null && pet.PetData != null)
				{
					playerPetIds.Add(pet.PetData.pet_id);
				}
			}
			foreach (Pet pet2 in _enemyPets)
			{
				if ((UnityEngine.Object)pet2 != null && pet2.PetData != null)
				{
					enemyPetIds.Add(pet2.PetData.pet_id);
				}
			}
			if (IsPVP == false)
			{
				foreach (Pet pet3 in GetEnemyTeam(false))
				{
					bool isAlive = (UnityEngine.Object)pet3 != null && pet3.IsAlive();
					if (isAlive)
					{
						bool isHidden = pet3.IsHidden;
						if (isHidden)
						{
							// Hidden enemies are removed outright with their parent, since they
							// have no visible death to play.
							Destroy(pet3.transform.parent.gameObject);
						}
						else
						{
							pet3.ImDead();
						}
					}
				}
			}
			if (CheckLose())
			{
				// A loss is resolved in two phases: first wait for _gameEnd to be raised, then for
				// it to drop again (continue accepted), then a short pause before the wave
				// proceeds.
				while (!_gameEnd)
				{
					yield return null;
				}
				while (_gameEnd)
				{
					yield return null;
				}
				yield return new WaitForSeconds(1.5f);
			}
			bool allWavesClear = Mode.IsAllWaveClear();
			if (allWavesClear)
			{
				yield return StartCoroutine(GameClear(false));
				yield break;
			}
			YieldInstruction seconds = new WaitForSeconds(0.1f);
			// Polls every 0.1s until every enemy object is destroyed, so asset unloading below
			// never touches a pet still on screen.
			for (bool waitEnemyDeath = true; waitEnemyDeath; )
			{
				yield return seconds;
				waitEnemyDeath = false;
				for (int i = 0; i < _enemyPets.Count; i++)
				{
					waitEnemyDeath |= ((UnityEngine.Object)_enemyPets[i] != null);
				}
			}
			// Only enemy pet ids not also used by a player pet are unloaded; shared ids keep their
			// assets.
			foreach (string item in enemyPetIds)
			{
				bool shouldUnload = !playerPetIds.Contains(item) && IsGenPVPResult == false;
				if (shouldUnload)
				{
					AssetsManager.UnloadPet(item);
				}
			}
			yield return StartCoroutine(WaitNormalFPS());
			if (IsCoopBattle && !switchToSingle && Mode.wave > 1)
			{
				while (_gameState != GameState.GAME_WORK)
				{
					yield return null;
				}
			}
		}
		foreach (var buff in Extensions.Where(GetAllBuffs<StatusLimit>(true, true, true, true, true, false), x => !x.isGlyphEffect))
		{
			buff.FirstMove = false;
			buff.FirstRound = false;
		}
		changeGameState(GameState.GAME_WORKING);
		displayAvailableBlocks();
		checkAllEnemyDead = false;
		if (m_IsQuickPVPMode)
		{
			OnFinishedWorking();
		}
		else if (_top_field.transform.Find("BattleBackground") != null)
		{
			// No waves left to spawn ends the stage as cleared.
			if (_waves.Count <= 0)
			{
				StartCoroutine(GameClear(false));
				yield break;
			}
			if (!IsPVPBattle)
			{
				yield return StartCoroutine(createEnemyPets());
			}
			// A freshly spawned wave that is already all dead recurses straight into the following
			// wave.
			if (isAllEnemyDead(true))
			{
				yield return StartCoroutine(NextWave());
				yield break;
			}
			if (Config.battlePetMoveIn && alreadyEntry)
			{
				foreach (Pet pet5 in _playerPets)
				{
					bool hasSkeleton = pet5.SkeletonAnim != null;
					if (hasSkeleton)
					{
						pet5.WalkingPlay(false);
					}
				}
			}
			StartCoroutine(onBackgroundTransitionFinished());
			StartCoroutine(WaitForNextWave(Mode.wave));
		}
		if (!m_IsQuickPVPMode)
		{
			if (_isBossWave)
			{
				_stageLabel.text = "BOSS WAVE!!!";
				SoundManger.StopBackgroundMusic();
				StartCoroutine(Mode.BossBGM());
				_stageLabel.color = Color.red;
			}
			else
			{
				_stageLabel.text = "WAVE " + Mode.WaveString;
				_stageLabel.color = Color.yellow;
			}
			_stageLabel.gameObject.GetComponent<Animator>().Play("StageLabel");
		}
		if (_isBossWave == false && Mode.wave == 1)
		{
			Mode.PlayBGM();
		}
		if (IsGenPVPResult == false)
		{
			foreach (Pet pet6 in GetEnemyTeam(true))
			{
				pet6._skillTurnLabel.transform.parent.gameObject.SetActive(pet6.runtimeSkill.HasSkill);
			}
		}
		using (IEnumerator<Pet> enumerator6 = GetPlayerTeam(true).GetEnumerator())
		{
			while (enumerator6.MoveNext())
			{
				Pet obj = enumerator6.Current;
				resetPetDmgContainer(obj, false);
				SetPlayerAttackCharge(obj.PetData.SerialId, 0, true);
			}
		}
		if (Config.battlePetMoveIn && !IsPVPBattle)
		{
			foreach (Pet pet7 in _enemyPets)
			{
				bool isVisible = pet7 != null && !pet7.IsHidden;
				if (isVisible)
				{
					bool isBoss = pet7.PetData.IsBoss;
					if (isBoss)
					{
						// Bosses are parked off screen and only placed and animated once the
						// slide-in tween ends.
						pet7.transform.parent.localPosition = new Vector3(1000f, 0f, 0f);
					}
					else
					{
						pet7.EntryPlay();
					}
				}
			}
			// Enemy holder starts 400 units right and slides to zero over 0.85s after a 2s delay.
			_PetHoldEnemys.transform.localPosition = new Vector3(400f, 0f, 0f);
			TweenPosition tweenEny = TweenPosition.Begin(_PetHoldEnemys, 0.85f, Vector3.zero);
			tweenEny.delay = 2f;
			tweenEny.SetOnFinished(delegate()
			{
				// Callback runs when the slide-in ends; it marks drop-down finished and lets
				// bosses enter.
				_onFinishedBlocksDropDown = true;
				if (IsCoopBattle)
				{
					bool notifyWaveFinish = !_isBossWave && Mode.wave > 1;
					if (notifyWaveFinish)
					{
						Coop_ChangeWaveFinish();
					}
				}
				isBossEntry = false;
				foreach (Pet pet8 in _enemyPets)
				{
					bool isVisibleBoss = pet8 != null && !pet8.IsHidden && pet8.PetData.IsBoss;
					if (isVisibleBoss)
					{
						pet8.transform.parent.localPosition = Vector3.zero;
						pet8.EntryPlay();
						isBossEntry = true;
					}
				}
				// The tween component is removed so it cannot replay on a later wave.
				Destroy(tweenEny);
			});
		}
		// Pre-boss story shows only on the last wave and only when no boss entry was flagged; open
		// popups are closed first so they do not overlap it.
		if (isBossEntry == false && Mode.wave >= _waves.Count && preBossStory != null)
		{
			if (_petBattleDetailPopup != null)
			{
				Destroy(_petBattleDetailPopup.gameObject);
			}
			if (_skillAlert != null)
			{
				_skillAlert.OnClick_Cancel();
			}
			ui.Story.Show(preBossStory, true, null);
		}
		coNextWave = null;
	}

	/// <summary>
	/// Hides enemies while the wave banner plays, then shows them and finishes working after 0.6s.
	/// </summary>
	private IEnumerator WaitForNextWave(int wavenum)
	{
		if (_enemyPets != null)
		{
			foreach (Pet pet in _enemyPets)
			{
				pet.gameObject.SetActive(false);
			}
		}

		if (nextWaveBlock != null)
		{
			SkeletonAnimation spine = nextWaveBlock.GetComponentInChildren<SkeletonAnimation>();
			// Wave 1 plays the intro animation; later waves play the wave animation.
			if(Mode.wave == 1)
            {
				spine.AnimationName = "Intro";
            }
			else
            {
				spine.AnimationName = "Wave";
			}

			yield return UniRx.Observable.Timer(System.TimeSpan.FromSeconds(0.6))
				.Do(x =>
				{
					if (_enemyPets != null)
					{
						foreach (Pet pet in _enemyPets)
						{
							pet.gameObject.SetActive(true);
						}
					}
					OnFinishedWorking();
				}).StartAsCoroutine();
		}

		if (_gameState == GameState.GAME_PAUSED)
		{
			yield return new WaitForSeconds(0.2f);
		}
	}

	// Repeat kept out of the build: the kept copy of WaitNormalFPS is in CoreGameSystem.StartBattle.cs.
#if REPEAT_KEPT_OUT
	private IEnumerator WaitNormalFPS()
	{
		yield return null;
	}
#endif

	/// <summary>
	/// Purifies each non-null block in the list, optionally framed by 0.5s pauses, then hands
	/// control back to the player unless the game ended or another working phase began.
	/// </summary>
	private IEnumerator PurifyBlocks(List<Block> list, int r1, int r2, bool shouldWait)
	{
		WaitForSeconds wait = new WaitForSeconds(0.5f);
		if (shouldWait)
		{
			yield return wait;
		}
		for (int i = 0; i < list.Count; i++)
		{
			Block block = list[i];
			if (block != null)
			{
				purifyBlock(block, true, r1, r2);
			}
		}
		if (shouldWait)
		{
			yield return wait;
		}
		if (!_gameEnd && _gameState != GameState.GAME_WORKING)
		{
			isSwapBlock = false;
			// In coop, only single-play fallback returns to playing here.
			if (!IsCoopBattle || switchToSingle)
			{
				changeGameState(GameState.GAME_PLAYING);
				CheckNoMoreMove(false);
				displayAvailableBlocks();
			}
		}
	}

	/// <summary>
	/// Picks up to count blocks from able, removing them from it, then purifies one per second
	/// while decrementing swapCount.
	/// </summary>
	private IEnumerator SwapSimPurify(List<Block> able, int count, int blockType1, int blockType2)
	{
		List<Block> selected = new List<Block>();
		for (int i = 0; i < count && able.Count > 0; i++)
		{
			// Index depends only on moveTotal and count, so picks are repeatable. Example:
			// moveTotal 10, count 2, 5 blocks left gives (10+14)%5 = 4.
			int index = ((int)Mode.moveTotal + count * 7) % able.Count;
			selected.Add(able[index]);
			able.RemoveAt(index);
		}
		WaitForSeconds wait = new WaitForSeconds(1f);
		for (int i = 0; i < count && selected.Count > 0; i++)
		{
			yield return wait;
			purifyBlock(selected[0], true, blockType1, blockType2);
			swapCount--;
			swapTips.GetComponent<SwapTip>().LimitCount = swapCount;
			Coop_SkillSwap(swapCount);
			selected.RemoveAt(0);
		}
		yield return wait;
		isSwapBlock = false;
		coSwapSim = null;
	}

	/// <summary>
	/// Replaces listed blocks with the given type, skipping any type a BuffBlockReject buff refuses
	/// to exchange.
	/// </summary>
	private IEnumerator ReplaceBlocksWithType(List<Block> list, BlockType type, bool shouldWait)
	{
		WaitForSeconds wait = new WaitForSeconds(0.5f);
		if (shouldWait)
		{
			yield return wait;
		}
		List<int> rejectTypes = new List<int>();
		foreach (BuffBlockReject buff in GetAllBuffs<BuffBlockReject>(true, true, true, true, true, true))
		{
			foreach (BlockType rejectType in buff.RejectsExchange(true))
			{
				Extensions.AddUnqiue(rejectTypes, (int)rejectType);
			}
		}
		for (int i = 0; i < list.Count; i++)
		{
			Block block = list[i];
			// A block that left its cell during the wait (replaced by a round's combo item, or
			// taken by a link) is skipped: replacing it would empty the cell of the block now in it.
			if (block != null && _tiles[block.x, block.y] == block && !rejectTypes.Contains(block._type))
			{
				// Values above 200 are treated as special blocks; lower values are color blocks.
				if ((int)type > 200)
				{
					replaceWithBlock(pushNewSpecialBlockObjectForType(type, BlockItemGroup.SBG_UNKNOWN, false), block, true, 0f, false);
				}
				else
				{
					replaceWithBlock(pushNewColorBlock((int)type, false), block, true, 0f, false);
				}
			}
		}
		if (shouldWait)
		{
			yield return wait;
		}
		if (!_gameEnd && _gameState != GameState.GAME_WORKING)
		{
			isSwapBlock = false;
			if (!IsCoopBattle || switchToSingle)
			{
				changeGameState(GameState.GAME_PLAYING);
				CheckNoMoreMove(false);
				displayAvailableBlocks();
			}
		}
	}

	/// <summary>
	/// Same pick rule as SwapSimPurify, but converts each chosen block to swapToBlockType.
	/// </summary>
	private IEnumerator SwapSimReplace(List<Block> able, int count)
	{
		List<Block> selected = new List<Block>();
		for (int i = 0; i < count && able.Count > 0; i++)
		{
			int index = ((int)Mode.moveTotal + count * 7) % able.Count;
			selected.Add(able[index]);
			able.RemoveAt(index);
		}
		WaitForSeconds wait = new WaitForSeconds(1f);
		for (int i = 0; i < count && selected.Count > 0; i++)
		{
			yield return wait;
			replaceWithNewBlockType(swapToBlockType, selected[0], true, 0f, true);
			swapCount--;
			swapTips.GetComponent<SwapTip>().LimitCount = swapCount;
			Coop_SkillSwap(swapCount);
			selected.RemoveAt(0);
		}
		yield return wait;
		isSwapBlock = false;
		coSwapSim = null;
	}
}
