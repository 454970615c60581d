/*
 * Dispel buff: after the pet hits another pet, AfterAttack rolls activePercent out of 100 on
 * core._arcR, and on success marks every StatusLimit of id targetAffectId on the target as ended,
 * then calls RemoveEndedBuffs to drop them.
 */
namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// With an activePercent chance, the pet's attacks end the target's buffs of id
	/// targetAffectId.
	/// </summary>
	public class Buff422 : StatusLimit
	{
		public int targetAffectId;
		public SecretFloat activePercent = 0f;

		public override void Setup(CoreGameSystem core, Pet pet, bool passive)
		{
			base.Setup(core, pet, passive);
			isPositive = true;
			isNegative = false;
			defaultIcon = "s1";
		}

		public override int AfterAttack(Pet attacker, Pet hitter, int damage, bool isSkill)
		{
			int r = base.AfterAttack(attacker, hitter, damage, isSkill);
			if (attacker == pet && hitter != null && hitter != pet && core._arcR.NextSuccess("Buff422", 100, activePercent))
			{
				// Every buff with that id is ended, not just the first one found.
				foreach (StatusLimit b in hitter.GetAllBuffs<StatusLimit>())
				{
					if (b.affectId == targetAffectId)
						b.isEnd = true;
				}
				hitter.RemoveEndedBuffs();
			}
			return r;
		}

		public override string GetDescription()
		{
			return Localization.Format("buff_422_desc", activePercent.Value);
		}
	}
}
