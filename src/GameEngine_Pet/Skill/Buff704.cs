/*
 * Periodic cleanse that, outside PVP, clears control debuffs from pet's team every each rounds
 * after pet entered. RemoveControls collects team members carrying any control buff and randomly
 * narrows them to howMany. It then strips their control buffs and shows one text per removed buff.
 * When granted passively, dontRemove keeps the buff in place.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GameEngine_Pet.Skill
{
	public class Buff704 : StatusLimit
	{
		public SecretInt each  = 0;
		public SecretInt howMany = 0;

		public override void Setup (CoreGameSystem core, Pet pet, bool passive)
		{
			base.Setup (core, pet, passive);
			isPositive = true;
			isNegative = false;
			defaultIcon = "s3";
			showOnDetail = true;
			dontRemove = passive;
		}

		public override void WhenRoundEnd ()
		{
			base.WhenRoundEnd ();

			// Example: each 3 with pet entering on round 2. Round totals 5 and 8 give remain 3 and
			// 6 and trigger; the entry round gives 0 and is skipped.
			int remain = core.Mode.roundTotal - pet.petEntryRound;

			if (!core.IsPVP &&
			    remain > 0 &&
			    remain % each == 0)
				this.RemoveControls();
		}

		public void RemoveControls()
		{
			var victims = new List<Pet>();

			//Find
			var team = core.GetTeam(pet.IsPlayer, pet.IsEnemy, true);

			foreach (var p in team) {
				bool have = false;

				foreach (var b in p.GetAllBuffs<BuffNegative>(true,true,true)) {
					if (BuffNegative.IsControlBuff(b)) {
						have = true;
						break;
					}
				}

				if (have)
					victims.Add(p);
			}

			//Shuffle
			if (victims.Count > howMany) {
				// The shuffle is driven by the affect random key and the current move total, and
				// the list is then cut down to howMany.
				core.ShuffleList(victims, RandomTable.RT_KEY_AFFECT, core.Mode.moveTotal);
				victims.RemoveExcess(howMany);
			}

			//Remove & Display
			foreach (var p in victims) {
				//remove
				var removes = p.RemoveControlBuffs();

				foreach (var r in removes)
					core.displayBuffText(GetDisplay(r), p);
			}
		}

		public override string GetDescription ()
		{
			return Localization.Format("buff_704_desc",this.each, this.howMany);
		}

		public string GetDisplay(BuffNegative buff)
		{
			return Localization.Get("buff_remove_control");
		}

		public override void WriteFull (BattleBuffWriter writer)
		{
			base.WriteFull (writer);
			writer["each"] = this.each.Value;
			writer["howMany"] = this.howMany.Value;
		}
	}
}
