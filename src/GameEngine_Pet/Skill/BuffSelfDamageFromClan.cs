/*
 * A variant of the self-damage buff that filters by a PetClan passed with the damage instead of by
 * block type. GetAttack applies CalcVU only when that clan has the same ID as clanOnly and the
 * kind of attack is enabled. Up flags itself negative and Down flags itself positive. Down also
 * adds a Kizuna-dependent boost to v, and WriteFull stores the clan ID under key c.
 */
using UnityEngine;
using GameEngine_Pet;
namespace GameEngine_Pet.Skill
{
	public abstract class BuffSelfDamageFromClan : StatusLimit
	{
		public virtual float GetAttack(float damage, PetClan clan = null, bool isSkill = false)
		{
			// A null clan never matches, so calls that omit it return 0. Clans are compared by ID,
			// not by reference.
			if (null != clan && clan.ID == clanOnly.ID && ((affectNormal && !isSkill) || (affectSkill && isSkill)))
			{
				return CalcVU((float)v, (int)u, damage);
			}
			return 0f;
		}

		public override string GetDescription()
		{
			string clanName = clanOnly.Clan;
			return Localization.Format("buff_clandmg", new object[]{clanName});
		}

		public override void WriteFull(BattleBuffWriter writer)
		{
			base.WriteFull(writer);
			writer["v"] = new SimpleJSON.JSONData(v.Value.ToString("0.0##"));
			writer["u"] = new SimpleJSON.JSONData(u.Value);
			// The clan is saved as its ID only, alongside the same v, u and attack-kind keys as
			// the block-type buff.
			writer["c"] = new SimpleJSON.JSONData(clanOnly.ID);
			writer["normal"] = new SimpleJSON.JSONData(affectNormal);
			writer["skill"] = new SimpleJSON.JSONData(affectSkill);
		}

		/// <summary>
		/// This field has no default. GetAttack, GetDescription and WriteFull read its members
		/// without a null check, so it must be assigned before any of them runs.
		/// </summary>
		public PetClan clanOnly;


		public bool affectNormal = true;


		public bool affectSkill = true;


		public SecretFloat v = (SecretFloat)0f;


		public SecretInt u = (SecretInt)1;

		public class Up : BuffSelfDamageFromClan
		{
			public override void Setup(CoreGameSystem core, Pet pet, bool passive)
			{
				base.Setup(core, pet, passive);
				isPositive = false;
				isNegative = true;
			}

			public override string GetDescription()
			{
				return base.GetDescription() + Localization.Get("buff_inc") + DescVU((float)v, (int)u);
			}

			public override string GetIcon()
			{
				return "s4";
			}
		}

		public class Down : BuffSelfDamageFromClan
		{
			public override void Setup(CoreGameSystem core, Pet pet, bool passive)
			{
				base.Setup(core, pet, passive);
				isPositive = true;
				isNegative = false;
			}

			public override float GetAttack(float damage, PetClan clan = null, bool isSkill = false)
			{
				if (null != clan && clan.ID == clanOnly.ID && ((affectNormal && !isSkill) || (affectSkill && isSkill)))
				{
					float addV = 0f;
					// Unlike the block-type Down buff, no passive effect is shown here. The boost
					// only raises the value given to CalcVU.
					if (pet.kizunaOpen || KizunaManager.Opened)
					{
						addV += KizunaAffect.AffectSkill.GetBoost<KizunaAffect.AffectSkill.DamageReduce>(pet, (float)v);
					}
					return CalcVU((float)v + addV, (int)u, damage);
				}
				return 0f;
			}

			public override string GetDescription()
			{
				return base.GetDescription() + Localization.Get("buff_dec") + DescVU((float)v, (int)u);
			}

			public override string GetIcon()
			{
				return "s3";
			}
		}
	}
}
