using System.Collections.Generic;

namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Holds buffs that count for the pet only while a condition on the attacked target holds;
	/// Pet.GetAllBuffs includes them while isActive.
	/// </summary>
	public abstract class ConditionActivateBuff : StatusLimit
	{
		public bool isActive;
		protected List<Status_Buff> buffs = new List<Status_Buff>();

		public IEnumerable<Status_Buff> GetBuff()
		{
			return buffs;
		}

		protected abstract bool IsConditionMet(Pet target);

		/// <summary>
		/// Re-evaluates the condition against target.
		/// </summary>
		public void CheckCondition(Pet target)
		{
			isActive = !isEnd && IsConditionMet(target);
		}

		/// <summary>
		/// Re-evaluates the condition and shows or hides the held buffs accordingly.
		/// </summary>
		public void UpdateCondition(Pet target)
		{
			bool was = isActive;
			CheckCondition(target);
			if (was != isActive)
			{
				ActiveBuff(isActive);
			}
		}
	}
}
