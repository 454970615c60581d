namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Every block of type block (rune r1) the player destroys also charges the attack of type
	/// extra (rune r2) by percent percent.
	/// </summary>
	public class BuffBlockExtra : StatusLimit
	{
		public SecretInt r1 = 0;
		public SecretInt r2 = 0;
		public BlockType block = BlockType.NONE;
		public BlockType extra = BlockType.NONE;
		public SecretFloat percent = 0f;

		public override void Setup(CoreGameSystem core, Pet pet, bool passive)
		{
			base.Setup(core, pet, passive);
			isPositive = true;
			isNegative = false;
			defaultIcon = "s3";
		}

		public override string GetDescription()
		{
			return Localization.Format("buff_22_desc", Block.GetRuneName(r1), Block.GetRuneName(r2), percent.Value);
		}
	}
}
