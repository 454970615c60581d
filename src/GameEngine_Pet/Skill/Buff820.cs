using UnityEngine;

namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Attack raised by v in unit u for every round played, counting at most round rounds.
	/// </summary>
	public class Buff820 : BuffAbility.Up
	{
		public SecretInt round = 1;
		public SecretInt FromRound = 0;

		public override void Setup(CoreGameSystem core, Pet pet, bool passive)
		{
			base.Setup(core, pet, passive);
			FromRound.Value = core.Mode.roundTotal;
		}

		public override float CalcVU(float v, int u, float factor)
		{
			int rounds = Mathf.Clamp(core.Mode.roundTotal - FromRound, 0, round);
			return base.CalcVU(v, u, factor) * rounds;
		}

		public override string GetDescription()
		{
			return Localization.Format("buff_820_desc", DescVU(v, u), round.Value);
		}
	}
}
