/*
 * Gives a god unit its data: the GodData setter builds Ability and the runtime skill in one step,
 * so a god needs no SetupSkill. PetBasicData returns PetData when set, and GodData otherwise.
 */
using GameEngine_Battle;
using GameEngine_Pet;
using GameEngine_Pet.Skill;

public partial class Pet {
	public CharacterBaseInfo_v2 PetBasicData {
		get {
			var info = this.PetData as CharacterBaseInfo_v2;
			if (info == null) {
				info = this.GodData;
			}
			return info;
		}
	}

	public GodBaseInfo GodBasicData {
		get {
			var info = this.GodData as GodBaseInfo;
			if (info == null) {
				info = this.GodData;
			}
			return info;
		}
	}
	
	public GodSerializedData GodData {
		get {
			return this._godData;
		}
		// A god starts at full HP, since hp and hpMax both take CurrentHP. Its skill is the first
		// active skill, with the cooldown restored.
		set {
			this._godData = value;
			if (this._godData != null) {
				this.Ability = new BattleAbility();
				this.Ability.hp = this.Ability.hpMax = (int)value.CurrentHP;
				this.Ability.atk = (int)value.Attack;
				this.Ability.rhp = (int)value.RecoveryHP;
				this.GodAbility = new BattleAbility();
				this.runtimeSkill = new BattleSkill();
				this.runtimeSkill.pet = this;
				this.runtimeSkill.skill = this.GodData.ActiveSkills.First();
				this.runtimeSkill.RestoreSkillCD();
			}
		}
	}
}
