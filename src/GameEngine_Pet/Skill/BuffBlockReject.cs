using System.Collections.Generic;

namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Keeps block types from being destroyed, devoted or exchanged. The plain buff rejects none;
	/// subclasses name the types.
	/// </summary>
	public class BuffBlockReject : StatusLimit
	{
		public virtual IEnumerable<BlockType> RejectsDestroy(bool isSkill, bool isTrigger)
		{
			yield break;
		}

		public virtual IEnumerable<BlockType> RejectsDevote(bool isSkill)
		{
			yield break;
		}

		public virtual IEnumerable<BlockType> RejectsExchange(bool isSkill)
		{
			yield break;
		}
	}
}
