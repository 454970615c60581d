namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// One flag per negative status of a pet: whether it suffers it (Pet.negative) or is immune to
	/// it (Pet.negativeImmune). The pet rebuilds both from its buffs after a Reset.
	/// </summary>
	public class StatusBoolean
	{
		public bool Silenced;
		public bool Poisoned;
		public bool Corruption;
		public bool Burning;
		public bool Sleep;
		public bool Darkening;
		public bool Paralysis;
		public bool Taunt;
		public bool Gravity;
		public bool Death;
		public bool Restrict;
		public bool Restrict2;
		public bool IceSeal;
		public bool Plagued;

		public void Reset()
		{
			Silenced = false;
			Poisoned = false;
			Corruption = false;
			Burning = false;
			Sleep = false;
			Darkening = false;
			Paralysis = false;
			Taunt = false;
			Gravity = false;
			Death = false;
			Restrict = false;
			Restrict2 = false;
			IceSeal = false;
			Plagued = false;
		}
	}
}
