namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// A buff that, with a percentActive chance, gives another buff: the one of id buffId
	/// (CoreGameSystem.BuffFromID) with value buffV in unit buffU, for buffDuration rounds.
	/// </summary>
	public abstract class BuffGiver : StatusLimit
	{
		public SecretFloat percentActive = 0f;
		public int buffId;
		public SecretFloat buffV = 0f;
		public SecretInt buffU = 1;
		public SecretInt buffDuration = 1;

		public override void Setup(CoreGameSystem core, Pet pet, bool passive)
		{
			base.Setup(core, pet, passive);
			isPositive = true;
			isNegative = false;
			defaultIcon = "s1";
		}

		/// <summary>
		/// Rolls percentActive under key.
		/// </summary>
		protected bool Roll(string key)
		{
			return core._arcR.NextSuccess(key, 100, percentActive);
		}

		/// <summary>
		/// Gives the buff of buffId to target; returns it, or null when the id makes none.
		/// </summary>
		protected StatusLimit GiveBuff(Pet target)
		{
			if (target == null || target.IsDead())
				return null;
			StatusLimit buff = CoreGameSystem.BuffFromID(pet, target, buffId, buffV, buffU);
			if (buff != null)
			{
				buff.SetTiming(buffDuration, SkillConditionUnit.Round);
				core.AddBuff(pet, target, buff);
			}
			return buff;
		}
	}
}
