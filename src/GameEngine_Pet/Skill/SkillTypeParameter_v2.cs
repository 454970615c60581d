namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Base of the v2 fill-in values: Description is the text substituted into skill templates.
	/// </summary>
	public abstract class SkillTypeParameter_v2
	{
		public abstract string Description { get; }
	}
}
