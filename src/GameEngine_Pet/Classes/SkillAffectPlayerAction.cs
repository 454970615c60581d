namespace GameEngine_Pet.Classes
{
	/// <summary>
	/// Player action () named by a skill row. The id is the skill JSON's value; the text comes with it when the caller has one,
	/// else the id itself is the text put into the template.
	/// </summary>
	public class SkillAffectPlayerAction : SkillTypeParameter
	{
		protected int id;
		protected string description;

		public SkillAffectPlayerAction(int id, string description = null)
		{
			this.id = id;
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
