using UnityEngine;

namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Damage dealt by a buff to a pet, v in unit u of the pet's max HP by default.
	/// </summary>
	public abstract class BuffDamage : StatusLimit
	{
		/// <summary>
		/// Damages its own pet every everyV rounds (also on the round it is given when includeFirst
		/// is set), through Round.
		/// </summary>
		public abstract class Self : BuffDamage
		{
			public SecretInt everyV = 1;
			/// <summary>
			/// The unit everyV counts in; WhenRoundEnd counts rounds.
			/// </summary>
			public SkillConditionUnit everyU = SkillConditionUnit.Round;
			public bool includeFirst = false;
			protected int roundsPassed = 0;

			public override void Setup(CoreGameSystem core, Pet pet, bool passive)
			{
				base.Setup(core, pet, passive);
				isPositive = false;
				isNegative = true;
			}

			public override void WhenRoundEnd()
			{
				base.WhenRoundEnd();
				int n = includeFirst ? roundsPassed : roundsPassed + 1;
				roundsPassed++;
				if (everyV > 0 && n % everyV == 0)
				{
					Round();
				}
			}

			public abstract void Round();
		}

		public virtual int CalcDamage(float v, int u)
		{
			return Mathf.FloorToInt(CalcVU(v, u, pet.GetMaxHP(true)));
		}

		/// <summary>
		/// Deals CalcDamage(v, u) to the buff's own pet.
		/// </summary>
		public void HitMeBaby(float v, int u = 1)
		{
			GiveDamage(pet, CalcDamage(v, u));
		}
	}
}
