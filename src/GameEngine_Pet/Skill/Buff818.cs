namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// At the end of each round howMany basic blocks on the board turn into the pet's colour.
	/// </summary>
	public class Buff818 : StatusLimit
	{
		/// <summary>
		/// Rune code of every basic colour (see Block.GetRuneNameA).
		/// </summary>
		const int AllBasicRunes = 5;

		public SecretInt howMany = 0;

		public override void Setup(CoreGameSystem core, Pet pet, bool passive)
		{
			base.Setup(core, pet, passive);
			isPositive = true;
			isNegative = false;
			defaultIcon = "s3";
		}

		public override void WhenRoundEnd()
		{
			base.WhenRoundEnd();
			if (isEnd || howMany <= 0 || pet == null || pet.IsDead())
				return;
			core.SC_RuneSwapAuto(pet, core.SC_RunesInBoard(AllBasicRunes, false), howMany, pet.GetProperty(), false);
		}

		public override string GetDescription()
		{
			return Localization.Format("buff_818_desc", howMany.Value);
		}
	}
}
