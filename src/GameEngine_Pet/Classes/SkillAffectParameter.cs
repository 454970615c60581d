namespace GameEngine_Pet.Classes
{
	/// <summary>
	/// A value a skill row names for one token of its type's template; the id (the skill JSON's value) is the text put in.
	/// </summary>
	public abstract class SkillAffectParameter<T> : SkillTypeParameter
	{
		protected SkillAffectParameter(T id)
		{
			this.ID = id;
		}

		public T ID { get; private set; }

		public override string Description
		{
			get
			{
				return string.Empty + this.ID;
			}
		}
	}
}
