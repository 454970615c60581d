namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// One id of an EffectProperty_v2 list (unit, faction, characteristic, property, rune, clan or
	/// player action). The id is the skill JSON's value; without a text the id itself is the text.
	/// </summary>
	public class SkillAffectParameter_v2 : SkillTypeParameter_v2
	{
		private int id;
		private string description;

		/// <summary>
		/// Position of this entry in its list, which pairs it with the entries of the other lists.
		/// </summary>
		public int Index { get; protected set; }

		public SkillAffectParameter_v2(int id, int index = 0, string description = null)
		{
			this.id = id;
			this.Index = index;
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
