/*
 * Applies damage and heals to pets, spawns the floating numbers and effects that show them, and
 * starts skill casts, then reacts to the Spine animation events those casts fire. A cast
 * (petSkillPlay, petSkipSkillPlay or petSkillPlayNoAnimation) works out every target's damage at
 * once through calculateCurrentSkillDamage and PetAttack and stores it in the caster's
 * AttackOnTarget. It then switches to GAME_ATTACKING and leaves the rest to the animation.
 * OnFinishedPetAnim dispatches the events: Hit events call HitPet for partial numbers, and end
 * events call HitFinish, which applies the stored damage through damageOnPet once per attack.
 * damageOnPet first lets the victim's Death buffs cut the hit in DamageOnUndead, then takes it
 * from the enemy team pool in PVP, from the enemy's own HP otherwise, or from the player pool,
 * with coop logs going to insertLog.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.CodeDom;
using System.CodeDom.Compiler;
using SimpleJSON;
using Spine;
using GameEngine_Battle;
using GameEngine_Pet;
using GameEngine_Pet.Skill;

public partial class CoreGameSystem : MonoBehaviour
{
    /// <summary>
    /// Returns the damage really applied. Positive damage is rounded up to an int for the Death
    /// buffs, and the float is replaced only when they bring it below the original; for example
    /// 12.3 becomes 13 and, if unchanged, 12.3 is kept, but a buff cutting it to 5 makes the result
    /// 5. A null attacker (as in reflect) counts as not using a skill.
    /// </summary>
    virtual public float damageOnPet(Pet attacker, Pet victim, float damage, bool couldSpread = true, bool log = true)
    {
        if (damage > 0.0f)
        {
            var intDamage = Mathf.CeilToInt(damage);
            var isAttackerUsingSkill = false;
            if (attacker != null)
            {
                isAttackerUsingSkill = attacker.IsSkillPlaying;
            }
            DamageOnUndead(attacker, victim, isAttackerUsingSkill, ref intDamage);

            // Comparing the int back to the float keeps the unrounded damage whenever no buff
            // lowered it below that value.
            if (((float)intDamage).CompareTo(damage) < 0)
            {
                damage = intDamage;
            }
        }

        // Enemies in PVP share one team HP, non-PVP enemies lose their own HP, and every non-enemy
        // victim hits the player pool.
        if (victim.IsEnemy == true)
        {
            if (IsPVPBattle)
            {
                damageOnEnemyTeam(damage);
            }
            else
            {
                // damagedHP is kept as computed, even below zero, because the coin ratio below
                // uses it; Clamp01 holds that ratio inside 0..1.
                var damagedHP = victim.GetHP() - damage;
                victim.setHP(damagedHP);
                if (victim.IsDead() == true)
                {
                    victim.ImDead();
                }
                if (log && _isCoopMode == true)
                {
                    // The victim's position in _enemyPets is the row its coop log goes to.
                    var idx = _enemyPets.IndexOf(victim);
                    insertLog("damage", idx, damage);
                }
                // On a gold stage coins are paid out in step with the HP taken from the victim.
                // For example, maxCoinReward 100, max HP 1000 and HP 600 after the hit give a
                // ratio of 0.4 and a reward of 40; if 25 were already dropped, 15 more fall and
                // coinDropped becomes 40.
                if (IsNormalBattle && modeNormal.IsStageGold())
                {
                    var dropCoins = Mode.ui.dropCoins;
                    if (dropCoins != null)
                    {
                        var remainHpRatio = 1f - Mathf.Clamp01(damagedHP / victim.GetMaxHP());
                        var rewardCoin = Mathf.FloorToInt((float)_currentBattle.Meta.maxCoinReward * remainHpRatio);
                        // Only the part above what coinDropped already records is dropped, so a
                        // hit that does not raise the ratio drops nothing.
                        var additionalCoin = rewardCoin - (int)modeNormal.coinDropped;
                        if (additionalCoin > 0)
                        {
                            dropCoins.Drop(victim._standbyPosition, additionalCoin);
                            modeNormal.coinDropped.Value = rewardCoin;
                        }
                    }
                }
            }
        }
        else
        {
            damageOnPlayer(damage);
        }

        return damage;
    }

    /// <summary>
    /// A positive value shows a number; zero or less shows Miss only for a total, and nothing for a
    /// partial hit.
    /// </summary>
    protected void damageOnPetDisplay(int damageValue, Pet pet, bool isTotal = false, bool shouldDelay = false, bool isCritical = false, bool isBlock = false)
    {
        if (damageValue > 0)
        {
            displayDamage(pet, damageValue, isTotal, shouldDelay, isCritical, isBlock);
        }
        else if (isTotal)
        {
            displayBuffText("Miss", pet);
        }
    }

    /// <summary>
    /// Deals reflected damage to pet. The reflect hooks of every buff run before (and may change
    /// the amount) and after; the damage is applied, shown, logged and kept on the hit record.
    /// </summary>
    protected virtual void ReflectDamage(Pet pet, int reflect, BattleHitWriter.Attack hit = null)
    {
        // One list of buffs is taken before the hooks, and both the Before and After hooks run
        // over that same list.
        List<Status_Buff> buffs = GetAllBuffs<Status_Buff>(true, true, true, true, true, true);
        foreach (Status_Buff buff in buffs)
        {
            // The hooks get reflect by ref and may lower it to zero or less, in which case no
            // damage is dealt but the After hooks still run with that value.
            buff.BeforeReflect(pet, ref reflect);
        }
        if (reflect > 0)
        {
            // A null attacker means the Death buffs of the pet see this as damage that does not
            // come from a skill.
            damageOnPet(null, pet, reflect);
            damageOnPetDisplay(reflect, pet);
            if (reflexLog != null)
            {
                reflexLog.Add(new JSONData(reflect));
            }
            if (hit != null)
            {
                // Added rather than set, so several reflects during one hit add up on its record.
                hit.reflect += reflect;
            }
        }
        foreach (Status_Buff buff in buffs)
        {
            buff.AfterReflect(pet, reflect);
        }
    }

    /// <summary>
    /// Heals pet, or damages it under Corruption. Buff bonuses are added, and HP changes only for a
    /// living enemy; for any other pet this method only shows the heal effect.
    /// </summary>
    virtual public void healOnPet(float heal, Pet pet, bool withBuff = true, bool log = true)
    {
        // 항상 floor해주기.
        heal = Mathf.Floor(heal);
        if (withBuff && pet.negative.Corruption)
        {
            // The corrupted pet is its own attacker here, so damageOnPet's Death buff check sees
            // the pet's own skill state; the method returns before any heal buff runs.
            damageOnPet(pet, pet, heal);
            displayBuffText(Localization.Get("Corruption"), pet);
            // 길드레이드 전용 특수 조건문
            GuildRaidEnemyHeal(pet, heal, log, false);
            return;
        }

        var increase = 0f;
        // 보정율을 한번만 가져오기위한 플래그 변수
        var perCorrectionFlag = false;
        #region 치료버프의 BeforeHealBuff
        // 원할 때만 호출
        if (withBuff && pet != null)
        {
            // Each buff sees the base heal, not the bonuses of earlier buffs, because the bonuses
            // are summed and added only afterwards; heal 100 with buffs giving 20 and 10 ends at
            // 130.
            foreach (var buff in pet.GetAllBuffs<BuffHealAffect>())
            {
                increase += buff.BeforeHeal(pet, (int)heal);
                if (buff.isGlyphEffect == true)
                    perCorrectionFlag = true;
            }
        }

        // The passive effect is shown once, however many glyph buffs took part.
        if (perCorrectionFlag && pet != null)
            this.ShowPassiveEffect(pet);
        #endregion

        heal += increase;

        // Any exception while showing the effect is dropped, so the HP change below still happens.
        try
        {
            HealDisplayEffect(pet, heal);
        }
        catch
        {
        }

        // NOTE : 죽은놈은 건드리지 마라.
        if (pet.IsEnemy && pet.IsAlive())
        {
            // In PVP the enemy team's shared HP is healed instead of this pet's.
            if (IsPVPBattle)
            {
                healOnEnemyTeam(heal, pet);
            }
            else
            {
                pet.HealHP(heal, false);
            }

            // 길드레이드 전용 특수 조건문
            GuildRaidEnemyHeal(pet, heal, log, true);
            // 치료가 되었을때
            AfterHealBuffNotify(pet, (int)heal);

            if (log && _isCoopMode == true)
            {
                // Same log row as in damageOnPet: the pet's position in _enemyPets.
                var idx = _enemyPets.IndexOf(pet);
                insertLog("heal", idx, heal);
            }
        }
    }

    /// <summary>
    /// Tells every buff of the death, but only when the pet is really dead; on a living pet nothing
    /// happens.
    /// </summary>
    internal void PetDead(Pet pet)
    {
        if (pet.IsDead())
        {
            foreach (var buff in GetAllBuffs<Status_Buff>())
            {
                buff.SomeoneDead(pet);
            }
        }
    }

	public void HealDisplayEffect(Pet pet, float heal)
    {
        // Quick PVP shows no heal visuals.
        if (m_IsQuickPVPMode)
        {
            return;
        }

		// The prefab is loaded on first use and cached in healPrefab; when the load fails the
		// method returns and tries to load again on the next call.
		if ((GameObject)null == healPrefab)
        {
			healPrefab = AssetsManager.LoadLSkillEffectAssetWithName("SkillHeal");
			if ((GameObject)null == healPrefab) 
            {
				return;
			}
		}
		if(heal > 0)
        {
			// The coroutine runs on the pet, so Unity stops it when the pet's object is disabled
			// or destroyed.
			pet.StartCoroutine(HealEffect(pet, heal, healPrefab));
		}
	}

    public IEnumerator HealEffect(Pet pet, float heal, GameObject prefab)
    {
        while (this == null)
        {
            yield return 0;
        }

        // The effect is a child of the pet, placed in front of it at z -10, with its shaders and
        // render order reset and its sound set to the SFX volume setting; it is destroyed after
        // one second.
        var effect = Instantiate(prefab);
        effect.transform.parent = pet.gameObject.transform;
        effect.transform.localPosition = new Vector3(0, 0, -10);
        effect.transform.localScale = Vector3.one;
        Utility.ResetSpineShader(effect, "Spine/Skeleton");
        Utility.ResetPariticlesShader(effect);
        SkeletonAnimation ani = effect.GetComponentInChildren<SkeletonAnimation>();
        if (ani)
            ani.state.SetAnimation(2, "Heal", false);
        Utility.ResetRenderOrder(effect, 10);
        AudioSource audio = effect.GetComponentInChildren<AudioSource>();
        if (audio != null)
            audio.volume = Config.CurrentSetting[ConfigKey.kLocalSettingSFX].AsFloat;
        Destroy(effect, 1.0f);
    }

    /// <summary>
    /// Adds val to the named counter of one pet's row in the log of the current wave, where wave 1
    /// uses entry 0; a wave of 0 or less writes nothing.
    /// </summary>
    protected void insertLog(string name, int index, float val)
    {
        var turn = (int)Mode.wave;
        try
        {
            if (turn > 0)
            {
                var log = _damageLogProtectionData[turn - 1].AsArray;
                if (log != null)
                {
                    var org = log[index][name].AsInt;
                    // The sum is floored after adding, so 10 plus 2.7 is stored as 12.
                    log[index][name] = new JSONData(Mathf.FloorToInt(org + val));
                }
            }
        }
        catch
        {
        }
    }

    public FlyDamage displayBuffText(string text, Pet pet, float offset = 0)
    {
        return null;
    }

    /// <summary>
    /// Spawns a floating damage number at the pet's standby position, under the player or the enemy
    /// display root. Nothing is shown in quick PVP or once the game has ended.
    /// </summary>
    public void displayDamage(Pet pet, int damage, bool isTotal = false, bool shouldDelay = false, bool isCritical = false, bool isBlock = false)
    {
        if (m_IsQuickPVPMode || _gameEnd)
        {
            return;
        }

        GameObject damageObject = null;
        if (damageObject == null)
        {
            damageObject = Instantiate(prefabDamageLabel);
            if (pet.IsPlayer == true)
            {
                damageObject.transform.parent = playerDamageDisplay.transform;
            }
            else
            {
                damageObject.transform.parent = enemyDamageDisplay.transform;
            }
            damageObject.transform.localPosition = pet._standbyPosition;
            damageObject.transform.localScale = Vector3.one;
        }
        // AddMissingComponent reuses a FlyDamage on the prefab or adds one, and ShowDamage runs
        // last so that it sees the flags set before it.
        FlyDamage flyDamage = NGUITools.AddMissingComponent<FlyDamage>(damageObject);
        flyDamage.isTotal = isTotal;
        flyDamage.shouldDelay = shouldDelay;
        flyDamage.isCritical = isCritical;
        flyDamage.ShowDamage(damage);
    }

    /// <summary>
    /// Like displayDamage, but always a total marked as stored by a shield; only quick PVP
    /// suppresses it, and the game-end flag does not.
    /// </summary>
    public void displayDamageShieldStore(Pet pet, int damage)
    {
        if (m_IsQuickPVPMode)
        {
            return;
        }

        GameObject damageObject = null;
        if (damageObject == null)
        {
            damageObject = Instantiate(prefabDamageLabel);
            if (pet.IsPlayer == true)
            {
                damageObject.transform.parent = playerDamageDisplay.transform;
            }
            else
            {
                damageObject.transform.parent = enemyDamageDisplay.transform;
            }
            damageObject.transform.localPosition = pet._standbyPosition;
            damageObject.transform.localScale = Vector3.one;
        }
        FlyDamage flyDamage = NGUITools.AddMissingComponent<FlyDamage>(damageObject);
        flyDamage.isTotal = true;
        flyDamage.isShieldStore = true;
        flyDamage.ShowDamage(damage);
    }

    /// <summary>
    /// The block label is parented to the pet itself at its origin, not to the display roots the
    /// damage numbers use.
    /// </summary>
    public void displayBlockEffect(Pet pet)
    {
        GameObject damageObject = null;
        if (damageObject == null)
        {
            damageObject = Instantiate(prefabDamageLabel);
            if (pet.IsPlayer == true)
            {
                damageObject.transform.parent = pet.transform;
            }
            else
            {
                damageObject.transform.parent = pet.transform;
            }
            damageObject.transform.localPosition = Vector3.zero;
            damageObject.transform.localScale = Vector3.one;
        }
        FlyDamage flyDamage = NGUITools.AddMissingComponent<FlyDamage>(damageObject);
        flyDamage.shouldDelay = false;
        flyDamage.isTotal = true;
        flyDamage.isBlocked = true;
        flyDamage.ShowBlock();
    }

    /// <summary>
    /// The effect asset is loaded on every call, plays its Play animation once, and is destroyed
    /// after three seconds; a missing asset shows nothing.
    /// </summary>
    public void DivineShieldExploreEffect(Pet pet)
    {
        GameObject effect = AssetsManager.LoadLSkillEffectAssetWithName("DivineShieldExplore");
        if (effect != null)
        {
            GameObject obj = Instantiate(effect);
            obj.transform.parent = pet.gameObject.transform;
            obj.transform.localPosition = new Vector3(0, 0, -10);
            obj.transform.localScale = Vector3.one;
            Utility.ResetSpineShader(obj, "Spine/Skeleton");
            Utility.ResetPariticlesShader(obj);
            SkeletonAnimation ani = obj.GetComponentInChildren<SkeletonAnimation>();
            if (ani)
            {
                ani.state.SetAnimation(2, "Play", false);
            }
            Utility.ResetRenderOrder(obj, 10, true);
            AudioSource audio = obj.GetComponentInChildren<AudioSource>();
            if (audio != null)
                audio.volume = Config.CurrentSetting[ConfigKey.kLocalSettingSFX].AsFloat;
            Destroy(obj, 3.0f);
        }
    }
    /// <summary>
    /// The world position is set first and the offset is then added in the parent's local space, so
    /// offset is measured in parent units; without a parent, _panel is used.
    /// </summary>
    public void displayHealingPoints(int hp, Vector3 fromPos, Vector3 offset, Vector3 scale, GameObject parent = null)
    {
        if (parent == null)
        {
            parent = _panel;
        }
        GameObject damageObject = Instantiate(prefabDamageLabel);
        damageObject.transform.parent = parent.transform;
        damageObject.transform.position = fromPos;
        damageObject.transform.localPosition += offset;
        damageObject.transform.localScale = scale;
        FlyDamage flyDamage = NGUITools.AddMissingComponent<FlyDamage>(damageObject);
        flyDamage.isTotal = true;
        // scaleBase keeps the given scale so that FlyDamage animates from it.
        flyDamage.scaleBase = scale;
        flyDamage.ShowHeal(hp);
    }
    /// <summary>
    /// Same placement rules as displayHealingPoints, showing a damage number instead.
    /// </summary>
    public void displayDamagePoints(int damage, Vector3 fromPos, Vector3 offset, Vector3 scale, GameObject parent = null)
    {
        if (parent == null)
        {
            parent = _panel;
        }
        GameObject damageObject = Instantiate(prefabDamageLabel);
        damageObject.transform.parent = parent.transform;
        damageObject.transform.position = fromPos;
        damageObject.transform.localPosition += offset;
        damageObject.transform.localScale = scale;
        FlyDamage flyDamage = NGUITools.AddMissingComponent<FlyDamage>(damageObject);
        flyDamage.isTotal = true;
        flyDamage.scaleBase = scale;
        flyDamage.ShowDamage(damage);
    }


    /// <summary>
    /// For each property of the skill in use, a property with exactly one condition timed by Move,
    /// Round, Wave or Battle is queued on the sender as a DelayedSkill instead of being applied.
    /// Every other property has its conditions checked now, and its affects are applied if they
    /// pass. Nothing happens when skillUsing is null.
    /// </summary>
    protected void newBuffStatusFromPet(Pet sender)
    {
        SkillInfo_v2 ski = sender.skillUsing;
        if (ski != null)
        {
            foreach (SkillProperty_v2 aProperty in ski.Properties)
            {
                bool shouldApply = true;
                var isSingleCondition = aProperty.Conditions.Count == 1;
                if (isSingleCondition)
                {
                    var aCondition = aProperty.Conditions[0];
                    var whenConditionApplied = SkillDelayTiming(aCondition);
                    if (whenConditionApplied == SkillConditionUnit.Move
                    || whenConditionApplied == SkillConditionUnit.Round
                    || whenConditionApplied == SkillConditionUnit.Wave
                    || whenConditionApplied == SkillConditionUnit.Battle)
                    {
                        shouldApply = false;
                        // The queued entry holds the whole skill, not only this property, so each
                        // delayed property adds its own entry for it.
                        var temp = new DelayedSkill()
                        {
                            skill = ski,
                            when = whenConditionApplied
                        };
                        // The entry counts down from the condition's delay, and removeAfterActive
                        // marks it to be dropped once it fires.
                        temp.remain.Value = SkillDelayTurns(aCondition);
                        temp.removeAfterActive.Value = "true";
                        sender.delaySkill.Add(temp);
                    }
                }
                if (shouldApply == false)
                {
                    continue;
                }
                if (checkConditionProperties(sender, aProperty.Conditions, 0))
                {
                    checkAffectProperties(sender, aProperty.Affects, true);
                }
            }
        }
    }

    // 평타 대신 스킬을 쓰는 캐릭터가 이미 스킬을 쓰거나 막혔으면 다시
    virtual protected bool petSkipSkillPlay(Pet pet)
    {
        // A board still in GAME_WORKING refuses the cast, with no state changed.
        if (_gameState == GameState.GAME_WORKING)
        {
            return false;
        }

        // NOTE: 액션 취했으면 이제 justBattleIn이 아님.
        Mode.justBattleIn = false;

        // A blocked pet logs only the first of Silenced, Paralysis, Sleep, Restrict and IceSeal,
        // in that order, and the cast returns false.
        if (IsNagativeSkillBlockSkill(pet))
        {
            if (pet.negative.Silenced)
            {
                damageLog.Add(new JSONData("Silenced"));
            }
            else if (pet.negative.Paralysis)
            {
                damageLog.Add(new JSONData("Paralysis"));
            }
            else if (pet.negative.Sleep)
            {
                damageLog.Add(new JSONData("Sleep"));
            }
            else if (pet.negative.Restrict)
            {
                damageLog.Add(new JSONData("Restrict"));
            }
            else if (pet.negative.IceSeal)
            {
                damageLog.Add(new JSONData("IceSeal"));
            }

            pet.RestoreSkillCD();

            return false;
        }

        // RestoreSkillCD runs on both the blocked path and the cast path.
        pet.RestoreSkillCD();

        // NOTE: 일단 수치 계산은 즉시, 하지만 Effect는 나중에.
        // Pet Attack -> Field Effect -> Field Effect -> Field Effect -> HP Update -> Attackend -> Self Effect
        pet.PerpareAttack = true;

        // get skill properties
        var petSkillInfo = pet.runtimeSkill.skill;
        List<Pet> attackLog;
        // Damage is fixed here, before any animation; attackLog gives the targets, and each
        // target's DamageContainer waits in AttackOnTarget until HitFinish applies it.
        pet.CurrentSkillAttack = calculateCurrentSkillDamage(pet, petSkillInfo, out attackLog);

        pet.skillUsing = petSkillInfo;

        // 타겟을 미리 반환
        foreach (var target in attackLog)
        {
            // staff pet attack on target
            pet.AttackOnTarget[target] = PetAttack(pet, target, pet.CurrentSkillAttack);
            // AddUnqiue keeps each attacker only once in a target's list.
            target.whoAttackMe.AddUnqiue(pet);

            if (targetLog != null)
            {
                targetLog.Add(new JSONData(target.PetData.SerialId));
            }
        }

        // The chain attack starts again from the first target for this cast.
        chainAttackTargetIndex = 0;

        // Any cast with more than one target counts as AOE.
        pet.AOE = pet.AttackOnTarget.Count > 1 ? true : false;
        if (pet.CurrentSkillAttack != null)
        {
            // Without a skill attack, the rune comes from the pet's own property.
            pet.attackRune = (int)pet.CurrentSkillAttack.rune;
        }
        else
        {
            pet.attackRune = (int)pet.GetProperty(true);
        }


        if (pet.IsGod && isGuide == true)
        {
            modeTutorialGuide.HideFinger();
        }

        if (pet.PetData != null)
        {
            // This variant plays the short skill path instead of the cut-scene cast that
            // petSkillPlay uses.
            pet.SkipSkillPlay();
        }

        Mode.SkillCast(pet);

        // Skill Play State를 세팅
        playingSkill = true;
        // The flags are set before the state change so that the attacking state starts with the
        // cast marked as playing.
        _petCanCastSkill = false;
        pet.PerpareAttack = false;
        changeGameState(GameState.GAME_ATTACKING);
        FillBlocks(false);

        return true;
    }

    /// <summary>
    /// Same checks and damage setup as petSkillPlay, but it moves to GAME_ATTACKING without any
    /// tutorial, cut-scene, SkillCast notice, playingSkill flag or FillBlocks.
    /// </summary>
    virtual protected bool petSkillPlayNoAnimation(Pet pet)
    {
        if (_gameState == GameState.GAME_WORKING)
        {
            return false;
        }

        // NOTE: 액션 취했으면 이제 justBattleIn이 아님.
        Mode.justBattleIn = false;

        if (IsNagativeSkillBlockSkill(pet))
        {
            if (pet.negative.Silenced)
            {
                damageLog.Add(new JSONData("Silenced"));
            }
            else if (pet.negative.Paralysis)
            {
                damageLog.Add(new JSONData("Paralysis"));
            }
            else if (pet.negative.Sleep)
            {
                damageLog.Add(new JSONData("Sleep"));
            }
            else if (pet.negative.Restrict)
            {
                damageLog.Add(new JSONData("Restrict"));
            }
            else if (pet.negative.IceSeal)
            {
                damageLog.Add(new JSONData("IceSeal"));
            }

            pet.RestoreSkillCD();

            return false;
        }

        pet.RestoreSkillCD();

        // NOTE: 일단 수치 계산은 즉시, 하지만 Effect는 나중에.
        // Pet Attack -> Field Effect -> Field Effect -> Field Effect -> HP Update -> Attackend -> Self Effect
        pet.PerpareAttack = true;

        // get skill properties
        var petSkillInfo = pet.runtimeSkill.skill;
        List<Pet> attackLog;
        pet.CurrentSkillAttack = calculateCurrentSkillDamage(pet, petSkillInfo, out attackLog);

        pet.skillUsing = petSkillInfo;

        // 타겟을 미리 반환
        foreach (var target in attackLog)
        {
            // staff pet attack on target
            pet.AttackOnTarget[target] = PetAttack(pet, target, pet.CurrentSkillAttack);
            target.whoAttackMe.AddUnqiue(pet);

            if (targetLog != null)
            {
                targetLog.Add(new JSONData(target.PetData.SerialId));
            }
        }

        chainAttackTargetIndex = 0;

        pet.AOE = pet.AttackOnTarget.Count > 1 ? true : false;
        if (pet.CurrentSkillAttack != null)
        {
            pet.attackRune = (int)pet.CurrentSkillAttack.rune;
        }
        else
        {
            pet.attackRune = (int)pet.GetProperty(true);
        }

        changeGameState(GameState.GAME_ATTACKING);
        return true;
    }

    /// <summary>
    /// True if any one of the five statuses is on the pet.
    /// </summary>
    protected bool IsNagativeSkillBlockSkill(Pet pet)
    {
        return pet.negative.Silenced ||
                        pet.negative.Paralysis ||
                        pet.negative.Sleep ||
                        pet.negative.Restrict ||
                        pet.negative.IceSeal;
    }

    virtual protected bool petSkillPlay(Pet pet)
    {
        // Same entry check as the other cast methods: nothing is cast while the board is
        // GAME_WORKING.
        if (_gameState == GameState.GAME_WORKING)
        {
            return false;
        }

        // NOTE: 액션 취했으면 이제 justBattleIn이 아님.
        Mode.justBattleIn = false;

        if (IsNagativeSkillBlockSkill(pet))
        {
            if (pet.negative.Silenced)
            {
                // Each blocking status also shows its localized text; Restrict and IceSeal use
                // text keys that differ from the names they log.
                displayBuffText(Localization.Get("Silenced"), pet);
                damageLog.Add(new JSONData("Silenced"));
            }
            else if (pet.negative.Paralysis)
            {
                displayBuffText(Localization.Get("Paralysis"), pet);
                damageLog.Add(new JSONData("Paralysis"));
            }
            else if (pet.negative.Sleep)
            {
                displayBuffText(Localization.Get("Sleep"), pet);
                damageLog.Add(new JSONData("Sleep"));
            }
            else if (pet.negative.Restrict)
            {
                displayBuffText(Localization.Get("buff_restrict"), pet);
                damageLog.Add(new JSONData("Restrict"));
            }
            else if (pet.negative.IceSeal)
            {
                displayBuffText(Localization.Get("buff_ice"), pet);
                damageLog.Add(new JSONData("IceSeal"));
            }

            pet.RestoreSkillCD();

            return false;
        }

        pet.RestoreSkillCD();

        // NOTE: 일단 수치 계산은 즉시, 하지만 Effect는 나중에.
        // Pet Attack -> Field Effect -> Field Effect -> Field Effect -> HP Update -> Attackend -> Self Effect
        pet.PerpareAttack = true;

        // get skill properties
        var petSkillInfo = pet.runtimeSkill.skill;
        List<Pet> attackLog;
        pet.CurrentSkillAttack = calculateCurrentSkillDamage(pet, petSkillInfo, out attackLog);

        pet.skillUsing = petSkillInfo;

        // 타겟을 미리 반환
        foreach (var target in attackLog)
        {
            // staff pet attack on target
            pet.AttackOnTarget[target] = PetAttack(pet, target, pet.CurrentSkillAttack);
            target.whoAttackMe.AddUnqiue(pet);

            if (targetLog != null)
            {
                targetLog.Add(new JSONData(target.PetData.SerialId));
            }
        }

        chainAttackTargetIndex = 0;

        pet.AOE = pet.AttackOnTarget.Count > 1 ? true : false;
        if (pet.CurrentSkillAttack != null)
        {
            pet.attackRune = (int)pet.CurrentSkillAttack.rune;
        }
        else
        {
            pet.attackRune = (int)pet.GetProperty(true);
        }

        if (pet.IsGod == true && isGuide == true)
        {
            modeTutorialGuide.HideFinger();
        }

        var voice = string.Empty;
        if (pet.PetData != null)
        {
            // A player pet's cast hides the HP bars and top UI. A PVP simulation turns them
            // straight back on and skips the cast play, while otherwise the callback restores them
            // after the cut-scene.
            if (pet.IsPlayer)
            {
                activatePlayerHPBar(false);
                activateEnemyHPBar(false);
                _top_UI.SetActive(false);
            }

            if (m_IsPvPSimulation == true)
            {
                _top_UI.SetActive(true);
                activatePlayerHPBar(true);
                activateEnemyHPBar(true);
                pet.SkipSkillCastPlay();
            }
            else
            {
                pet.SkillCastPlay(ui.cutScene, _panel, () =>
                {
                    _top_UI.SetActive(true);
                    activatePlayerHPBar(true);
                    activateEnemyHPBar(true);
                });
            }

            //Pet 에 bSuperMoveReady 세팅 !! 추가
            pet.superAttackReadyPlay(false);
            // The voice file is chosen by the pet's pet_id.
            voice = string.Format("/voice/voice_skill_{0}.mp3", pet.PetData.pet_id);

            // 스킬을 사용하면 턴이 1 줄어든다.
            updateTurnUI();

            _top_field.GetComponent<Field>().darkPlay();
        }
        else if (pet.GodData != null)
        {
            // Coop battles and the guide always play the god animation, whatever the skip setting;
            // when it is skipped, OnClick_SkipAni runs at once and no voice is set.
            var shouldSkipGodSkillAnimation = Mode.skipGodSkillAni;

            if (IsCoopBattle)
            {
                shouldSkipGodSkillAnimation = false;
            }
            if (isGuide)
            {
                shouldSkipGodSkillAnimation = false;
            }

            pet.SkillCastAnimationPlay(shouldSkipGodSkillAnimation);
            if (shouldSkipGodSkillAnimation)
            {
                OnClick_SkipAni();
            }
            else
            {
                voice = string.Format("/voice/voice_skill_{0}.mp3", pet.GodData.pet_id);
            }
            _playerPetsGrid.gameObject.SetActive(false);
        }

        if (string.IsNullOrEmpty(voice) == false)
        {
            // Coop always plays the voice; otherwise it plays only when the skip setting for this
            // kind of caster, pet or god, is off.
            bool shouldSkipSkillAnimation = (!pet.IsGod && Mode.skipPetSkillAni) || (pet.IsGod && Mode.skipGodSkillAni);
            if (IsCoopBattle || !shouldSkipSkillAnimation)
            {
                SoundManger.Instance.PlayVoice(voice);
            }
        }

        Mode.SkillCast(pet);

        // Skill Play State를 세팅
        playingSkill = true;
        _petCanCastSkill = false;
        pet.PerpareAttack = false;
        changeGameState(GameState.GAME_ATTACKING);
        FillBlocks(false);

        return true;
    }

    /**
     * 가호 스킬(게임 로그 + 로컬 사용)
     */
    public void godPetSkillPlay(Pet god)
    {
        // The action entry is opened and added to battleLog before the cast, and affectLog is
        // reset so that the affects applied during this cast land in it. The entry is finished
        // even when the cast is refused.
        JSONNode godAction = this.AttackTurnLogStart(god);
        battleLog.Add(godAction);

        // GOD SKILL PLAY
        godAction["action"] = new JSONData("skill");
        affectLog = new JSONArray();

        if (petSkillPlay(god))
        {
            _skillOnBoard = false;

            god.skipCutScene = false;

            AttackStartUI();

            if (!god.IsEnemy)
            {
                // A player god's cast resets the godball's primary skill cooldown, turns its
                // button off, and in normal mode marks the god-skill mission.
                godball.PrimarySkillBranch.ResetCD();
                godball.SetPrimarySkillActive(false);

                if (this.Mode is BattleMode_Normal)
                {
                    modeNormal.missionMarker.hasUseGodSkill = true;
                }
            }

            SoundManger.PauseBackgroundMusic();

            _top_UI.SetActive(false);
            activateEnemyHPBar(false);
            activatePlayerHPBar(false);
            // The god's panel is shown for its animation; OnFinishedPetAnim hides it again on the
            // end events for a pet with GodData.
            god.transform.parent.gameObject.SetActive(true);
        }
        godAction["affect"] = affectLog;

        AttackTurnLogEnd(godAction);
    }

	protected internal void showTapFingerForSkillUserGuide()
	{
		// Only guide mode 990 from wave 2 on points a finger at the first player pet whose
		// cooldown is zero or less; nothing is shown if all enemies are dead or no pet is ready.
		if( isGuide && Mode is BattleMode_Guide990  && (int)Mode.wave >= 2  ) // 2 wave 셋팅, 튜토리얼 스킬 손가락 표시
		{
			if( isAllEnemyDead(false) ) 
			{
				// 적이 모두 죽으면 안표시
				return;
			}

			Pet pPetCanCast = null;
			foreach( var pet in _playerPets )
			{
				if( pet.GetSkillCD() <= 0 )
				{
					pPetCanCast = pet;
					break;
				}
			}

			if( pPetCanCast != null )
			{
				modeTutorialGuide.GuideSkill( pPetCanCast );
			}
		}
	}

    public void OnFinishedPetAnim(Pet sender, Spine.Event e)
    {
        // Every event is ignored once no enemy pets remain.
        if (_enemyPets.Count == 0) { return; }
        
        // The three end events apply a non-god's damage here; gods do it at EffectShowEnd.
        // HitFinish applies damage only once, so several end events for one attack do not stack.
        if (e.Data.Name == "AttackEnd" || e.Data.Name == "SkillCastEnd" || e.Data.Name == "SkipAniHit")
        {
            if (sender.IsGod == false)
            {
                HitFinish(sender);
            }

            if (sender.GodData != null)
            {
                sender.gameObject.transform.parent.gameObject.SetActive(false);
            }

            if (SoundManger.Instance.isBGMPause && !m_IsQuickPVPMode)
            {
                SoundManger.ResumeBackgroundMusic();
            }

            if (sender.IsEnemy == true && isGuide)
            {
                CheckLose();
            }

            // After a cut-scene the UI comes back, and a non-god goes on to AfterSkillCast.
            if (e.Data.Name == "SkillCastEnd")
            {
                if (ui != null)
                {
                    _top_UI.SetActive(true);
                    _panel.SetActive(true);
                    ui.btnSkipAni.gameObject.SetActive(false);
                }

                if (sender.IsGod == false)
                {
                    sender.StartCoroutine(AfterSkillCast(sender));
                }
            }
            else if (e.Data.Name == "AttackEnd")
            {
                if (sender.IsEnemy == false)
                {
                    // A player pet's normal attack resets its attack charge to zero.
                    this.SetPlayerAttackCharge(sender.PetData.SerialId, 0, true);
                    _lastAnimationName = e.Data.Name;
                }

                waitAttackNormal = false;
            }
        }
        else if (e.Data.Name == "AttackedEnd" || e.Data.Name == "CriticalAttackedEnd")
        {
            if (sender.IsEnemy == true && sender.IsDead() == true)
            {
                // A dead enemy's HP bar drains to zero over 0.3 seconds.
                sender._hpBarGuage.setProgress(0, 0.3f);
            }
        }
        else if (e.Data.Name == "Hit" || e.Data.Name == "CriticalHit")
        {
            // The event's Float is the share of the stored damage that this hit shows.
            HitPet(sender, e, e.Float);
        }
        else if (e.Data.Name == "Shake")
        {
            // e.Int picks the shake: 0 gives a vertical shake and 5 a horizontal one, both with
            // value 0.4 and range 18. Values 1 to 4 keep 1.5 and set ranges of 24, 48, 96 and 192.
            // Any other value keeps the last range, shaking in any direction.
            _pShakingScreen = 1.5f;
            _pShakeDirection = ShakeDirection.Anywhere;
            if (e.Int == 0 || e.Int == 5)
            {
                _pShakingScreen = 0.4f;
                _pShakeRange = 18f;
                if (e.Int == 0)
                {
                    _pShakeDirection = ShakeDirection.Vertical;
                }
                else
                {
                    _pShakeDirection = ShakeDirection.Horisonal;
                }
            }
            else if(e.Int == 1) { _pShakeRange = 24f; }
            else if(e.Int == 2) { _pShakeRange = 48f; }
            else if(e.Int == 3) {  _pShakeRange = 96f; }
            else if(e.Int == 4) {  _pShakeRange = 192f; }
        }
		else if( e.Data.Name == "Tackle" )
		{
			foreach( var target in sender.AttackOnTarget.Keys )
			{
				if( target == null ) { continue; }
				target.TacklePlay( e );
			}
		}
		else if( e.Data.Name == "SlowMotionOn" )
        {
            if (!m_IsQuickPVPMode)
            {
                // The floor of 0.1 stops an event Float of zero from freezing the game.
                Time.timeScale = Mathf.Max(e.Float, 0.1f);
            }
        }
        else if (e.Data.Name == "SlowMotionOff")
        {
            if (!m_IsQuickPVPMode)
            {
                // Returns to the chosen game speed rather than to 1.
                Time.timeScale = _current_game_speed;
            }
        }
        else if (e.Data.Name == "SkillEffectShow" || e.Data.Name == "SkipSkillEffect")
        {
			// SkillEffectShow plays only once per cast through effectPlayed, while SkipSkillEffect
			// always runs this block.
			if( sender.effectPlayed == false || e.Data.Name == "SkipSkillEffect" )
			{
                _top_UI.SetActive(true);
				_panel.SetActive(true);
			    ui.btnSkipAni.gameObject.SetActive(false);
			    if(_playerPetsGrid != null)
				    _playerPetsGrid.gameObject.SetActive(true);

				foreach( var pet in _enemyPets )
				{
					// PVP keeps enemy HP bars hidden but still shows their buff icons.
					if( pet != null && !IsPVPBattle )
					{
						pet.HPBarObject.SetActive( true );
						if( pet.BuffIconConainer != null )
						    pet.BuffIconConainer.gameObject.SetActive( true );
					}
					else if (pet != null && IsPVPBattle)
					{
						pet.HPBarObject.SetActive(false);
						if (pet.BuffIconConainer != null)
						    pet.BuffIconConainer.gameObject.SetActive(true);
					}
				}

				foreach( var pet in _playerPets )
				{
					if( pet != null && pet.BuffIconConainer != null )
					    pet.BuffIconConainer.gameObject.SetActive( true );
				}

                // NOTE : cutScene 보여주기.
                var effectName = string.Empty;
                // The event string, trimmed of line breaks at both ends, names the effect;
                // otherwise it is "skill" plus the god's pet_id or "Skill" plus the skill's
                // SkillID.
                if (string.IsNullOrEmpty(e.String) == false)
                {
                    effectName = e.String.TrimEnd('\r', '\n').TrimStart('\r', '\n');
                }
                else if (sender.IsGod)
                {
                    effectName = "skill" + sender.GodData.pet_id;
                }
                else
                {
                    effectName = "Skill" + sender.runtimeSkill.skill.SkillID;
                }

                {
                    var isResistSkip = false;
                    // A positive event Int marks the effect as skippable by resist.
                    if (e.Int>0)
                    {
                        isResistSkip = true;
                    }

                    // A PVP simulation plays no skill effect.
                    if (m_IsPvPSimulation == true)
                    { }
                    else
                        sender.SkillEffectPlay(effectName, _PetHoldPanel, isResistSkip);
                }
                sender.effectPlayed = true;
            }
		}
        else if (e.Data.Name == "EffectShowEnd")
        {
            if (sender.IsGod == true)
            {
                // A god's damage is applied here, after its effect, and AfterSkillCast runs on
                // this system rather than on the god.
                HitFinish(sender);
                skipCutScene = false;
                StartCoroutine(AfterSkillCast(sender));
            }
        }
        else if (e.Data.Name == "TransformEnd")
        {
            PetSerializedData_v2 pspd = sender.PetData;
            // The transformed pet is built from the sender's data with a fixed pet_id.
            pspd.pet_id = "1023";
            createPetPanelObject(pspd, !sender.IsEnemy, (PetPanel value) =>
            {
                var petPanel = value;
                // The new pet keeps the sender's standby position, tag and current HP.
                petPanel.setStandByPostion(sender._standbyPosition);
                Pet createPet = petPanel._petObject.GetComponent<Pet>();
                createPet._tag = sender._tag;
                createPet.setHP(sender.GetHP());

                if (sender.IsEnemy)
                {
                    // For an enemy, the new pet replaces the old one in _enemyPets, the old panel
                    // is destroyed, and the new pet's cooldown is raised by one.
                    _enemyPets.Remove(sender);
                    Destroy(sender.gameObject.transform.parent.gameObject);
                    _enemyPets.Add(createPet);
                    createPet.setIsEnemy(true);
                    createPet.IncSkillCD(1, false);
                    updateTurnUI();
                }

                createPet.IdlePlay();

                // The next round starts only once the new panel exists, inside this callback.
                nextRound();
            });
        }
        else if (e.Data.Name == "DieEnd")
        {
            // The enemy's panel is hidden once its death animation ends.
            KillEnemey(sender);
        }
    }

    /// <summary>
    /// Lets a Death buff keep a killing blow from taking the last HP. The HP that counts is the
    /// team's shared HP for player pets and in PVP, else the victim's own HP; only the victim's
    /// own Death buffs that accept this hit are asked.
    /// </summary>
    protected void DamageOnUndead(Pet attacker, Pet victim, bool isSkill, ref int damage)
    {
        if (victim == null)
        {
            return;
        }
        // remainHp is rounded up, so 0.2 HP counts as 1.
        int remainHp;
        if (victim.IsEnemy && !IsPVPBattle)
        {
            remainHp = Mathf.CeilToInt(victim.GetHP());
        }
        else
        {
            remainHp = Mathf.CeilToInt(victim.IsEnemy ? currentMode.GetEnemyHP() : currentMode.GetPlayerHP());
        }
        foreach (BuffPositive.Death death in victim.GetAllBuffs<BuffPositive.Death>())
        {
            // Each buff that accepts the hit may lower damage in turn, so later buffs see the
            // damage already reduced by earlier ones.
            if (death.IsUndead(attacker, victim, damage, isSkill))
            {
                death.ReduceDamage(remainHp, ref damage);
            }
        }
    }

    /// <summary>
    /// Works out what one attack of attacker does to target, keeping whether it is a skill on the
    /// attack so that the flat bonus of normal attacks applies only to them.
    /// </summary>
    protected DamageContainer PetAttack(Pet attacker, Pet target, CurrentRoundAttack attack, bool isSkill = true)
    {
        if (attack == null)
        {
            // A null attack gives the target an empty container, so it takes nothing later.
            return DamageContainer.Empty();
        }
        attack.isSkillAttack = isSkill;
        return calculateFinalDamage(attack, target, attacker);
    }

    /// <summary>
    /// One Hit event of an attack animation: every living target plays its hit, and shows the
    /// share of its damage that this hit stands for (the event's Float; 0 shows no number). The HP
    /// is taken once, in HitFinish.
    /// </summary>
    protected void HitPet(Pet sender, Spine.Event e, float ratio)
    {
        // The skill attack is used while the caster plays a skill, and its normal attack
        // otherwise.
        CurrentRoundAttack attack = sender.IsSkillPlaying ? sender.CurrentSkillAttack : sender.CurrentNormalAttack;
        BlockType rune = attack != null ? attack.rune : sender.GetProperty();
        foreach (var hit in sender.AttackOnTarget)
        {
            Pet target = hit.Key;
            if (target == null || !target.IsAlive())
            {
                // Dead or missing targets neither animate nor show a number.
                continue;
            }
            target.AttackedPlay(e, rune, hit.Value.isCrit);
            if (ratio > 0f)
            {
                // A stored damage of 250 with ratio 0.3 shows 75; the hit ratios are not checked
                // against the whole, and the total is shown by HitFinish.
                displayDamage(target, Mathf.CeilToInt(hit.Value.damage * ratio), false, false, hit.Value.isCrit, hit.Value.isBlock);
            }
        }
    }

    /// <summary>
    /// The end of an attack (or its skipped animation): each target takes the damage stored for
    /// it, once, and the attack counts as finished. A guild raid sends the damage to the server.
    /// </summary>
    protected void HitFinish(Pet sender)
    {
        if (sender.AttackFinished)
        {
            return;
        }
        // The loop walks a copy, since changing a Dictionary while enumerating it throws.
        foreach (var hit in new List<KeyValuePair<Pet, DamageContainer>>(sender.AttackOnTarget))
        {
            Pet target = hit.Key;
            if (target == null || target.IsDead())
            {
                continue;
            }
            // The number shown is the amount damageOnPet returns, after Death buffs, not the
            // stored value.
            float dealt = damageOnPet(sender, target, hit.Value.damage);
            displayDamage(target, Mathf.CeilToInt(dealt), true, false, hit.Value.isCrit, hit.Value.isBlock);
            // The team's highest hit of the battle, stored in the player's meta at the end.
            if (!sender.IsEnemy)
                Mode.damageHighest = Mathf.Max(Mode.damageHighest, Mathf.CeilToInt(dealt));
        }
        GuildRaidSendDamage(sender);
        // Set after every target is done; any later end event for this attack returns at once.
        sender.AttackFinished = true;
    }

    /// <summary>
    /// The death fade of an enemy is over: its panel leaves the field (the pet destroys it later).
    /// </summary>
    protected void KillEnemey(Pet sender)
    {
        // Only an enemy that still has a parent panel is hidden.
        if (sender != null && sender.IsEnemy && sender.transform.parent != null)
        {
            sender.transform.parent.gameObject.SetActive(false);
        }
    }
}
