/*
 * Defines the positive buffs, each a StatusLimit that Setup marks positive with the "s3" icon
 * unless a subclass changes it. Many subclasses are immunity markers that only give a description.
 * The rest fall into groups. The damage reducers implement IDamageReduce and return how much to
 * take off a hit. The BuffShield family first looks for a matching ShieldBreaker on the attacker,
 * then tests its own condition, and then applies a percentage. KeepHeal heals on move or round
 * end, counting from the total recorded at Setup. Death caps lethal damage, and Vampire builds up
 * a heal amount. Every WriteFull override calls base first and then adds its own fields to the
 * writer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

namespace GameEngine_Pet.Skill
{
	public abstract class BuffPositive : StatusLimit
	{
		protected BuffPositive()
		{
		}

		/// <summary>
		/// Base Setup runs first, so these values replace the StatusLimit defaults.
		/// </summary>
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

		public class NoDebuff : BuffPositive
		{
			public NoDebuff() : base()
			{
			}

			public override string GetDescription()
			{
				return Localization.Get("buff_no_debuff");
			}
		}

		/// <summary>
		/// Offers two routes: CouldNoDamage followed by the ref ReduceDamage zeroes a hit in place,
		/// while the IDamageReduce overload reports the whole hit as its reduction.
		/// </summary>
		public class NoDamage : BuffPositive.DamageReduce
		{
			public bool AffectSkill = true;

			public bool AffectNormal = true;

			public NoDamage() : base()
			{
			}

			/// <summary>
			/// True only for hits on this buff's own pet whose kind, skill or normal, is enabled by
			/// the flags.
			/// </summary>
			public virtual bool CouldNoDamage(Pet attacker, Pet victim, int damageOnTarget, bool isSkill)
			{
				return (UnityEngine.Object)victim == (UnityEngine.Object)this.pet && ((isSkill && this.AffectSkill) || (!isSkill && this.AffectNormal));
			}

			public virtual void ReduceDamage(ref int damageOnTarget)
			{
				damageOnTarget = 0;
			}

			/// <summary>
			/// Returns the full damage for qualifying hits, so the whole hit is removed; every
			/// other case yields 0.
			/// </summary>
			public override int ReduceDamage(Pet attacker, Pet victim, int damage, int rune, bool isSkill)
			{
				if ((UnityEngine.Object)victim == (UnityEngine.Object)this.pet)
				{
					if ((isSkill && this.AffectSkill) || (!isSkill && this.AffectNormal))
					{
						return damage;
					}
				}
				return 0;
			}

			public override string GetDescription()
			{
				return Localization.Get("buff_no_damage");
			}

			public override void WriteFull(BattleBuffWriter writer)
			{
				base.WriteFull(writer);
				writer["normal"] = new JSONData(this.AffectNormal);
				writer["skill"] = new JSONData(this.AffectSkill);
			}

			public class Both : BuffPositive.NoDamage
			{
				public Both() : base()
				{
				}

				/// <summary>
				/// The flags are set after base Setup, so they win over the field initializers;
				/// NormalOnly and SkillOnly follow the same pattern.
				/// </summary>
				public override void Setup(CoreGameSystem core, Pet pet, bool passive)
				{
					base.Setup(core, pet, passive);
					this.AffectSkill = true;
					this.AffectNormal = true;
				}

				public override string GetDescription()
				{
					return Localization.Get("buff_no_damage_any");
				}
			}

			public class NormalOnly : BuffPositive.NoDamage
			{
				public NormalOnly() : base()
				{
				}

				public override void Setup(CoreGameSystem core, Pet pet, bool passive)
				{
					base.Setup(core, pet, passive);
					this.AffectSkill = false;
					this.AffectNormal = true;
				}

				public override string GetDescription()
				{
					return Localization.Get("buff_no_damage_normal");
				}
			}

			public class SkillOnly : BuffPositive.NoDamage
			{
				public SkillOnly() : base()
				{
				}

				public override void Setup(CoreGameSystem core, Pet pet, bool passive)
				{
					base.Setup(core, pet, passive);
					this.AffectSkill = true;
					this.AffectNormal = false;
				}

				public override string GetDescription()
				{
					return Localization.Get("buff_no_damage_skill");
				}
			}
		}

		/// <summary>
		//  ▣ 燃焼無効
		/// </summary>
		public class Burn : BuffPositive
		{
			public Burn() : base()
			{
			}

			public override string GetDescription()
			{
				return Localization.Get("buff_no_burn");
			}
		}

		/// <summary>
		//  ▣ 燃焼軽減
		/// </summary>
		public class BurnReduce : BuffPositive
		{
			/// <summary>
			/// Stored as given and shown unscaled in the description; WriteFull writes it with
			/// "0.0##", so 1 becomes "1.0" and 0.25 stays "0.25".
			/// </summary>
			public SecretFloat percent = 1f;

			public BurnReduce() : base()
			{
			}

			public override string GetDescription()
			{
				return Localization.Format("buff_reduce_burn", new object[] { this.percent.Value });
			}

			public override void WriteFull(BattleBuffWriter writer)
			{
				base.WriteFull(writer);
				writer["pc"] = new JSONData(this.percent.Value.ToString("0.0##"));
			}
		}

		/// <summary>
		//  ▣ 中毒無効
		/// </summary>
		public class Poison : BuffPositive
		{
			public Poison() : base()
			{
			}

			public override string GetDescription()
			{
				return Localization.Get("buff_no_poison");
			}
		}

		/// <summary>
		//  ▣ 中毒軽減
		/// </summary>
		public class PoisonReduce : BuffPositive
		{
			public SecretFloat percent = 1f;

			public PoisonReduce() : base()
			{
			}

			public override string GetDescription()
			{
				return Localization.Format("buff_reduce_poison", new object[] { this.percent.Value });
			}

			public override void WriteFull(BattleBuffWriter writer)
			{
				base.WriteFull(writer);
				writer["pc"] = new JSONData(this.percent.Value.ToString("0.0##"));
			}
		}

		/// <summary>
		//  ▣ 沈黙無効
		/// </summary>
		public class Silence : BuffPositive
		{
			public Silence() : base()
			{
			}

			public override string GetDescription()
			{
				return Localization.Get("buff_no_silence");
			}
		}

		/// <summary>
		//  ▣ 腐食無効
		/// </summary>
		public class Corruption : BuffPositive
		{
			public Corruption() : base()
			{
			}

			public override string GetDescription()
			{
				return Localization.Get("buff_no_decay");
			}
		}

		/// <summary>
		//  ▣ 気絶無効
		/// </summary>
		public class Sleep : BuffPositive
		{
			public Sleep() : base()
			{
			}

			public override string GetDescription()
			{
				return Localization.Get("buff_no_faint");
			}
		}

		/// <summary>
		//  ▣ 暗闇無効
		/// </summary>
		public class Darkness : BuffPositive
		{
			public Darkness() : base()
			{
			}

			public override string GetDescription()
			{
				return Localization.Get("buff_no_dark");
			}
		}

		/// <summary>
		//  ▣ 麻痺無効
		/// </summary>
		public class Paralysis : BuffPositive
		{
			public Paralysis() : base()
			{
			}

			public override string GetDescription()
			{
				return Localization.Get("buff_no_para");
			}
		}

		/// <summary>
		//  ▣ Restrict
		/// </summary>
		public class Restrict : BuffPositive
		{
			public Restrict() : base()
			{
			}

			public override string GetDescription()
			{
				return Localization.Get("buff_restrict_resist");
			}
		}

		/// <summary>
		//  ▣ IceSeal
		/// </summary>
		public class IceSeal : BuffPositive
		{
			public IceSeal() : base()
			{
			}

			public override string GetDescription()
			{
				return Localization.Get("buff_ice_resist");
			}
		}

		/// <summary>
		//  ▣ 挑発無効
		/// </summary>
		public class Taunt : BuffPositive
		{
			public Taunt() : base()
			{
			}

			public override string GetDescription()
			{
				return Localization.Get("buff_no_taunt");
			}
		}

		/// <summary>
		//  ▣ 重力無効
		/// </summary>
		public class Gravity : BuffPositive
		{
			public Gravity() : base()
			{
			}

			public override string GetDescription()
			{
				return Localization.Get("buff_no_gravity");
			}
		}

		/// <summary>
		//  ▣ 死亡無効
		/// </summary>
		public class Death : BuffPositive
		{
			protected bool anyCondition = false;

			public Death() : base()
			{
			}

			/// <summary>
			/// A buff set up as passive is flagged dontRemove.
			/// </summary>
			public override void Setup(CoreGameSystem core, Pet pet, bool passive)
			{
				base.Setup(core, pet, passive);
				dontRemove = passive;
				defaultIcon = "s3";
			}

			public override string GetIcon()
			{
				return "s3";
			}

			/// <summary>
			/// True only while anyCondition is false; the four-argument overload below answers true
			/// for any hit unless a subclass overrides it.
			/// </summary>
			public bool IsUndead()
			{
				return !anyCondition;
			}

			public virtual bool IsUndead(Pet attacker, Pet victim, int damageOnTarget, bool isSkill)
			{
				return true;
			}

			/// <summary>
			/// Leaves the pet on 1 HP instead of letting a lethal hit through: with remainHp 30, a
			/// 50 hit becomes 29. Hits below remainHp pass unchanged and show no text.
			/// </summary>
			public virtual void ReduceDamage(int remainHp, ref int damageOnTarget)
			{
				if (damageOnTarget >= remainHp)
				{
					damageOnTarget = remainHp - 1;
					core.displayBuffText(Localization.Get("DeathImmunity"), pet, 0f);
				}
			}

			public override string GetDescription()
			{
				return Localization.Get("buff_no_death");
			}
		}

		/// <summary>
		//  ▣ 吸収
		/// </summary>
		public class Vampire : BuffPositive
		{
			public SecretFloat percent = 0.1f;

			public SecretInt vampire = 0;

			public Vampire() : base()
			{
			}

			public override void Setup(CoreGameSystem core, Pet pet, bool passive)
			{
				base.Setup(core, pet, passive);
				defaultIcon = "s1";
			}

			/// <summary>
			/// Accepts any attacker and victim unless a subclass narrows it.
			/// </summary>
			public virtual bool CouldVampire(Pet attacker, Pet victim)
			{
				return true;
			}

			public virtual void AbsorbHeal(Pet victim, float damage)
			{
				// Adds the floored share of each hit to the running total: with percent 0.1, hits
				// of 257 and 95 add 25 and 9, giving 34, until Reset sets it back to 0.
				vampire = vampire + Mathf.FloorToInt(damage * (float)percent);
			}

			public virtual void Reset()
			{
				vampire.Value = 0;
			}

			public override string GetDescription()
			{
				return Localization.Format("buff_vampire_percent", new object[] { (float)percent * 100f });
			}

			public override void WriteFull(BattleBuffWriter writer)
			{
				base.WriteFull(writer);
				writer["pc"] = new JSONData(percent.Value.ToString("0.0##"));
			}
		}

		// Base of Damage reduction type(between 2 battle petents)
		public abstract class DamageReduce : BuffPositive, IDamageReduce
		{
			protected DamageReduce() : base()
			{
			}

			/// <summary>
			/// Repeats the flags and icon that BuffPositive.Setup already sets, so subclasses still
			/// start from a positive "s3" state.
			/// </summary>
			public override void Setup(CoreGameSystem core, Pet pet, bool passive)
			{
				base.Setup(core, pet, passive);
				isPositive = true;
				isNegative = false;
				defaultIcon = "s3";
			}

			/// <summary>
			/// Implementations return how much to take off damage, with 0 meaning no change.
			/// </summary>
			public abstract int ReduceDamage(Pet attacker, Pet victim, int damage, int rune, bool isSkill);
		}

		/// <summary>
		//  ▣ ダメージ軽減無効
		/// </summary>
		public class NoDamageReduce : BuffPositive
		{
			public NoDamageReduce() : base()
			{
			}

			public override string GetDescription()
			{
				return Localization.Get("buff_no_reduce");
			}
		}

		// Shield Type absort
		public abstract class BuffShield : DamageReduce
		{
			/// <summary>
			/// Percentage of the hit this shield removes; 100 removes all of it.
			/// </summary>
			public SecretFloat percent = 100f;

			public bool blockNormal = true;

			public bool blockSkill = true;

			public SecretInt blockPetType = 0;

			public SecretInt blockPetClan = 0;

			protected BuffShield() : base()
			{
			}

			/// <summary>
			/// Uses &amp;= rather than &amp;&amp;, so the SC_FindTypePet and SC_FindClanPet lookups
			/// run on every call even after an earlier check has failed. The victim must be this
			/// pet, damage must be positive, the attack kind must be enabled, and both lookups must
			/// pass.
			/// </summary>
			protected virtual bool CouldReduce(Pet attacker, Pet victim, int damage, int rune, bool isSkill)
			{
				bool canReduce = true;
				canReduce &= (UnityEngine.Object)victim == (UnityEngine.Object)this.pet;
				canReduce &= damage > 0;
				canReduce &= (isSkill && this.blockSkill) || (!isSkill && this.blockNormal);
				canReduce &= this.core.SC_FindTypePet(attacker, (int)this.blockPetType);
				return canReduce & this.core.SC_FindClanPet(attacker, (int)this.blockPetClan);
			}

			public override int ReduceDamage(Pet attacker, Pet victim, int damage, int rune, bool isSkill)
			{
				if (this.CouldReduce(attacker, victim, damage, rune, isSkill))
				{
					// floor(damage * percent / 100): a 250 hit with percent 40 gives 100; with
					// percent 100 it gives 250.
					return Mathf.FloorToInt((float)damage * (float)this.percent * 0.01f);
				}
				return 0;
			}

			/// <summary>
			/// Scans the attacker's buffs of breaker type T and stops at the first whose CouldBreak
			/// agrees. Each shield passes its own nested Breaker, so a breaker built for one shield
			/// kind is not looked up by the others.
			/// </summary>
			protected virtual bool AnyBreaker<T>(Pet attacker, Pet victim, int damage, int rune, bool isSkill) where T : ShieldBreaker
			{
				foreach (T att in attacker.GetAllBuffs<T>(true, true, true))
				{
					if (att.CouldBreak(attacker, victim, damage, rune, isSkill))
					{
						return true;
					}
				}
				return false;
			}

			public override void WriteFull(BattleBuffWriter writer)
			{
				base.WriteFull(writer);
				writer["pc"] = new JSONData(this.percent.Value.ToString("0.0##"));
				writer["normal"] = new JSONData(this.blockNormal);
				writer["skill"] = new JSONData(this.blockSkill);
				writer["p"] = new JSONData(this.blockPetType.Value);
				writer["c"] = new JSONData(this.blockPetClan.Value);
			}

			/// <summary>
			// 【○○○】ラウンド以上なら0ダメージ（コンボ）
			/// </summary>
			public class Combo : BuffShield
			{
				public SecretInt combo = 0;

				public Combo() : base()
				{
				}

				/// <summary>
				/// A breaker on the attacker disables the shield first. Otherwise the percentage
				/// applies only while the round's maximum combo stays below the combo threshold:
				/// with combo 5, a maximum of 3 blocks, and a maximum of 5 does not.
				/// </summary>
				public override int ReduceDamage(Pet attacker, Pet victim, int damage, int rune, bool isSkill)
				{
					if ((UnityEngine.Object)victim == (UnityEngine.Object)this.pet && damage > 0)
					{
						if (this.AnyBreaker<Breaker>(attacker, victim, damage, rune, isSkill))
						{
							return 0;
						}

						int maxComboInRound = core.Mode.MaxComboInRound();
						if (maxComboInRound < (int)combo)
						{
							return base.ReduceDamage(attacker, victim, damage, rune, isSkill);
						}
					}
					return 0;
				}

				public override string GetDescription()
				{
					return Localization.Format("buff_def_combo", new object[] {
						this.combo
					});
				}

				public override void WriteFull(BattleBuffWriter writer)
				{
					base.WriteFull(writer);
					writer["combo"] = new JSONData(this.combo.Value);
				}

				public class Breaker : ShieldBreaker
				{
					public Breaker() : base()
					{
					}

					public override string GetDescription()
					{
						return Localization.Format("buff_break_combo", new object[0]);
					}
				}
			}

			/// <summary>
			// ●コマ以上なら0ダメージ（コマ色）
			/// </summary>
			public class Rune : BuffShield
			{
				public BlockType type = BlockType.COLOR_RED;

				public Rune() : base()
				{
				}

				public override int ReduceDamage(Pet attacker, Pet victim, int damage, int rune, bool isSkill)
				{
					if ((UnityEngine.Object)victim == (UnityEngine.Object)this.pet && damage > 0)
					{
						if (this.AnyBreaker<Breaker>(attacker, victim, damage, rune, isSkill))
						{
							return 0;
						}
						// Compares the hit's rune number with the BlockType value, so only hits of
						// exactly that colour are reduced.
						if (rune == (int)this.type)
						{
							return base.ReduceDamage(attacker, victim, damage, rune, isSkill);
						}
					}
					return 0;
				}

				public override string GetDescription()
				{
					return Localization.Format("buff_def_rune", new object[] {
						Block.GetBlockName(this.type),
						this.percent
					});
				}

				public override void WriteFull(BattleBuffWriter writer)
				{
					base.WriteFull(writer);
					writer["r"] = new JSONData((int)this.type);
				}

				public class Breaker : ShieldBreaker
				{
					public Breaker() : base()
					{
					}

					public override string GetDescription()
					{
						return Localization.Format("buff_break_rune", new object[0]);
					}
				}
			}

			/// <summary>
			// ラウンド中に消した●が○個以上なら0ダメージ（ラウンド特定色）
			/// </summary>
			public class RunePlus : BuffShield
			{
				public BlockType type = BlockType.COLOR_RED;

				public SecretInt above = 1;

				public RunePlus() : base()
				{
				}

				public override int ReduceDamage(Pet attacker, Pet victim, int damage, int rune, bool isSkill)
				{
					// PvP battles switch this shield off completely.
					if (this.core.IsPVP)
					{
						return 0;
					}

					if ((UnityEngine.Object)victim == (UnityEngine.Object)this.pet && damage > 0)
					{
						if (this.AnyBreaker<Breaker>(attacker, victim, damage, rune, isSkill))
						{
							return 0;
						}
						// Reads the per-round cleared block counts and assumes the current mode is
						// BattleMode_LinkGame.
						BlockCounter blocksThisRound = ((BattleMode_LinkGame)(object)core.Mode).blocksThisRound;
						int clearedCount = 0;
						// A type outside the four colours leaves clearedCount at 0, so the shield blocks
						// whenever above is at least 1.
						switch (this.type)
						{
						case BlockType.COLOR_RED:
							clearedCount = blocksThisRound.current.r;
							break;
						case BlockType.COLOR_BLUE:
							clearedCount = blocksThisRound.current.b;
							break;
						case BlockType.COLOR_GREEN:
							clearedCount = blocksThisRound.current.g;
							break;
						case BlockType.COLOR_YELLOW:
							clearedCount = blocksThisRound.current.y;
							break;
						}

						// The shield holds while fewer than "above" blocks of its colour are
						// cleared this round: with above 3, clearing 2 red blocks still blocks,
						// and clearing 3 does not.
						if (clearedCount < (int)above)
						{
							return base.ReduceDamage(attacker, victim, damage, rune, isSkill);
						}
					}
					return 0;
				}

				public override string GetDescription()
				{
					return Localization.Format("buff_def_rune2", new object[] {
						this.above,
						Block.GetBlockName(this.type)
					});
				}

				public override void WriteFull(BattleBuffWriter writer)
				{
					base.WriteFull(writer);
					writer["r"] = new JSONData((int)this.type);
					writer["over"] = new JSONData(this.above.Value);
				}

				public class Breaker : ShieldBreaker
				{
					public Breaker() : base()
					{
					}

					public override string GetDescription()
					{
						return Localization.Format("buff_break_rune2", new object[0]);
					}
				}
			}

			/// <summary>
			// ○ダメージ未満なら0ダメージ
			/// </summary>
			public class Damage : BuffShield
			{
				public SecretInt point = 0;

				public Damage() : base()
				{
				}

				/// <summary>
				/// Ignores percent and caps the reduction at point: with point 100, a 60 hit is cut
				/// by 60 to nothing, and a 150 hit is cut by 100 to 50.
				/// </summary>
				public override int ReduceDamage(Pet attacker, Pet victim, int damage, int rune, bool isSkill)
				{
					if ((UnityEngine.Object)victim == (UnityEngine.Object)this.pet && damage > 0)
					{
						if (this.AnyBreaker<Breaker>(attacker, victim, damage, rune, isSkill))
						{
							return 0;
						}

						if (this.CouldReduce(attacker, victim, damage, rune, isSkill))
						{
							return Mathf.Min(damage, (int)point);
						}
					}
					return 0;
				}

				public override string GetDescription()
				{
					return Localization.Format("buff_def_damage", new object[] {
						this.point.ToString()
					});
				}

				public override void WriteFull(BattleBuffWriter writer)
				{
					base.WriteFull(writer);
					writer["point"] = new JSONData(this.point.Value);
				}

				public class Breaker : ShieldBreaker
				{
					public Breaker() : base()
					{
					}

					public override string GetDescription()
					{
						return Localization.Format("buff_break_damage", new object[0]);
					}
				}
			}

			/// <summary>
			// ○ダメージ未満なら蓄積してそのターンのダメージを0（ラウンド中）
			/// </summary>
			public class Store : BuffShield
			{
				public SecretInt point = 0;

				public Store() : base()
				{
				}

				/// <summary>
				/// Always returns 0 here; this shield reduces damage only through
				/// ReduceShieldStorage, which the battle code must call separately.
				/// </summary>
				public override int ReduceDamage(Pet attacker, Pet victim, int damage, int rune, bool isSkill)
				{
					return 0;
				}

				/// <summary>
				/// Draws from a pool that shrinks with use. It checks only the victim, positive
				/// damage, breakers and attack kind, and skips CouldReduce, so percent and the type
				/// and clan filters have no effect.
				/// </summary>
				public virtual int ReduceShieldStorage(Pet attacker, Pet victim, int damage, int rune, bool isSkill)
				{
					if ((UnityEngine.Object)victim == (UnityEngine.Object)this.pet && damage > 0)
					{
						if (this.AnyBreaker<Breaker>(attacker, victim, damage, rune, isSkill))
						{
							return 0;
						}
						if ((isSkill && this.blockSkill) || (!isSkill && this.blockNormal))
						{
							int result = Mathf.Min(damage, (int)point);
							// Worked example: with point 100, a 60 hit returns 60 and leaves 40;
							// the next 60 hit returns 40 and leaves 0, after which it returns 0.
							this.point = (int)this.point - result;
							return result;
						}
					}
					return 0;
				}

				public override string GetDescription()
				{
					return Localization.Format("buff_def_store", new object[] {
						this.point.ToString()
					});
				}

				public override void WriteFull(BattleBuffWriter writer)
				{
					base.WriteFull(writer);
					writer["point"] = new JSONData(this.point.Value);
				}

				public class Breaker : ShieldBreaker
				{
					public Breaker() : base()
					{
					}

					public override string GetDescription()
					{
						return Localization.Format("buff_break_store", new object[0]);
					}
				}
			}

			/// <summary>
			// ▼コマを○個以上なら0ダメージ
			/// </summary>
			public class RuneDestroy : BuffShield
			{
				/// <summary>
				/// v1 is the threshold and r1 is passed to SC_AcceptRunes to pick the counted block
				/// types. cnt1 counts matching blocks in the current move, and over latches once
				/// the threshold is met.
				/// </summary>
				public SecretInt v1 = 0;
				public SecretInt r1 = 0;
				protected int cnt1 = 0;
				protected bool over = false;

				public RuneDestroy() : base()
				{
				}

				/// <summary>
				/// Clears the latch, so the shield is active again at the start of each round.
				/// </summary>
				public override void WhenRoundEnd()
				{
					base.WhenRoundEnd();
					over = false;
				}

				/// <summary>
				/// Folds the last move's count into the latch before clearing cnt1, so a threshold
				/// reached in one move keeps the shield off for the rest of the round.
				/// </summary>
				public override void WhenMoveStart()
				{
					base.WhenMoveStart();
					over |= Check();
					cnt1 = 0;
				}

				/// <summary>
				/// Virtual so that ReduceDamage checks the subclass's own Breaker type;
				/// RuneDestroy2 overrides it for that reason.
				/// </summary>
				protected virtual bool AnyBreaker2(Pet attacker, Pet victim, int damage, int rune, bool isSkill)
				{
					return AnyBreaker<Breaker>(attacker, victim, damage, rune, isSkill);
				}

				public override int ReduceDamage(Pet attacker, Pet victim, int damage, int rune, bool isSkill)
				{
					if ((UnityEngine.Object)victim == (UnityEngine.Object)this.pet && damage > 0)
					{
						if (AnyBreaker2(attacker, victim, damage, rune, isSkill))
						{
							return 0;
						}
						// The shield works only until the latch is set: with v1 5, clearing 3 and
						// then 2 matching blocks in one move sets over and stops reduction until
						// round end. A v1 of 0 passes Check as soon as it first runs.
						if (!over)
						{
							return base.ReduceDamage(attacker, victim, damage, rune, isSkill);
						}
					}
					return 0;
				}

				/// <summary>
				/// Counts after base processing and updates the latch right away, so later hits in
				/// the same move already see it.
				/// </summary>
				public override void LetsDestroyBlocks(List<Block> stack, int combo, bool isTrigger = false)
				{
					base.LetsDestroyBlocks(stack, combo, isTrigger);
					Count(stack, (int)this.r1, ref this.cnt1);
					this.over |= Check();
				}

				/// <summary>
				/// Null entries and blocks whose type is not in the accepted list are skipped; a
				/// null or empty stack leaves cnt unchanged.
				/// </summary>
				protected void Count(List<Block> stack, int r, ref int cnt)
				{
					if (stack != null && stack.Count > 0)
					{
						string text;
						List<BlockType> acceptedTypes = core.SC_AcceptRunes(r, out text);
						using (List<Block>.Enumerator enumerator = stack.GetEnumerator())
						{
							while (enumerator.MoveNext())
							{
								Block current = enumerator.Current;
								if (!(current == null) && acceptedTypes.Contains((BlockType)current._type))
								{
									cnt++;
								}
							}
						}
					}
				}

				/// <summary>
				/// Virtual, so the calls in WhenMoveStart and LetsDestroyBlocks use the two-count
				/// rule in RuneDestroy2.
				/// </summary>
				protected virtual bool Check()
				{
					return this.cnt1 >= (int)this.v1;
				}

				public override string GetDescription()
				{
					return Localization.Format("buff_def_rune3", new object[] {
						this.v1.ToString(),
						Block.GetRuneNameA((int)this.r1)
					});
				}

				public override void WriteFull(BattleBuffWriter writer)
				{
					base.WriteFull(writer);
					writer["v1"] = new JSONData(this.v1.Value);
					writer["r1"] = new JSONData(this.r1.Value);
				}

				public class Breaker : ShieldBreaker
				{
					public Breaker() : base()
					{
					}

					public override string GetDescription()
					{
						return Localization.Format("buff_break_rune3", new object[0]);
					}
				}
			}

			/// <summary>
			// ▼と▽コマを同時に○個以上なら0ダメージ
			/// </summary>
			public class RuneDestroy2 : RuneDestroy
			{
				public SecretInt v2 = 0;
				public SecretInt r2 = 0;
				protected int cnt2 = 0;

				public RuneDestroy2() : base()
				{
				}

				/// <summary>
				/// Inside RuneDestroy2, Breaker resolves to RuneDestroy2.Breaker, so this shield
				/// answers to its own breaker rather than RuneDestroy's.
				/// </summary>
				protected override bool AnyBreaker2(Pet attacker, Pet victim, int damage, int rune, bool isSkill)
				{
					return AnyBreaker<Breaker>(attacker, victim, damage, rune, isSkill);
				}

				/// <summary>
				/// The base call counts r1 and checks against the old cnt2; the check is repeated
				/// here after r2 is counted, so a move that meets both thresholds sets the latch.
				/// </summary>
				public override void LetsDestroyBlocks(List<Block> stack, int combo, bool isTrigger = false)
				{
					base.LetsDestroyBlocks(stack, combo, isTrigger);
					Count(stack, (int)this.r2, ref this.cnt2);
					this.over |= Check();
				}

				/// <summary>
				/// Both thresholds must be met: with v1 3 and v2 2, counts of 3 and 1 fail, and 3
				/// and 2 pass.
				/// </summary>
				protected override bool Check()
				{
					if (base.Check())
					{
						if (this.cnt2 < (int)this.v2)
						{
							return false;
						}
						return true;
					}
					return false;
				}

				public override string GetDescription()
				{
					return Localization.Format("buff_def_rune4", new object[] {
						v1.ToString(),
						Block.GetRuneNameA((int)r1),
						v2.ToString(),
						Block.GetRuneNameA((int)r2)
					});
				}

				public override void WriteFull(BattleBuffWriter writer)
				{
					base.WriteFull(writer);
					writer["v2"] = new JSONData(this.v2.Value);
					writer["r2"] = new JSONData(this.r2.Value);
				}

				public class Breaker : ShieldBreaker
				{
					public Breaker() : base()
					{
					}

					public override string GetDescription()
					{
						return Localization.Format("buff_break_rune4", new object[0]);
					}
				}
			}

			/// <summary>
			// 被ダメージ回数があと○回なら0ダメージ
			/// </summary>
			public class AttackCount : BuffShield
			{
				public SecretInt shieldTimes = 1;

				public AttackCount() : base()
				{
				}

				/// <summary>
				/// Works only while remain is positive. A breaker on the attacker cancels it
				/// without using up a charge.
				/// </summary>
				public override int ReduceDamage(Pet attacker, Pet victim, int damage, int rune, bool isSkill)
				{
					if ((UnityEngine.Object)victim == (UnityEngine.Object)this.pet && damage > 0 && (int)remain > 0)
					{
						if (this.AnyBreaker<Breaker>(attacker, victim, damage, rune, isSkill))
						{
							return 0;
						}
						
						// The charge is used before CouldReduce runs in the base call. When the
						// count reaches 0 the buff's remain is zeroed, but this last hit is still
						// reduced.
						this.shieldTimes--;
						// remove the buff if shieldTimes is 0 or less
						if ((int)shieldTimes <= 0)
						{
							this.SetRemain(0);
						}
						return base.ReduceDamage(attacker, victim, damage, rune, isSkill);
					}
					return 0;
				}

				public override string GetDescription()
				{
					return Localization.Format("buff_def_attack", new object[] {
						this.shieldTimes.ToString()
					});
				}

				public override void WriteFull(BattleBuffWriter writer)
				{
					base.WriteFull(writer);
					writer["times"] = new JSONData(this.shieldTimes.Value);
				}

				public class Breaker : ShieldBreaker
				{
					public Breaker() : base()
					{
					}

					public override string GetDescription()
					{
						return Localization.Format("buff_break_attack", new object[0]);
					}
				}
			}
		}

		public abstract class ShieldBreaker : BuffPositive
		{
			protected ShieldBreaker() : base()
			{
			}

			public override void Setup(CoreGameSystem core, Pet pet, bool passive)
			{
				base.Setup(core, pet, passive);
				isPositive = true;
				isNegative = false;
				defaultIcon = "s1";
			}

			/// <summary>
			/// Breaks any shield that looks for this breaker type unless a subclass adds
			/// conditions.
			/// </summary>
			public virtual bool CouldBreak(Pet attacker, Pet victim, int damage, int rune, bool isSkill)
			{
				return true;
			}
		}

		/// <summary>
		//  ▣ 回復 回復量$補正回復量$
		//   回復量:skill.value || 回復量[回復量*$補正%]
		//   補正回復量:回復量$補正回復量$
		/// </summary>
		public class KeepHeal : BuffPositive
		{
			public bool includeFirst = false;

			public SecretInt start = 0;

			public SecretInt every = 1;

			public SkillConditionUnit unit = SkillConditionUnit.Round;

			public SecretFloat v = 0f;

			public SecretInt u = 1;

			public KeepHeal() : base()
			{
			}

			/// <summary>
			/// Records the current move or round total as the starting point, so unit must be set
			/// before Setup runs.
			/// </summary>
			public override void Setup(CoreGameSystem core, Pet pet, bool passive)
			{
				base.Setup(core, pet, passive);
				defaultIcon = "s3";
				start.Value = (int)((unit != SkillConditionUnit.Move) ? core.Mode.roundTotal : core.Mode.moveTotal);
			}

			public override void WhenMoveEnd()
			{
				base.WhenMoveEnd();
				if (this.unit == SkillConditionUnit.Move)
				{
					// Heals when the moves since start are a multiple of every: with start 10 and
					// every 2, it heals at move totals 12, 14 and so on.
					int movesSinceStart = (int)core.Mode.moveTotal - (int)this.start;
					// Per-move healing skips the move it was applied in unless includeFirst is
					// set, because movesSinceStart is 0 there.
					if (movesSinceStart > 0 || this.includeFirst)
					{
						if (movesSinceStart % (int)this.every == 0)
						{
							Heal();
						}
					}
				}
			}

			public override void WhenRoundEnd()
			{
				base.WhenRoundEnd();
				if (this.unit == SkillConditionUnit.Round)
				{
					int roundsSinceStart = (int)core.Mode.roundTotal - (int)this.start;
					// Per-round healing also fires when roundsSinceStart is 0, so it heals in the round it was
					// applied even without includeFirst.
					if (roundsSinceStart >= 0 || this.includeFirst)
					{
						// Worked example: with start 3 and every 2, it heals at round totals 3 and
						// 5 but not 4.
						if (roundsSinceStart % (int)this.every == 0)
						{
							Heal();
						}
					}
				}
			}

			/// <summary>
			/// Floors the CalcVU result for v and u against GetRHP(true); when u is 2, that rHP
			/// value is added on top before GiveHeal.
			/// </summary>
			public virtual void Heal()
			{
				float rHP = pet.GetRHP(true);
				int healAmount = Mathf.FloorToInt(CalcVU((float)v, (int)u, rHP));
				if ((int)u == 2)
				{
					healAmount += (int)rHP;
				}
				
				GiveHeal(pet, healAmount);
			}

			public override string GetDescription()
			{
				return Localization.Format("buff_continue_heal", new object[] {
					UnitVU((int)this.every, this.unit),
					DescVU((float)v, (int)u)
				});
			}

			public override void WriteFull(BattleBuffWriter writer)
			{
				base.WriteFull(writer);
				writer["start"] = new JSONData(this.start.Value);
				writer["every"] = new JSONData(this.every.Value);
				writer["unit"] = new JSONData((int)this.unit);
				writer["first"] = new JSONData(this.includeFirst);
				writer["v"] = new JSONData(this.v.Value.ToString("0.0##"));
				writer["u"] = new JSONData(this.u.Value);
			}
		}

		/// <summary>
		/// Shared by the BuffPositive damage reducers and BuffNegative.IceSeal; the returned value
		/// is the amount to take off damage.
		/// </summary>
		public interface IDamageReduce
		{
			int ReduceDamage(Pet attacker, Pet victim, int damage, int rune, bool isSkill);
		}
	}
}
