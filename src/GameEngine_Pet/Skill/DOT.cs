/*
 * A damage-over-time status. Setup computes a damage amount, and each AfterAttackEnd deals it to
 * the pet. The amount first passes a percentage reduction from AnyReduce, then flat changes from
 * the pet's Buff413 and Buff435 buffs, before GiveDamage. Burn and Poison take their reduction
 * from matching BuffPositive buffs, while Plague replaces the damage formula.
 */
using UnityEngine;
using GameEngine_Pet;
namespace GameEngine_Pet.Skill
{
	public class DOT : StatusLimit
	{
		public override void Setup(CoreGameSystem core, Pet pet, bool passive)
		{
			base.Setup(core, pet, passive);
			isPositive = false;
			isNegative = true;
			defaultIcon = "s4";
			// Damage is computed once here from v2 and u2 with the pet as target, so later changes
			// to the sender's stats do not alter it.
			damage = CalcDamage();
		}

		public override void AfterAttackEnd()
		{
			base.AfterAttackEnd();
			float reduce = AnyReduce();
			// The reduce fraction is clamped to 0..1 and the cut is floored. Damage 100 with
			// reduce 0.25 gives 100 - 25 = 75, with 0.333 it gives 100 - 33 = 67, and with 1.5 it
			// gives 0.
			int dmg = (int)damage - Mathf.FloorToInt((float)((int)damage) * Mathf.Clamp01(reduce));
			foreach (Buff413 buffDOTReduce0 in pet.GetAllBuffs<Buff413>(true, true, true))
			{
				// Each Buff413 sees the amount already lowered by the percentage and by earlier
				// Buff413 buffs. Buff435 additions come only after all reductions.
				dmg -= Mathf.FloorToInt(buffDOTReduce0.AnyReduce(dmg));
			}
			foreach (Buff435 buffAddDOT in pet.GetAllBuffs<Buff435>(true, true, true))
			{
				dmg += Mathf.FloorToInt((float)buffAddDOT.AddDotDamage(dmg));
			}
			if (dmg > 0)
			{
				GiveDamage(pet, dmg);
			}
		}

		protected virtual float AnyReduce()
		{
			return 0f;
		}

		public virtual SecretInt CalcDamage()
		{
			return CalcDamage(pet, pet, (float)v2, (int)u2);
		}

		public virtual SecretInt CalcDamage(Pet from, Pet target, float v, int u)
		{
			// Without a sender, every ability choice yields 0 damage.
			if (null != sender)
			{
				// Attack, Recovery and All read the sender's stats, while HP and MaxHP read the
				// target's. An ability not listed here also yields 0.
				switch (whichAbility)
				{
				case BuffAbility.Which.Attack:
					return (SecretInt)Mathf.FloorToInt(CalcVU(v, u, sender.GetAttack(true, BlockType.ANY_COLOR)));
				case BuffAbility.Which.HP:
					return (SecretInt)Mathf.FloorToInt(CalcVU(v, u, target.GetHP()));
				case BuffAbility.Which.MaxHP:
					return (SecretInt)Mathf.FloorToInt(CalcVU(v, u, target.GetMaxHP(true)));
				case BuffAbility.Which.Recovery:
					return (SecretInt)Mathf.FloorToInt(CalcVU(v, u, sender.GetRHP(true)));
				case BuffAbility.Which.All:
					return (SecretInt)Mathf.FloorToInt(CalcVU(v, u, sender.GetAttack(true, BlockType.ANY_COLOR) + sender.GetMaxHP(true) + sender.GetRHP(true)));
				}
			}
			return (SecretInt)0;
		}

		public string DescVU(float v, int u)
		{
			string str = string.Empty;
			// Units other than 1, 2 and 3 give an empty string.
			switch (u)
			{
			case 1:
				str = Localization.Format("buff_percent", new object[]{v});
				break;
			case 2:
				str = Localization.Format("buff_multiple", new object[]{v});
				break;
			case 3:
				str = Localization.Format("buff_constpoint", new object[]{v});
				break;
			}
			return str;
		}

		public override void WriteFull(BattleBuffWriter writer)
		{
			base.WriteFull(writer);
			writer["v"] = new SimpleJSON.JSONData(v.Value.ToString("0.0##"));
			writer["u"] = new SimpleJSON.JSONData(u.Value);
			writer["dmg"] = new SimpleJSON.JSONData(damage.Value);
		}

		public Pet sender;


		public SecretInt damage;


		public SecretFloat v2 = (SecretFloat)1f;


		public SecretInt u2 = (SecretInt)2;


		public BuffAbility.Which whichAbility = BuffAbility.Which.Attack;


		public SecretFloat v = (SecretFloat)0f;


		public SecretInt u = (SecretInt)1;

		public class Burn : DOT
		{
			protected override float AnyReduce()
			{
				float deReduce = 0f;
				foreach (BuffPositive.BurnReduce burnReduce in pet.GetAllBuffs<BuffPositive.BurnReduce>(true, true, true))
				{
					deReduce += (float)burnReduce.percent;
				}
				return deReduce;
			}

			public override string GetDescription()
			{
				string key = Localization.Key(new string[]{"buff_burn_value", "buff_burn"});
				return Localization.Format(key, new object[]{damage});
			}
		}

		public class Poison : DOT
		{
			protected override float AnyReduce()
			{
				float poReduce = 0f;
				foreach (BuffPositive.PoisonReduce poisonReduce in pet.GetAllBuffs<BuffPositive.PoisonReduce>(true, true, true))
				{
					poReduce += (float)poisonReduce.percent;
				}
				return poReduce;
			}

			public override string GetDescription()
			{
				return Localization.Format("buff_poison", new object[]{damage});
			}
		}

		public class Plague : DOT
		{
			public override SecretInt CalcDamage(Pet from, Pet target, float v, int u)
			{
				float hp = target.GetRHP(true);
				// Ignores the sender check and the v and u arguments. The target's recovery stat
				// goes through CalcVU with the fields v2 and u2, and that result is subtracted
				// from 10000 before flooring.
				return (SecretInt)Mathf.FloorToInt(10000f - CalcVU((float)v2, (int)u2, hp));
			}

			public override string GetDescription()
			{
				return Localization.Get("buff_plague");
			}
		}
	}
}
