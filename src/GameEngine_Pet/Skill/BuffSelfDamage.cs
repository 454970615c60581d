/*
 * Buffs that change damage by a value v and a unit u. They apply only to attacks whose rune block
 * type matches, and only to the enabled kinds of attack, normal or skill. GetAttack returns the
 * CalcVU result for a matching attack and 0 otherwise. Up flags itself negative with increase
 * wording. Down flags itself positive with decrease wording and adds a Kizuna-dependent boost to
 * v. WriteFull stores the same filter and value fields that GetAttack reads.
 */
using UnityEngine;
using GameEngine_Pet;
namespace GameEngine_Pet.Skill
{
	public abstract class BuffSelfDamage : StatusLimit
	{
		public virtual float GetAttack(float damage, BlockType type = BlockType.ANY_COLOR, bool isSkill = false)
		{
			// ANY_COLOR on typeOnly matches every block type. The kind of attack must also be
			// enabled, so with both flags false every call returns 0.
			if ((typeOnly == BlockType.ANY_COLOR || typeOnly == type) && ((affectNormal && !isSkill) || (affectSkill && isSkill)))
			{
				return CalcVU((float)v, (int)u, damage);
			}
			return 0f;
		}

		public override string GetDescription()
		{
			string runeName = Block.GetBlockName(typeOnly);
			return Localization.Format("buff_runedmg", new object[]{runeName});
		}

		public override void WriteFull(BattleBuffWriter writer)
		{
			base.WriteFull(writer);
			// The format "0.0##" keeps one to three decimals: 2 becomes "2.0" and 0.12345 becomes
			// "0.123".
			writer["v"] = new SimpleJSON.JSONData(v.Value.ToString("0.0##"));
			writer["u"] = new SimpleJSON.JSONData(u.Value);
			writer["r"] = new SimpleJSON.JSONData((int)typeOnly);
			writer["normal"] = new SimpleJSON.JSONData(affectNormal);
			writer["skill"] = new SimpleJSON.JSONData(affectSkill);
		}

		public BlockType typeOnly = BlockType.ANY_COLOR;


		public bool affectNormal = true;


		public bool affectSkill = true;


		public SecretFloat v = (SecretFloat)0f;


		public SecretInt u = (SecretInt)1;

		public class Up : BuffSelfDamage
		{
			public override void Setup(CoreGameSystem core, Pet pet, bool passive)
			{
				base.Setup(core, pet, passive);
				isPositive = false;
				isNegative = true;
				defaultIcon = "s4";
			}

			public override string GetIcon()
			{
				return "s4";
			}

			public override string GetDescription()
			{
				return base.GetDescription() + Localization.Get("buff_inc") + DescVU((float)v, (int)u);
			}
		}

		public class Down : BuffSelfDamage
		{
			public override void Setup(CoreGameSystem core, Pet pet, bool passive)
			{
				base.Setup(core, pet, passive);
				isPositive = true;
				isNegative = false;
				defaultIcon = "s3";
			}

			public override string GetIcon()
			{
				return "s3";
			}

			public override float GetAttack(float damage, BlockType type = BlockType.ANY_COLOR, bool isSkill = false)
			{
				if ((typeOnly == BlockType.ANY_COLOR || typeOnly == type) && ((affectNormal && !isSkill) || (affectSkill && isSkill)))
				{
					float addV = 0f;
					// The boost is added only to the value passed to CalcVU. The field v and the
					// DescVU text keep the unboosted number.
					if (pet.kizunaOpen || KizunaManager.Opened)
					{
						addV += KizunaAffect.AffectSkill.GetBoost<KizunaAffect.AffectSkill.DamageReduce>(pet, (float)v);
					}
					// When isGlyphEffect is set, the passive effect is shown on each matching
					// attack, before the reduced amount is returned.
					if (isGlyphEffect)
					{
						core.ShowPassiveEffect(pet);
					}
					return CalcVU((float)v + addV, (int)u, damage);
				}
				return 0f;
			}

			public override string GetDescription()
			{
				// All colours with normal attacks only uses the normal-damage wording in place of
				// a rune name.
				if (typeOnly == BlockType.ANY_COLOR && affectNormal && !affectSkill)
				{
					return Localization.Get("buff_normaldmg") + Localization.Get("buff_dec") + DescVU((float)v, (int)u);
				}
				return base.GetDescription() + Localization.Get("buff_dec") + DescVU((float)v, (int)u);
			}
		}
	}
}
