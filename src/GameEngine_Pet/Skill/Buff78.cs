/*
 * Storage shield that blocks normal and skill hits, with its points derived from pet's HP at
 * setup. ReduceShieldStorage refreshes an on-screen number after each hit. BeforeRemove splits
 * whatever points are left as damage across the found targets. ShowPointRemind builds the label
 * once from the damage label prefab and reuses it afterward.
 */
using UnityEngine;

namespace GameEngine_Pet.Skill
{
	public class Buff78 : BuffPositive.BuffShield.Store
	{
		private NumberLabel pointLabel;
		public SecretFloat v = 0f;
		public SecretInt u = 1;

		public override void Setup (CoreGameSystem core, Pet pet, bool passive)
		{
			base.Setup (core, pet, passive);

			blockNormal = true;
			blockSkill = true;

			//計算
			int hp = Mathf.FloorToInt(pet.GetHP());
			// point is the floor of CalcVU with percent and unit 1 against pet's floored HP at
			// setup time.
			point = Mathf.FloorToInt(CalcVU(percent,1, hp));
			core.DivineShieldExploreEffect(pet);
			this.ShowPointRemind();
		}

		public override void BeforeRemove ()
		{
			base.BeforeRemove ();

			//Apply Damage
			if (point > 0) {
				int amount = Mathf.FloorToInt(point);
				var targets = core.SC_FindTargets(pet, 2,2,0,0, true,false,false,false);

				if (targets != null && targets.Count > 0) {
					// Integer split: 100 points over 3 targets deals 33 to each, and the remainder
					// is dropped.
					amount /= targets.Count;

					foreach (var p in targets)
						GiveDamage(p,amount);

					core.DivineShieldExploreEffect(pet);
				}
			}

			GameObject.DestroyImmediate(this.pointLabel.gameObject);
		}

		public override int ReduceShieldStorage (Pet attacker, Pet victim, int damage, int rune, bool isSkill)
		{
			int result = base.ReduceShieldStorage (attacker, victim, damage, rune, isSkill);
			this.ShowPointRemind();
			return result;
		}

		public override string GetDescription ()
		{
			return Localization.Get("buff_78_desc");
		}

		private void ShowPointRemind()
		{
			if (pointLabel == null) {
				var remain = GameObject.Instantiate(core.prefabDamageLabel);
				remain.transform.parent = pet.transform;
				remain.name = "DivineShieldPoint";
				remain.transform.localPosition = new Vector3(0, -50, 0);
				remain.transform.localScale = Vector3.one;
				this.pointLabel = remain.AddComponent<NumberLabel>();
				this.pointLabel.label = remain.GetComponent<UILabel>();
				this.pointLabel.label.fontSize = 30;
				this.pointLabel.label.color = new Color32(73,169,236,255);
				// The copied prefab's FlyDamage component is destroyed, so only the UILabel and
				// the added NumberLabel drive the display.
				GameObject.Destroy(remain.GetComponent<FlyDamage>());
			}

			this.pointLabel.SetNumberTo(point);
		}

		public override void WriteFull (BattleBuffWriter writer)
		{
			base.WriteFull (writer);
			writer["v"] = v.Value.ToString("0.0##");
			writer["u"] = u.Value;
		}
	}
}
