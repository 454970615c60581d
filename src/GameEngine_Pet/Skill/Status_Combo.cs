/*
 * A count-limited combo buff whose BuffCombo hook does nothing by default.
 */
namespace GameEngine_Pet.Skill
{
	public class Status_Combo : StatusLimit
	{
		public int eachCombo = 1;
		protected string defaultIcon = "s1";

		public Status_Combo()
		{
		}

		public virtual void BuffCombo(int combo)
		{

		}
	}
}
