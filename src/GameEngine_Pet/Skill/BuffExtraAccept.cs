using System.Collections.Generic;

namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Lets the pet also attack with the runes in accept, besides its own colour.
	/// </summary>
	public class BuffExtraAccept : StatusLimit
	{
		public List<BlockType> accept = new List<BlockType>();
		public string runeDesc = string.Empty;

		public override void Setup(CoreGameSystem core, Pet pet, bool passive)
		{
			base.Setup(core, pet, passive);
			isPositive = true;
			isNegative = false;
			defaultIcon = "s3";
		}

		public void SetAccept(List<BlockType> types)
		{
			accept = new List<BlockType>(types);
		}

		public override string GetDescription()
		{
			return runeDesc;
		}
	}
}
