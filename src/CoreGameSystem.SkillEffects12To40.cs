using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json.Linq;
using System;
using Newtonsoft.Json;
using GameEngine_Pet;
using Skill = GameEngine_Pet.Skill;
using GameEngine_Pet.Skill;
using ssprop = GameEngine_Pet.Skill.EffectProperty_v2.SubSkillProperty;

// HELP FUNCTIONS
partial class CoreGameSystem : MonoBehaviour
{
	// Repeat kept out of the build: the kept copy of _tiles is in CoreGameSystem.cs.
#if REPEAT_KEPT_OUT
	public Block[,] _tiles;
#endif

	/// <summary>
	/// Maps a buff ID from skill data to a new status instance; unknown IDs return null. Two
	/// switches are used, and because the first returns on every case, IDs in the first never reach
	/// the second.
	/// </summary>
	static Skill.StatusLimit BuffFromID(Pet pet, Pet target, int b)
	{
		switch(b)
		{
		case 74: return new BuffPositive.Silence();
		case 75: return new BuffPositive.Paralysis();
		case 76: return new BuffPositive.Darkness();
		case 80: return new StatusPetProperty.Replace() { property = BlockType.COLOR_BLUE };
		case 81: return new StatusPetProperty.Replace() { property = BlockType.COLOR_RED };
		case 82: return new StatusPetProperty.Replace() { property = BlockType.COLOR_GREEN };
		case 83: return new StatusPetProperty.Replace() { property = BlockType.COLOR_YELLOW };
		case 84: return new StatusPetProperty.Replace() { property = BlockType.COLOR_DARK };
		case 85: return new BuffPositive.Vampire() { percent = 0.1f };
		case 87: return new BuffPositive.BuffShield.Combo() { combo = 3 };
		case 88: return new BuffPositive.BuffShield.Combo() { combo = 4 };
		case 89: return new BuffPositive.BuffShield.Combo() { combo = 5 };
		case 90: return new BuffPositive.BuffShield.Combo() { combo = 6 };
		case 91: return new BuffDamageCharger() { onlyMe = true };
		case 93: return new BuffDamageCharger() { onlyMe = false };
		case 94: return new BuffPositive.NoDamageReduce();
		case 95: return new BuffPositive.Death() { couldNotRemoveBySkill = true };
		case 97: return new BuffChaseAttack();
		case 110: return new BuffNegative.Restrict() { A = pet, B = target };
		case 111: return new BuffPositive.Restrict();
		case 124:
		{
			var timed = new Buff151();
			timed.SetTiming(1, SkillConditionUnit.Battle);
			return timed;
		}
		}

		switch(b)
		{
		case 2: return new BuffPositive.Burn();
		case 4: return new BuffPositive.Poison();
		case 31:
			// Negative effects check the target's immunity first; an immune target gets a floating
			// message and null instead of a buff, so callers must handle null.
			if(!target.negativeImmune.Corruption) return new BuffNegative.Corruption();
			pet.core.displayBuffText(Localization.Get("buff_no_decay"), target, 0f);
			return null;
		case 32: return new BuffPositive.Sleep();
		case 7:
			if(!target.negativeImmune.Silenced) return new BuffNegative.Silence();
			pet.core.displayBuffText(Localization.Get("buff_no_silence"), target, 0f);
			return null;
		case 64:
			if(!target.negativeImmune.Darkening) return new BuffNegative.Darkness();
			pet.core.displayBuffText(Localization.Get("buff_no_dark"), target, 0f);
			return null;
		case 66:
			if(!target.negativeImmune.Paralysis) return new BuffNegative.Paralysis();
			pet.core.displayBuffText(Localization.Get("buff_no_para"), target, 0f);
			return null;
		case 55:
			if(!target.negativeImmune.Taunt) return new BuffNegative.Taunt();
			pet.core.displayBuffText(Localization.Get("buff_no_taunt"), target, 0f);
			return null;
		case 56: return new BuffPositive.Taunt();
		case 65:
			if(!target.negativeImmune.Gravity) return new BuffNegative.Gravity();
			pet.core.displayBuffText(Localization.Get("buff_no_gravity"), target, 0f);
			return null;
		case 54: return new BuffPositive.Death();
		case 1050:
			if(!target.negativeImmune.Sleep) return new BuffNegative.Sleep();
			pet.core.displayBuffText(Localization.Get("buff_no_faint"), target, 0f);
			return null;
		case 1051: return new BuffPositive.Sleep();
		}

		return null;
	}

	#region SKILL_ACTIVE_CONDITION
	protected Skill.BuffTargeting SAC12(Pet pet, Skill.EffectProperty_v2 pp)
	{
		// Duration comes from the first value, rounded down, so 2.9 gives 2 turns.
		var ct	= Mathf.FloorToInt(pp.AffectValues[0].Value);
		var buff = pp.AffectUnits[0].ID;

		var item = new Skill.BuffTargeting.ForceTargetBuff();
		item.SetTiming(ct, buff);
		// An empty filter list defaults that filter to 0, while SAC14, SAC18 and the others index
		// element 0 directly and need the list to be non-empty.
		item.f = pp.AffectFactions.Count <= 0 ? 0 : pp.AffectFactions[0].ID;
		item.m = pp.AffectCharacteristics.Count <= 0 ? 0 : pp.AffectCharacteristics[0].ID;
		item.p = pp.AffectPropertys.Count <= 0 ? 0 : pp.AffectPropertys[0].ID;
		item.c = pp.AffectClans.Count <= 0 ? 0 : pp.AffectClans[0].ID;
		// Differs from SAC13 only in withSkill: this one applies to normal attacks alone, SAC13 to
		// normal and skill attacks.
		item.isEffect = true; item.withNormal = true; item.withSkill = false;

		return item;
	}

	protected Skill.BuffTargeting SAC13(Pet pet, Skill.EffectProperty_v2 pp)
	{
		var ct	= Mathf.FloorToInt(pp.AffectValues[0].Value);
		var buff = pp.AffectUnits[0].ID;

		var item = new Skill.BuffTargeting.ForceTargetBuff();
		item.SetTiming(ct, buff);
		item.f = pp.AffectFactions.Count <= 0 ? 0 : pp.AffectFactions[0].ID;
		item.m = pp.AffectCharacteristics.Count <= 0 ? 0 : pp.AffectCharacteristics[0].ID;
		item.p = pp.AffectPropertys.Count <= 0 ? 0 : pp.AffectPropertys[0].ID;
		item.c = pp.AffectClans.Count <= 0 ? 0 : pp.AffectClans[0].ID;
		item.isEffect = true; item.withNormal = true; item.withSkill = true;

		return item;
	}

	/// <summary>
	/// Unions two target filters, taken from entry 0 and entry 1 of each affect list; every list
	/// must hold at least two entries, and a pet matched by both appears once.
	/// </summary>
	protected List<Pet> SAC14(Pet pet, Skill.EffectProperty_v2 pp)
	{
		var rets = new List<Pet>();

		var opsA = pp.AffectFactions[0].ID;
		var opcA = pp.AffectCharacteristics[0].ID;
		var oppA = pp.AffectPropertys[0].ID;
		var colA = pp.AffectClans[0].ID;
		rets.AddUnqiue(SC_FindTargets(pet, opsA, opcA, oppA, colA, true, false, false, false));

		var opsB = pp.AffectFactions[1].ID;
		var opcB = pp.AffectCharacteristics[1].ID;
		var oppB = pp.AffectPropertys[1].ID;
		var colB = pp.AffectClans[1].ID;
		rets.AddUnqiue(SC_FindTargets(pet, opsB, opcB, oppB, colB, true, false, false, false));

		return rets;
	}

	protected Skill.StatusLimit SAC14(Pet pet, Skill.EffectProperty_v2 pp, Pet target)
	{
		var ct	= Mathf.FloorToInt(pp.AffectValues[1].Value);
		var cti	= pp.AffectUnits[1].ID;
		var buff = pp.AffectBuffs[0].ID;
		var bscope	= pp.AffectValues[0].Value;
		var biu = pp.AffectUnits[0].ID;

		// Calls a five-argument BuffFromID overload; the three-argument one above takes no scope
		// or unit.
		var b = BuffFromID(pet, target, buff, bscope, biu);
		// Timing and the effect marker are set only when a buff was produced; a null from immunity
		// is passed straight back.
		if(b != null)
		{
			b.SetTiming(ct, cti);
			b.affectId = buff;
			b.isEffect = true;
		}

		return b;
	}

	#region ապետ摧攻
	protected Skill.BuffDropBlocks SAC17(Pet pet, Skill.EffectProperty_v2 pp)
	{
		var ct		= Mathf.FloorToInt(pp.AffectValues[1].Value);
		var ctu		= pp.AffectUnits[1].ID;
		var ctpa	= pp.AffectRunes[0].ID;
		var ctpw	= pp.AffectRunes[1].ID;

		var item = new Skill.BuffDropBlocks.Basic();
		item.SetTiming(ct, ctu);
		item.isEffect = true;
		item.changeFrom = ctpa;
		item.changeTo = ctpw;
		return item;
	}

	protected List<Pet> SAC18(Pet pet, Skill.EffectProperty_v2 pp)
	{
		var rets = new List<Pet>();

		var ops = pp.AffectFactions[0].ID;
		var opc = pp.AffectCharacteristics[0].ID;
		var opp = pp.AffectPropertys[0].ID;
		// The clan filter is fixed to 0 here, unlike the other target finders.
		rets.AddUnqiue(SC_FindTargets(pet, ops, opc, opp, 0, true, false, false, false));

		return rets;
	}

	protected Skill.TransAbility SAC18(Pet pet, Skill.EffectProperty_v2 pp, Pet target)
	{
		var ct		= Mathf.FloorToInt(pp.AffectValues[1].Value);
		var ctu		= pp.AffectUnits[1].ID;
		var ctpa	= pp.AffectAbilityValues[0].ID;
		var ctpw	= pp.AffectAbilityValues[1].ID;

		var item = new Skill.TransAbility.Transfer();
		item.SetTiming(ct, ctu);
		item.from = (BuffAbility.Which)ctpa;
		item.to = (BuffAbility.Which)ctpw;
		return item;
	}
	#endregion

	#region IceBear
	protected Skill.BuffBlockExchange.Buff19 SAC19(Pet pet, Skill.EffectProperty_v2 pp)
	{
		var ct		= Mathf.FloorToInt(pp.AffectValues[0].Value);
		var ctpa	= pp.AffectRunes[0].ID;
		var ctpw	= pp.AffectRunes[1].ID;

		// Buff19 has no duration: howMany is the count of blocks to exchange, applied per battle.
		return new Skill.BuffBlockExchange.Buff19() { when = SkillConditionUnit.Battle, howMany = ct, blockFrom = ctpa, blockTo = ctpw };
	}

	protected List<Pet> SAC20(Pet pet, Skill.EffectProperty_v2 pp)
	{
		var ops = pp.AffectFactions[0].ID;
		var opc = pp.AffectCharacteristics[0].ID;
		var opp = pp.AffectPropertys[0].ID;
		var col = pp.AffectClans[0].ID;

		return SC_FindTargets(pet, ops, opc, opp, col, true, false, false, false);
	}

	protected BuffExtraAccept SAC20(Pet pet, Skill.EffectProperty_v2 pp, Pet target)
	{
		var ct		= Mathf.FloorToInt(pp.AffectValues[0].Value);
		var blockA	= pp.AffectPropertys[1].ID;
		var blockB	= pp.AffectPropertys[2].ID;

		List<BlockType> lista = new List<BlockType>();
		string nsA = string.Empty, nsB = string.Empty;
		// Both rune sets are merged without duplicates; their names fill the two slots of the
		// "rune_accept2" text.
		lista.AddUnqiue(SC_AcceptRunes(blockA, out nsA));
		lista.AddUnqiue(SC_AcceptRunes(blockB, out nsB));

		var item = new BuffExtraAccept();
		// The accept buff always counts in rounds, whatever unit the skill data gives.
		item.SetTiming(ct, SkillConditionUnit.Round);
		item.SetAccept(lista);
		item.runeDesc = Localization.Format("rune_accept2", nsA, nsB);
		return item;
	}
	#endregion

	#region FairyThief
	protected List<Pet> SAC21(Pet pet, Skill.EffectProperty_v2 pp)
	{
		var ops = pp.AffectFactions[0].ID;
		var opc = pp.AffectCharacteristics[0].ID;
		var opp = pp.AffectPropertys[0].ID;
		var col = pp.AffectClans[0].ID;

		return SC_FindTargets(pet, ops, opc, opp, col, true, false, false, false);
	}

	protected Skill.BuffChaseAttack SAC21(Pet pet, Skill.EffectProperty_v2 pp, Pet target)
	{
		// The duration is the second value and the unit the first, and the chase damage is the
		// first value, so the value and unit lists are read in crossed order.
		var ct		= (int)(pp.AffectValues[1].Value);
		var ctu		= pp.AffectUnits[0].ID;

		var item = new Skill.Buff21();
		item.SetTiming(ct, ctu);
		item.chaseDamage = pp.AffectValues[0].Value;
		item.hitTimes.Value = 1;
		return item;
	}
	#endregion

	#region GoldBear
	protected Skill.BuffBlockExtra SAC22(Pet pet, Skill.EffectProperty_v2 pp)
	{
		var ct = (int)(pp.AffectValues[0].Value);
		var ctu = pp.AffectUnits[0].ID;

		var item = new BuffBlockExtra();
		item.SetTiming(ct, ctu);
		// Rune slots are looked up through PP_WhereR with the given indices, and the block types
		// are cast from their values.
		item.r1 = PP_WhereR(pp, 0, 1);
		item.r2 = PP_WhereR(pp, 1, 2);
		item.block 	= (BlockType)item.r1.Value;
		item.extra	= (BlockType)item.r2.Value;
		item.percent = pp.AffectValues[1].Value;

		return item;
	}
	#endregion

	#region CrownPrincess
	protected List<Pet> SAC23(Pet pet, Skill.EffectProperty_v2 pp)
	{
		var ops = pp.AffectFactions[0].ID;
		var opc = pp.AffectCharacteristics[0].ID;
		var opp = pp.AffectPropertys[0].ID;
		var col = pp.AffectClans[0].ID;

		return SC_FindTargets(pet, ops, opc, opp, col, true, false, false, false);
	}

	protected Skill.TransAbility SAC23(Pet pet, Skill.EffectProperty_v2 pp, Pet target)
	{
		var ct = (int)(pp.AffectValues[0].Value);
		var ctu = pp.AffectUnits[0].ID;

		var item = new Skill.TransAbility.Transfer();
		item.SetTiming(ct, ctu);
		item.from = GameEngine_Pet.Skill.BuffAbility.Which.Recovery;
		item.to = GameEngine_Pet.Skill.BuffAbility.Which.Attack;
		return item;
	}
	#endregion

	#region RainbowSnail
	protected List<Pet> SAC24(Pet pet, Skill.EffectProperty_v2 pp)
	{
		var ops = pp.AffectFactions[0].ID;
		var opc = pp.AffectCharacteristics[0].ID;
		var opp = pp.AffectPropertys[0].ID;
		var col = pp.AffectClans[0].ID;

		return SC_FindTargets(pet, ops, opc, opp, col, true, false, false, false);
	}

	protected Skill.TransAbility SAC24(Pet pet, Skill.EffectProperty_v2 pp, Pet target)
	{
		var ct = (int)(pp.AffectValues[0].Value);
		var ctu = pp.AffectUnits[0].ID;

		var item = new Skill.TransAbility.Transfer();
		item.SetTiming(ct, ctu);
		item.from = GameEngine_Pet.Skill.BuffAbility.Which.Attack;
		item.to = GameEngine_Pet.Skill.BuffAbility.Which.Recovery;
		return item;
	}
	#endregion

	#region FireLord
	protected List<Pet> SAC25(Pet pet, Skill.EffectProperty_v2 pp)
	{
		var ops = pp.AffectFactions[0].ID;
		var opc = pp.AffectCharacteristics[0].ID;
		var opp = pp.AffectPropertys[0].ID;
		var col = pp.AffectClans[0].ID;

		return SC_FindTargets(pet, ops, opc, opp, col, true, false, false, false);
	}

	protected Skill.TransAbility SAC25(Pet pet, Skill.EffectProperty_v2 pp, Pet target)
	{
		var ct = (int)(pp.AffectValues[0].Value);
		var ctu = pp.AffectUnits[0].ID;

		// Stacked is used here where CrownPrincess and RainbowSnail use Transfer for the same
		// ability pair.
		var item = new Skill.TransAbility.Stacked();
		item.SetTiming(ct, ctu);
		item.from = GameEngine_Pet.Skill.BuffAbility.Which.Recovery;
		item.to = GameEngine_Pet.Skill.BuffAbility.Which.Attack;
		return item;
	}
	#endregion

	#region SnowKing
	protected List<Pet> SAC26(Pet pet, Skill.EffectProperty_v2 pp)
	{
		var ops = pp.AffectFactions[0].ID;
		var opc = pp.AffectCharacteristics[0].ID;
		var opp = pp.AffectPropertys[0].ID;
		var col = pp.AffectClans[0].ID;

		return SC_FindTargets(pet, ops, opc, opp, col, true, false, false, false);
	}

	protected Skill.TransAbility SAC26(Pet pet, Skill.EffectProperty_v2 pp, Pet target)
	{
		var ct = (int)(pp.AffectValues[0].Value);
		var ctu = pp.AffectUnits[0].ID;

		var item = new Skill.TransAbility.Stacked();
		item.SetTiming(ct, ctu);
		item.from = GameEngine_Pet.Skill.BuffAbility.Which.Attack;
		item.to = GameEngine_Pet.Skill.BuffAbility.Which.Recovery;
		return item;
	}
	#endregion

	#region MoonBunny
	protected Skill.BuffDropBlocks SAC27(Pet pet, Skill.EffectProperty_v2 pp)
	{
		var ct = (int)(pp.AffectValues[0].Value);
		var ctu = pp.AffectUnits[0].ID;

		var item = new BuffDropBlocks.Chance();
		item.SetTiming(ct, ctu);
		item.changeFrom = pp.AffectRunes[0].ID;
		item.changeTo = pp.AffectRunes[1].ID;
		item.percent = pp.AffectValues[1].Value;

		return item;
	}

	protected Skill.Buff29 SAC29(Pet pet, Skill.EffectProperty_v2 pp)
	{
		var ct = (int)(pp.AffectValues[0].Value);
		var ctu = pp.AffectUnits[0].ID;
		var extra = (int)pp.AffectValues[1].Value;

		var item = new Skill.Buff29();
		item.SetTiming(ct, ctu);
		item.extra = extra;
		return item;
	}
	#endregion

	#region BlueberryBee
	protected bool SAC30(Pet pet, Skill.EffectProperty_v2 pp)
	{
		var wwh = pp.AffectPlayerActions[0].ID;
		var ct = Mathf.FloorToInt(pp.AffectValues[0].Value);
		var ctu = pp.AffectUnits[0].ID;
		var ctpa = pp.AffectRunes[0].ID;
		var ctpw = pp.AffectRunes[1].ID;
		var field = SC_RunesInBoard(ctpa);
		// 決找目標
		var targetType = SC_RuneSR(ctpw);
		// An unresolved target rune aborts the skill before any block is touched.
		if(targetType == BlockType.NONE) return false;
		// 移除預設目標
		field.RemoveAll(b => b._type == (int)targetType);
		bool auth = false;
		// An enemy pet always takes the automatic path, whatever player action the skill data
		// names.
		if(pet.IsEnemy) wwh = 2;

		if(wwh == 1)
			auth = SC_RuneSwap(pet, field, ct, targetType);
		else if(wwh == 2)
		{
			SC_RuneSwapAuto(pet, field, ct, targetType);
			// The automatic swap is counted as applied whatever it did.
			auth = true;
		}

		return auth;
	}

	protected Skill.BuffBlockExchange.Round SAC31(Pet pet, Skill.EffectProperty_v2 pp)
	{
		var wwh = pp.AffectPlayerActions[0].ID;
		var ct = Mathf.FloorToInt(pp.AffectValues[0].Value);
		var ctpa = pp.AffectRunes[0].ID;
		var ctpw = pp.AffectRunes[1].ID;
		var ety = Mathf.FloorToInt(pp.AffectValues[1].Value);
		var eti = pp.AffectUnits[1].ID;
		var item = new BuffBlockExchange.Round();
		// The duration comes from the second value and unit, while the first value is the number
		// of blocks per exchange; the player action is read but not used.
		item.SetTiming(ety, eti);
		item.howMany = ct;
		item.blockFrom = ctpa;
		item.blockTo = ctpw;
		return item;
	}
	#endregion

	#region Dodo
	protected bool SAC32(Pet pet, Skill.EffectProperty_v2 pp)
	{
		var ct = (int)(pp.AffectValues[0].Value) - 1;
		var ctpa = pp.AffectRunes[0].ID;
      	var targetType = SC_RuneSR(ctpa);
		if(targetType == BlockType.NONE) return false;
		// ct is the 1-based column from the skill data minus one, so 6 - ct mirrors it across the
		// seven columns: a value of 1 gives ct 0 and column 6, a value of 7 gives column 0.
		return SAC32(pet, 6 - ct, targetType);
	}

	protected bool SAC32(Pet pet, int col, BlockType type)
	{
		// Only columns 0 to 6 are read, and rows 0 to 4 in each; an out-of-range column leaves the
		// list empty and the method returns false without swapping.
		List<Block> field = new List<Block>();
		if(col >= 0 && col < 7)
		{
			for(int y = 0 ; y < 5 ; ++y)
			{
				var block = _tiles[col, y];
				if(block != null) field.Add(block);
			}
		}

		if(field.Count > 0)
		{
			// Up to five blocks of the chosen column are converted, which is every non-null row of
			// that column.
			SC_RuneSwapAuto(pet, field, 5, type, false);
		}

		return field.Count > 0;
	}

	protected bool SAC33(Pet pet, Skill.EffectProperty_v2 pp)
	{
		var ct = (int)(pp.AffectValues[0].Value) - 1;
		var ctpa = pp.AffectRunes[0].ID;
		var targetType = SC_RuneSR(ctpa);
		if(targetType == BlockType.NONE) return false;

		return SAC32(pet, ct, targetType);
	}

	protected bool SAC34(Pet pet, Skill.EffectProperty_v2 pp)
	{
		var ct = (int)(pp.AffectValues[0].Value) - 1;
		var ctpa = pp.AffectRunes[0].ID;
		var targetType = SC_RuneSR(ctpa);
		if(targetType == BlockType.NONE) return false;

		// Both the chosen column and its mirrored column are converted.
		var first = SAC32(pet, ct, targetType);
		var second = SAC32(pet, 6 - ct, targetType);
		return first || second;
	}
	#endregion

	#region WitchCat
	protected Skill.Buff35 SAC35(Pet pet, Skill.EffectProperty_v2 pp)
	{
		var ct = Mathf.FloorToInt(pp.AffectValues[1].Value);
		var cti = pp.AffectUnits[0].ID;

		var item = new Skill.Buff35();
		item.SetTiming(ct, cti);
		item.heal = pp.AffectValues[0].Value;
		return item;
	}
	#endregion

	#region ElfQueen
	protected IEnumerable<Pet> SAC36(Pet pet, Skill.EffectProperty_v2 pp)
	{
		// Each faction entry is paired by its Index with the property and characteristic lists, so
		// all three lists must align. Dead pets are skipped and, since this is an iterator,
		// targets are found only as it is enumerated.
		foreach(var i in pp.AffectFactions)
		{
			var p = pp.AffectPropertys[i.Index];
 	   	    var c = pp.AffectCharacteristics[i.Index];

			var targets = SC_FindTargets(pet, i.ID, c.ID, p.ID, 0, true, false, false, false);
			foreach(var target in targets)
			if(!target.IsDead())
			{
				yield return target;
			}
		}
	}

	protected Skill.Buff36 SAC36(Pet pet, Skill.EffectProperty_v2 pp, Pet target)
	{
		var ct = (int)(pp.AffectValues[0].Value);

		var item = new Skill.Buff36();
		// The timing unit is fixed at 4, and the same count also sets the delay.
		item.SetTiming(ct, 4);
		item.delay.Value = ct;
		return item;
	}
	#endregion

	#region FallenAngel
	protected IEnumerable<Pet> SAC37(Pet pet, Skill.EffectProperty_v2 pp)
	{
		foreach(var i in pp.AffectFactions)
		{
			var p = pp.AffectPropertys[i.Index];
 	   	    var c = pp.AffectCharacteristics[i.Index];

			var targets = SC_FindTargets(pet, i.ID, c.ID, p.ID, 0, true, false, false, false);
			foreach(var target in targets)
			if(!target.IsDead())
			{
				yield return target;
			}
		}
	}

	protected Skill.Buff37 SAC37(Pet pet, Skill.EffectProperty_v2 pp, Pet target)
	{
		var ct = (int)(pp.AffectValues[0].Value);
		var item = new Skill.Buff37();
		// The buff lasts one unit of type 4, while the skill value becomes its round counter.
		item.SetTiming(1, 4);
		item.round.Value = ct;
		return item;
	}
	#endregion

	#region Long
	protected List<Pet> SAC38(Pet pet, Skill.EffectProperty_v2 pp)
	{
		var ops = pp.AffectFactions[0].ID;
		var opc = pp.AffectCharacteristics[0].ID;
		var opp = pp.AffectPropertys[0].ID;
		var col = pp.AffectClans[0].ID;

		return SC_FindTargets(pet, ops, opc, opp, col, true, false, false, false);
	}
	#endregion

	#region AngelRabbit
	protected List<Pet> SAC39(Pet pet, Skill.EffectProperty_v2 pp)
	{
		var ops = pp.AffectFactions[0].ID;
		var opc = pp.AffectCharacteristics[0].ID;
		var opp = pp.AffectPropertys[0].ID;
		var col = pp.AffectClans[0].ID;

		return SC_FindTargets(pet, ops, opc, opp, col, true, false, false, false);
	}

	protected Skill.Buff39 SAC39A(Pet pet, Skill.EffectProperty_v2 pp, Pet target)
	{
		// PP_WhereV and PP_WhereU are called with index 1 and defaults 1 and 4, which become the
		// duration and its unit.
		var ct = (int)PP_WhereV(pp, 1, 1f);
		var ctu = PP_WhereU(pp, 1, 4);

		var item = new Skill.Buff39();
		item.SetTiming(ct, ctu);
		item.v = pp.AffectValues[0].Value;
		// The first value and unit are stored as the buff's own payload, separate from its
		// duration.
		item.u = pp.AffectUnits[0].ID;
		return item;
	}

	protected Skill.BuffPositive.NoDamage SAC39B(Pet pet, Skill.EffectProperty_v2 pp, Pet target)
	{
		var ct = (int)PP_WhereV(pp, 1, 1f);
		var ctu = PP_WhereU(pp, 1, 4);

		var item = new Skill.BuffPositive.NoDamage.Both();
		item.SetTiming(ct, ctu);
		return item;
	}
	#endregion

	#region SunGoddess
	protected List<Pet> SAC40(Pet pet, Skill.EffectProperty_v2 pp)
	{
		var ops = pp.AffectFactions[0].ID;
		var opc = pp.AffectCharacteristics[0].ID;
		var opp = pp.AffectPropertys[0].ID;

		return SC_FindTargets(pet, ops, opc, opp, 0, true, false, false, false);
	}
	#endregion
	#endregion
}
