using SimpleJSON;
using UnityEngine;

namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// With a percentActive chance, attacks on the pet from property1 or property2 attackers (property2 -1: none) deal v in unit u less.
	/// </summary>
	public class Buff406 : StatusLimit
	{
		public BlockType property1 = BlockType.COLOR_RED;
		public BlockType property2 = BlockType.NONE;
		public SecretFloat percentActive = 0f;
		public SecretFloat v = 0f;
		public SecretInt u = 1;

		public override void Setup(CoreGameSystem core, Pet pet, bool passive)
		{
			base.Setup(core, pet, passive);
			isPositive = true;
			isNegative = false;
			defaultIcon = "s1";
		}

		public override int BeforeAttack(Pet attacker, Pet hitter, int damage, bool isSkill)
		{
			base.BeforeAttack(attacker, hitter, damage, isSkill);
			if (damage <= 0 || !(hitter == pet && (attacker.GetProperty() == property1 || attacker.GetProperty() == property2)))
				return 0;
			if (!core._arcR.NextSuccess("Buff406", 100, percentActive))
				return 0;
			return -Mathf.FloorToInt(CalcVU(v, u, damage));
		}

		public override string GetDescription()
		{
			return Localization.Format("buff_406_desc", percentActive.Value, DescVU(v, u));
		}

		public override void WriteFull(BattleBuffWriter writer)
		{
			base.WriteFull(writer);
			writer["pc"] = new JSONData(percentActive.Value.ToString("0.0##"));
			writer["v"] = new JSONData(v.Value.ToString("0.0##"));
			writer["u"] = new JSONData(u.Value);
		}
	}
}
