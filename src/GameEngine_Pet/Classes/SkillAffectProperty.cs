namespace GameEngine_Pet.Classes
{
	/// <summary>
	/// Pet property () named by a skill row. The id is the skill JSON's value; the text comes with it when the caller has one,
	/// else the id itself is the text put into the template.
	/// </summary>
	public class SkillAffectProperty : SkillTypeParameter
	{
		protected string id;
		protected string description;

		public SkillAffectProperty(string id, string description = null)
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
