using System.Collections.Generic;

namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// An activePercent chance that a normal attack of the pet hits up to targetCount targets
	/// (faction targetF, characteristic targetM) for v in unit u of its damage.
	/// </summary>
	public class ChanceToAOEAttack : StatusLimit
	{
		public SecretFloat activePercent = 0f;
		public SecretFloat v = 0f;
		public SecretInt u = 1;
		public int targetCount = 1;
		public int targetF = BuffSkillTargetMode.Single;
		public int targetM = BuffSkillTargetModeValue.Nearest;

		public override void Setup(CoreGameSystem core, Pet pet, bool passive)
		{
			base.Setup(core, pet, passive);
			isPositive = true;
			isNegative = false;
			defaultIcon = "s1";
		}

		/// <summary>
		/// Rolls the chance for this attack.
		/// </summary>
		public bool Active()
		{
			return !isEnd && core._arcR.NextSuccess("ChanceToAOEAttack", 100, activePercent);
		}

		/// <summary>
		/// The targets of the widened attack: up to targetCount of those found by faction targetF
		/// and characteristic targetM.
		/// </summary>
		public List<Pet> RetriveTarget()
		{
			List<Pet> targets = new List<Pet>(core.SC_FindTargets(pet, targetF, targetM));
			if (targetCount > 0 && targets.Count > targetCount)
				targets.RemoveRange(targetCount, targets.Count - targetCount);
			return targets;
		}

		public override string GetDescription()
		{
			return Localization.Format("buff_432_desc", activePercent.Value, DescVU(v, u), targetCount);
		}
	}
}
