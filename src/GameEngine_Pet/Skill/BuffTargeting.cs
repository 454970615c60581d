using System.Collections.Generic;

namespace GameEngine_Pet.Skill
{
	/// <summary>
	/// Changes which enemies the pet attacks first: WhenRenewTargets moves the indexes of the
	/// enemies the buff prefers to the front of the pet's target order, keeping the rest in order.
	/// The skill data sets withNormal (normal attacks) and withSkill (skills).
	/// </summary>
	public abstract class BuffTargeting : StatusLimit
	{
		public bool withNormal;
		public bool withSkill;

		/// <summary>
		/// Targets matching property p and clan c (0 matches any), with faction f and
		/// characteristic m of the skill.
		/// </summary>
		public class ForceTargetBuff : BuffTargeting
		{
			public int f, m, p, c;

			protected override int Preference(Pet target)
			{
				return Pet.IsTargetProperty(target.GetProperty(), p) && Pet.IsTargetClan(target.GetClan().ID, c) ? 1 : 0;
			}

			public override string GetDescription()
			{
				return Localization.Format("buff_force_target", Pet.GetRuneName(p), Pet.GetClanName(c));
			}
		}

		/// <summary>
		/// Targets of property p1 first, then of property p2.
		/// </summary>
		public class NewTargetBuff : BuffTargeting
		{
			public int f, m, p1, p2;

			protected override int Preference(Pet target)
			{
				BlockType property = target.GetProperty();
				if (Pet.IsTargetProperty(property, p1))
					return 2;
				if (Pet.IsTargetProperty(property, p2))
					return 1;
				return 0;
			}

			public override string GetDescription()
			{
				return Localization.Format("buff_new_target", Pet.GetRuneName(p1), Pet.GetRuneName(p2));
			}
		}

		/// <summary>
		/// Skills pick the targets of property p and clan c first.
		/// </summary>
		public class SelectTargets : BuffTargeting
		{
			public int p = 0, c = 0;

			protected override int Preference(Pet target)
			{
				return Pet.IsTargetProperty(target.GetProperty(), p) && Pet.IsTargetClan(target.GetClan().ID, c) ? 1 : 0;
			}

			public override string GetDescription()
			{
				return Localization.Format("buff_select_target", Pet.GetRuneName(p), Pet.GetClanName(c));
			}
		}

		public override void Setup(CoreGameSystem core, Pet pet, bool passive)
		{
			base.Setup(core, pet, passive);
			isPositive = true;
			isNegative = false;
			defaultIcon = "s3";
		}

		/// <summary>
		/// How much the buff prefers target; higher comes first, 0 is no preference.
		/// </summary>
		protected abstract int Preference(Pet target);

		/// <summary>
		/// side holds indexes into the pet's enemy list; it is reordered in place by preference.
		/// </summary>
		public virtual void WhenRenewTargets(List<int> side)
		{
			if (isEnd || pet == null)
				return;
			List<Pet> enemies = pet.IsPlayer ? core._enemyPets : core._playerPets;
			var ordered = new List<int>(side);
			ordered.Sort((a, b) =>
			{
				int pa = Rank(enemies, a), pb = Rank(enemies, b);
				if (pa != pb)
					return pb.CompareTo(pa);
				return side.IndexOf(a).CompareTo(side.IndexOf(b));
			});
			side.Clear();
			side.AddRange(ordered);
		}

		private int Rank(List<Pet> enemies, int index)
		{
			if (index < 0 || index >= enemies.Count)
				return 0;
			Pet target = enemies[index];
			if (target == null || target.IsDead())
				return 0;
			return Preference(target);
		}
	}
}
