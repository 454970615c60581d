/*
 * Holds a team's combat figures as nine floats: five attribute slots, HP, RHP, speed and battle
 * power. importData fills the attribute slots from a dictionary keyed by LinerBattleManager
 * attribute codes, and also sets HP and RHP. The + and - operators combine two instances field by
 * field into a new one, so totals and differences can be built up from Zero. Equality compares all
 * nine fields exactly.
 */
using UnityEngine;
using System.Collections.Generic;

public class TeamCombatPower
{
	/// <summary>
	/// The five attribute slots take, in order, the fire, water, wood, light and dark values as
	/// importData assigns them.
	/// </summary>
	protected float property1;
	protected float property2;
	protected float property3;
	protected float property4;
	protected float property5;
	protected float hp;
	protected float rhp;
	protected float speed;
	protected float battlePower;

	public TeamCombatPower() {
	}

	public float Property1 {
		get {
			return this.property1;
		}
		set {
			this.property1 = value;
		}
	}

	public float Property2 {
		get {
			return this.property2;
		}
		set {
			this.property2 = value;
		}
	}

	public float Property3 {
		get {
			return this.property3;
		}
		set {
			this.property3 = value;
		}
	}

	public float Property4 {
		get {
			return this.property4;
		}
		set {
			this.property4 = value;
		}
	}

	public float Property5 {
		get {
			return this.property5;
		}
		set {
			this.property5 = value;
		}
	}

	public float HP {
		get {
			return this.hp;
		}
		set {
			hp = value;
		}
	}

	public float RHP {
		get {
			return this.rhp;
		}
		set {
			rhp = value;
		}
	}

	public float Speed {
		get {
			return this.speed;
		}
		set {
			this.speed = value;
		}
	}

	public float BattlePower {
		get {
			return this.battlePower;
		}
		set {
			this.battlePower = value;
		}
	}

	/// <summary>
	/// Keys that match no attribute code are ignored, and slots whose code is absent keep their
	/// previous values; speed and battle power are never touched. Example: ATK {FIRE: 120, DARK:
	/// 40}, HP 900, RHP 30 sets property1 to 120, property5 to 40, hp to 900 and rhp to 30, leaving
	/// property2 to property4 as they were.
	/// </summary>
	public void importData(Dictionary<int, int> ATK, int HP, int RHP)
	{
		foreach (KeyValuePair<int, int> pair in ATK) {
			switch(pair.Key) {
			case (int)LinerBattleManager.EC_ATTRIBUTE_T.EC_ATTRIBUTE_FIRE:
				this.property1 = pair.Value;
				break;
			case (int)LinerBattleManager.EC_ATTRIBUTE_T.EC_ATTRIBUTE_WATER:
				this.property2 = pair.Value;
				break;
			case (int)LinerBattleManager.EC_ATTRIBUTE_T.EC_ATTRIBUTE_WOOD:
				this.property3 = pair.Value;
				break;
			case (int)LinerBattleManager.EC_ATTRIBUTE_T.EC_ATTRIBUTE_LIGHT:
				this.property4 = pair.Value;
				break;
			case (int)LinerBattleManager.EC_ATTRIBUTE_T.EC_ATTRIBUTE_DARK:
				this.property5 = pair.Value;
				break;
			}
		}
		this.hp = HP;
		this.rhp = RHP;
	}

	/// <summary>
	/// Returns a new instance and leaves both operands unchanged; a null operand throws
	/// NullReferenceException. Example: HP 100 minus HP 30 gives HP 70, and any field may come out
	/// negative.
	/// </summary>
	public static TeamCombatPower operator -(TeamCombatPower cb1, TeamCombatPower cb2)
	{
		TeamCombatPower cb = new TeamCombatPower ();
		cb.Property1 = cb1.Property1 - cb2.Property1;
		cb.Property2 = cb1.Property2 - cb2.Property2;
		cb.Property3 = cb1.Property3 - cb2.Property3;
		cb.Property4 = cb1.Property4 - cb2.Property4;
		cb.Property5 = cb1.Property5 - cb2.Property5;
		cb.HP = cb1.HP - cb2.HP;
		cb.RHP = cb1.RHP - cb2.RHP;
		cb.speed = cb1.speed - cb2.speed;
		cb.battlePower = cb1.battlePower - cb2.battlePower;

		return cb;
	}

	/// <summary>
	/// Same field-by-field rule as subtraction, so adding Zero returns an equal copy.
	/// </summary>
	public static TeamCombatPower operator +(TeamCombatPower cb1, TeamCombatPower cb2)
	{
		TeamCombatPower cb = new TeamCombatPower ();
		cb.Property1 = cb1.Property1 + cb2.Property1;
		cb.Property2 = cb1.Property2 + cb2.Property2;
		cb.Property3 = cb1.Property3 + cb2.Property3;
		cb.Property4 = cb1.Property4 + cb2.Property4;
		cb.Property5 = cb1.Property5 + cb2.Property5;
		cb.HP = cb1.HP + cb2.HP;
		cb.RHP = cb1.RHP + cb2.RHP;
		cb.speed = cb1.speed + cb2.speed;
		cb.battlePower = cb1.battlePower + cb2.battlePower;

		return cb;
	}

	/// <summary>
	/// Each read builds a fresh instance with every field at 0, so changing the result never
	/// affects later reads.
	/// </summary>
	public static TeamCombatPower Zero
	{
		get{
			return new TeamCombatPower();
		}
	}

	/// <summary>
	/// Two nulls are equal and exactly one null is unequal; otherwise all nine fields must match by
	/// exact float comparison, so values that differ only by rounding count as different.
	/// </summary>
	public static bool operator ==(TeamCombatPower cb1, TeamCombatPower cb2)
	{
		bool isLeftNull = object.ReferenceEquals (cb1, null);
		bool isRightNull = object.ReferenceEquals (cb2, null);
		if (isLeftNull)
		{
			if (isRightNull)
			{
				return true;
			}
		}
		
		if ((isLeftNull && !isRightNull) ||
			(!isLeftNull && (isRightNull == true)))
		{
			return false;
		}

		return cb1.Property1 == cb2.Property1 && cb1.Property2 == cb2.Property2 && cb1.Property3 == cb2.Property3 && cb1.Property4 == cb2.Property4 && cb1.Property5 == cb2.Property5 && cb1.HP == cb2.HP && cb1.RHP == cb2.RHP && cb1.speed == cb2.speed && cb1.battlePower == cb2.battlePower;
	}

	/// <summary>
	/// Written as the exact negation of ==, field for field and in the null cases.
	/// </summary>
	public static bool operator !=(TeamCombatPower cb1, TeamCombatPower cb2)
	{
		bool isLeftNull = object.ReferenceEquals (cb1, null);
		bool isRightNull = object.ReferenceEquals (cb2, null);
		if (isLeftNull)
		{
			if (isRightNull)
			{
				return false;
			}
		}
		
		if ((isLeftNull && !isRightNull) ||
			(!isLeftNull && (isRightNull == true)))
		{
			return true;
		}

		return (cb1.Property1 != cb2.Property1) || (cb1.Property2 != cb2.Property2) || (cb1.Property3 != cb2.Property3) || (cb1.Property4 != cb2.Property4) || (cb1.Property5 != cb2.Property5) || (cb1.HP != cb2.HP) || (cb1.RHP != cb2.RHP) || (cb1.speed != cb2.speed) || !(cb1.battlePower == cb2.battlePower);
	}

	/// <summary>
	/// Prints the five attribute slots, HP and RHP only; speed and battle power are not shown.
	/// </summary>
	public override string ToString(){
		return string.Format("[火={0}, 水={1}, 木={2}, 雷={3}, 虛無={4}, 血量={5}, 回復={6}]", Property1, Property2, Property3, Property4, Property5, HP, RHP);
	}


}
