/*
 * Applies and refreshes a battle's passive buffs and skill buffs. CheckPassiveSkills rebuilds each
 * side's passives from scratch. It strips removable passives, adds guild-building attack bonuses,
 * re-runs passive skills whose conditions hold, and then ticks delayed skills. Skill affects reach
 * pets through checkAffectProperties, which wraps each property in a callback that sends the buff
 * to enemies, clan members or allies, mostly through AddBuff; AddBuff sets the buff up, adjusts
 * its duration and timing, and refreshes the icons. The fields peopleInTurn and checkBuffCount
 * persist across calls to stagger and cap effect displays, while sounds are queued during a call
 * and played at its end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using GameEngine_Pet;
using GameEngine_Pet.Skill;
using GameEngine_Battle;
using SimpleJSON;


public partial class CoreGameSystem : MonoBehaviour
{
    /// <summary>
    /// For each guild building entry, the Addition value is floored to an int and becomes an attack
    /// buff for one block colour, keyed by the entry id "7" to "11"; any other key, or an Addition
    /// of zero, gives nothing. For example, 2.7 gives v = 2 and a positive buff, and -1.5 gives v =
    /// -2 and a negative one, since FloorToInt rounds down. The sign comes from the float before
    /// flooring, so 0.4 still gives a positive buff with v = 0.
    /// </summary>
    protected void checkGuildAddtionEffect(Dictionary<string, GuildBuildingItem> dict, IEnumerable<Pet> team)
    {
        if (dict == null) return;
        List<GameEngine_Pet.Skill.Status_Buff> guildBufflist = new List<GameEngine_Pet.Skill.Status_Buff>();

        foreach (KeyValuePair<string, GuildBuildingItem> pair in dict)
        {
            float guildAdditionValue = (float)pair.Value.Addition;
            int guildAdditionValueInt = Mathf.FloorToInt(guildAdditionValue);
            int sgn = guildAdditionValue.CompareTo(0);
            if (sgn == 0) continue;


            GameEngine_Pet.Skill.Status_Buff guildBuff = null;

            switch (pair.Key)
            {
                case "7":    // 紅玉の守護布陣 
                    guildBuff = new GameEngine_Pet.Skill.BuffAttack() { u = 1, v = guildAdditionValueInt, block = BlockType.COLOR_RED, affectId = 49 };
                    break;
                case "8":    // 蒼玉の守護布陣 
                    guildBuff = new GameEngine_Pet.Skill.BuffAttack() { u = 1, v = guildAdditionValueInt, block = BlockType.COLOR_BLUE, affectId = 50 };
                    break;
                case "9":    // 翠玉の守護布陣 
                    guildBuff = new GameEngine_Pet.Skill.BuffAttack() { u = 1, v = guildAdditionValueInt, block = BlockType.COLOR_GREEN, affectId = 51 };
                    break;
                case "10":   // 黄玉の守護布陣 
                    guildBuff = new GameEngine_Pet.Skill.BuffAttack() { u = 1, v = guildAdditionValueInt, block = BlockType.COLOR_YELLOW, affectId = 52 };
                    break;
                case "11":   // 暗玉の守護布陣 
                    guildBuff = new GameEngine_Pet.Skill.BuffAttack() { u = 1, v = guildAdditionValueInt, block = BlockType.COLOR_DARK, affectId = 53 };
                    break;
            }

            if (guildBuff != null)
            {
                // Guild buffs are passive and hidden from the detail view. The sign decides
                // whether they count as a buff or a debuff, and a zero sign never reaches this
                // point.
                guildBuff.showOnDetail = false;
                guildBuff.isEffect = true;
                guildBuff.isPassive = true;
                guildBuff.isPositive = sgn > 0;
                guildBuff.isNegative = sgn < 0;
                guildBufflist.Add(guildBuff);
            }
        }

        if (guildBufflist.Count > 0)
        {
            // サウンド再生用リスト
            List<SoundManger.SoundEffectType> guildBuffSound = new List<SoundManger.SoundEffectType>();
            // 再生フラグ
            bool needPlaySound = false;

            foreach (GameEngine_Pet.Skill.Status_Buff guildBuff in guildBufflist)
            {
                // サウンド再生対象を選定
                GameEngine_Pet.Skill.SkillAffectBuff_v2 af = guildBuff.GetBuffAffect();
                // The sound is chosen by the icon id of the buff's affect, compared without case.
                // Icon ids other than s1 to s4 queue no sound, but the buff is still given.
                switch (af.IconId.ToLower())
                {
                    case "s1":  // 攻撃アップ
                        { guildBuffSound.AddUnqiue(SoundManger.SoundEffectType.battle_buff01); }
                        break;

                    case "s2":  // 攻撃ダウン
                        { guildBuffSound.AddUnqiue(SoundManger.SoundEffectType.battle_debuff01); }
                        break;

                    case "s3":  // 防御アップ
                        { guildBuffSound.AddUnqiue(SoundManger.SoundEffectType.battle_buff02); }
                        break;

                    case "s4":  // 防御ダウン
                        { guildBuffSound.AddUnqiue(SoundManger.SoundEffectType.battle_debuff02); }
                        break;
                }

                // 各ペットにバフを付与
                foreach (Pet pet in team)
                {
                    pet.AddBuffPassive(guildBuff);
                    // The flag is raised only when the team has at least one pet, so an empty team
                    // plays nothing.
                    needPlaySound = true; // 一回でもバフが実施されていたら立てる
                }
            }

            // バトル開始時のバフ・デバフ以外
            if(isInitBattle == false)
            {
                // Sounds play only while isInitBattle is false and some buff was given; the buffs
                // themselves are applied either way.
                if (needPlaySound)
                {
                    foreach (var item in guildBuffSound)
                    {
                        SoundManger.PlaySound(item);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Clears blockDestroyPassive, then rebuilds the player side's passives first and the enemy
    /// side's second.
    /// </summary>
    protected void CheckPassiveSkills()
	{
		blockDestroyPassive.Clear ();

		CheckPassiveSkills (true);
		CheckPassiveSkills (false);
    }

	/// <summary>
	/// Builds the side's team, plus its god pet when there is one, then drops every passive buff
	/// not marked dontRemove, so that re-applying passives below does not stack them on top of the
	/// old ones.
	/// </summary>
	protected void CheckPassiveSkills(bool isPlayer)
	{		
		List<Pet> team = new List<Pet>(GetTeam (isPlayer, !isPlayer, true));
		if (isPlayer) {
			if (_godPet != null)
				team.Add(_godPet);
		} else if (_enemyGodPet != null)
			team.Add(_enemyGodPet);
				
		foreach(Pet p in team)
		{
			// The index only advances when an entry is kept, because RemoveAt shifts the next
			// entry into slot i.
			for(int i = 0; i < p.buffPassive.Count;)
			{
				if (!p.buffPassive[i].dontRemove)
					p.buffPassive.RemoveAt(i);
				else
					i++;
			}
		}
		
		// ギルド施設補正効果
		if (isPlayer && !IsCoopBattle && playerGuild != null && playerGuild.Count > 0)
		{
            // Guild bonuses go to the player side outside coop battles and to the enemy side only
            // in PVP. They are given to the team from GetPlayerTeam or GetEnemyTeam, not to the
            // list built above.
            checkGuildAddtionEffect(playerGuild, GetPlayerTeam(true));
		}

		if ( ! isPlayer && IsPVP && enemyGuild != null && enemyGuild.Count > 0)
		{
            checkGuildAddtionEffect(enemyGuild, GetEnemyTeam(true));
		}

        // Passive skills are re-applied before delayed skills are ticked, both on the same team
        // list.
        CheckPassiveSkills(team);
		CheckDelayedSkills (team);
	}
		
	/// <summary>
	/// Applies each passive skill of each pet in battle when the skill has no conditions or all of
	/// them pass with unit id 99. Affects go out with showBuff false and isPassive true, so they
	/// take the passive path through AddBuff.
	/// </summary>
	protected void CheckPassiveSkills(List<Pet> list)
	{
		foreach(Pet pet in list)
		{
			if(pet != null && pet.InBattle())
			{
				//注意.CheckPassiveSkillは吹き飛び状態でもかかる
				foreach(SkillProperty_v2 sk in this.GetPassiveSkills(pet))
				{
                    if (sk.Conditions.Count <= 0 || checkConditionProperties(pet, sk.Conditions, 99))
						checkAffectProperties (pet, sk.Affects, false, true);
				}
			}
		}
	}

    /// <summary>
    /// Lazy iterator that first yields the pet's own skills of type SKILL_TYPE_PASSIVE_TEAM,
    /// skipping ids with no property data. It then yields every property of each Passive-category
    /// sync skill whose skill data has at least one property. Nothing is read until the caller
    /// enumerates it.
    /// </summary>
    protected System.Collections.Generic.IEnumerable<SkillProperty_v2> GetPassiveSkills(Pet pet)
    {
        // ペット本体の持つパッシブスキルを返す
        foreach(var skill_id in pet.GetSkillIds())
        {
            SkillProperty_v2 p = SkillData_v2.Instance.GetSkillPropertyFromPetId(pet.petId, skill_id);
            if (p != null && p.Type.ID == EPetSkill.SKILL_TYPE_PASSIVE_TEAM)
                yield return p;
        }

        // シンクロスキル由来のパッシブスキルを返す
        foreach(var skill in pet.syncSkillEffects.Where(x=>x.lignType==SyncSkill.CategoryType.Passive && x.skillData!=null && x.skillData.Properties.Count>0))
        {
            foreach(var property in skill.skillData.Properties)
                    yield return property;
        }
    }
	
	/// <summary>
	/// Ticks delayed skills: while moves remain the unit is Move, and once MoveGetRemain is zero or
	/// less it is Round.
	/// </summary>
	protected void CheckDelayedSkills(List<Pet> list)
	{
		SkillConditionUnit conditionUnit = SkillConditionUnit.Move;
		if (MoveGetRemain () <= 0)
			conditionUnit = SkillConditionUnit.Round;
		
		foreach(Pet pet in list)
		{
			if(pet != null && pet.InBattle())
			{
				//注意.delayedSkillは吹き飛び状態時にはかからない
				for (int i = 0; i < pet.delaySkill.Count;)
				{
					// A skill with remain above zero fires each property whose conditions pass for
					// the current unit. When removeAfterActive is the string "true", its remain
					// drops to 0, but the skill's later properties are still checked in this pass.
					DelayedSkill sk = pet.delaySkill[i];
                    int remain = (int)sk.remain;
                    if (remain > 0)
					{
						foreach (SkillProperty_v2 pro in sk.skill.Properties)
						{
							if(checkConditionProperties(pet, pro.Conditions, (int)conditionUnit))
							{
								checkAffectProperties(pet, pro.Affects, true);
								if(sk.removeAfterActive=="true")remain = 0;
							}
						}
					}
					// remain only counts down when the skill's when unit matches the current one;
					// the skill is then removed at zero or below, or has the new count written
					// back. For example, remain 2 with when Move becomes 1 on a Move tick, is
					// removed on the next Move tick, and stays 2 on a Round tick.
					if(sk.when == conditionUnit)remain--;
					if (remain <= 0)
					{
						pet.delaySkill.RemoveAt(i);
					}
					else
                    {
                        sk.remain.Value = remain;
						i++;
					}
				}
			}
		}
	}

    /// <summary>
    /// All conditions must pass: the result starts true, each check is and-ed in, and the loop
    /// stops at the first failure, so an empty list passes. A condition type not matched below
    /// leaves b false and fails the whole list.
    /// </summary>
    protected bool checkConditionProperties(Pet sender, List<EffectProperty_v2> conditions, int unitId = 0)
    {
        bool isCan = true;
        SkillConditionUnit unit = (SkillConditionUnit)(unitId);

        foreach (EffectProperty_v2 pro in conditions)
        {
            bool b = false;
            if (pro.Type.ID == EPetSkill.SKILL_TYPE_CHARS_ON_STAGE) //場にゲンパツor真理キャラがいる時
            {
                // This condition is checked during passive evaluation or when unitId equals its
                // first affect unit; otherwise it fails.
                b |= unit == SkillConditionUnit.Passive;
                b |= unitId == pro.AffectUnits[0].ID;
                if (b)
                {
                    // Faction 1 counts the sender's own side and any other value counts the
                    // opposite side. A type of 5 or more counts every pet; otherwise only pets
                    // with a matching property count. The condition holds while the count is below
                    // the first affect value, so 2 matches against a value of 3 pass and 3 fail.
                    List<Pet> list1 = (pro.AffectFactions[0].ID == 1) ? (sender.IsEnemy ? _enemyPets : _playerPets) : (sender.IsEnemy ? _playerPets : _enemyPets);

                    int type = CoreGameHelper.BlockTypeIntFromPropertyId(pro.AffectPropertys[0].ID);
                    int count = 0;
                    foreach (Pet p in list1)
                    {
                        if (type >= 5 || type == (int)p.GetProperty(true))
                        {
                            count++;
                        }
                    }
                    b &= count < pro.AffectValues[0].Value;
                }
            }
            else if (pro.Type.ID == EPetSkill.SKILL_TYPE_ROUND_PET_STATUS)
            {
                // Passes only for a positive unit id equal to the condition's first affect unit.
                if (unitId > 0 && unitId == pro.AffectUnits[0].ID)
                {
                    b = true;
                }
            }
            else if (pro.Type.ID == "31")//最下段(Lv1~3)が蒼玉 をチェック
            {
                // Passes only when the unit id is 4.
                if (unitId > 0 && unitId == 4)
                {
                    b = true;
                }
            }
            else if (pro.Type.ID == EPetSkill.SKILL_TYPE_ACTION_DEL_GLYPH) //プレイヤーが指定ブロックを消した時
            {
                // The remaining condition types are delegated to the SCC helpers, each given the
                // property and the unit.
                b = SCC101(pro, unit);
            }
            else if (pro.Type.ID == EPetSkill.SKILL_TYPE_TEAM_PROPERTY) //味方チームに指定属性キャラがいる時
            {
                b = SCC102(pro, unit);
            }
            else if (pro.Type.ID == EPetSkill.SKILL_TYPE_COMBO_IN_ROUND) //combo数達成時
            {
                b = SCC105(pro, unit);
            }
            else if (pro.Type.ID == EPetSkill.SKILL_TYPE_BLOCK_DEL_COUNT_ONCE)  //指定ブロック●●個以上消した時
            {
                b = SCC108(pro, unit);
            }
            else if (pro.Type.ID == EPetSkill.SKILL_TYPE_GLYPH_DEL_EVERY)
            {
                // This helper returns a number, and any value above zero passes.
                b = SCC109(pro, unit) > 0;
            }
            else if (pro.Type.ID == EPetSkill.SKILL_TYPE_GLYPH_DEL_ONCE)    //指定ブロック●●個以上消した時
            {
                b = SCC110(pro, unit);
            }
            else if (pro.Type.ID == EPetSkill.SKILL_TYPE_BLOCK_DEL_2_PROP)
            {
                b = SCC111(pro, unit);
            }
            else if (pro.Type.ID == EPetSkill.SKILL_TYPE_BLOCK_DEL_4_PROP)
            {
                b = SCC112(pro, unit);
            }


            isCan &= b;
            if (!isCan)
                break;
        }
        return isCan;
    }
    /// <summary>
    /// Sets the buff up for pet and adds it; a non-passive buff is always shown, while a passive
    /// one is shown only when showBuff is true. Does nothing when pet or buff is null. sender is
    /// read for StatusLimit buffs and, outside PVP, for the timing flags, so it must be non-null in
    /// those cases.
    /// </summary>
    public void AddBuff(Pet sender, Pet pet, GameEngine_Pet.Skill.Status_Buff buff, bool showBuff = true, bool isPassive = false)
	{
		if (pet == null || buff == null)
			return;
        
        buff.Setup(this, pet, isPassive);
		pet.AddBuff (buff, showBuff || !isPassive, true);
        
		// A limited buff's remain is lengthened first by the sender's kizuna boost, when
		// kizunaOpen is set, and then by the cdExtend of each BuffEffectExtend on the sender. For
		// example, remain 3 with two extend buffs of cdExtend 1 and no kizuna gives 5.
		if (buff is StatusLimit) {
			StatusLimit limit = buff as StatusLimit;
			
			if (sender.kizunaOpen) {
				limit.remain = (int)limit.remain + KizunaAffect.AffectSkill.GetBoost<KizunaAffect.AffectSkill.BuffTiming> (sender, (int)limit.remain);
			}
		}

		if (buff is StatusLimit) {
			StatusLimit limit = buff as StatusLimit;
			
            foreach(var buffExtend in sender.GetAllBuffs<GameEngine_Pet.Skill.BuffEffectExtend>(true, true, true))
            {
                limit.remain = (int)limit.remain + buffExtend.cdExtend;
            }
		}

		if (buff is StatusPetProperty) {
			pet.GetProperty(true);	//	強制的に属性（ペット名マスター変換）
		}
		if (buff is BuffHidden) {
			BuffHidden hidden = buff as BuffHidden;
			hidden.Hide();
		}
		// Only non-passive buffs marked isEffect are activated here; passive ones are added
		// without activation.
		if (!isPassive && buff.isEffect) {
			buff.ActiveBuff(buff.isEffect);
		}
		
        // Outside PVP, FirstMove and FirstRound are both set to whether the sender is an enemy.
        if( IsPVP )
        {
            // 対人戦では、ターンは関係無く、時間経過で解除される
            buff.FirstMove = buff.FirstRound = false;
        }
        else
        {
    		//	発動したチームを更新
    		buff.FirstMove = buff.FirstRound = sender.IsEnemy;
        }
        
        pet.rebuildBuffIcons();
	}

    /// <summary>
    /// True only for a fixed set of 25 affect ids.
    /// </summary>
    private bool IsCopyableBuff(GameEngine_Pet.Skill.Status_Buff buff)
    {
        return (buff.affectId == 9)
            || (buff.affectId == 12)
            || (buff.affectId == 23)
            || (buff.affectId == 24)
            || (buff.affectId == 25)
            || (buff.affectId == 26)
            || (buff.affectId == 33)
            || (buff.affectId == 34)
            || (buff.affectId == 35)
            || (buff.affectId == 36)
            || (buff.affectId == 57)
            || (buff.affectId == 70)
            || (buff.affectId == 138)
            || (buff.affectId == 137)
            || (buff.affectId == 136)
            || (buff.affectId == 135)
            || (buff.affectId == 134)
            || (buff.affectId == 100)
            || (buff.affectId == 98)
            || (buff.affectId == 101)
            || (buff.affectId == 99)
            || (buff.affectId == 118)
            || (buff.affectId == 119)
            || (buff.affectId == 117)
            || (buff.affectId == 120)
            ;
    }

    /// <summary>
    /// Rebuilds the buff for copycat through BuffFromID with the same affect id, v and u, then
    /// copies its remaining count and timing unit. Types other than the five handled here give
    /// null.
    /// </summary>
    private GameEngine_Pet.Skill.StatusLimit CopyLimitedBuff(GameEngine_Pet.Skill.Status_Buff buff, Pet sender, Pet copycat)
    {
        StatusLimit ret = null;
        if(buff is BuffAttackDamage)
        {
            BuffAttackDamage b = buff as BuffAttackDamage;
            ret = BuffFromID(sender, copycat, buff.affectId, (float)b.v, (int)b.u);
            ret.SetTiming(b.GetRemain(), b.when);
        }
        else if(buff is BuffSelfDamage)
        {
            BuffSelfDamage b = buff as BuffSelfDamage;
            ret = BuffFromID(sender, copycat, buff.affectId, (float)b.v, (int)b.u);
            ret.SetTiming(b.GetRemain(), b.when);
        }
        else if(buff is Buff205)
        {
            Buff205 b = buff as Buff205;
            // Buff205 passes v times 100 to BuffFromID, so a v of 0.25 becomes 25.
            ret = BuffFromID(sender, copycat, buff.affectId, (float)b.v*100.0f, (int)b.u);
            ret.SetTiming(b.GetRemain(), b.when);
        }
        else if(buff is BuffAbility)
        {
            BuffAbility b = buff as BuffAbility;
            ret = BuffFromID(sender, copycat, buff.affectId, (float)b.v, (int)b.u);
            ret.SetTiming(b.GetRemain(), b.when);
        }
        else if (buff is BuffSelfDamageFromClan)
        {
            BuffSelfDamageFromClan b = buff as BuffSelfDamageFromClan;
            ret = BuffFromID(sender, copycat, buff.affectId, (float)b.v, (int)b.u);
            ret.SetTiming(b.GetRemain(), b.when);
        }
        return ret;
    }
	
	/// <summary>
	/// Applies every property of a skill from sender. Properties whose type id is not an integer
	/// are skipped; the rest are logged to affectLog when the call is not passive. Each is then
	/// handed to the other checkAffectProperties overload with a callback that decides how each new
	/// buff reaches its receiver. Afterwards mirror buffs are resolved for every pet, JustAdd is
	/// cleared, and queued sounds play.
	/// </summary>
	protected void checkAffectProperties(Pet sender, List<EffectProperty_v2> properties, bool showBuff = true, bool isPassive = false)
	{
		bool isPlayProcess = true;
		List<string> buffSound = new List<string> ();
		
        int affectId = 0;
        // Resolves the visible mirror buffs on a living receiver, skipping receivers for which
        // Pet.IsBattlePet is true. For each mirror whose caster is alive, it gathers pets of the
        // side the receiver is not on whose GetCountPartnerMirrorPet is below 1. After a delay of
        // the mirror's remain in seconds, it zeroes remain, re-adds the mirror to the receiver and
        // adds it unshown to each gathered pet.
        Action<Pet> buffMirrorFunction = (reciever) =>
        {
            if( Pet.IsBattlePet(reciever.petId) )return;
            if (reciever.IsAlive())
            {
                List<BuffMirrorBuff> mirrorBuffs = reciever.GetAllBuffs<BuffMirrorBuff>().Where(x => x.visible).ToList();//鏡の場合重ね掛けはしない
                if (mirrorBuffs.Count > 0)
                {
                    foreach (BuffMirrorBuff buff in mirrorBuffs)
                    {
                        Pet mirrorSender = _battle.FindPetData(buff.buffCaster.IsPlayer, buff.buffCaster.GetUniqueId());
                        if (mirrorSender.IsAlive())
                        {
                            Dictionary<string, Pet> mirrorPets = new Dictionary<string, Pet>();
                            // A receiver missing from _playerPets gathers player pets, and one in
                            // it but missing from _enemyPets gathers enemy pets. The dictionary
                            // keyed by id keeps each pet once.
                            if (_playerPets.Find(x => x.GetId() == reciever.GetId()) == null)
                            {
                                foreach (Pet p in _playerPets)
                                {
                                    if (!mirrorPets.ContainsKey(p.GetId()) &&
                                        RuleExtension.GetCountPartnerMirrorPet(p.GetId(), IsPVP, false) < 1)
                                        mirrorPets.Add(p.GetId(), p);
                                }
                            } else if (_enemyPets.Find(x => x.GetId() == reciever.GetId()) == null) {
                                foreach (Pet p in _enemyPets)
                                {
                                    if (!mirrorPets.ContainsKey(p.GetId()) &&
                                        RuleExtension.GetCountPartnerMirrorPet(p.GetId(), IsPVP, true) < 1)
                                        mirrorPets.Add(p.GetId(), p);
                                }
                            }

                            int mirrorTimes = (int)((StatusLimit)buff).remain;
                            // Hiding the mirror first keeps later calls, such as the pass over
                            // every team at the end, from scheduling it again, because only
                            // visible mirrors are taken.
                            buff.visible = false;
                            After(mirrorTimes, () =>
                            {
                                StatusLimit statusLimit = buff as StatusLimit;
                                statusLimit.remain = 0;
                                reciever.AddBuff(statusLimit);
                                foreach (Pet p in mirrorPets.Values)
                                {
                                    AddBuff(mirrorSender, p, statusLimit, false);
                                }
                            });

                        }
                    }
                }
            }
        };

        var petWithBuffMirror = new List<Pet>();
        // Only player senders outside PVP look for enemies holding a mirror buff.
        if (sender.IsPlayer && !IsPVP)
        {
            petWithBuffMirror = _enemyPets.Where(x => x != null && x.IsAlive() && x.AnyBuff<BuffMirrorBuff>(true, true, true, null)).ToList();
        }
        
        foreach (EffectProperty_v2 pp in properties)
        {
            if (!int.TryParse(pp.Type.ID, out affectId))
                continue;
        		if (!isPassive && affectLog != null)
                {
                    affectLog.Add(new JSONData(pp.Type.ID));
                }
			Action<Pet, GameEngine_Pet.Skill.Status_Buff> processorBeforeAction = (Pet reciever, GameEngine_Pet.Skill.Status_Buff newBuff) => {
				//  バフ掛け処理

                //  ギルド施設由来の発動条件をチェック
                if (newBuff is PreActionBuff)
                { 
                    var preAction = (PreActionBuff)newBuff;
                    // A PreActionBuff applies only when its side matches the sender's. For senders
                    // that are neither PVP nor coop bosses, its boss flag must match too;
                    // otherwise the buff is dropped.
                    if(sender.IsPVPBoss() || sender.IsCoopBoss())
                    {
                        if (preAction.IsPlayer() != sender.IsPlayer)
                            return;
                    }
                    else
                    {
                        if (preAction.IsPlayer() != sender.IsPlayer || preAction.IsBoss() != sender.IsBoss(_battle.boss != null))
                            return;
                    }
                }

                // Limited buffs on non-player receivers take the enemy path, clan self-damage
                // buffs on non-player receivers take the clan path, and all others go straight to
                // the receiver.
                bool addToEnemy = newBuff is StatusLimit && !reciever.IsPlayer;
                bool useClanBuff = newBuff is BuffSelfDamageFromClan && !reciever.IsPlayer;
                if (addToEnemy)
				{
					StatusLimit newBuff0 = (StatusLimit)newBuff;
					// On the enemy path, a copy is applied once per BuffEffectEnemyDebuff the
					// sender holds, so a sender with none gives the receiver nothing. When the
					// original is a buff, the copy is replaced by the result of
					// BuffTiming.BuffOrDebuff, and affect 9 with u 1 lasting 99 is cut to one
					// round.
					foreach (GameEngine_Pet.Skill.BuffEffectEnemyDebuff debuff in sender.GetAllBuffs<GameEngine_Pet.Skill.BuffEffectEnemyDebuff>()) {
                        GameEngine_Pet.Skill.StatusLimit buff = CopyLimitedBuff(newBuff, sender, reciever);
						if(((StatusLimit)newBuff).IsBuff()){
							buff = BuffTiming.BuffOrDebuff(sender, (StatusLimit)newBuff);
						}
                        if (buff.affectId == 9 && ((BuffAbility)buff).u == 1 && ((BuffAbility)buff).GetRemain() == 99)
                        {
                            buff.SetTiming(1, SkillConditionUnit.Round);
                        }
						//経験値や虹追加などの条件付発動のスキルは、敵には影響しない。
						//Mirrorの場合重ね掛けされないらしいので、上位の置き換えで実装しておく
						buffMirrorFunction (reciever);
						AddBuff (sender, reciever, buff, showBuff);

                        // The applied copy's addition is written back to the original buff.
                        newBuff0.addition = buff.addition;

                        // The copy is already added when this cap is reached; only further copies
                        // and their staged displays stop. For example, with peopleInTurn 1.0 and
                        // checkBuffCount 8, 1 + 40 exceeds 40 and the loop ends.
                        if (peopleInTurn + 5f * checkBuffCount > 40f) //20人ごとに5秒ずつ追加、最大40秒
							break;
						checkBuffCount++;
						
						if (buff.isEffect) {
							List<string> stringList = new List<string>();
							joinStringToParentheses(ref stringList, debuff.iconId);
							// peopleInTurn is read when the display is scheduled, and each effect
							// pushes the next one 0.5 seconds later. Copies that are not effects
							// only queue a sound and end the loop after the first copy.
							After (peopleInTurn, () => {
								ActiveBuff (debuff, reciever, stringList, 0.0, () => {
									buff.ActiveBuff (true);
								});
							});
							peopleInTurn += 0.5f;
						}else{
							AddSoundEffect(buff.GetBuffAffect().IconId, buffSound);
							break;
						}
					}
				} 
                else if(useClanBuff)
                {
                    // The clan path gives buffs to player pets, not to the receiver. For each clan
                    // skill modifier of each player pet, every affect whose type id matches the
                    // clan buff's affect id yields a self-damage buff with u 1 and v taken from
                    // the clan buff's remain.
                    BuffSelfDamageFromClan clanBuff = newBuff as BuffSelfDamageFromClan;
                    foreach(var p in _playerPets)
                    {
                        foreach(var clanSkillId in p.GetClanSkillModifier())
                        {
                            var skillProperty = SkillData_v2.Instance.GetSkillPropertyFromPetId(p.petId, clanSkillId.Key);
                            if(skillProperty==null)continue;
                            foreach (var skillEff in skillProperty.Affects)
                            {
                                var attr = JSONNodeExtent.FromDictionary(skillEff.Attribute);
                                if(skillEff.Type.ID == clanBuff.affectId.ToString())
                                {
                                    // The self-damage value is taken from the clan buff's remain,
                                    // not its v.
                                    // A clan buff that lowers damage gives the Down kind, else the Up kind.
                                    BuffSelfDamage affBuff = clanBuff is BuffSelfDamageFromClan.Down ? (BuffSelfDamage)new BuffSelfDamage.Down() : new BuffSelfDamage.Up();
                                    affBuff.u = 1;
                                    affBuff.v = (int)((StatusLimit)newBuff).remain;
                                    // When the affect attribute is active and either the sender's
                                    // clan matches its clan id or the other listed flag is 1, the
                                    // buff goes through AddBuff with the sender. Otherwise it is
                                    // added to the pet directly, without the setup and timing that
                                    // AddBuff applies.
                                    if(attr["active"].AsInt>0 && (sender.GetClanId()==attr["clan"].AsInt || attr["cilan"].AsInt == 1))
                                        AddBuff(sender , p , affBuff);
                                    else
                                        p.AddBuff(affBuff);
                                }
                            }
                        }
                    }

                }
                else
				{
					//軽減などの永続で敵にもバフが付与されない（味方のみ？）もの。
					buffMirrorFunction (reciever);
					AddBuff (sender, reciever, newBuff , showBuff);
					
					// The buff is always added, but its sound and count are only recorded while
					// under the same 40-second staging cap.
					if (peopleInTurn + 5f * checkBuffCount <= 40f) {
						checkBuffCount++;
						AddSoundEffect(newBuff.GetBuffAffect().IconId, buffSound);
					}
				}
			};
            
			isPlayProcess |= checkAffectProperties(sender, pp, isPassive, processorBeforeAction, false);
		}
		
        // Mirror buffs are resolved for every pet on both sides after all properties, so mirrors
        // gained during this call are handled too.
        foreach(var reciever in GetTeam(true, true, true))
        {
            buffMirrorFunction(reciever);
        }

        // JustAdd is cleared on the buffs of every pet once all properties have been applied.
        foreach (var pet in GetTeam(true, true, true))
        {
            foreach (var buff in pet.GetAllBuffs<Status_Buff>(false, true, false))
            {
                buff.JustAdd = false;
            }
        }

        //  バフサウンド再生
		if (buffSound.Count > 0 && m_PlaySndPVPMode)
		{
			// The queued icon ids go through AddUnqiue before playing, and only s1 to s4, compared
			// without case, map to sounds. Playback needs m_PlaySndPVPMode to be set.
			List<string> estBuffSound = new List<string> ();
			estBuffSound.AddUnqiue (buffSound);
			foreach(string original in estBuffSound){
				if(!string.IsNullOrEmpty(original))
				{
					switch (original.ToLower ())
					{
						case "s1":
							SoundManger.PlaySound (SoundManger.SoundEffectType.battle_buff01);
							break;
							
						case "s2":
							SoundManger.PlaySound (SoundManger.SoundEffectType.battle_debuff01);
							break;
							
						case "s3":
							SoundManger.PlaySound (SoundManger.SoundEffectType.battle_buff02);
							break;
							
						case "s4":
							SoundManger.PlaySound (SoundManger.SoundEffectType.battle_debuff02);
							break;
					}
				}
			}
		}
		
		if (!isPlayProcess && !isPassive && !sender.IsEnemy) {
			if(!IsCoopBattle || coopIsMyTurn)
				changeGameState (GameState.GAME_PLAYING);
		}
	}

	// Staging of buff effects within a move: the delay (seconds) before the next effect shows,
	// and how many buffs were staged; both start again when the move ends.
	protected float peopleInTurn = 0f;
	protected int checkBuffCount = 0;

	// The running battle as the skill code sees it.
	protected CoreGameSystem _battle {
		get { return this; }
	}

	/// <summary>
	/// The boss among the enemies in battle, or null.
	/// </summary>
	public Pet boss {
		get { return _enemyPets.Find(p => p != null && p.PetData != null && p.PetData.IsBoss); }
	}

	/// <summary>
	/// The pet of the given side with this unique id, or null.
	/// </summary>
	public Pet FindPetData(bool isPlayer, string uniqueId) {
		List<Pet> team = isPlayer ? _playerPets : _enemyPets;
		return team.Find(p => p != null && p.GetUniqueId() == uniqueId);
	}

	/// <summary>
	/// Runs action after delay seconds.
	/// </summary>
	protected void After(float delay, Action action) {
		StartCoroutine(AfterDelay(delay, action));
	}

	IEnumerator AfterDelay(float delay, Action action) {
		// With a delay of zero or less there is no yield, so StartCoroutine runs the action at
		// once, inside the After call.
		if (delay > 0f)
			yield return new WaitForSeconds(delay);
		action();
	}

	/// <summary>
	/// Adds the icon id, in parentheses, to the texts shown for a buff.
	/// </summary>
	protected void joinStringToParentheses(ref List<string> list, string iconId) {
		// ref lets a null list be replaced by a new one. An iconId of "s1" is added as "(s1)", and
		// a null or empty id adds nothing.
		if (list == null)
			list = new List<string>();
		if (!string.IsNullOrEmpty(iconId))
			list.Add("(" + iconId + ")");
	}

	/// <summary>
	/// Queues the sound of a buff by its icon id; the sounds play once the skill's affects are done.
	/// </summary>
	protected void AddSoundEffect(string iconId, List<string> buffSound) {
		// Duplicates are kept here; checkAffectProperties passes the list through AddUnqiue before
		// playing.
		buffSound.Add(iconId);
	}

	/// <summary>
	/// Shows the effect of buff on receiver with its texts after delay seconds, then runs onShown.
	/// </summary>
	protected void ActiveBuff(Status_Buff buff, Pet receiver, List<string> texts, double delay, Action onShown) {
		// After delay seconds, the texts are joined with no separator, so "(s1)" and "(s2)" become
		// "(s1)(s2)". They are shown only when receiver is non-null and texts is non-empty, while
		// onShown runs either way.
		After((float)delay, () => {
			if (receiver != null && texts != null && texts.Count > 0)
				displayBuffText(string.Join(string.Empty, texts.ToArray()), receiver);
			if (onShown != null)
				onShown();
		});
	}
}
