using UnityEngine;

namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// With a percentActive chance, an attack the subclass picks deals v in unit u more (or less, when it lowers).
	/// The chance's key and the description's text are named after the class (Buff404: "Buff404", "buff_404_desc").
	/// </summary>
	public abstract class BuffChanceDamage : StatusLimit
	{
		public SecretFloat percentActive = 0f;
		public SecretFloat v = 0f;
		public SecretInt u = 1;

		protected abstract bool Applies(Pet attacker, Pet hitter);

		protected virtual bool Lowers
		{
			get { return false; }
		}

		public override void Setup(CoreGameSystem core, Pet pet, bool passive)
		{
			base.Setup(core, pet, passive);
			isPositive = true;
			isNegative = false;
			defaultIcon = "s1";
		}

		public override int BeforeAttack(Pet attacker, Pet hitter, int damage, bool isSkill)
		{
			if (damage <= 0 || !Applies(attacker, hitter) || !core._arcR.NextSuccess(GetType().Name, 100, percentActive))
				return 0;
			int change = Mathf.FloorToInt(CalcVU(v, u, damage));
			return Lowers ? -change : change;
		}

		public override string GetDescription()
		{
			return Localization.Format("buff_" + GetType().Name.Substring(4) + "_desc", percentActive.Value, DescVU(v, u));
		}
	}
}
