/*
 * Immunity buff: WhenAcceptBuff sees each buff the pet accepts and, for those whose affectId
 * equals immuneBuffId (never this buff itself), rolls activePercent out of 100; a success switches
 * the newcomer off, ends it and shows the localized immune text over the pet.
 */
namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// An activePercent chance to cancel each newly accepted buff whose affect id is immuneBuffId.
	/// </summary>
	public class Buff447 : StatusLimit
	{
		public int immuneBuffId = 0;
		public string immuneBuffName = string.Empty;
		public SecretFloat activePercent = 0f;

		public override void Setup(CoreGameSystem core, Pet pet, bool passive)
		{
			base.Setup(core, pet, passive);
			isPositive = true;
			isNegative = false;
			defaultIcon = "s1";
		}

		public override void WhenAcceptBuff(Status_Buff other)
		{
			base.WhenAcceptBuff(other);
			if (other == this || other.affectId != immuneBuffId)
				return;
			if (core._arcR.NextSuccess("Buff447", 100, activePercent))
			{
				other.isEffect = false;
				other.isEnd = true;
				core.displayBuffText(Localization.Get("immune"), pet);
			}
		}

		public override string GetDescription()
		{
			return Localization.Format("buff_447_desc", activePercent.Value, immuneBuffName);
		}
	}
}
