namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// One id of an EffectProperty_v2 list (unit, faction, characteristic, property, rune, clan or
	/// player action). The id is the skill JSON's value and, as text, its description.
	/// </summary>
	public class SkillAffectParameter_v2 : SkillTypeParameter_v2
	{
		/// <summary>
		/// Position of this entry in its list, which pairs it with the entries of the other lists.
		/// </summary>
		public int Index { get; protected set; }

		public int ID { get; private set; }

		public SkillAffectParameter_v2(int id, int index)
		{
			this.ID = id;
			this.Index = index;
		}

		public override string Description
		{
			get
			{
				return string.Empty + this.ID;
			}
		}
	}
}
