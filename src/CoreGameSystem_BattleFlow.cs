using System.Collections;
using System.Collections.Generic;
using GameEngine_Pet.Skill;
using SimpleJSON;
using UnityEngine;

public partial class CoreGameSystem : MonoBehaviour
{
    #region 流程控制

    /// <summary>
    /// Coroutine for one attack phase. PvP and death-match battles loop over alternating single-pet
    /// actions until the game ends or a side loses. Other modes run a single player pass and then
    /// an enemy pass. coAttack is cleared only when the loop or pass finishes normally; the early
    /// yield break in the normal branch leaves it set.
    /// </summary>
    public IEnumerator AttackTurn()
    {
        // One cached 0.1 second wait is reused by every polling loop and pacing step below.
        WaitForSeconds wait = new WaitForSeconds(0.1f);
        changeGameState(GameState.GAME_ATTACKING);
        Mode.justBattleIn = false;
        if (IsPVP || IsDeathMatch)
        {
            int playerIndex = 0;
            int enemyIndex  = 0;
            Pet attacker = null;

            List<Pet> enemies = null;
            List<Pet> players = null;

            // The two lists are swapped so that "enemies" always holds the side that acts first.
            // When the player goes first, "enemies" is the player's list, so the names describe
            // order of action, not allegiance.
            bool playerFirst = IsPlayerAttackFirstAtPVP();
            if (!playerFirst)
            {
                enemies = _enemyPets;
                players = _playerPets;
            }
            else
            {
                enemies = _playerPets;
                players = _enemyPets;
            }
            while (true)
            {
                //每回合固定動作
                //1. 抓玩家 
                foreach (Status_Buff buff in GetAllBuffs<Status_Buff>(true, true, true, true, true, true))
                {
                    buff.BeforeAttackFlow();
                }
                // The index goes up even when no pet is picked, so each side walks through its
                // list one slot per round.
                attacker = PickPetFrom(enemies, enemyIndex++);
                if (attacker != null)
                {
                    yield return StartCoroutine(AttackTurnPvp(attacker));
                }
                // Move and action counters go up even when no attacker was found, so they count
                // turns taken, not attacks made.
                Mode.moveTotal++;
                Mode.actionTotal++;

                if (_gameEnd)
                {
                    break;
                }
                // The acting side comes from playerFirst, so this holds even when PickPetFrom
                // returned null above. The first argument selects the acting side's buffs and the
                // second the opposing side's, so one side is always picked.
                foreach (Status_Buff buff in GetAllBuffs<Status_Buff>(playerFirst, !playerFirst, true, true, true, true))
                {
                    buff.AfterAttackEnd();
                }
                // Revives run after after-attack hooks so that buffs react to deaths before pets
                // come back.
                yield return StartCoroutine(AttackEndRevive());
                if (_gameEnd || CheckLose())
                {
                    break;
                }
                // Polls until other logic sets _canPlay again, so the next side cannot act while
                // animations or UI are still pending.
                while (!_canPlay)
                {
                    yield return wait;
                }
                // The end-of-turn call matches the side that just acted. With playerFirst the
                // first actor is the player, so the player's turn ends here.
                if (playerFirst)
                {
                    PvpPlayerTurnEnd();
                }
                else
                {
                    PvpEnemyTurnEnd();
                }
                yield return wait;
                //2. 抓敵方
                attacker = PickPetFrom(players, playerIndex++);
                if (attacker != null)
                {
                    yield return StartCoroutine(AttackTurnPvp(attacker));
                }
                Mode.moveTotal++;
                Mode.actionTotal++;

                if (_gameEnd)
                {
                    break;
                }
                foreach (Status_Buff buff in GetAllBuffs<Status_Buff>(!playerFirst, playerFirst, true, true, true, true))
                {
                    buff.AfterAttackEnd();
                }
                yield return StartCoroutine(AttackEndRevive());
                // AfterAttackFlow runs once per full round, after both sides have acted. It pairs
                // with BeforeAttackFlow at the top of the loop.
                foreach (Status_Buff buff in GetAllBuffs<Status_Buff>(true, true, true, true, true, true))
                {
                    buff.AfterAttackFlow();
                }
                if (_gameEnd || CheckLose())
                {
                    break;
                }
                while (!_canPlay)
                {
                    yield return wait;
                }
                // The round counters go up only after both halves, so round counts full exchanges
                // rather than single actions.
                Mode.round++;
                Mode.roundTotal++;
                if (playerFirst)
                {
                    PvpEnemyTurnEnd();
                }
                else
                {
                    PvpPlayerTurnEnd();
                }
                // Per-round upkeep comes next: skill cooldowns, pet resets, and then StatusLimit
                // hooks for every pet. Ended buffs are removed only after WhenMoveEnd and
                // WhenRoundEnd have run.
                decreaseSkillCdTurn();
                nextRoundAllPetsReset();
                foreach (Pet p in GetTeam(true, true, true))
                {
                    resetPetDmgContainer(p, false);
                    var statuses = p.GetAllBuffs<StatusLimit>();
                    foreach (var s in statuses)
                    {
                        s.WhenMoveEnd();
                        s.WhenRoundEnd();
                    }
                    p.RemoveEndedBuffs();
                    p.CheckBuffStatus();
                }
                currentMode.turn++;
                // Passive skills are checked for both sides after buffs settle, player first.
                CheckPassiveSkills(isPlayer:true);
                CheckPassiveSkills(isPlayer:false);
                yield return wait;
            }
            ResetShake();
        } else
        {
            // Turn and enemy skill counters drop before the player acts, so cooldowns reaching
            // zero now let enemy skills fire in this same phase.
            decreaseTurn();
            descreaseEnemyPetsSkillTurn();
            updateTurnUI();
            displayAvailableBlocks();
            AttackStartUI();
            foreach (Status_Buff buff in GetAllBuffs<Status_Buff>(true, true, true, true, true, true))
            {
                buff.BeforeAttackFlow();
            }
            yield return StartCoroutine(AttackTurnPlayer());
            yield return StartCoroutine(AttackSwitchTurn());
            // Only the player side's AfterAttackEnd runs here. The enemy side's runs later, at the
            // end of the phase.
            foreach (Status_Buff buff in GetAllBuffs<Status_Buff>(true, false, true, true, true, true))
            {
                buff.AfterAttackEnd();
            }
            //確定沒有被殺掉才結束
            if (!currentMode.IsPlayerDead)
            {
                foreach (Pet p in GetEnemyTeam())
                {
                    if (p.targetMarker != null)
                    {
                        p.targetMarker.Off();
                    }
                }
                // AttackTurnEnemy only waits for enemy hit and tackle animations to finish. Enemy
                // skills follow it here.
                yield return StartCoroutine(AttackTurnEnemy());
                yield return StartCoroutine(AttackTurnEnemySkill());
                while (!_canPlay)
                {
                    yield return wait;
                }
            }
            //3. 行動結束
            foreach (Status_Buff buff in GetAllBuffs<Status_Buff>(false, true, true, true, true, true))
            {
                buff.AfterAttackEnd();
            }
            yield return StartCoroutine(AttackEndRevive());
            foreach (Status_Buff buff in GetAllBuffs<Status_Buff>(true, true, true, true, true, true))
            {
                buff.AfterAttackFlow();
            }
            AttackEndUI();

            ResetShake();
            // Stops early when a loss is detected and the game has not already ended, so roundEnd
            // is skipped.
            if (!_gameEnd && CheckLose())
            {
                yield break;
            }
            while (!_canPlay)
            {
                yield return wait;
            }
            // 7. 判斷輸贏
            roundEnd((int)Mode.round);
        }
        coAttack = null;
    }

    #endregion

    #region 玩家攻擊邏輯

    // player 攻擊
    public IEnumerator AttackTurnPlayer()
    {
        // 玩家回合
        for (int i = 0; i >= 0 && i < _playerPets.Count; ++i)
        {
            // Checked before each pet, so a death or game end partway through stops the remaining
            // attacks.
            if (_gameEnd || currentMode.IsPlayerDead)
            {
                break;
            }
            if (IsPVP && isAllEnemyDead(true))
            {
                break;
            }
            Pet pet = _playerPets[i];
            if (pet == null)
            {
                continue;
            }
            var battleLog = AttackTurnLogStart(pet);
            this.battleLog.Add(battleLog);

            battleLog["action"] = "normal";
            yield return StartCoroutine(AttackTurnNormal(pet));
            Mode.actionTotal++;
            AttackTurnLogEnd(battleLog);
        }
    }
    #endregion

    #region 敵方攻擊邏輯

    // Repeat kept out of the build: the kept copy of AttackTurnEnemy is in CoreGameSystem.TurnsAndRounds.cs.
#if REPEAT_KEPT_OUT
    // 等待敵方受擊動畫結束
    public IEnumerator AttackTurnEnemy()
    {
        // PvP battles poll at 0.05 s, others at 1 s.
        WaitForSeconds wait = new WaitForSeconds(IsPVPBattle? 0.05f : 1);
        while (_isSwitchingFromPlayerToEnemyAttack)
        {
            // waiting ends up true only when no in-battle enemy is hit-animating or tackling. Only
            // then is the switch flag cleared and the loop exited.
            bool waiting = true;
            foreach (Pet pet in _enemyPets)
            {
                if (pet != null)
                {
                    if (pet.InBattle())
                    {
                        if (pet.IsHitAnimating || pet._isTackling)
                        {
                            waiting = false;
                            break;
                        }
                    }
                }
            }
            if (waiting)
            {
                _isSwitchingFromPlayerToEnemyAttack = false;
            }
            else
            {
                yield return wait;
            }
        }
    }
#endif

    // enemy 一般攻擊
    public IEnumerator AttackTurnEnemyAuto()
    {
        // 敵方回合
        for (int i = 0; i >= 0 && i < _enemyPets.Count; ++i)
        {
            if (_gameEnd || currentMode.IsPlayerDead)
            {
                break;
            }
            Pet pet = _enemyPets[i];
            if (pet == null)
            {
                continue;
            }
            if (!pet.InBattle())
            {
                continue;
            }
            // The cooldown is reset whenever it has run out, even for a pet that will use its
            // skill instead. That pet therefore loses this normal attack, and its attack cooldown
            // starts over.
            bool hasActiveSkill = pet.runtimeSkill.HasSkill && pet.GetSkillCD() <= 0;
            bool shouldNormalAttack = (int)pet.AttackCD <= 0;
            if (shouldNormalAttack)
            {
                pet.AttackCD.Value = (int)pet.PetData.AttackMaxCd;
            }
            if (hasActiveSkill)
            {
                continue;
            }
            if (shouldNormalAttack)
            {
                var battleLog = AttackTurnLogStart(pet);
                this.battleLog.Add(battleLog);
                //正常攻擊
                pet.DestroyedRune = 3;
                pet.CurrentNormalAttack = calculateCurrentTurnNormalDamage(pet);
                pet.charger = pet.CurrentNormalAttack.x;
                battleLog["action"] = "normal";
                yield return StartCoroutine(AttackTurnNormal(pet));
                AttackTurnLogEnd(battleLog);
            }
            // Counted for every in-battle pet that does not use a skill, whether or not it
            // attacked.
            Mode.actionTotal++;
        }
    }

    // enemy 攻擊技能
    public IEnumerator AttackTurnEnemySkill()
    {
        // 敵方回合
        for (int i = 0; i >= 0 && i < _enemyPets.Count; ++i)
        {
            if (_gameEnd || currentMode.IsPlayerDead)
            {
                break;
            }
            Pet pet = _enemyPets[i];
            if (pet == null)
            {
                continue;
            }
            if (!pet.InBattle())
            {
                continue;
            }
            // Only pets with a skill whose cooldown has reached zero act in this pass. Others were
            // already handled by the normal-attack pass.
            if (!pet.runtimeSkill.HasSkill || pet.GetSkillCD() > 0)
            {
                continue;
            }
            var battleLog = AttackTurnLogStart(pet);
            this.battleLog.Add(battleLog);
            // The 0.3 s pause is skipped when the PvP result is being generated, so that
            // generation does not wait on pacing delays.
            if (!IsGenPVPResult)
            {
                yield return new WaitForSeconds(0.3f);
            }
            battleLog["action"] = "skill";
            // A fresh affectLog is created before the skill so the skill's effects are written
            // into this action's log entry.
            affectLog = new JSONArray();
            /***Skill***/
            yield return StartCoroutine(AttackTurnSkill(pet));
            battleLog["affect"] = affectLog;
            AttackTurnLogEnd(battleLog);
        }
    }
    #endregion

    #region 通用攻擊行為
    // pvp 單一寵物行動
    public IEnumerator AttackTurnPvp(Pet pet)
    {
        var battleLog = AttackTurnLogStart(pet);
        this.battleLog.Add(battleLog);
        pet.GetAllBuffs<Status_Buff>(true, true, true).ForEach(buff => buff.BeforePetAction(pet));
        WaitForSeconds wait = new WaitForSeconds(0.1f);
        // A ready skill always takes priority over a normal attack.
        if (pet.runtimeSkill.HasSkill && pet.GetSkillCD() <= 0)
        {
            battleLog["action"] = "skill";
            affectLog = new JSONArray();
            yield return wait;
            yield return wait;
            /***Skill***/
            yield return StartCoroutine(AttackTurnSkill(pet));
            battleLog["affect"] = affectLog;
        }
        else
        {
            battleLog["action"] = "normal";
            //正常攻擊
            pet.DestroyedRune = 3;
            pet.CurrentNormalAttack = calculateCurrentTurnNormalDamage(pet);
            yield return StartCoroutine(AttackTurnNormal(pet));
        }
        // After-action hooks run on the same pet's buffs even when the action was blocked.
        pet.GetAllBuffs<Status_Buff>(true, true, true).ForEach(buff => buff.AfterPetAction(pet));
        AttackTurnLogEnd(battleLog);
    }

    // 攻擊一般攻擊行為(僅用於enemy, player region 中)
    public IEnumerator AttackTurnNormal(Pet pet)
    {
        WaitForEndOfFrame endOfFrame = new WaitForEndOfFrame();
        WaitForSeconds wait = new WaitForSeconds(0.1f);

        waitAttackNormal = false;
        pet.PerpareAttack = true;
        pet.AOE = false;
        if (pet.CurrentNormalAttack != null)
        {
            // A crowd-control status clears CurrentNormalAttack, so the attack is skipped and the
            // recursive repeat at the end does not happen.
            if (pet.negative.Paralysis)
            {
                damageLog.Add("Paralysis");
                pet.CurrentNormalAttack = null;
                displayBuffText(Localization.Get("Paralysis"), pet, 0f);
                yield return new WaitForSeconds(0.5f);

                UpdateAttackCharger(pet);
            }
            else if (pet.negative.Restrict)
            {
                damageLog.Add("Restrict");
                pet.CurrentNormalAttack = null;
                displayBuffText(Localization.Get("buff_restrict"), pet, 0f);
                yield return new WaitForSeconds(0.5f);

                UpdateAttackCharger(pet);
            }
            else if (pet.negative.Restrict2)
            {
                damageLog.Add("Restrict2");
                pet.CurrentNormalAttack = null;
                displayBuffText(Localization.Get("buff_restrict2"), pet, 0f);
                yield return new WaitForSeconds(0.5f);

                UpdateAttackCharger(pet);
            } 
            else if (pet.negative.IceSeal)
            {
                damageLog.Add("IceSeal");
                pet.CurrentNormalAttack = null;
                displayBuffText(Localization.Get("buff_ice"), pet, 0f);
                yield return new WaitForSeconds(0.5f);

                UpdateAttackCharger(pet);
            }
            else
            {
                //
                // 找敵人
                //
                List<Pet> defendPets = new List<Pet>();
                // Non-PvP bosses hit the whole player team. Other pets choose through
                // SC_FindTargets, with the last argument set by side.
                if (pet.IsEnemy && !IsPVP)
                {
                    if (pet.PetData.IsBoss)
                    {
                        defendPets.AddRange(new List<Pet>(GetPlayerTeam()));
                    }
                    else
                    {
                        defendPets.AddRange(SC_FindTargets(pet, 2, 0));
                    }
                }
                else
                {
                    defendPets.AddRange(SC_FindTargets(pet, 2, 1));
                }
                var aoeBuffs = pet.GetAllBuffs<ChanceToAOEAttack>(true, true, true);
                foreach (ChanceToAOEAttack buff in aoeBuffs)
                {
                    if (buff.Active())
                    {
                        if (buff.isGlyphEffect)
                        {
                            ShowPassiveEffect(pet);
                        }
                        // The first active AOE buff replaces the target list and scales the
                        // damage. Later AOE buffs are ignored.
                        defendPets = buff.RetriveTarget();
                        pet.CurrentNormalAttack.x = buff.CalcVU(buff.v, buff.u, pet.CurrentNormalAttack.x);
                        break;
                    }
                }
                //
                // 攻擊敵人
                //
                if (defendPets.Count > 0)
                {
                    pet.DestroyedRune = 0;
                    foreach (Pet defendPet in defendPets)
                    {
                        if (targetLog != null)
                        {
                            targetLog.Add(defendPet.PetData.SerialId);
                        }
                        pet.AttackOnTarget[defendPet] = PetAttack(pet, defendPet, pet.CurrentNormalAttack, false);
                        defendPet.whoAttackMe.AddUnqiue(pet);
                    }
                    chainAttackTargetIndex = 0;
                    // AOE is true when the attack landed on more than one target.
                    pet.AOE = pet.AttackOnTarget.Count > 1;
                    if (m_IsPvPSimulation)
                    {
                        pet.SkipAttackHit();
                    } else
                    {
                        pet.AttackPlay();
                    }
                    if (targetedPets.Count > 0 && targetedPets[0].GetInstanceID() == defendPets[0].GetInstanceID())
                    {
                        defendPets[0].targetMarker.On();
                    }
                    // In a PvP simulation the hit is skipped outright, so there is nothing to wait
                    // for.
                    waitAttackNormal = !m_IsPvPSimulation;
                }
                else
                {
                    targetLog.Add("none");
                    resetPetRound(pet);
                    resetPetDmgContainer(pet, false);
                    pet.AttackFinished = true;
                }
            }
        }
		//檢查是否有已被打死的個體（檢查點）
		pet.PerpareAttack = false;
        if (waitAttackNormal)
        {
            // Waits for both the normal-attack flag and the pet's own finish flag, since either
            // can clear last.
            while (waitAttackNormal || !pet.AttackFinished)
            {
                yield return wait;
            }
        }
        bool needReset = false;
        foreach (BuffChaseAttack buff in pet.GetAllBuffs<BuffChaseAttack>(true, true, true))
        {
            // If any chase buff wants a second hit, the round state is kept so that hit can reuse
            // it.
            needReset |= buff.hitAgain;
        }
        //檢查是否需要再次攻擊
        // 如果沒有 HitAgain, 就讓 List 清空
        if (!needReset) //檢查是否需要再次重置
        {
            resetPetRound(pet);
            resetPetDmgContainer(pet, false);
        }
        //檢查是否已經攻擊兩次了
        if (pet.CurrentNormalAttack != null)
        {
            yield return wait;
            yield return wait;
            yield return wait;
            resetPetDmgContainer(pet, true);
            yield return StartCoroutine(AttackTurnNormal(pet));
        }
    }
    #endregion
}
