namespace GameEngine_Pet.Classes
{
	/// <summary>
	/// Kind of target () of a skill type template. The id is the skill JSON's value; the text comes with it when the caller has one,
	/// else the id itself is the text put into the template.
	/// </summary>
	public class SkillAffectType : SkillTypeParameter
	{
		protected string id;
		protected string description;

		public SkillAffectType(string id, string description = null)
		{
			this.id = id;
			this.description = description;
		}

		public string ID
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
