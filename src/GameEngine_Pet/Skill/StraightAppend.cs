using System.Collections.Generic;
using UnityEngine;

namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Extra attacks of the pet on the enemies of line lines (the first line living enemies).
	/// </summary>
	public abstract class StraightAppend : StatusLimit
	{
		public int line = 1;
		public SecretFloat v = 100f;
		public SecretInt u = 1;

		/// <summary>
		/// Every round end the pet attacks round more times, v in unit u of its attack each.
		/// </summary>
		public class Flame : StraightAppend
		{
			public SecretInt round = 1;

			public override void WhenRoundEnd()
			{
				base.WhenRoundEnd();
				for (int i = 0; i < round; i++)
				{
					Append(CalcVU(v, u, pet.GetAttack(true, BlockType.ANY_COLOR)));
				}
			}
		}

		/// <summary>
		/// After each attack of the pet, times chained hits of v in unit u of its attack.
		/// </summary>
		public class Chain : StraightAppend
		{
			public SecretInt times = 1;

			public override void AfterAttackFlow()
			{
				base.AfterAttackFlow();
				for (int i = 0; i < times; i++)
				{
					Append(CalcVU(v, u, pet.GetAttack(true, BlockType.ANY_COLOR)));
				}
			}
		}

		/// <summary>
		/// After each attack of the pet, a thorn hit of percent (a fraction) of its attack.
		/// </summary>
		public class Thorns : StraightAppend
		{
			public SecretFloat percent = 0f;

			public override void AfterAttackFlow()
			{
				base.AfterAttackFlow();
				Append(pet.GetAttack(true, BlockType.ANY_COLOR) * percent);
			}
		}

		public override void Setup(CoreGameSystem core, Pet pet, bool passive)
		{
			base.Setup(core, pet, passive);
			isPositive = true;
			isNegative = false;
			defaultIcon = "s1";
		}

		/// <summary>
		/// Deals damage to each of the first line living enemies of the pet.
		/// </summary>
		protected void Append(float damage)
		{
			int dmg = Mathf.FloorToInt(damage);
			if (isEnd || dmg <= 0 || pet == null || pet.IsDead())
				return;
			var targets = new List<Pet>(core.GetTeam(!pet.IsPlayer, pet.IsPlayer));
			for (int i = 0; i < targets.Count && i < line; i++)
			{
				GiveDamage(targets[i], dmg);
			}
		}
	}
}
