/*
 * Builds and applies the battle effects for a range of skill-effect numbers, reading each effect's
 * settings from the value, unit, rune, buff and filter lists of an EffectProperty_v2. Many effect
 * numbers come as two overloads of one name: the one without a target returns the list of pets
 * found by SC_FindTargets from faction, characteristic, property and clan IDs, and the one with a
 * target acts on a single pet. Most other methods return a newly configured buff object with its
 * timing set, or null when the effect's condition fails. A few act at once: removing or adding
 * buffs, dealing self-damage, or swapping runes on the board. Removals mark buffs with isEnd and
 * then call RemoveEndedBuffs on the target.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GameEngine_Pet.Skill;

public partial class CoreGameSystem : MonoBehaviour
{
	/// <summary>
	/// Removes up to removeCount random removable buffs from the target, gated by a roll derived
	/// from move total and player HP rather than the random source. It returns the configured
	/// removeCount, not the number actually removed.
	/// </summary>
	protected int SAC40(Pet pet, EffectProperty_v2 pp, Pet target)
	{
		int iEffect = Mathf.FloorToInt(pp.AffectValues[0].Value);
		int removeCount = Mathf.FloorToInt(pp.AffectValues[1].Value);
		int moveCount = (int)this.Mode.moveTotal;
		int ePlayerHP = this.Mode.PlayerHP;
		// The gate is deterministic: with moveTotal 3 and PlayerHP 50, 3 * 50 * 7 = 1050, and 1050
		// % 100 = 50, so the effect fires only when iEffect is above 50.
		if (moveCount * ePlayerHP * 7 % 100 < iEffect && removeCount > 0)
		{
			List<Status_Buff> candidateBuffs = new List<Status_Buff>();
			// When the target holds any Buff155, only Buff155 entries become candidates, and for
			// them the couldNotRemoveBySkill flag is not checked.
			bool onlyBuff155 = target.AnyBuff<Buff155>(true, true, true, null);
			foreach (Status_Buff status_Buff in target.GetAllBuffs<Status_Buff>(false, true, false))
			{
				if (onlyBuff155)
				{
					if (status_Buff is Buff155)
					{
						candidateBuffs.Add(status_Buff);
					}
				}
				else if (!status_Buff.couldNotRemoveBySkill)
				{
					candidateBuffs.Add(status_Buff);
				}
			}
			for (int i = 0; i < removeCount; i++)
			{
				if (candidateBuffs.Count <= 0)
				{
					break;
				}
				// The pick is drawn through _arcR with the RT_KEY_AFFECT key, and removing it from
				// candidateBuffs afterwards keeps the same buff from being picked twice.
				int index = _arcR.Next(candidateBuffs.Count, RandomTable.RT_KEY_AFFECT);
				Status_Buff target2 = candidateBuffs[index];
				target2.isEnd = true;
				// A StatusLimit also has its remaining count set to zero, on top of being flagged
				// as ended.
				if (target2 is StatusLimit)
				{
					((StatusLimit)target2).SetRemain(0);
				}
				candidateBuffs.RemoveAt(index);
			}
			// Runs whenever the gate passed, even if no candidate was found.
			target.RemoveEndedBuffs();
		}
		return removeCount;
	}

	protected List<Pet> SAC41(Pet pet, EffectProperty_v2 pp)
	{
		int id = pp.AffectFactions[0].ID;
		int id2 = pp.AffectCharacteristics[0].ID;
		int id3 = pp.AffectClans[0].ID;
		int id4 = pp.AffectPropertys[0].ID;
		// Arguments go in faction, characteristic, property, clan order, so the property ID id4 is
		// passed before the clan ID id3.
		return this.SC_FindTargets(pet, id, id2, id4, id3, true, false, false, false, null);
	}

	/// <summary>
	/// Behaves exactly like SAC40 on the given target, including its gate and return value.
	/// </summary>
	protected int SAC41(Pet pet, EffectProperty_v2 pp, Pet target)
	{
		return this.SAC40(pet, pp, target);
	}

	/// <summary>
	/// Builds a shield breaker whose timing comes from the first value and the first unit.
	/// </summary>
	protected BuffPositive.ShieldBreaker SAC42(Pet pet, EffectProperty_v2 pp)
	{
		int iEffect = Mathf.FloorToInt(pp.AffectValues[0].Value);
		int id = pp.AffectUnits[0].ID;
		BuffPositive.BuffShield.Combo.Breaker breaker = new BuffPositive.BuffShield.Combo.Breaker();
		breaker.SetTiming(iEffect, id);
		return breaker;
	}

	/// <summary>
	/// Uses the same filter order as SAC41: faction, characteristic, property, clan.
	/// </summary>
	protected List<Pet> SAC43(Pet pet, EffectProperty_v2 pp)
	{
		int id = pp.AffectFactions[0].ID;
		int id2 = pp.AffectCharacteristics[0].ID;
		int id3 = pp.AffectClans[0].ID;
		int id4 = pp.AffectPropertys[0].ID;
		return this.SC_FindTargets(pet, id, id2, id4, id3, true, false, false, false, null);
	}

	/// <summary>
	/// Creates the buff named by the first AffectBuffs ID and configures it only if that buff is a
	/// DOT, otherwise returning null. Here damage is computed with the caster in both pet positions
	/// of CalcDamage.
	/// </summary>
	protected StatusLimit SAC43(Pet pet, EffectProperty_v2 pp, Pet target)
	{
		int id = pp.AffectBuffs[0].ID;
		int id2 = pp.AffectAbilityValues[0].ID;
		float v = pp.AffectValues[0].Value;
		int id3 = pp.AffectUnits[0].ID;
		DOT dot = BuffFromID(pet, target, id, v, id3) as DOT;
		if (dot != null)
		{
			dot.whichAbility = (BuffAbility.Which)id2;
			dot.damage = dot.CalcDamage(pet, pet, v, id3);
			// Duration comes from the second value, floored, with a fixed unit.
			dot.SetTiming(Mathf.FloorToInt(pp.AffectValues[1].Value), 4);
		}
		return dot;
	}

	protected List<Pet> SAC44(Pet pet, EffectProperty_v2 pp)
	{
		int id = pp.AffectFactions[0].ID;
		int id2 = pp.AffectCharacteristics[0].ID;
		int id3 = pp.AffectClans[0].ID;
		int id4 = pp.AffectPropertys[0].ID;
		return this.SC_FindTargets(pet, id, id2, id4, id3, true, false, false, false, null);
	}

	/// <summary>
	/// Same as the SAC43 target overload except that CalcDamage receives the target as its second
	/// pet.
	/// </summary>
	protected StatusLimit SAC44(Pet pet, EffectProperty_v2 pp, Pet target)
	{
		int id = pp.AffectBuffs[0].ID;
		int id2 = pp.AffectAbilityValues[0].ID;
		float v = pp.AffectValues[0].Value;
		int id3 = pp.AffectUnits[0].ID;
		DOT dot = BuffFromID(pet, target, id, v, id3) as DOT;
		if (dot != null)
		{
			dot.whichAbility = (BuffAbility.Which)id2;
			dot.damage = dot.CalcDamage(pet, target, v, id3);
			dot.SetTiming(Mathf.FloorToInt(pp.AffectValues[1].Value), 4);
		}
		return dot;
	}

	protected List<Pet> SAC45(Pet pet, EffectProperty_v2 pp)
	{
		// The filter IDs are fixed here, so the effect's own filter lists are not read.
		return this.SC_FindTargets(pet, 1, 2, 0, 0, true, false, false, false, null);
	}

	/// <summary>
	/// Returns a Buff45 only while the battle's round total is below the round limit read from the
	/// effect; for a limit of 3, rounds 0 to 2 yield a buff and round 3 onward yields null. The
	/// buff's base is taken from god's HP, not the caster's.
	/// </summary>
	protected Buff45 SAC45(Pet pet, EffectProperty_v2 pp, Pet target, Pet god)
	{
		int roundLimit = (int)this.PP_WhereV(pp, 0, 1f);
		if ((int)this.Mode.roundTotal < roundLimit)
		{
			Buff45 buff = new Buff45();
			buff.SetTiming(roundLimit, SkillConditionUnit.Round);
			buff.@base = god.Ability.hp;
			buff.v = this.PP_WhereV(pp, 1, 2f);
			buff.u = (SecretInt)this.PP_WhereU(pp, 1, 2);
			return buff;
		}
		return null;
	}

	protected bool SAC46(Pet pet, EffectProperty_v2 pp)
	{
		int id = pp.AffectClans[0].ID;
		int id2 = pp.AffectClans[1].ID;
		// True only when each of the two clans in AffectClans has at least one matching pet; a
		// missing second clan entry throws rather than returning false.
		return this.SC_FindTargets(pet, 1, 2, 0, id, true, false, false, false, null).Count > 0 && this.SC_FindTargets(pet, 1, 2, 0, id2, true, false, false, false, null).Count > 0;
	}

	/// <summary>
	/// Copies two ability, value and unit triples, from indexes 0 and 1 of each list, into a
	/// Buff46, so all three lists need at least two entries.
	/// </summary>
	protected BuffAbility SAC46(Pet pet, EffectProperty_v2 pp, Pet target)
	{
		Buff46 buff = new Buff46();
		buff.b1 = (BuffAbility.Which)pp.AffectAbilityValues[0].ID;
		buff.b2 = (BuffAbility.Which)pp.AffectAbilityValues[1].ID;
		buff.v1 = pp.AffectValues[0].Value;
		buff.v2 = pp.AffectValues[1].Value;
		buff.u1 = (SecretInt)pp.AffectUnits[0].ID;
		buff.u2 = (SecretInt)pp.AffectUnits[1].ID;
		return buff;
	}

	/// <summary>
	/// Copies a count and a rune ID, plus the second value and the first unit, into a Buff47; the
	/// count is truncated by the int cast.
	/// </summary>
	protected Buff47 SAC47(Pet pet, EffectProperty_v2 pp, Pet target)
	{
		Buff47 buff = new Buff47();
		buff.howmany = (int)pp.AffectValues[0].Value;
		buff.which = pp.AffectRunes[0].ID;
		buff.v = pp.AffectValues[1].Value;
		buff.u = (SecretInt)pp.AffectUnits[0].ID;
		return buff;
	}

	protected List<Pet> SAC50(Pet pet, EffectProperty_v2 pp)
	{
		int id = pp.AffectFactions[0].ID;
		int id2 = pp.AffectCharacteristics[0].ID;
		return this.SC_FindTargets(pet, id, id2, 0, 0, true, false, false, false, null);
	}

	/// <summary>
	/// Adds up one ability over every pet found with faction 1 and the second characteristic ID,
	/// then scales the sum by the unit. With a sum of 400 and value 25, unit 1 gives 400 * 25 / 100
	/// = 100, unit 2 gives 10000, unit 3 gives 25 regardless of the sum, and any other unit gives
	/// 0.
	/// </summary>
	protected float SAC50Heal(Pet pet, EffectProperty_v2 pp)
	{
		int id = pp.AffectAbilityValues[0].ID;
		float value = pp.AffectValues[0].Value;
		int id2 = pp.AffectUnits[0].ID;
		int id3 = pp.AffectCharacteristics[1].ID;
		float abilitySum = 0f;
		foreach (Pet pet2 in this.SC_FindTargets(pet, 1, id3, 0, 0, true, false, false, false, null))
		{
			abilitySum += this.SC_PetAbility(pet2, id, true);
		}
		if (id2 == 1)
		{
			return abilitySum * value / 100f;
		}
		if (id2 == 2)
		{
			return abilitySum * value;
		}
		if (id2 == 3)
		{
			return value;
		}
		return 0f;
	}

	protected List<Pet> SAC51(Pet pet, EffectProperty_v2 pp)
	{
		int id = pp.AffectFactions[0].ID;
		int id2 = pp.AffectCharacteristics[0].ID;
		int id3 = pp.AffectPropertys[0].ID;
		int num = Mathf.FloorToInt(pp.AffectValues[0].Value);
		int num2 = pp.AffectUnits[0].ID;
		int id4 = 0;
		// The clan filter is optional; without an AffectClans entry, 0 is passed in its place.
		if (pp.AffectClans.Count > 0)
		{
			id4 = pp.AffectClans[0].ID;
		}
		return this.SC_FindTargets(pet, id, id2, id3, id4, true, false, false, false, null);
	}

	/// <summary>
	/// Ends negative buffs that skills may remove, in the order GetAllBuffs returns them, and
	/// reports how many were ended.
	/// </summary>
	protected int SAC51(Pet pet, EffectProperty_v2 pp, Pet target)
	{
		int removeCount = Mathf.FloorToInt(pp.AffectValues[0].Value);
		if (pet.kizunaOpen)
		{
			// When the pet's kizuna is open, the count is raised by the RemoveNegative boost that
			// GetBoost computes from the base count.
			removeCount += (int)KizunaAffect.AffectSkill.GetBoost<KizunaAffect.AffectSkill.RemoveNegative>(pet, (float)removeCount);
		}
		int removed = 0;
		foreach (Status_Buff status_Buff in target.GetAllBuffs<Status_Buff>(false, true, false))
		{
			if (status_Buff.isNegative && !status_Buff.couldNotRemoveBySkill)
			{
				status_Buff.isEnd = true;
				removed++;
				// The limit is checked after counting, so a removeCount of zero or less still ends
				// the first eligible buff.
				if (removed >= removeCount)
				{
					break;
				}
			}
		}
		if (removed > 0)
		{
			target.RemoveEndedBuffs();
		}
		return removed;
	}

	protected Buff52 SAC52(Pet pet, EffectProperty_v2 pp)
	{
		Buff52 buff = new Buff52();
		buff.SetTiming(1, 4);
		buff.need = Mathf.FloorToInt(pp.AffectValues[0].Value);
		buff.v = pp.AffectValues[1].Value;
		buff.u = (SecretInt)pp.AffectUnits[0].ID;
		return buff;
	}

	/// <summary>
	/// Same target search as SAC51, with the clan filter optional.
	/// </summary>
	protected List<Pet> SAC8x(Pet pet, EffectProperty_v2 pp)
	{
		int id = pp.AffectFactions[0].ID;
		int id2 = pp.AffectCharacteristics[0].ID;
		int id3 = pp.AffectPropertys[0].ID;
		int id4 = 0;
		if (pp.AffectClans.Count > 0)
		{
			id4 = pp.AffectClans[0].ID;
		}
		return this.SC_FindTargets(pet, id, id2, id3, id4, true, false, false, false, null);
	}

	/// <summary>
	/// Ends every buff on the target whose affectId appears in the effect's AffectBuffs. If an ID
	/// is listed twice, one matching buff is counted twice, so the return can exceed the number of
	/// buffs removed.
	/// </summary>
	protected int SAC8x(Pet pet, EffectProperty_v2 pp, Pet target)
	{
		int matchCount = 0;
		foreach (Status_Buff status_Buff in target.GetAllBuffs<Status_Buff>(false, true, false))
		{
			foreach (SkillAffectBuff_v2 skillAffectBuff_v in pp.AffectBuffs)
			{
				if (skillAffectBuff_v.ID == status_Buff.affectId)
				{
					status_Buff.isEnd = true;
					matchCount++;
				}
			}
		}
		if (matchCount > 0)
		{
			target.RemoveEndedBuffs();
		}
		return matchCount;
	}

	protected List<Pet> SAC9x(Pet pet, EffectProperty_v2 pp)
	{
		int id = pp.AffectFactions[0].ID;
		int id2 = pp.AffectCharacteristics[0].ID;
		int id3 = pp.AffectPropertys[0].ID;
		int id4 = 0;
		if (pp.AffectClans.Count > 0)
		{
			id4 = pp.AffectClans[0].ID;
		}
		return this.SC_FindTargets(pet, id, id2, id3, id4, true, false, false, false, null);
	}

	/// <summary>
	/// Adds one new buff to the target for each AffectBuffs ID that the nested switch maps to a
	/// BuffPositive type, and returns how many were added.
	/// </summary>
	protected int SAC9x(Pet pet, EffectProperty_v2 pp, Pet target)
	{
		int addedCount = 0;
		foreach (SkillAffectBuff_v2 skillAffectBuff_v in pp.AffectBuffs)
		{
			BuffPositive buffPositive = null;
			int id = skillAffectBuff_v.ID;
			switch (id)
			{
			case 1:
				buffPositive = new BuffPositive.Burn();
				break;
			// ID 2 and every ID not named in the switch leave buffPositive null, so nothing is
			// added for them.
			case 2:
				break;
			case 3:
				buffPositive = new BuffPositive.Poison();
				break;
			default:
				switch (id)
				{
				case 7:
					buffPositive = new BuffPositive.Silence();
					break;
				default:
					switch (id)
					{
					case 13:
						buffPositive = new BuffPositive.NoDamageReduce();
						break;
					case 31:
						buffPositive = new BuffPositive.Corruption();
						break;
					case 54:
						buffPositive = new BuffPositive.Death();
						break;
					case 55:
						buffPositive = new BuffPositive.Taunt();
						break;
					default:
						switch (id)
						{
						case 64:
							buffPositive = new BuffPositive.Darkness();
							break;
						case 65:
							buffPositive = new BuffPositive.Gravity();
							break;
						case 66:
							buffPositive = new BuffPositive.Paralysis();
							break;
						}
						break;
					}
					break;
				}
				break;
			}
			if (buffPositive != null)
			{
				target.AddBuff(buffPositive, true, true);
				addedCount++;
			}
		}
		return addedCount;
	}

	/// <summary>
	/// The first value and unit go into the block's own fields; the second pair sets its timing.
	/// </summary>
	protected BlockComboMultiple SAC106(Pet pet, EffectProperty_v2 pp)
	{
		int iEffect = Mathf.FloorToInt(pp.AffectValues[0].Value);
		int id = pp.AffectUnits[0].ID;
		int iEffect2 = Mathf.FloorToInt(pp.AffectValues[1].Value);
		int id2 = pp.AffectUnits[1].ID;
		BlockComboMultiple blockComboMultiple = new BlockComboMultiple
		{
			core = (this as GameSystem_LinkMatch),
			once = false,
			v = iEffect,
			u = id
		};
		blockComboMultiple.SetTiming(iEffect2, id2);
		return blockComboMultiple;
	}

	/// <summary>
	/// Each filter list is optional; an empty list gives 0 for that filter. The buff is marked as
	/// an effect and applies to both normal attacks and skills.
	/// </summary>
	protected BuffTargeting SAC437(Pet pet, EffectProperty_v2 pp)
	{
		int iEffect = Mathf.FloorToInt(pp.AffectValues[0].Value);
		int id = pp.AffectUnits[0].ID;
		BuffTargeting.ForceTargetBuff forceTargetBuff = new BuffTargeting.ForceTargetBuff();
		forceTargetBuff.SetTiming(iEffect, id);
		forceTargetBuff.f = ((pp.AffectFactions.Count <= 0) ? 0 : pp.AffectFactions[0].ID);
		forceTargetBuff.m = ((pp.AffectCharacteristics.Count <= 0) ? 0 : pp.AffectCharacteristics[0].ID);
		forceTargetBuff.p = ((pp.AffectPropertys.Count <= 0) ? 0 : pp.AffectPropertys[0].ID);
		forceTargetBuff.c = ((pp.AffectClans.Count <= 0) ? 0 : pp.AffectClans[0].ID);
		forceTargetBuff.isEffect = true;
		forceTargetBuff.withNormal = true;
		forceTargetBuff.withSkill = true;
		return forceTargetBuff;
	}

	/// <summary>
	/// Lasts the whole battle; the first value sets how many blocks are exchanged and the second
	/// sets lockTurn, with rocks added.
	/// </summary>
	protected BuffBlockExchange.Round SAC801(Pet pet, EffectProperty_v2 pp)
	{
		int count = Mathf.FloorToInt(pp.AffectValues[0].Value);
		int lockTurn = Mathf.FloorToInt(pp.AffectValues[1].Value);
		return new BuffBlockExchange.Round
		{
			when = SkillConditionUnit.Battle,
			howMany = count,
			isSpecial = true,
			addRock = true,
			lockTurn = lockTurn
		};
	}

	/// <summary>
	/// Same as SAC801, but adds chains instead of rocks.
	/// </summary>
	protected BuffBlockExchange.Round SAC802(Pet pet, EffectProperty_v2 pp)
	{
		int count = Mathf.FloorToInt(pp.AffectValues[0].Value);
		int lockTurn = Mathf.FloorToInt(pp.AffectValues[1].Value);
		return new BuffBlockExchange.Round
		{
			when = SkillConditionUnit.Battle,
			howMany = count,
			isSpecial = true,
			addChain = true,
			lockTurn = lockTurn
		};
	}

	/// <summary>
	/// Exchanges blocks of the first rune type into the second, with a fixed count of 35 for the
	/// battle.
	/// </summary>
	protected BuffBlockExchange.Round SAC803(Pet pet, EffectProperty_v2 pp)
	{
		int id = pp.AffectRunes[0].ID;
		int id2 = pp.AffectRunes[1].ID;
		return new BuffBlockExchange.Round
		{
			when = SkillConditionUnit.Battle,
			howMany = 35,
			blockFrom = id,
			blockTo = id2
		};
	}

	/// <summary>
	/// Reads index 1 of the value and unit lists for v and u, and index 0 for the every-interval
	/// pair.
	/// </summary>
	protected Buff804 SAC804(Pet pet, EffectProperty_v2 pp)
	{
		return new Buff804
		{
			v = this.PP_WhereV(pp, 1, 10f),
			u = (SecretInt)this.PP_WhereU(pp, 1, 1),
			everyV = (int)this.PP_WhereV(pp, 0, 3f),
			everyU = (SkillConditionUnit)this.PP_WhereU(pp, 0, 4),
			isEffect = true
		};
	}

	/// <summary>
	/// The start point comes from the first value with a round unit, the interval from the second
	/// value and unit, and v and u from the third pair, so each list needs three entries.
	/// </summary>
	protected Buff806 SAC806(Pet pet, EffectProperty_v2 pp)
	{
		return new Buff806
		{
			whichAbility = (BuffAbility.Which)pp.AffectAbilityValues[0].ID,
			v = pp.AffectValues[2].Value,
			u = (SecretInt)pp.AffectUnits[2].ID,
			startV = Mathf.FloorToInt(pp.AffectValues[0].Value),
			everyV = Mathf.FloorToInt(pp.AffectValues[1].Value),
			startU = SkillConditionUnit.Round,
			everyU = (SkillConditionUnit)pp.AffectUnits[1].ID,
			isEffect = true
		};
	}

	// Buffs 808 to 816: ability, value and unit of the first entries, for the whole battle.
	private T SAC_BattleAbilityUp<T>(EffectProperty_v2 pp) where T : BuffAbility.Up, new()
	{
		// The constraint requires each buff type to derive from BuffAbility.Up and have a
		// parameterless constructor, which lets one initializer fill all of them.
		var buff = new T
		{
			whichAbility = (BuffAbility.Which)this.PP_WhereB(pp, 0, 1),
			v = this.PP_WhereV(pp, 0, 10f),
			u = (SecretInt)this.PP_WhereU(pp, 0, 1)
		};
		// Timing is set after construction, so the initializer values are already in place when
		// SetTiming runs.
		buff.SetTiming(1, SkillConditionUnit.Battle);
		return buff;
	}

	protected Buff808 SAC808(Pet pet, EffectProperty_v2 pp)
	{
		return SAC_BattleAbilityUp<Buff808>(pp);
	}

	protected Buff809 SAC809(Pet pet, EffectProperty_v2 pp)
	{
		return SAC_BattleAbilityUp<Buff809>(pp);
	}

	protected Buff810 SAC810(Pet pet, EffectProperty_v2 pp)
	{
		return SAC_BattleAbilityUp<Buff810>(pp);
	}

	protected Buff813 SAC813(Pet pet, EffectProperty_v2 pp)
	{
		return SAC_BattleAbilityUp<Buff813>(pp);
	}

	protected Buff814 SAC814(Pet pet, EffectProperty_v2 pp)
	{
		return SAC_BattleAbilityUp<Buff814>(pp);
	}

	protected Buff816 SAC816(Pet pet, EffectProperty_v2 pp)
	{
		return SAC_BattleAbilityUp<Buff816>(pp);
	}

	/// <summary>
	/// A battle-long block exchange that adds thorns; the count is the first value, floored.
	/// </summary>
	protected BuffBlockExchange.Round SAC815(Pet pet, EffectProperty_v2 pp)
	{
		int count = Mathf.FloorToInt(pp.AffectValues[0].Value);
		return new BuffBlockExchange.Round
		{
			when = SkillConditionUnit.Battle,
			howMany = count,
			isSpecial = true,
			addThorns = true
		};
	}

	/// <summary>
	/// Converts blocks of the given rune into a target chosen by the pet's colour property; a red
	/// pet maps to 3, and any colour not listed maps to 55.
	/// </summary>
	protected BuffBlockExchange.Round SAC817(Pet pet, EffectProperty_v2 pp)
	{
		int id = pp.AffectRunes[0].ID;
		BuffBlockExchange.Round round = new BuffBlockExchange.Round();
		round.when = SkillConditionUnit.Battle;
		round.howMany = 35;
		round.blockFrom = id;
		switch (pet.GetProperty(true))
		{
		case BlockType.COLOR_RED:
			round.blockTo = 3;
			break;
		case BlockType.COLOR_BLUE:
			round.blockTo = 1;
			break;
		case BlockType.COLOR_GREEN:
			round.blockTo = 4;
			break;
		case BlockType.COLOR_YELLOW:
			round.blockTo = 2;
			break;
		default:
			round.blockTo = 55;
			break;
		}
		return round;
	}

	/// <summary>
	/// The howMany count is the first value, floored, with a fixed timing of 1 in unit 11.
	/// </summary>
	protected Buff818 SAC818(Pet pet, EffectProperty_v2 pp)
	{
		int count = Mathf.FloorToInt(pp.AffectValues[0].Value);
		Buff818 buff = new Buff818();
		buff.SetTiming(1, 11);
		buff.howMany = count;
		return buff;
	}

	/// <summary>
	/// Writes through the Value properties of the buff's own v and u rather than replacing them.
	/// </summary>
	protected Buff819 SAC819(Pet pet, EffectProperty_v2 pp)
	{
		Buff819 buff = new Buff819();
		buff.SetTiming(1, 11);
		buff.v.Value = pp.AffectValues[0].Value;
		buff.u.Value = pp.AffectUnits[0].ID;
		return buff;
	}

	/// <summary>
	/// Only the round count comes from the effect; v and u are fixed at 10 and 1.
	/// </summary>
	protected Buff820 SAC820(Pet pet, EffectProperty_v2 pp)
	{
		Buff820 buff = new Buff820();
		buff.SetTiming(1, 11);
		buff.round = (int)this.PP_WhereV(pp, 0, 1f);
		buff.v = 10f;
		buff.u = 1;
		return buff;
	}

	protected Buff821 SAC821(Pet pet, EffectProperty_v2 pp)
	{
		Buff821 buff = new Buff821();
		buff.SetTiming(1, 11);
		// The wall round count is the first value, floored.
		buff.wallRound = Mathf.FloorToInt(pp.AffectValues[0].Value);
		return buff;
	}

	/// <summary>
	/// Differs from SAC823 only in the flags: this one sets basicOnly and leaves firstOnly off.
	/// </summary>
	protected BuffStraight SAC822(Pet pet, EffectProperty_v2 pp)
	{
		int iEffect = Mathf.FloorToInt(pp.AffectValues[0].Value);
		BuffStraight buffStraight = new BuffStraight();
		buffStraight.SetTiming(1, 11);
		buffStraight.howlong = iEffect;
		buffStraight.sameLong = false;
		buffStraight.firstOnly = false;
		buffStraight.basicOnly = true;
		return buffStraight;
	}

	/// <summary>
	/// Sets firstOnly and leaves basicOnly off, the reverse of SAC822.
	/// </summary>
	protected BuffStraight SAC823(Pet pet, EffectProperty_v2 pp)
	{
		int iEffect = Mathf.FloorToInt(pp.AffectValues[0].Value);
		BuffStraight buffStraight = new BuffStraight();
		buffStraight.SetTiming(1, 11);
		buffStraight.howlong = iEffect;
		buffStraight.sameLong = false;
		buffStraight.firstOnly = true;
		buffStraight.basicOnly = false;
		return buffStraight;
	}

	/// <summary>
	/// SAC824A, SAC824B and SAC824C share the same timing of 1 in unit 4 and can be used together.
	/// </summary>
	protected Buff824 SAC824A(Pet pet, EffectProperty_v2 pp)
	{
		Buff824 buff = new Buff824();
		buff.SetTiming(1, 4);
		buff.v = pp.AffectValues[0].Value;
		buff.u = (SecretInt)pp.AffectUnits[0].ID;
		return buff;
	}

	protected BuffPositive.NoDamage SAC824B(Pet pet, EffectProperty_v2 pp)
	{
		BuffPositive.NoDamage.Both both = new BuffPositive.NoDamage.Both();
		both.SetTiming(1, 4);
		return both;
	}

	protected BuffPositive.NoDebuff SAC824C(Pet pet, EffectProperty_v2 pp)
	{
		BuffPositive.NoDebuff noDebuff = new BuffPositive.NoDebuff();
		noDebuff.SetTiming(1, 4);
		return noDebuff;
	}

	/// <summary>
	/// The duration in unit 4 is the first value, floored.
	/// </summary>
	protected BuffHidden SAC825(Pet pet, EffectProperty_v2 pp)
	{
		int by = Mathf.FloorToInt(pp.AffectValues[0].Value);
		BuffHidden.BuffSupport buffSupport = new BuffHidden.BuffSupport();
		buffSupport.SetTiming(by, 4);
		return buffSupport;
	}

	/// <summary>
	/// Grants one reborn with full heal only if the pet has not been reborn yet; once rebornTime
	/// reaches 1, it returns null.
	/// </summary>
	protected BuffReborn SAC826(Pet pet, EffectProperty_v2 pp)
	{
		if ((int)pet.rebornTime < 1)
		{
			BuffReborn buffReborn = new BuffReborn();
			buffReborn.SetTiming(1, 11);
			buffReborn.times = 1;
			buffReborn.heal = 1f;
			return buffReborn;
		}
		return null;
	}

	protected BuffDamageSpread SAC827(Pet pet, EffectProperty_v2 pp)
	{
		BuffDamageSpread buffDamageSpread = new BuffDamageSpread();
		buffDamageSpread.SetTiming(1, 11);
		// Without any value entry, percent keeps the default that BuffDamageSpread gives it.
		if (pp.AffectValues.Count > 0)
		{
			buffDamageSpread.percent.Value = pp.AffectValues[0].Value;
		}
		return buffDamageSpread;
	}

	protected BuffPositive.NoDebuff SAC828(Pet pet, EffectProperty_v2 pp)
	{
		BuffPositive.NoDebuff noDebuff = new BuffPositive.NoDebuff();
		noDebuff.SetTiming(1, 11);
		return noDebuff;
	}

	/// <summary>
	/// Same duration rule as SAC825, but creates an ambush buff.
	/// </summary>
	protected BuffHidden SAC829(Pet pet, EffectProperty_v2 pp)
	{
		int by = Mathf.FloorToInt(pp.AffectValues[0].Value);
		BuffHidden.BuffAmbush buffAmbush = new BuffHidden.BuffAmbush();
		buffAmbush.SetTiming(by, 4);
		return buffAmbush;
	}

	protected Buff830 SAC830(Pet pet, EffectProperty_v2 pp)
	{
		Buff830 buff = new Buff830();
		buff.SetTiming(1, 11);
		// The value is floored before being stored as a float, so 12.7 becomes 12.
		buff.v = (float)Mathf.FloorToInt(pp.AffectValues[0].Value);
		buff.isEffect = true;
		return buff;
	}

	/// <summary>
	/// Deals damage to the pet itself, as a share of max HP or a flat amount, capped so the pet
	/// keeps at least one HP.
	/// </summary>
	protected void SAC833(Pet pet, EffectProperty_v2 pp)
	{
		float value = pp.AffectValues[0].Value;
		int id = pp.AffectUnits[0].ID;
		float ratio = 0f;
		// Unit 1 is a percentage and unit 2 a direct ratio; any other unit leaves the ratio at 0.
		if (id == 1)
		{
			ratio = value / 100f;
		}
		else if (id == 2)
		{
			ratio = value;
		}
		int hp = 0;
		int hpMax = 1;
		this.GetHP(pet, out hp, out hpMax);
		int selfDamage;
		if (id == 3)
		{
			selfDamage = Mathf.FloorToInt(value);
		}
		else
		{
			selfDamage = Mathf.FloorToInt((float)hpMax * ratio);
		}
		// With hp 50, hpMax 200, value 30 and unit 1, damage is 60; since 60 >= 50, it is cut to
		// 49.
		if (selfDamage >= Mathf.CeilToInt((float)hp))
		{
			selfDamage = Mathf.FloorToInt((float)hp - 1f);
		}
		// The damage is applied first and then shown, with the pet as both source and target.
		this.damageOnPet(pet, pet, selfDamage, true, true);
		this.damageOnPetDisplay(selfDamage, pet, true, false, false, false);
	}

	/// <summary>
	/// Gathers runes of two types on the board and swaps them into a third type, either by player
	/// choice or automatically. It returns false when the third rune ID resolves to BlockType.NONE.
	/// </summary>
	protected bool SAC2010(Pet pet, EffectProperty_v2 pp)
	{
		int id = pp.AffectPlayerActions[0].ID;
		int iEffect = Mathf.FloorToInt(pp.AffectValues[0].Value);
		int id2 = pp.AffectUnits[0].ID;
		int id3 = pp.AffectRunes[0].ID;
		int id4 = pp.AffectRunes[1].ID;
		int id5 = pp.AffectRunes[2].ID;
		List<Block> runes = new List<Block>();
		runes.AddRange(this.SC_RunesInBoard(id3, true));
		runes.AddRange(this.SC_RunesInBoard(id4, true));
		BlockType blockType = this.SC_RuneSR(id5);
		if (blockType == BlockType.NONE)
		{
			return false;
		}
		bool result = false;
		// Enemy pets always use the automatic swap, whatever action the effect lists.
		if (pet.IsEnemy)
		{
			id = 2;
		}
		// Any action other than 1 or 2 leaves the result false and swaps nothing.
		if (id == 1)
		{
			result = this.SC_RuneSwap(pet, runes, iEffect, blockType);
		}
		else if (id == 2)
		{
			result = this.SC_RuneSwapAuto(pet, runes, iEffect, blockType, false);
		}
		return result;
	}

	protected bool SAC2012(Pet pet, EffectProperty_v2 pp)
	{
		int id = pp.AffectRunes[0].ID;
		int id2 = pp.AffectRunes[1].ID;
		List<Block> runes = this.SC_RunesInBoard(id, true);
		BlockType blockType = this.SC_RuneSR(id2);
		if (blockType == BlockType.NONE)
		{
			return false;
		}
		// Passes the full count of found runes, so every rune of the first type is converted.
		return this.SC_RuneSwapAuto(pet, runes, runes.Count, blockType, true);
	}

	/// <summary>
	/// Reuses the SAC116 effect as is.
	/// </summary>
	protected Status_Move SAC2015(Pet pet, EffectProperty_v2 pp)
	{
		return this.SAC116(pet, pp);
	}

	protected List<Pet> SAC113(Pet pet, EffectProperty_v2 pp)
	{
		int id = pp.AffectFactions[0].ID;
		// Filters by faction only, with characteristic fixed at 2 and no property or clan filter.
		return this.SC_FindTargets(pet, id, 2, 0, 0, true, false, false, false, null);
	}
}
