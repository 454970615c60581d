namespace GameEngine_Pet.Classes
{
	/// <summary>
	/// Buff ($s) named by a skill row, tagged with whether it is a buff or a debuff.
	/// </summary>
	public class SkillAffectBuff : SkillTypeParameter
	{
		public enum StatusEffect
		{
			buff,
			debuff,
		}

		protected int id;
		protected string description;

		public StatusEffect Effect { get; protected set; }

		public SkillAffectBuff(int id, StatusEffect effect, string description = null)
		{
			this.id = id;
			this.Effect = effect;
			this.description = description;
		}

		public int ID
		{
			get
			{
				return this.id;
			}
		}

		public override string Description
		{
			get
			{
				return this.description ?? (string.Empty + this.id);
			}
		}

		public override string ToString()
		{
			return string.Empty + this.ID + ". " + this.Description;
		}
	}
}
