using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using GameEngine_Pet;
using GameEngine_Pet.Skill;

using LitJson;

using SimpleJSON;

using Ex = System.Linq.Enumerable;
using UnityEngine;
using System.Xml.Linq;

public partial class CoreGameSystem : MonoBehaviour {
    #region BattleLog

	JSONNode AttackTurnLogStart(Pet pet) {
		JSONNode turn = JSONNode.Parse("{}");

		if(!IsPVP) {
			turn["wave"] = new JSONData((int)Mode.wave);
			turn["round"] = new JSONData((int)Mode.round);
			turn["move"] = new JSONData((int)Mode.round);
		}
		turn["turn"] = new JSONData(pet.IsPlayer ? "player" : "enemy");
		if(pet.IsGod) {
			turn["is_god"] = new JSONData(true);
			turn["who"] = new JSONData(pet.GodData.pet_id);
		} else {
			turn["is_god"] = new JSONData(false);
			turn["who"] = new JSONData(pet.PetData.SerialId);
		}
		turn["player_undead"] = new JSONData(AttackTurnIsUndead(true));
		turn["enemy_undead"] = new JSONData(AttackTurnIsUndead(false));

		// The logs are rebuilt for each turn. The damage and heal methods write into whatever
		// arrays the latest turn start created.
		targetLog = new JSONArray();
		damageLog = new JSONArray();
		reflexLog = new JSONArray();
		absorbLogP = new JSONArray();
		absorbLogE = new JSONArray();
		healsPLog = new JSONArray();
		healsELog = new JSONArray();

		return turn;
	}

	void AttackTurnLogEnd(JSONNode turn) {
		turn["target"] = targetLog;
		turn["damage"] = damageLog;
		turn["reflex"] = reflexLog;
		turn["player_absorb"] = absorbLogP;
		turn["enemy_absorb"] = absorbLogE;
		turn["player_heal"] = healsPLog;
		turn["enemy_heal"] = healsELog;

		turn["player_hp"] = new JSONData(Mode.GetPlayerHP());
		if(IsPVP) {
			// enemy_hp case=>int
			turn["enemy_hp"] = new JSONData(Mode.GetEnemyHP());
		} else {
			// enemy_hp case=>object
			JSONArray array = new JSONArray();
			foreach(Pet pet in _enemyPets) {
				if(pet != null) {
					array.Add(new JSONData(pet.GetHP()));
				}
			}
			turn["enemy_hp"] = array;
		}
	}

	bool AttackTurnIsUndead(bool isPlayer) {
		bool result = false;
		List<Pet> team = GetTeam(isPlayer, !isPlayer).ToList();
		foreach(Pet pet in team) {
			List<BuffPositive.Death> deaths = pet.GetAllBuffs<BuffPositive.Death>();
			foreach(BuffPositive.Death d in deaths) {
				// The flag is true if any single pet in the team has a Death buff that is undead.
				result |= d.IsUndead();
			}
		}
		return result;
	}

    #endregion BattleLog

    #region PK

	void PvpPlayerTurnEnd() {
		currentMode.PlayerEndTurn();
		_isSwitchingFromPlayerToEnemyAttack = true;
	}

	void PvpEnemyTurnEnd() {
		currentMode.EnemyEndTurn();
	}
	// use for pk mode
    void AttackSwitchTurnNoWait() {
		// This checks once, in the same frame, whether no enemy in battle is still animating a
		// hit or tackling. It cannot wait, so the flag stays set until a later check clears it.
		if(_isSwitchingFromPlayerToEnemyAttack) {
			bool b = true;
			foreach(Pet pet in _enemyPets) {
				if(pet != null && pet.InBattle()) {
					if(pet.IsHitAnimating || pet._isTackling) {
						b = false;
						break;
					}
				}
			}
			if(b) {
				_isSwitchingFromPlayerToEnemyAttack = false;
			}
		}
	}
	// use for pk mode
	IEnumerator AttackSwitchTurn() {
        while (_isSwitchingFromPlayerToEnemyAttack) {
            bool b = true;
            foreach (Pet pet in _enemyPets) {
                if (pet != null && pet.InBattle()) {
                    if (pet.IsHitAnimating || pet._isTackling) {
                        b = false;
                        break;
                    }
                }
            }
            if (b) {
                _isSwitchingFromPlayerToEnemyAttack = false;
            }
            // Waits one frame per check so the animations can finish.
            yield return null;
        }
    }

    // The enemy's normal attacks, followed by its ready skills when withSkill is set.
    void AttackTurnEnemyNoWait(bool withSkill) {
		AttackTurnEnemyNoWait();
		if(withSkill && !_gameEnd && !currentMode.IsPlayerDead) {
			AttackTurnEnemySkillNoWait();
		}
	}

    void AttackTurnEnemyNoWait() {
		Pet pet = null;
		bool hasSkill = false;
		bool petAttackReady = false;
        int i = 0;
		while(i >= 0 && i < _enemyPets.Count) {
			hasSkill = false;
			petAttackReady = false;
			if(_gameEnd || currentMode.IsPlayerDead) {
			} else {
				pet = _enemyPets[i];
				if(pet != null && pet.InBattle()) {
					// check skill
					hasSkill = pet.runtimeSkill.HasSkill && !(pet.GetSkillCD() > 0);
					petAttackReady = pet.AttackCD <= 0;

					if(petAttackReady) {
						// The cooldown is refilled as soon as the pet is ready, even when it then
						// uses a skill instead of a normal attack.
						pet.AttackCD.Value = (int)pet.PetData.AttackMaxCd;
					}

					if(hasSkill) { // has skill
                        // Pets with a ready skill are skipped here. Their action is taken by the
                        // separate enemy skill pass. Their attack cooldown has already been
                        // refilled above.
                        ++i;
                        continue;
					} else if(petAttackReady) { // normal attack
                        JSONNode battleTurn = AttackTurnLogStart(pet);
                        battleLog.Add(battleTurn);

                        // DestroyedRune is set to 3 before the damage is calculated. The attack
                        // then sets it back to 0 once targets are found.
                        pet.DestroyedRune = (SecretFloat)3f;
						pet.CurrentNormalAttack = calculateCurrentTurnNormalDamage(pet);
						pet.charger = pet.CurrentNormalAttack.x.Value;

                        battleTurn["action"] = new JSONData("normal");
                        AttackTurnNormalNoWait(pet);
                        AttackTurnLogEnd(battleTurn);
					}

					Mode.actionTotal++;
				}
			}
			++i;
		}
	}
	// only enemy
	IEnumerator AttackTurnEnemy() {
		Pet pet = null;
		bool hasSkill = false;
		bool petAttackReady = false;
		int i = 0;
		while(i >= 0 && i < _enemyPets.Count) {
			hasSkill = false;
			petAttackReady = false;
			if(_gameEnd || currentMode.IsPlayerDead) {
			} else {
				pet = _enemyPets[i];
				if(pet != null && pet.InBattle()) {
					// check skill
					hasSkill = pet.runtimeSkill.HasSkill && !(pet.GetSkillCD() > 0);
					petAttackReady = pet.AttackCD <= 0;

					if(petAttackReady) {
						pet.AttackCD.Value = (int)pet.PetData.AttackMaxCd;
					}

					if(hasSkill) { // has skill
						++i;
						continue;
					} else if(petAttackReady) { // normal attack
                        JSONNode battleTurn = AttackTurnLogStart(pet);
                        battleLog.Add(battleTurn);

						pet.DestroyedRune = (SecretFloat)3f;
						pet.CurrentNormalAttack = calculateCurrentTurnNormalDamage(pet);
						pet.charger = pet.CurrentNormalAttack.x.Value;

                        battleTurn["action"] = new JSONData("normal");
						yield return StartCoroutine(AttackTurnNormal(pet));
                        AttackTurnLogEnd(battleTurn);
					}

					Mode.actionTotal++;
				}
			}
			++i;
			// The enemy loop stops early once every enemy is dead, so no further pets act.
			if(Mode.IsEnemyDead) break;
			yield return null;
		}
	}

	// pvp both player & enemy
	void AttackTurnPvpNoWait(Pet pet) {
		// log
		JSONNode battleTurn = AttackTurnLogStart(pet);
		battleLog.Add(battleTurn);

		// The status hooks before and after the action wrap the whole action, including the revive
		// check run by a skill.
		pet.GetAllBuffs<Status_Buff>().ForEach(buff => buff.BeforePetAction(pet));

		if(pet.runtimeSkill.HasSkill && pet.GetSkillCD() <= 0) {
			battleTurn["action"] = new JSONData("skill");
			// log
			affectLog = new JSONArray();

			AttackTurnSkillNoWait(pet);

			battleTurn["affect"] = affectLog;
		} else {
			battleTurn["action"] = new JSONData("normal");

			pet.DestroyedRune = (SecretFloat)3f;
			pet.CurrentNormalAttack = calculateCurrentTurnNormalDamage(pet);

			AttackTurnNormalNoWait(pet);
		}

		pet.GetAllBuffs<Status_Buff>().ForEach(buff => buff.AfterPetAction(pet));

		AttackTurnLogEnd(battleTurn);
	}

	// pvp both player & enemy
	// Repeat kept out of the build: the kept copy of AttackTurnPvp is in CoreGameSystem_BattleFlow.cs.
#if REPEAT_KEPT_OUT
	IEnumerator AttackTurnPvp(Pet pet) {
		// log
		JSONNode battleTurn = AttackTurnLogStart(pet);
        battleLog.Add(battleTurn);
		pet.GetAllBuffs<Status_Buff>().ForEach(buff => buff.BeforePetAction(pet));

		if(pet.runtimeSkill.HasSkill && pet.GetSkillCD() <= 0) {
			battleTurn["action"] = new JSONData("skill");
			// log
			affectLog = new JSONArray();
			yield return StartCoroutine(AttackTurnSkill(pet));
			battleTurn["affect"] = affectLog;
		} else {
			battleTurn["action"] = new JSONData("normal");

			pet.DestroyedRune = (SecretFloat)3f;
			pet.CurrentNormalAttack = calculateCurrentTurnNormalDamage(pet);

			yield return StartCoroutine(AttackTurnNormal(pet));
		}

		pet.GetAllBuffs<Status_Buff>().ForEach(buff => buff.AfterPetAction(pet));

		AttackTurnLogEnd(battleTurn);
		yield return null;
	}
#endif

	void AttackTurnEnemySkillNoWait() {
		Pet pet = null;

		int i = 0;
		while(i >= 0 && i < _enemyPets.Count) {
			if(_gameEnd || currentMode.IsPlayerDead) {
			} else {
				pet = _enemyPets[i];
				if(pet != null && pet.InBattle() && pet.runtimeSkill.HasSkill && !(pet.GetSkillCD() > 0)) {
					// check skill

					JSONNode battleTurn = AttackTurnLogStart(pet);
                    battleLog.Add(battleTurn);

                    battleTurn["action"] = new JSONData("skill");
					affectLog = new JSONArray();

					AttackTurnSkillNoWait(pet);

					battleTurn["affect"] = affectLog;
					AttackTurnLogEnd(battleTurn);
				}
			}
			++i;
		}
	}

	// only enemy team
	// Repeat kept out of the build: the kept copy of AttackTurnEnemySkill is in CoreGameSystem_BattleFlow.cs.
#if REPEAT_KEPT_OUT
	IEnumerator AttackTurnEnemySkill() {
		Pet pet = null;

		int i = 0;
		while(i >= 0 && i < _enemyPets.Count) {
			if(_gameEnd || currentMode.IsPlayerDead) {
			} else {
				pet = _enemyPets[i];
				if(pet != null && pet.InBattle() && pet.runtimeSkill.HasSkill && !(pet.GetSkillCD() > 0)) {
					// check skill

					JSONNode battleTurn = AttackTurnLogStart(pet);
                    battleLog.Add(battleTurn);

					battleTurn["action"] = new JSONData("skill");
					affectLog = new JSONArray();
					yield return StartCoroutine(AttackTurnSkill(pet));
					battleTurn["affect"] = affectLog;
					AttackTurnLogEnd(battleTurn);
				}
			}
			++i;
			if(Mode.IsEnemyDead) break;
			yield return null;
		}
	}
#endif

	void AttackTurnNormalNoWait(Pet pet) {
		waitAttackNormal = false;
		pet.PerpareAttack = true;
		pet.AOE = false;

		if(pet.CurrentNormalAttack != null) {
			// Paralysis, Restrict, Restrict2 and IceSeal each cancel the attack, and only the
			// first that matches is logged. Clearing CurrentNormalAttack also stops the
			// chase-attack repeat below.
			if(pet.negative.Paralysis) {
				damageLog.Add(new JSONData("Paralysis"));
				pet.CurrentNormalAttack = null;
				UpdateAttackCharger(pet);
			} else if(pet.negative.Restrict) {
                damageLog.Add(new JSONData("Restrict"));
                pet.CurrentNormalAttack = null;
                UpdateAttackCharger(pet);
            } else if(pet.negative.Restrict2) {
                damageLog.Add(new JSONData("Restrict2"));
                pet.CurrentNormalAttack = null;
                UpdateAttackCharger(pet);
            } else if(pet.negative.IceSeal) {
				damageLog.Add(new JSONData("IceSeal"));
				pet.CurrentNormalAttack = null;
				UpdateAttackCharger(pet);
			} else {
				List<Pet> targets = new List<Pet>();
				// attack all
				if(pet.IsEnemy && !IsPVP) {
					// is boss or target all
					if(pet.PetData.IsBoss) {
						targets.AddRange(new List<Pet>(GetPlayerTeam()));
					} else {
						targets.AddRange(SC_FindTargets(pet, 2, 0));
					}
				} else {
					targets.AddRange(SC_FindTargets(pet, 2, 1));
				}

				foreach(ChanceToAOEAttack ctaa in pet.GetAllBuffs<ChanceToAOEAttack>()) {
					if(ctaa.Active()) {
						// Only the first active AOE buff applies. It replaces the chosen targets
						// and rescales the attack value, so it must run after the normal target
						// choice and before damage is dealt.
						targets = ctaa.RetriveTarget();
						pet.CurrentNormalAttack.x = ctaa.CalcVU(ctaa.v, ctaa.u, pet.CurrentNormalAttack.x);
						break;
					}
				}

				if(targets.Count > 0) {
					pet.DestroyedRune = (SecretFloat)0f;
					foreach(Pet target in targets) {
						if(targetLog != null) {
							targetLog.Add(new JSONData(target.PetData.SerialId));
						}

                        pet.AttackOnTarget[target] = PetAttack(pet, target, pet.CurrentNormalAttack, false);
						target.whoAttackMe.AddUnqiue(pet);
					}
					chainAttackTargetIndex = 0;
					// AOE is derived from how many targets received an attack, not from the buff,
					// so a buff hitting one pet still counts as single-target.
					pet.AOE = pet.AttackOnTarget.Count > 1;

					pet.SkipAttackHit();

					// The marker is shown only when the player's locked target is the first pet
					// hit by this attack.
					if(targetedPets.Count > 0 && targetedPets[0].GetInstanceID() == targets[0].GetInstanceID()) {
						targets[0].targetMarker.On();
					}

					waitAttackNormal = false;
				} else {
					targetLog.Add(new JSONData("none"));
					resetPetRound(pet);
					resetPetDmgContainer(pet);
					pet.AttackFinished = true;
				}
			}
		}

		pet.PerpareAttack = false;

		{
			bool repeatAttack = false;
			foreach(BuffChaseAttack bca in pet.GetAllBuffs<BuffChaseAttack>()) {
				repeatAttack |= bca.hitAgain;
			}
			if(!repeatAttack) {
				resetPetRound(pet);
				resetPetDmgContainer(pet);
			}

			if(pet.CurrentNormalAttack != null) {
				resetPetDmgContainer(pet, true);
				// A chase-attack buff that sets hitAgain keeps CurrentNormalAttack alive, so the
				// pet attacks again through this recursive call. The damage container is reset
				// with the flag first so the next hit starts fresh.
				AttackTurnNormalNoWait(pet);
			}
		}
	}

	// Repeat kept out of the build: the kept copy of AttackTurnNormal is in CoreGameSystem_BattleFlow.cs.
#if REPEAT_KEPT_OUT
	IEnumerator AttackTurnNormal(Pet pet) {
		waitAttackNormal = false;
		pet.PerpareAttack = true;
		pet.AOE = false;

		if(pet.CurrentNormalAttack != null) {
			if(pet.negative.Paralysis) {
				damageLog.Add(new JSONData("Paralysis"));
				pet.CurrentNormalAttack = null;
				UpdateAttackCharger(pet);
			} else if(pet.negative.Restrict) {
				damageLog.Add(new JSONData("Restrict"));
				pet.CurrentNormalAttack = null;
				UpdateAttackCharger(pet);
			} else if(pet.negative.Restrict2) {
				damageLog.Add(new JSONData("Restrict2"));
				pet.CurrentNormalAttack = null;
				UpdateAttackCharger(pet);
			} else if(pet.negative.IceSeal) {
				damageLog.Add(new JSONData("IceSeal"));
				pet.CurrentNormalAttack = null;
				UpdateAttackCharger(pet);
			} else {
				List<Pet> targets = new List<Pet>();
				// attack all
				if(pet.IsEnemy && !IsPVP) {
					// is boss or target all
					if(pet.PetData.IsBoss) {
						targets.AddRange(new List<Pet>(GetPlayerTeam()));
					} else {
						targets.AddRange(SC_FindTargets(pet, 2, 0));
					}
				} else {
					targets.AddRange(SC_FindTargets(pet, 2, 1));
				}

				foreach(ChanceToAOEAttack ctaa in pet.GetAllBuffs<ChanceToAOEAttack>()) {
					if(ctaa.Active()) {
						targets = ctaa.RetriveTarget();
						pet.CurrentNormalAttack.x = ctaa.CalcVU(ctaa.v, ctaa.u, pet.CurrentNormalAttack.x);
						break;
					}
				}

				if(targets.Count > 0) {
					pet.DestroyedRune = (SecretFloat)0f;
					foreach(Pet target in targets) {
						if(targetLog != null) {
							targetLog.Add(new JSONData(target.PetData.SerialId));
						}

						pet.AttackOnTarget[target] = PetAttack(pet, target, pet.CurrentNormalAttack, false);
						target.whoAttackMe.AddUnqiue(pet);
					}
					chainAttackTargetIndex = 0;
					pet.AOE = pet.AttackOnTarget.Count > 1;

					if(targetedPets.Count > 0 && targetedPets[0].GetInstanceID() == targets[0].GetInstanceID()) {
						targets[0].targetMarker.On();
					}

					waitAttackNormal = false;
					while(waitAttackNormal) {
						yield return null;
					}
				} else {
					yield return null;
					targetLog.Add(new JSONData("none"));
					resetPetRound(pet);
					resetPetDmgContainer(pet);
					pet.AttackFinished = true;
				}
			}
		}

		pet.PerpareAttack = false;

		{
			bool repeatAttack = false;
			foreach(BuffChaseAttack bca in pet.GetAllBuffs<BuffChaseAttack>()) {
				repeatAttack |= bca.hitAgain;
			}
			if(!repeatAttack) {
				resetPetRound(pet);
				resetPetDmgContainer(pet);
			}

			if(pet.CurrentNormalAttack != null) {
				resetPetDmgContainer(pet, true);
				// The repeat hit always runs without waiting, even from the coroutine version, so
				// chase hits resolve in the same frame.
				AttackTurnNormalNoWait(pet);
			}

		}
	}
#endif

	void AttackTurnSkillNoWait(Pet pet) {
		AttackEndReviveNoWait();

		if(_gameEnd || CheckLose()) {
		} else {
			petSkipSkillPlay(pet);
		}
	}

	IEnumerator AttackTurnSkill(Pet pet) {

		yield return null;

		// Revival is settled before the skill, so a skill never plays while a side is dead but
		// about to be revived.
		AttackEndReviveNoWait();

		if(_gameEnd || CheckLose()) {
			yield break;
		} else {
			petSkipSkillPlay(pet);
			// A rune swap the skill started (the Grave curse's turns its runes half a second late)
			// holds the skill's end (AfterSkillCast waits for it, then clears skillUsing): the turn
			// waits for that end too, so that the next round does not start under the swap.
			if(isSwapBlock) {
				while(pet.skillUsing != null) {
					yield return null;
				}
			}
		}
	}

	public void AttackEndReviveNoWait() {
		// revive check
		float playerHeal = 0f;
		float enemyHeal = 0f;
		bool reborn = false;
		bool heal = false;

		if(Mode.IsPlayerDead) {
			// revive check
			foreach(BuffReborn br in GetAllBuffs<BuffReborn>(true, false, true, true, true, true)) {
				if(br.ShouldReborn()) {
					playerHeal = Mathf.Max(playerHeal, br.GetHeal());
				}
			}
		}

		// In this version a PvP enemy counts as dead when its HP is zero or less. The coroutine
		// version asks Mode.IsEnemyDead instead.
		if(IsPVP && Mode.GetEnemyHP() <= 0) {
			// revive check
			foreach(BuffReborn br in GetAllBuffs<BuffReborn>(false, true, true, true, true, true)) {
				if(br.ShouldReborn()) {
					enemyHeal = Mathf.Max(enemyHeal, br.GetHeal());
				}
			}
		} else {
			foreach(Pet pet in _enemyPets) {
				if(pet != null && !pet.IsHidden) {
					if(pet.IsDead()) {
						// Outside PvP, enemies revive pet by pet through their own flag, and each
						// uses its own rebornHeal ratio further down.
						heal |= pet.wtfJesus;
					}
				}
			}
		}

		// The player only revives when a reborn buff gives a positive heal ratio. The largest
		// ratio among all the buffs wins, not their sum.
		reborn |= playerHeal.CompareTo(0f) > 0;
		heal |= enemyHeal.CompareTo(0f) > 0;

		if(reborn) {
			// The heal is a ratio of max HP, rounded down. Example: 1000 max HP with a 0.3 ratio
			// heals 300.
			healOnPlayer(Mathf.Floor(Mode.GetPlayerHPMax() * playerHeal), null);
		}

		// The team heal for enemies applies only in PvP, where the enemy has a shared HP pool.
		// Outside PvP only the revive of each dead pet below applies.
		if(heal && IsPVP) {
			healOnEnemyTeam(Mathf.Floor(Mode.GetEnemyHPMax() * enemyHeal), null);
		}

		if(reborn) {
			foreach(Pet pet in _playerPets) {
				if(pet != null && !pet.IsHidden) {
					pet.ImJesus(playerHeal);
				}
			}
		}
		if(heal) {
			foreach(Pet pet in _enemyPets) {
				if(pet != null && !pet.IsHidden) {
					if(pet.IsDead()) {
						pet.ImJesus(IsPVP ? enemyHeal : pet.rebornHeal);
					}
				}
			}
		}
	}

	// Repeat kept out of the build: the kept copy of AttackEndRevive is in CoreGameSystem.ReviveAndSkillEnd.cs.
#if REPEAT_KEPT_OUT
	public IEnumerator AttackEndRevive() {
		// revive check
		float playerHeal = 0f;
		float enemyHeal = 0f;
		bool reborn = false;
		bool heal = false;

		if(Mode.IsPlayerDead) {
			// revive check
			foreach(BuffReborn br in GetAllBuffs<BuffReborn>(true, false, true, true, true, true)) {
				if(br.ShouldReborn()) {
					playerHeal = Mathf.Max(playerHeal, br.GetHeal());
				}
			}
		}

		if(IsPVP && Mode.IsEnemyDead) {
			// revive check
			foreach(BuffReborn br in GetAllBuffs<BuffReborn>(false, true, true, true, true, true)) {
				if(br.ShouldReborn()) {
					enemyHeal = Mathf.Max(enemyHeal, br.GetHeal());
				}
			}
		} else {
			foreach(Pet pet in _enemyPets) {
				if(pet != null && !pet.IsHidden) {
					if(pet.IsDead()) {
						heal |= pet.wtfJesus;
					}
				}
			}
		}

		reborn |= playerHeal.CompareTo(0f) > 0;
		heal |= enemyHeal.CompareTo(0f) > 0;

		if(reborn) {
			healOnPlayer(Mathf.Floor(Mode.GetPlayerHPMax() * playerHeal), null);
		}

		if(heal && IsPVP) {
			healOnEnemyTeam(Mathf.Floor(Mode.GetEnemyHPMax() * enemyHeal), null);
		}

		if(reborn) {
			foreach(Pet pet in _playerPets) {
				if(pet != null && !pet.IsHidden) {
					pet.ImJesus(playerHeal);
				}
			}
		}
		if(heal) {
			foreach(Pet pet in _enemyPets) {
				if(pet != null && !pet.IsHidden) {
					if(pet.IsDead()) {
						pet.ImJesus(IsPVP ? enemyHeal : pet.rebornHeal);
					}
				}
			}
		}

		yield return null;
	}
#endif

	#endregion

	#region GameSystem 系統

	#region move related methods

	void GenItemByCombo() {
		if(modeLinkGame != null) {
			// item gen
			int itemPer = modeLinkGame.SpecialPerCombo;
            if (itemPer > 0) {
                // One is taken off the chain count before dividing.
                int combo = modeLinkGame.combo - 1;
                int seed = (int)Mode.roundTotal;
                int remain = MoveGetRemain();
                int max = MoveGetLimit(true);
                // 丟道具的數量 = 連線數 / 每 X 條道具
                int item = Config.specialPerCombo <= 0 ? 0 : combo / Config.specialPerCombo;
                // gen Item
                var bs = blocks.GetBasic(35)
                               .Where(x => !blocks.appendage.HasBlockRock(x))
                               .ToList();
                var types = Block.Lv2SpecialBlocks;
                for (int i = 0; i < item; ++i) {
                    // Each item gets its own seed from the total round count, spaced 271 apart, so
                    // the same round always picks the same blocks and types. Abs keeps the value
                    // non-negative before the modulo, so it stays a valid index.
                    int seed2 = seed + i * 271;
                    seed2 ^= 30583;
                    seed2 = Mathf.Abs(seed2);
                    seed2 %= bs.Count;
                    var b = bs[seed2];
                    // An index drawn again picks a block already turned into an item this round: it
                    // is skipped, as replacing it would empty the cell of the item now in it.
                    if (_tiles[b.x, b.y] != b) continue;
                    // The block index is reused, scaled by 13, to pick the special type. The
                    // chosen block and its type are therefore tied together rather than drawn on
                    // their own.
                    seed2 *= 13;
                    seed2 %= types.Length;
                    BlockType type = types[seed2];
                    replaceWithSpecialBlockType(type, b);
                }
            }
		}
	}

	protected void moveEnd() {
		if(Mode is BattleMode_LinkGame) {
			GenItemByCombo();

			CheckKeepCombo();
			if(!Mode.keepCombo) {
				Mode.ComboReset();
				if(_combo.gameObject.activeInHierarchy) {
					_combo.Hide();
				}
			}

			if(_hitCombo_UI.gameObject.activeInHierarchy) {
				_hitCombo_UI.Hide();
			}

			selectedBlockMode = BlockAvailableMode.DisplayAll;
		}

		Mode.damageInMove.Value = 0;
		peopleInTurn = 0f;
		checkBuffCount = 0;

		BuffMoveEnd();

		BlockDestroyEndRemove();
		MoveBuffEndRemove();

		checkAllEnemyDead = false;

		// In a co-op battle not switched to single play, the state change and the move advance are
		// left to the co-op flow.
		if(IsCoopBattle && !switchToSingle) {
		} else {
			if(_gameState == GameState.GAME_SWAP_BLOCK) {
				EndSwapBlock();
			}

			// 連鎖時不改變狀態
			if(_gameState != GameState.GAME_WORKING) {
				changeGameState(GameState.GAME_PLAYING);
				if(IsCoopBattle && switchToSingle) {
					Coop_ResetTimer();
				}
			}

			AfterMoveEnd();
		}
		CheckLose();
	}

	protected bool IsKeepCombo() {
		bool keep = false;
		// A combo cannot be kept on the move right after a new wave starts.
		if(!Mode.justNextWave) {
			foreach(BuffComboKeep bck in GetAllBuffs<BuffComboKeep>(true, false, true, true, true, true)) {
				keep |= bck.CouldKeep();
			}
		}
		return keep;
	}

	protected void CheckKeepCombo() {
		Mode.keepCombo = IsKeepCombo();
	}

	public virtual void AfterMoveEnd() {
		Mode.NextMove();
		destroyWaiting = false;

		if(!IsPVPBattle) {
			// 過了一個移動後, 要重新計算敵方目標!
			foreach(Pet enemy in GetEnemyTeam()) {
				// After each move the enemies choose their targets again, since the board and the
				// team may have changed.
				enemy.RenewTargets(8);
			}
		}

		BuffMoveEnd();
		if(Mode is BattleMode_LinkGame && !isGuide) {
			displayAvailableBlocks();
			CheckNoMoreMove();
		}

		
	}

	protected virtual void CheckNoMoreMove(bool force = false) {
	}

	public virtual void ReloadBlocks() {
	}

	protected virtual void BuffMoveStart() {
		foreach(Pet pet in GetTeam(true, true)) {
			foreach(Status_Buff buff in pet.GetAllBuffs<Status_Buff>(true, true, false)) {
				buff.WhenMoveStart();
			}
		}
		foreach(BlockDestroyTrigger bdt in GetAllBlockDestroyBuffs()) {
			bdt.WhenMoveStart();
		}
		foreach(Status_Move sm in moveStatus) {
			sm.WhenMoveStart();
		}
	}

	protected virtual void BuffMoveEnd() {
		foreach(Pet pet in GetTeam(true, true)) {
			List<Status_Buff> list = pet.GetAllBuffs<Status_Buff>(true, true, false);
			foreach(Status_Buff buff in list) {
				buff.WhenMoveEnd();
			}
		}
		foreach(BlockDestroyTrigger bdt in GetAllBlockDestroyBuffs()) {
			bdt.WhenMoveEnd();
		}
		foreach(Status_Move sm in moveStatus) {
			sm.WhenMoveEnd();
		}
	}

	#endregion

	#region round related methods

	protected virtual void roundEnd(int roundNumber) {
		_petCanCastSkill = false;

		// Only the latest round is processed. Calls for earlier rounds just block skill casting
		// and return.
		if(roundNumber < Mode.round) return;

		// 最終回合
		if(attackWaiting && !switchToSingle) {
			return;
		}

		bool a = isAllEnemyDead(true);

		coopIsMyTurn = false;

		// Round finish
		foreach(Pet pet in GetTeam(true, true)) {
			if(pet != null) {
                pet.KeepingDamage.Value = 0;
			}
		}

		BlockDestroyEndRemove();
		MoveBuffEndRemove();

		if(IsCoopBattle && !switchToSingle) {
			attackWaiting = true;
			Coop_AttackFinish();

			changeGameState(GameState.GAME_ATTACK_FINISHED);
		} else {
			attackWaiting = false;
			if(isAllEnemyDead(false)) {
				changeGameState(GameState.GAME_WORK);
			}
		}

		// 結束時傳送紀錄
		if(_gameState == GameState.GAME_ATTACK_FINISHED) {
			sendRoundEndLogData();
		}

		afterRoundEnd();
		CheckPassiveSkills();
	}

	void BlockDestroyEndRemove() {
		int i = 0;
		while(i < blockDestroyActives.Count) {
			// Removing at i without moving the index on keeps the next entry from being skipped.
			// Passive entries are never removed here.
			if(!blockDestroyActives[i].isPassive && blockDestroyActives[i].GetRemain() <= 0) {
				blockDestroyActives[i].BeforeRemove();
				blockDestroyActives.RemoveAt(i);
			} else {
				i++;
			}
		}
	}

	void MoveBuffEndRemove() {
		int i = 0;
		while(i < moveStatus.Count) {
			Status_Move sm = moveStatus[i];
			if(!sm.isPassive && sm.GetRemain() <= 0) {
				sm.BeforeRemove();
				moveStatus.RemoveAt(i);
			} else {
				i++;
			}
		}
	}

	protected void afterRoundEnd() {
		if(reachLostConditions()) {
			StartCoroutine(GameOver(SocketReason.LoseIce, currentMode.HasEaster));

		} else {
			bool allEnemyDead = isAllEnemyDead(false);
			bool playerDead = CheckLose();

			if(!allEnemyDead && !playerDead) {
				// Each move ends in an attack (checkEnemyBlocks); with moves still left in the round
				// the round goes on to its next move.
				if(!IsCoopBattle && MoveGetRemain() > 0) {
					StartCoroutine(DelayMoveEnd(0f));
				} else if(_gameState != GameState.GAME_WORKING) {
					StepPlayRound();
				}
			}
		}
	}

	protected virtual void sendRoundEndLogData() {
	}

	protected bool reachLostConditions() {
		int count = 0;
		Block b;
		Block[,] _grids = _tiles;

		int w = _grids.GetLength(0);
		int h = _grids.GetLength(1);

		for(int w_count = 0; w_count < w; w_count++) {
			for(int h_count = 0; h_count < h; h_count++) {
				b = _grids[w_count, h_count];
				if(b != null) {
					if(b._type == (int)BlockType.E_Ice) {
						++count;
						// Six ice blocks on the board lose the game. The scan stops as soon as six
						// are found.
						if(count >= 6) {
							return true;
						}
					}
				}

			}
		}

		return count >= 6;
	}

	public void damageOnPlayer(float damage) {
        // Damage is rounded up, so any hit above zero deals at least 1. It is added to the damage
        // total before HP is clamped, so the total can be higher than the HP actually lost.
        int d = Mathf.CeilToInt(damage);
        int hp = currentMode.GetPlayerHP();

        enemyDamageDeal.Value += d;

		int nhp = hp - d;
		// In the tutorial with Incredible set, a lethal hit leaves the player at 1 HP instead.
		if(nhp <= 0 && isGuide && modeTutorialGuide.Incredible) {
			nhp = 1;
		}
		currentMode.SetPlayerHP(nhp);

		hpStatusCheck();
	}

	public void damageOnEnemyTeam(float damage) {
        int d = Mathf.CeilToInt(damage);
		int hp = currentMode.GetEnemyHP();

        playerDamageDeal.Value += d;

		int nhp = hp - d;
		currentMode.SetEnemyHP(nhp);

		hpStatusCheck();
	}

	public void healOnEnemyTeam(float healf, Pet pet) {
		int heal = Mathf.FloorToInt(healf);
		// A dead enemy team cannot be healed here. Revival has to restore its HP first.
		if(heal > 0 && Mode.IsEnemyAlive) {
			#region Heal Text
			if(ui != null) {
				Transform loc = ui.enemyHpBar.healPos;
				if(loc != null) {
					displayHealingPoints(Mathf.FloorToInt((float)heal), loc.position, Vector3.zero, Vector3.one, loc.gameObject);
				}
			}
			#endregion

			#region Particle
			if(healEnyPartSys != null && healEnyPartSys.activeInHierarchy) {
				ParticleSystem[] array = healEnyPartSys.GetComponentsInChildren<ParticleSystem>();
				foreach(ParticleSystem particle in array) {
					particle.Play();
				}
			}
			#endregion

			// Update enemy team
			int nhp = currentMode.GetEnemyHP() + heal;
			currentMode.SetEnemyHP(nhp);

			hpStatusCheck();
			AfterHealBuffNotify(pet, heal);

			// log
            if(healsELog != null) {
                healsELog.Add(new JSONData(heal));
            }
		}
	}

	public void healOnPlayer(float healf, Pet pet = null) {
		int heal = Mathf.FloorToInt(healf);
		// Heals below 1 after rounding down, or on a dead player, do nothing at all, not even a
		// log entry.
		if(heal > 0 && Mode.IsPlayerAlive) {

			// corruption should damage instead of heal
			bool withPet = pet != null && pet.InBattle();
			// Corruption turns the heal into the same amount of damage. Buff bonuses, the log and
			// the heal notifications are all skipped.
			if(withPet && pet.negative.Corruption) {
				damageOnPlayer(heal);
				displayBuffText(Localization.Get("Corruption"), pet);
				return;
			}

			// count buff on heal
			int bonus = 0;
			if(pet != null) {
				List<BuffHealAffect> healAffs = pet.GetAllBuffs<BuffHealAffect>();
				foreach(BuffHealAffect affs in healAffs) {
					bonus += affs.BeforeHeal(pet, heal);
				}
			}

			#region Heal Text
			if(withPet) {
				healOnPet(heal, pet);
			} else {
				if(ui != null) {
					Transform loc = ui.playerHpBar.healPos;
					if(loc != null) {
						displayHealingPoints(Mathf.FloorToInt((float)heal), loc.position, new Vector3(0f, 30f, 0f), Vector3.one * 1.74f, loc.gameObject);
					}
				}
			}
			#endregion

			#region Particle
			if(healPlyPartSys != null && healPlyPartSys.activeInHierarchy) {
				ParticleSystem[] array = healPlyPartSys.GetComponentsInChildren<ParticleSystem>();
				foreach(ParticleSystem particle in array) {
					particle.Play();
				}
			}
			#endregion

			// Update current player
			int nhp = currentMode.GetPlayerHP() + heal + bonus;
			currentMode.SetPlayerHP(nhp);

			hpStatusCheck();

			// log
            if(healsPLog != null) {
                healsPLog.Add(new JSONData(heal));
            }
			// Heal buffs are notified here only when the healing pet is not in battle. In-battle
			// heals go through healOnPet instead.
			if(!withPet && pet != null) {
				AfterHealBuffNotify(pet, heal);
			}
		}
	}

	void AfterHealBuffNotify(Pet pet, int heal) {
		if(pet != null) {
			foreach(Status_Buff buff in GetAllBuffs<Status_Buff>(true, true, true, true, true, true)) {
				buff.AfterHeal(pet, heal);
			}
		}
	}

	public float GetHPPercent(Pet pet) {
		int hp;
		int max;

		GetHP(pet, out hp, out max);
		// A max of zero in the fallback case gives NaN or infinity. Clamp01 turns NaN into 0, so a
		// missing pet reads as 0%.
		return Mathf.Clamp01((float)hp / (float)max);
	}
	public void GetHP(Pet pet, out int hp, out int max) {
		hp = max = 0;
		if(pet != null) {
			if(pet.IsPlayer) {
				hp = Mode.GetPlayerHP();
				max = Mode.GetPlayerHPMax();
			} else if(IsPVP) {
				hp = Mode.GetEnemyHP();
				max = Mode.GetEnemyHPMax();
			} else if(pet.IsAlive()) {
				hp = Mathf.FloorToInt(pet.GetHP());
				max = Mathf.FloorToInt(pet.GetMaxHP());
			}
		}
	}

	protected virtual void hpStatusCheck() {
		if(!alreadyEntry) return;

		int hp = currentMode.GetPlayerHP();
		int max = currentMode.GetPlayerHPMax();

		float per = Mathf.Clamp01((float)hp / (float)max);

		if(Mode is BattleMode_Normal) {
			// Each mission flag can only be cleared, never set again. Once HP falls below its
			// threshold, that mission stays failed for the battle.
			modeNormal.missionMarker.mission1 &= per.CompareTo(0.50f) >= 0;
			modeNormal.missionMarker.mission5 &= per.CompareTo(0.60f) >= 0;
			modeNormal.missionMarker.mission6 &= per.CompareTo(0.70f) >= 0;
			modeNormal.missionMarker.mission49 &= per.CompareTo(0.10f) >= 0;
			modeNormal.missionMarker.mission50 &= per.CompareTo(0.20f) >= 0;
			modeNormal.missionMarker.mission51 &= per.CompareTo(0.30f) >= 0;
		}
		if(Mode is BattleMode_LinkGame) {
			// At 40% HP or below, heal blocks become twice as likely to appear.
			if(per.CompareTo(0.4f) <= 0) {
				blockBalancer.healExtraChance = 2f;
			} else {
				blockBalancer.healExtraChance = 1f;
			}
		}

		// The red warning plays at 25% HP or below while the player is alive.
		if(currentMode.IsPlayerAlive && per.CompareTo(0.25f) <= 0) {
			_top_field.GetComponent<Field>().RedPlay();
		} else {
			_top_field.GetComponent<Field>().StopRedPlay();
		}
	}
	#endregion



	#endregion
}
