/*
 * Defines the debuffs a pet can carry, each a StatusLimit whose Setup marks it negative and gives
 * it the "s4" icon. Most subclasses only supply a localized description and act as markers that
 * other code looks up by type. IsControlBuff picks out a fixed set of those types. Penalty hurts
 * its own pet after it attacks. Restrict and Restrict2 come in linked pairs that end together.
 * IceSeal plugs into the damage reduction path through BuffPositive.IDamageReduce.
 */
using System;
using UnityEngine;
using SimpleJSON;

namespace GameEngine_Pet.Skill
{
	public abstract class BuffNegative : StatusLimit
	{
		protected BuffNegative() : base()
		{
		}

		/// <summary>
		/// Uses "is" tests, so subclasses of the seven listed types also count as control buffs; a
		/// null buff yields false rather than throwing.
		/// </summary>
		public static bool IsControlBuff(BuffNegative buff)
		{
			if (buff == null)
			{
				return false;
			}

			if (buff is Silence)
			{
				return true;
			}
			if (buff is Sleep)
			{
				return true;
			}
			if (buff is Paralysis)
			{
				return true;
			}
			if (buff is Gravity)
			{
				return true;
			}
			if (buff is Restrict)
			{
				return true;
			}
			if (buff is Restrict2)
			{
				return true;
			}
			if (buff is IceSeal)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Base Setup runs first, so these flags and the icon override whatever StatusLimit set.
		/// </summary>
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

		/// <summary>
		/// Derives from BuffPositive even though it is nested here, so its Setup marks it positive
		/// and it is not covered by IsControlBuff.
		/// </summary>
		public class NoBuff : BuffPositive
		{

			public NoBuff() : base()
			{
			}

			public override string GetDescription()
			{
				return Localization.Get("buff_nobuff");
			}
		}

		/// <summary>
		//  ▣ 沈黙
		/// </summary>
		public class Silence : BuffNegative
		{
			public Silence() : base()
			{
			}

			public override string GetDescription()
			{
				return Localization.Get("buff_silence");
			}
		}

		/// <summary>
		//  ▣ 腐食
		/// </summary>
		public class Corruption : BuffNegative
		{
			public Corruption() : base()
			{
			}

			public override string GetDescription()
			{
				return Localization.Get("buff_decay");
			}
		}

		/// <summary>
		//  ▣ 気絶
		/// </summary>
		public class Sleep : BuffNegative
		{
			public Sleep() : base()
			{
			}

			public override string GetDescription()
			{
				return Localization.Get("buff_faint");
			}
		}

		/// <summary>
		//  ▣ 暗闇
		/// </summary>
		public class Darkness : BuffNegative
		{
			public Darkness() : base()
			{
			}

			public override string GetDescription()
			{
				return Localization.Get("buff_dark");
			}
		}

		/// <summary>
		//  ▣ 麻痺
		/// </summary>
		public class Paralysis : BuffNegative
		{
			public Paralysis() : base()
			{
			}

			public override string GetDescription()
			{
				return Localization.Get("buff_para");
			}
		}

		/// <summary>
		//  ▣ 挑発
		/// </summary>
		public class Taunt : BuffNegative
		{
			public Taunt() : base()
			{
			}

			public override string GetDescription()
			{
				return Localization.Get("buff_taunt");
			}
		}

		/// <summary>
		//  ▣ 重力
		/// </summary>
		public class Gravity : BuffNegative
		{
			public Gravity() : base()
			{
			}

			public override string GetDescription()
			{
				return Localization.Get("buff_gravity");
			}
		}

		/// <summary>
		//  ▣ 攻撃時に[○○%]離が減少
		/// </summary>
		public class Penalty : BuffNegative
		{
			public bool affectNormal = true;

			public bool affectSkill = true;

			/// <summary>
			/// Fraction of the pet's maximum HP lost per qualifying attack; 0.15 means 15%.
			/// </summary>
			public SecretFloat lost = 0f;

			protected string descKey = "buff_penalty_both";

			public Penalty() : base()
			{
			}

			public override string GetDescription()
			{
				// The percentage is floored, so a lost of 0.157 shows as 15.
				return Localization.Format(this.descKey, new object[]{Mathf.FloorToInt(this.lost.Value*100f)});
			}

			public override void WriteFull(BattleBuffWriter writer)
			{
				base.WriteFull(writer);
				writer["normal"] = new JSONData(this.affectNormal);
				writer["skill"] = new JSONData(this.affectSkill);
				writer["lost"] = new JSONData(this.lost.Value.ToString("0.0##"));
			}

			/// <summary>
			/// Penalises the buff's own pet only: attacks by other pets and attack kinds not
			/// enabled by affectNormal and affectSkill are ignored.
			/// </summary>
			public override void AfterAttack(Pet attacker, bool isSkill)
			{
				base.AfterAttack(attacker, isSkill);
				if ((UnityEngine.Object)attacker == (UnityEngine.Object)this.pet)
				{
					if ((isSkill && this.affectSkill) || (!isSkill && this.affectNormal))
					{
						CurrentRoundAttack currentRoundAttack;
						if (isSkill)
						{
							currentRoundAttack = attacker.CurrentSkillAttack;
						}
						else
						{
							currentRoundAttack = attacker.CurrentNormalAttack;
						}
                        // Damage is dealt only when an attack record exists, its x exceeds 1 and
                        // its y is not 3.
                        if (currentRoundAttack != null && (float)currentRoundAttack.x > 1f && (int)currentRoundAttack.y != 3)
						{
							int hp;
							int hpMax;
							core.GetHP(this.pet, out hp, out hpMax);
							// Worked example: hpMax 1200 and lost 0.15 give floor(180.0) = 180
							// damage, whatever the current HP.
							int dmg = Mathf.FloorToInt((float)hpMax * (float)this.lost);
	
							GiveDamage(this.pet, dmg);
						}
					}
				}
			}

			/// <summary>
			//  ▣ 攻撃時に[○○%]離が減少（通常攻撃のみ）
			/// </summary>
			public class NormalOnly : Penalty
			{
				public NormalOnly() : base()
				{
				}

				/// <summary>
				/// The flags and descKey are set after base Setup, so they win over the field
				/// initializers; descKey also changes the text GetDescription shows.
				/// </summary>
				public override void Setup(CoreGameSystem core, Pet pet, bool passive)
				{
					base.Setup(core, pet, passive);
					this.affectNormal = true;
					this.affectSkill = false;

					descKey = "buff_penalty_normal";
				}
			}

			/// <summary>
			//  ▣ 攻撃時に[○○%]離が減少（スキル攻撃のみ）
			/// </summary>
			public class SkillOnly : Penalty
			{
				public SkillOnly() : base()
				{
				}

				public override void Setup(CoreGameSystem core, Pet pet, bool passive)
				{
					base.Setup(core, pet, passive);
					this.affectNormal = false;
					this.affectSkill = true;

					descKey = "buff_penalty_skill";
				}
			}
		}

		/// <summary>
		//  ▣ 機能停止
		/// </summary>
		public class Restrict : BuffNegative
		{
			public Pet A;

			public Pet B;

			public Restrict other;

			public Restrict() : base()
			{
			}

			public override string GetDescription()
			{
				return Localization.Format("buff_restrict_desc", new object[] {
					B.PetData.Name
				});
			}

			/// <summary>
			/// Ends this buff at once when either linked pet dies, by zeroing the remaining count
			/// and raising isEnd.
			/// </summary>
			public override void SomeoneDead(Pet who)
			{
				base.SomeoneDead(who);
				if (who == A || who == B)
				{
					this.SetRemain(0);
					this.isEnd = true;
				}
			}

			/// <summary>
			/// Tears down the partner buff in "other" as well, so removing either half of the pair
			/// ends both.
			/// </summary>
			public override void BeforeRemove()
			{
				base.BeforeRemove();
				if (other != null)
				{
					other.SetRemain(0);
					other.isEnd = true;
				}
			}

			public override void WriteFull(BattleBuffWriter writer)
			{
				base.WriteFull(writer);
				writer["A"] = new JSONData(A.PetData.SerialId);
				writer["B"] = new JSONData(B.PetData.SerialId);
			}
		}

		/// <summary>
		//  ▣ 機能停止２
		/// </summary>
		public class Restrict2 : BuffNegative
		{
			public Pet A;

			public Pet B;

			public Restrict2 other;

			public Restrict2() : base()
			{
			}

			public override string GetDescription()
			{
				return Localization.Format("buff_restrict2_desc", new object[] {
					B.PetData.Name
				});
			}

			/// <summary>
			/// Same pairing rules as Restrict: the death of either linked pet ends this half, and
			/// removing it ends the partner.
			/// </summary>
			public override void SomeoneDead(Pet who)
			{
				base.SomeoneDead(who);
				if (who == A || who == B)
				{
					this.SetRemain(0);
					this.isEnd = true;
				}
			}

			public override void BeforeRemove()
			{
				base.BeforeRemove();
				if (other != null)
				{
					other.SetRemain(0);
					other.isEnd = true;
				}
			}

			public override void WriteFull(BattleBuffWriter writer)
			{
				base.WriteFull(writer);
				writer["A"] = new JSONData(this.A.PetData.SerialId);
				writer["B"] = new JSONData(this.B.PetData.SerialId);
			}
		}

		/// <summary>
		//  ▣ 氷牢
		/// </summary>
		public class IceSeal : BuffNegative, BuffPositive.IDamageReduce
		{
			public SecretFloat reduce = 100f;

			public IceSeal() : base()
			{
			}

			/// <summary>
			/// Returns the amount taken off the hit, floor(damage * reduce / 100); the default
			/// reduce of 100 cancels all of it, and 40 turns a 375 hit into 150. Hits on other pets
			/// and zero or negative damage yield 0.
			/// </summary>
			public int ReduceDamage(Pet attacker, Pet victim, int damage, int rune, bool isSkill)
			{
				if ((UnityEngine.Object)victim == (UnityEngine.Object)this.pet && damage > 0)
				{
					return Mathf.FloorToInt((float)damage * (float)this.reduce * 0.01f);
				}
				return 0;
			}

			public override string GetDescription()
			{
				string key = Localization.Key(new string[] {
					"buff_ice_desc",
					"buff_ice"
				});
				return Localization.Format(key, new object[] {
					this.reduce.ToString()
				});
			}

			public override void WriteFull(BattleBuffWriter writer)
			{
				base.WriteFull(writer);
				writer["reduce"] = new JSONData(this.reduce.Value.ToString("0.0##"));
			}
		}
	}
}
