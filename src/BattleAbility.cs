/*
 * Holds a pet's battle stats and the cooldown of its active skill. PetAbility carries hp, attack
 * and recovery. BattleAbility adds maximum hp, speed, critical, block and additional damage, and
 * can be copied, scaled or summed into a new set. BattleSkill stores one skill's cooldown for its
 * pet and reports it with one extra turn while the pet has Gravity, so IncSkillCD and
 * RestoreSkillCD remove that turn again before storing.
 */
using System;
using UnityEngine;

public class PetAbility
{
	//屬性
	
	//生命
	public float hp;
	//攻擊力
	public float atk;
	//回復力
	public float rhp;

    public override string ToString() {
        return string.Format("hp:{0} atk:{1} rhp:{2}", hp, atk, rhp);
    }
}

public class BattleAbility : PetAbility
{
	//最大生命
	public float hpMax;
	//速度
	public float speed;
	//會心率
	public float critRate;
	//會心傷害
	public float critDamage;
	//防禦率
	public float blockRate;
       //防禦減免百分比
       public float blockPercent;
	//追加傷害
	public float additionalDamage = 0;
	//是否存活
	public bool isDead = false;
	public bool isAlive = true;
	/// <summary>
	/// Sets only the three PetAbility stats; hpMax and the battle stats stay 0.
	/// </summary>
	public BattleAbility(float hp, float atk, float rhp)
    {
		this.hp = hp;
		this.atk = atk;
		this.rhp = rhp;
	}


    public BattleAbility(){
    }

    /// <summary>
    /// Starts at full health, because hp and hpMax both take the given hp.
    /// </summary>
    public BattleAbility(float hp, float atk, float rhp, float speed, float critRate, float critDamage, float blockRate, float blockPercent, float additionalAtk)
    {
        this.hp = hp;
        this.hpMax = hp;
        this.atk = atk;
        this.rhp = rhp;
        this.speed = speed;
        this.critRate = critRate;
        this.critDamage = critDamage;
        this.blockRate = blockRate;
        this.blockPercent = blockPercent;
        this.additionalDamage = additionalAtk;
    }

    /// <summary>
    /// Fraction of health left, clamped to 0..1: hp 30 of hpMax 120 gives 0.25, and hp above hpMax
    /// still reports 1.
    /// </summary>
    public float hpPercent{
        get{return Mathf.Clamp01(this.hp / this.hpMax);}
    }

    /// <summary>
    /// Copies only hp, hpMax, atk and rhp; the target's speed, critical, block and additional
    /// damage stay as they were.
    /// </summary>
    public static void CopyTo(BattleAbility from, BattleAbility to){
		to.hp = from.hp;
		to.hpMax = from.hpMax;
		to.atk = from.atk;
		to.rhp = from.rhp;
	}



    internal void SetHP(float value)
    {
        this.hp = value;
    }

    internal void SetRHP(float value)
    {
        this.rhp = value;
    }

    /// <summary>
    /// float.CompareTo orders NaN below every number, so a NaN hp counts as dead, and exactly 0 is
    /// dead too.
    /// </summary>
    internal bool IsAlive()
    {
        return this.hp.CompareTo(0) > 0;
    }

    internal bool IsDead()
    {
        return this.hp.CompareTo(0) <= 0;
    }

    public override string ToString() {
        return string.Format("[Ability: hpMax={0}, hp={1}, atk={2}, rhp={3}]", this.hpMax, this.hp, this.atk, this.rhp);
    }

    /// <summary>
    /// Scales only the four core stats; hp and hpMax scale together, so hpPercent is unchanged.
    /// </summary>
    public void multiply(float x){
        this.atk *= x;
        this.hp *= x;
        this.hpMax *= x;
        this.rhp *= x;
    }

    /// <summary>
    /// The summed maximum hp is passed as the hp argument, so the result starts at full health
    /// whatever either side's current hp is: hpMax 100 + 50 gives hp = hpMax = 150.
    /// </summary>
    public static BattleAbility operator + (BattleAbility a, BattleAbility b){
        return new BattleAbility(a.hpMax + b.hpMax, a.atk + b.atk, a.rhp + b.rhp, a.speed + b.speed, a.critRate + b.critRate, a.critDamage + b.critDamage, a.blockRate + b.blockRate,  a.blockPercent + b.blockPercent, a.additionalDamage + b.additionalDamage);
    }
}

public class BattleSkill{

    public Pet pet;

    public GameEngine_Pet.Skill.SkillInfo_v2 skill;

    public SecretInt SkillCD = 0;

    public SecretInt ExtraCD = 0;  //額外增加的CD

    public bool isSkillReady;

    public BattleSkill()
    {
    }

    public bool HasSkill{
        get{return skill != null;}
    }

    /// <summary>
    /// Raises the maximum (through ExtraCD) and the current cooldown by the same amount.
    /// </summary>
    public void AddExtraCD(int more)
    {
        this.ExtraCD.Value += more;
        this.SkillCD.Value += more;
    }

    /// <summary>
    /// Cooldown after a full reset: cdMax truncated to int, plus ExtraCD. When checkStatus is set
    /// and a pet is present, the value then passes through each max-CD buff in list order and gets
    /// one more turn under Gravity. Without a skill it is 0.
    /// </summary>
    public int GetSkillMaxCD(bool checkStatus = true)
    {
        int mx = 0;
        if (HasSkill)
        {
            mx = (int)skill.cdMax + this.ExtraCD.Value;
            if (checkStatus && pet != null)
            {
                var statuses = pet.GetAllBuffs<GameEngine_Pet.Skill.Status_MaxCD>();
                foreach (GameEngine_Pet.Skill.Status_MaxCD status in statuses)
                {
                    mx = status.GetCD(mx);
                }
                if (pet.negative.Gravity)
                {
                    ++mx;
                }
            }
        }
        return mx;

    }

    public int GetSkillCD()
    {
        int cd = this.SkillCD.Value;
        if (pet != null && pet.negative.Gravity)
        {
            ++cd;
        }
        return cd;
    }

    /// <summary>
    /// Needs a pet, since pet is dereferenced directly. Any of the five blocking states gives
    /// false. Otherwise the ready flag must be set and the reported CD must be at most 0, so a
    /// stored 0 under Gravity reports 1 and is not ready.
    /// </summary>
    public bool IsSkillReady()
    {
        // isSkillReady , 技能施放後是坐在這
        if (pet.negative.Silenced || pet.negative.Paralysis || pet.negative.Sleep || pet.negative.Restrict || pet.negative.IceSeal)
            return false;
        return isSkillReady && (GetSkillCD() <= 0);
    }

    //設置CD
    public void SetSkillCD(int cd)
    {
        this.SkillCD.Value = cd;
        this.isSkillReady = (cd <= 0);
    }

    /// <summary>
    /// Shifts the reported cooldown by inc and floors it at 0. Unless couldOver is set, the result
    /// is capped at the maximum, but only when the cooldown was below the maximum beforehand.
    /// Example: stored 2 under Gravity reports 3, and inc 4 gives 7. With cdMax 5 the maximum under
    /// Gravity is 6, so 6 is returned and 5 is stored.
    /// </summary>
    public int IncSkillCD(int inc, bool couldOver = false)
    {
        int mycd = GetSkillCD();
        int detCd = mycd + inc;
        if (detCd < 0)
            detCd = 0;
        if (!couldOver)  //不可疊加, 不允許加CD但已經是滿
        {
            int mx = GetSkillMaxCD();
            if (mycd < mx) // 先前的mycd,如果原本就過KPI
               detCd = Mathf.Min(detCd, mx);
        }

        // The Gravity turn that GetSkillCD added is taken off again before storing, so the stored
        // value holds only the base CD.
        this.SetSkillCD(Mathf.Max(0, detCd - (mycd - this.SkillCD.Value)));
        return detCd;
    }

    public void RestoreSkillCD()
    {
        // The maximum includes current buffs and Gravity; the Gravity turn is left out of the
        // stored value because GetSkillCD adds it when reporting.
        this.SetSkillCD(GetSkillMaxCD() - (GetSkillCD() - this.SkillCD.Value));
    }

    /// <summary>
    /// Lets a BattleSkill be passed where a SkillInfo_v2 is expected; a null BattleSkill throws
    /// here.
    /// </summary>
    public static implicit operator GameEngine_Pet.Skill.SkillInfo_v2(BattleSkill s)
    {
        return s.skill;
    }
}
