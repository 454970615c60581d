using System.Collections.Generic;

namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// A buff of the board rather than of a pet: the core keeps it in its block-destroy lists and
	/// calls its destroy and timing hooks. A trigger made by another one names it as source; a
	/// target listing a trigger in replaceBuff hides that trigger.
	/// </summary>
	public abstract class BlockDestroyTrigger : StatusLimit
	{
		public bool isValid = true;
		public BlockDestroyTrigger source;
		public List<BlockDestroyTrigger> _targets = new List<BlockDestroyTrigger>();
		public List<BlockDestroyTrigger> replaceBuff;

		/// <summary>
		/// The pet the trigger acts for: its own pet, else the first living pet of the player's
		/// side.
		/// </summary>
		protected Pet Owner
		{
			get
			{
				if (pet != null)
					return pet;
				foreach (Pet p in core.GetTeam(true, false))
					return p;
				return null;
			}
		}
	}
}
