/*
 * Base of all battle status effects. Setup binds a buff to its core and holder pet and derives the
 * positive and negative flags from checkIsPositive, which subclasses may then overwrite.
 * ActiveBuff switches the effect on or off and drives its display. The battle flow calls the
 * virtual hooks, which do nothing or return 0 by default, so a subclass overrides only the events
 * it reacts to. Shared helpers turn a value v and mode u into amounts and text, and apply damage,
 * healing and the cooldown display through the core.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;
using SimpleJSON;
using System.Reflection;

namespace GameEngine_Pet.Skill
{
	public abstract class Status_Buff
	{
		/**
		 * 按顯示的字串
		 */
		protected static string GetBlockName(BlockType type)
		{
			// Only the five colours have text, and any other block type gives an empty string.
			switch (type)
			{
				case BlockType.COLOR_RED:
					return Localization.Get("pet_target_fire");
				case BlockType.COLOR_BLUE:
					return Localization.Get("pet_target_water");
				case BlockType.COLOR_GREEN:
					return Localization.Get("pet_target_wind");
				case BlockType.COLOR_YELLOW:
					return Localization.Get("pet_target_storm");
				case BlockType.COLOR_DARK:
					return Localization.Get("pet_target_dark");
				default:
					return string.Empty;
			}
		}
		protected static string GetFName(int f)
		{
			// 1 to 4 map to the side text keys, and other values give an empty string.
			switch (f)
			{
				case 1:
					return Localization.Get("buff_target_myside");
				case 2:
					return Localization.Get("buff_target_enemy");
				case 3:
					return Localization.Get("buff_target_both");
				case 4:
					return Localization.Get("buff_target_self");
				default:
					return string.Empty;
			}
		}
		protected static string GetMName(int m)
		{
			// 1 to 5 map to the selection text keys, and 5 reuses the self key that GetFName uses.
			switch (m)
			{
				case 1:
					return Localization.Get("buff_target_single");
				case 2:
					return Localization.Get("buff_target_team");
				case 3:
					return Localization.Get("buff_target_rand2");
				case 4:
					return Localization.Get("buff_target_rand3");
                case 5:
                 return Localization.Get("buff_target_self");
				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// Setup sets core and pet, so the helpers below that use them need Setup to have run
		/// first.
		/// </summary>
		public CoreGameSystem core;
		public Pet pet;
		public Pet buffCaster;
		/**
		 * 是否算是被動
		 */
		public bool isPassive;
		/**
		 * 是否為有限次數被動
		 */
		public bool isLimitedPassive;
		/**
		 * 是否為正面，會影響移除被動的結算顯示
		 */
		public bool isPositive;
		/**
		 * 是否為變負面，如果一個buff可正可負
		 */
		public bool putIntoPositive;
		/**
		 * 是否為負面，會影響移除被動的結算顯示
		 */
		public bool isNegative;
		/**
		 * 計算結尾，等待移除
		 */
		public bool isEnd;
		/**
		 * 不移除
		 */
		public bool dontRemove;
		/**
		 * 不可用技能解除
		 */
		public bool couldNotRemoveBySkill;
		/**
		 * <para>新科技，禁止添加effect檔，這樣可以讓effect檔像被動一樣處理，</para>
		 * <para>演出的時候也會有被動一樣的跳出，這樣buff就可以重複加，而不用做檢查。</para>
		 */
		public bool JustAdd;
		/*
		 * 已經傳送至客戶端用buff描述演出
		 */
		public bool readyDisplayed;
		/**
		 * 打一次就移除
		 */
		public bool hitAndRemove;

		/**
		 * 是劇情責數用的，劇情回合責數是由劇情---引導者來攜帶，當該引導者倒下時就不會在結算劇情責數
		 */
		public bool isCountdown;
		/**
		 * 是紋章技能的效果
		 */
		public bool isGlyphEffect;

		/**
		 * 效果編號
		 */
		public int affectId;
		/// <summary>
		/// GetBuffAffect builds this from affectId on first use and then keeps it, so a later
		/// change to affectId does not reload it.
		/// </summary>
		private SkillAffectBuff_v2 affectData;

		/**
		 * 技能所有的描述
		 */
		public string id = string.Empty;

		/// <summary>
		/// The backing value for defaultIcon: when it is empty, the icon follows isPositive.
		/// </summary>
		private string _buffIcon = string.Empty;

		public bool showRemain = true;

        public bool showOnDetail = true;
		/**
		 * 開場時佈署，buff是否要立即生效
		 */
		public bool isEffect = true;
		/**
		 * 是否第一次移動
		 */
		public bool FirstMove = true;
		/**
		 *  是否第一次回合結束
		 */
		public bool FirstRound = true;
		/**
		 * 計算該被動待命中，收到幾次角色行動
		 */
		protected int petActionCount = 0;

		/**
		 * 取得改技能會有的被動實做
		 */
		public SkillAffectBuff_v2 GetBuffAffect()
		{
			return affectData == null ? (affectData = new SkillAffectBuff_v2(affectId)) : affectData;
		}
		protected string defaultIcon
		{
			get
			{
				// With no icon set, a positive buff gets "s1" and any other buff gets "s2".
				if (string.IsNullOrEmpty(_buffIcon))
				{
					if (isPositive)
					{
						return "s1";
					}
					else
					{
						return "s2";
					}
				}
				return _buffIcon;
			}
			set { _buffIcon = value; }
		}


		public virtual string GetIcon()
		{
			return defaultIcon;
		}

		public virtual string GetDescription()
		{
            
			// The default text comes from the effect data for affectId, which is loaded on the
			// first call.
			return GetBuffAffect().Description;
		}

		/**
		 * 顯示icon時會用到的效果
		 */
		public virtual string GetBubbleDesc()
		{
			return GetDescription();
		}

		/**
		 * 顯示詳細說明時會用到的效果
		 */
		public virtual string GetDetailDesc()
		{
			return GetDescription();
		}

        public virtual string GetTurnRemain()
        {
            return string.Empty;
        }

        public virtual bool checkIsPositive()
        {
            // By default an active buff counts as positive and a passive one as negative.
            return !isPassive;
        }

        public virtual void Setup(CoreGameSystem core, Pet pet, bool passive)
		{
			this.core = core;
			this.pet = pet;
			this.isPassive = passive;
			// Subclasses that need fixed flags set them after calling this, overwriting these two.
			this.isPositive = checkIsPositive();
			this.isNegative = !isPositive;
		}

		public virtual void WriteFull(BattleBuffWriter writer)
		{
			writer["id"] = new JSONData(id);
			writer["type"] = GetType().Name;
			// act and pass are always opposite.
			writer["act"] = new JSONData(!isPassive);
			writer["pass"] = new JSONData(isPassive);
			writer["pos"] = new JSONData(isPositive);
			writer["neg"] = new JSONData(isNegative);
		}

		/// <summary>
		/// Dumps every public field as a string for records. A null field value is written as an
		/// empty string. Any exception leaves the writer partly filled and is swallowed.
		/// </summary>
		public void WriteReflect(BattleBuffWriter writer)
		{
			try
			{
				FieldInfo[] fields = GetType().GetFields();
				Type type = GetType();
				// Unlike in WriteFull, type here is the name with its namespace.
				writer["type"] = type.FullName;
				JSONNode node = JSONNode.Parse("{}");
				foreach (FieldInfo f in fields)
				{
					node[f.Name] = new JSONData(Convert.ToString(f.GetValue(this)));
				}
				writer["fields"] = node;
			}
			catch
			{
			}
		}

		public virtual void Read(BattleBuffReader reader)
		{
		}

		/**
		 * <para>從被動立即生效開關，用技能條件來做buff的是否生效開關</para>
		 * <para>不是被動，一切buff都可以使用</para>
		 */
		public virtual bool ActiveBuff(bool active)
		{
			// The buff is shown only on its first activation. readyDisplayed is never reset here,
			// so reactivating the buff does not show it again.
			if (active && !readyDisplayed)
			{
				readyDisplayed = true;
				pet.ShowBuff(this);
			}
			// Switching off a buff that was shown rebuilds the holder's icons.
			if (readyDisplayed && !active)
			{
				pet.rebuildBuffIcons();
			}
			// Returns the new isEffect, which equals active.
			return isEffect = active;
		}

		// buff effect section (this function should be called by core game system after damage count list update)
		/**
		 * 結算消除
		 * param : stack 為消除區塊的統計紙，他有這回合所有消除的資料在此
		 * param : combo 消除顆數
		 * param : isTrigger 是不是從抽到的開始
		 * return : 是為總共多少消除
		 */
		public virtual void LetsDestroyBlocks(List<Block> stack, int combo, bool isTrigger = false)
		{
		}

		/**
		 * 消除結算演出已完成
		 */
		public virtual void DestroyBlocksFinished()
		{
		}

		public virtual void WhenAddBuff(Status_Buff buff)
		{
		}
		public virtual void WhenAcceptBuff(Status_Buff other)
		{
		}

		/**
		 * 浮出面版開始移動時
		 */
		public virtual void WhenMoveStart()
		{
		}

		/**
		 * 浮出面版停止移動時
		 */
		public virtual void WhenMoveEnd()
		{
		}

		public virtual void WhenRoundEnd()
		{
		}

		/**
		 * 解除buff時發生
		 */
		public virtual void BeforeRemove()
		{
		}




		public virtual void AfterPetAction(Pet pet)
		{
			// Counts the actions seen, so an override that skips base stops the count.
			petActionCount++;
		}

		public virtual void BeforePetAction(Pet pet)
		{
		}


		/**
		 * 技能結束後會發生的事件，沒有用在BOSS
		 */
		public virtual void AfterSkill()
		{
		}

		/**
		 * 已經開始攻擊以後的狀態，要用在檢查目標人數用
		 * skill type: 9 - numberBonus
		 */
		public virtual void BeforeAttackFlow()
		{
		}
		/**
		 * 攻擊動作剛開始
		 */
		public virtual void AfterAttackEnd()
		{

		}

		/**
		 * 攻擊動作結束
		 * skill type: 10 - AtticusBonus
		 */
		public virtual void AfterAttackFlow()
		{

		}


		/**
		 * 攻擊之前會發生的事件
		 * skill type: 11 - defense_bonus
		 * skill type: 18 - atk_unbonus
		 * skill type: 19 - atk_delta
		 */
		public virtual int BeforeAttack(Pet attacker, Pet hitter, int damage, bool isSkill)
		{
			// These hooks return 0 by default, so a buff that does not override them adds nothing.
			return 0;
		}


		/**
		 * 攻擊之後會發生的事件
		 * skill type: 27 - afterAttackStatus
		 * skill type: 28 - hitTogether
		 * skill type: 34 - extraAll
		 * skill type: 82 - AfterAttackBuff
		 */
		public virtual int AfterAttack(Pet attacker, Pet hitter, int damage, bool isSkill)
		{
			return 0;
		}

		/**
		 * 被爆擊之前發生的事件
		 * skill type: 39 - resistCrt
		 */
		public virtual int BeforeCriticalDamage(Pet attacker, Pet hitter)
		{
			return 0;
		}

		/**
		 * 被爆擊之後發生的事件
		 * skill type: 37 - CritAffect
		 */
		public virtual int AfterCriticalDamage(Pet attacker, Pet hitter, int damage, float criticalMultiplier, bool isSkill)
		{
			return 0;
		}

		/**
		 * 傷害閃過後發生的事件
		 * skill type: 38 - blockHit
		 */
		public virtual int AfterBlockDamage(Pet attacker, Pet hitter, int damage, float blockMultiplier, bool isSkill)
		{
			return 0;
		}
		/** 
		 * 由BE_CRITICALED 造成真正爆擊後
		 */
		public virtual int AfterCriticaled(Pet attacker, Pet hitter, int damage, float criticalMultiplier, bool isSkill)
		{
			return 0;
		}

		/**
		 * 由BE_BLOCK 造成真正閃後
		 */
		public virtual int AfterBlocked(Pet attacker, Pet hitter, int damage, float blockMultiplier, bool isSkill)
		{
			return 0;
		}

		/**
		 * 每次攻擊後會發生的事件
		 */
		public virtual void AfterAttack(Pet attacker, bool isSkill)
		{
			// A one-hit buff switches off and marks itself ended after the next attack reported
			// here.
			if (hitAndRemove)
			{
				ActiveBuff(false);
				isEnd = true;
			}
		}
		/*
		 * 有人死亡
		 * skill type: 46 - AfterSomeoneDead
		 */
		public virtual void SomeoneDead(Pet who)
		{
		}
		/* 
		 * 被反擊前
		 * skill type: 50 - ReflectActiveBefore
		 */
		public virtual void BeforeReflect(Pet pet, ref int damage)
		{
		}
		/* 
		 * 被反擊後
		 * skill type: 51 - ReflectActiveAfter
		 */
		public virtual void AfterReflect(Pet pet, int damage)
		{
		}

		/**
		 * 造成回復
		 */
		public virtual void GiveHeal(Pet who, int heal)
		{
			// Players and pets go to separate heal calls on the core.
			if (who.IsPlayer)
			{
				core.healOnPlayer(heal, who);
			}
			else
			{
				core.healOnPet(heal, who, true);
			}
		}

		/**
		 * 造成攻擊
		 */
		public virtual void GiveDamage(Pet who, int damage)
		{
			// A null target or damage of zero or less does nothing.
			if (who != null && damage > 0)
			{
				// The holder pet is passed as the source of the damage.
				core.damageOnPet(pet, who, damage, true, true);
				core.displayDamage(who, damage, true);
				// Each amount dealt is added to the battle's damage total.
				core.Mode.damageInBattle.Value += damage;
				// In guild boss fights, hits on enemies are also reported as a batch of one entry.
				if (core.IsGuildBoss && who.IsEnemy)
				{
					JSONNode node = core.Boss_DamageJson(who, damage, false);
					core.Boss_Damage(new JSONNode[] { node });
				}
				// The loss check comes last, after the damage, display and records.
				core.CheckLose();
			}
		}

		public virtual void DarkAttack(Pet who, int damage)
		{
			// During an easter round this does nothing at all, so no damage is dealt.
			if (!core.Mode.isEasterRound)
			{
				// Play is blocked until the effect's callback runs. The callback turns both flags
				// back on and only then applies the damage.
				core._canPlay = false;
				core.canCastGodSkill = false; // 暗避電視等珠盤變化效果無法觸發
				core.Effect_DarkAttack(who.IsPlayer, delegate
				{
					core._canPlay = true;
					core.canCastGodSkill = true;
					GiveDamage(who, damage);
				});
			}
		}

		/**
		 * 造成回復之前
		 * skill type: 54 - ActiveHealAfter
		 */
		public virtual int BeforeHeal(Pet pet, int heal)
		{
			return 0;
		}
		/**
		 * 造成回復之后
		 * skill type: 54 - ActiveHealAfter
		 */
		public virtual int AfterHeal(Pet pet, int heal)
		{
			return 0;
		}


		protected virtual void UpdatePetCD(int cd = -1)
		{

			// A negative cd means the pet's current cooldown is read.
			if (cd < 0)
			{
				cd = pet.GetSkillCD();
			}
			if (pet.IsPlayer)
			{
                
				// Quick PVP skips the icon update but still checks skill readiness.
				if (!core.m_IsQuickPVPMode)
				{
					pet.battleIcon.SetSkillCDValue(cd, pet.GetSkillMaxCD());
				}
				core.checkPlayerPetsSkillReady(pet);
			}
			else
			{
				// Non-player pets show the number only if they have a skill.
				if (pet.runtimeSkill.HasSkill)
				{
					pet._skillTurnLabel.text = cd.ToString();
				}
			}


		}


		/// <summary>
		/// Example with factor 200: u 1 and v 20 give 40, u 2 and v 1.5 give 100, u 3 and v 30 give
		/// 30 whatever the factor, and any other u gives 0.
		/// </summary>
		public virtual float CalcVU(float v, int u, float factor)
		{
			if (u == 1) // 等級提升
			{
				return factor * v / 100f;
			}
			else if (u == 2) // 強化
			{
				return factor * (v - 1);
			}
			else if (u == 3) // 提升
			{
				return v;
			}
			return 0f;
		}

		/// <summary>
		/// Works like CalcVU, except that u 2 multiplies by v itself, so v 1.5 and factor 200 give
		/// 300, not 100.
		/// </summary>
		public virtual float CalcVUHeal(float v, int u, float factor)
		{
			switch (u)
			{
				case 1:
					return factor * v / 100f;
				case 2:
					return factor * v;
				case 3:
					return v;
			}
			return 0f;
		}

		/// <summary>
		/// Picks the percent, multiple or constant-point text for u 1, 2 or 3, and any other u
		/// gives an empty string.
		/// </summary>
		public virtual string DescVU(float v, int u)
		{
			var t = string.Empty;
			if (u == 1) // 等級提升
			{
				t = Localization.Format("buff_percent", v);
			}
			else if (u == 2) // 強化
			{
				t = Localization.Format("buff_multiple", v);
			}
			else if (u == 3) // 提升
			{
				t = Localization.Format("buff_constpoint", v);
			}
			return t;
		}

		/// <summary>
		/// Only Round and Move have unit text, and other units give an empty string.
		/// </summary>
		public virtual string UnitVU(int v, SkillConditionUnit u)
		{
			var t = string.Empty;
			if (u == SkillConditionUnit.Round)
			{
				t = Localization.Format("unit_round", v);
			}
			else if (u == SkillConditionUnit.Move)
			{
				t = Localization.Format("unit_move", v);
			}
			return t;
		}

		public virtual int GetCriticalRate()
		{
			return 0;
		}
    }
}
