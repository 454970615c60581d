/*
 * Sets up a pet from its serialized data and resolves its element and clan. The PetData setter
 * refreshes the element icon and builds a new Ability. SetupSkill picks the PVP or normal skill.
 * GetProperty works out the element with buffs and keeps the HP bar icon in step.
 */
using GameEngine_Battle;
using GameEngine_Pet;
using GameEngine_Pet.Skill;

public partial class Pet {
	/// <summary>
	/// Setting non-null data refreshes the element icon before Ability is rebuilt. HP, attack and
	/// recovery are truncated to whole numbers, and GodAbility is reset to empty.
	/// </summary>
	public PetSerializedData_v2 PetData {
		get {
			return this._petData; 
		}
		set {
			this._petData = value;
			if (this._petData != null) {
				var rt = this.GetProperty(true);
				this.setupProperty(rt);
				this.Ability = new BattleAbility();
				this.Ability.hp = (int)value.CurrentHP;
				this.Ability.hpMax = (int)value.FullHP;
				this.Ability.atk = (int)value.Attack;
				this.Ability.rhp = (int)value.RecoveryHP;
				this.GodAbility = new BattleAbility();
			}
		}
	}

	/// <summary>
	/// Needs core set, to choose between the first PVP skill and the first active skill. The
	/// cooldown starts restored.
	/// </summary>
	public void SetupSkill() {
		this.runtimeSkill = new BattleSkill();
		this.runtimeSkill.pet = this;
		if(this.core.IsPVPBattle){
			this.runtimeSkill.skill = this.PetData.PvpSkills.First ();
		}else{
			this.runtimeSkill.skill = this.PetData.ActiveSkills.First ();
		}
		this.runtimeSkill.RestoreSkillCD ();
	}

	/// <summary>
	/// Same as SetupSkill, with the battle type passed in, so no core is needed.
	/// </summary>
	public void SetupSkill(bool IsPVPBattle) {
		this.runtimeSkill = new BattleSkill();
		this.runtimeSkill.pet = this;
		if(IsPVPBattle){
			this.runtimeSkill.skill = this.PetData.PvpSkills.First ();
		}else{
			this.runtimeSkill.skill = this.PetData.ActiveSkills.First ();
		}
		this.runtimeSkill.RestoreSkillCD ();
	}

	public bool IsGod {
		get {
			return this.GodData != null;
		}
	}

	/// <summary>
	/// A null first clan falls back to PetClan.Get(1).
	/// </summary>
	public PetClan GetClan(bool withBuff = true) {
		PetClan result = null;
		if (this.IsGod) {
			result = this._godData.ClanList.First();
		} else {
			result = this._petData.ClanList.First();
		}
		if (result == null) {
			result = PetClan.Get(1);
		}
		if (withBuff) {
		}
		return result;
	}
	
	/// <summary>
	/// Defaults to dark, lets pet data override god data, then lets each property buff change the
	/// result in turn. A change from displayRune also updates the HP bar icon, so this getter has
	/// that side effect.
	/// </summary>
	public BlockType GetProperty(bool withBuff = true){
		var result = BlockType.COLOR_DARK;
		if (this._godData != null && this._godData.PropertyList.Count > 0) {
			result = (BlockType)this._godData.PropertyList[0].ID;
		}
		if (this._petData != null && this._petData.PropertyList.Count > 0) {
			result = (BlockType)this._petData.PropertyList[0].ID;
		}
		if (withBuff) {
			foreach (var buff in this.GetAllBuffs<StatusPetProperty>()) {
				result = buff.GetProperty(this, result);
			}
		}
		if (result != displayRune) {
			this.setupProperty(result);
		}
		return result;
	}
	
	public void setupProperty (BlockType rune) {
		if(this.hpBarProperty == null && this.HPBarObject != null) {
			UnityEngine.Transform propTransform = this.HPBarObject.transform.Find("Property");
			if(propTransform != null) {
				UnityEngine.GameObject prop = propTransform.gameObject;
				if(prop != null) {
					this.hpBarProperty = prop.GetComponent<UISprite>();
				}
			}
		}
		if (this.hpBarProperty != null) {
			this.hpBarProperty.spriteName = GetPropertySpriteName(rune);
		}
		this.displayRune = rune;
	}

	/// <summary>
	/// Any other colour gives an empty sprite name.
	/// </summary>
	public static string GetPropertySpriteName(BlockType property) {
		string value = string.Empty;
		switch(property){
		case BlockType.COLOR_RED: value = "Icon_Fire"; break;
		case BlockType.COLOR_BLUE: value = "Icon_Aqua"; break;
		case BlockType.COLOR_GREEN: value = "Icon_Earth"; break;
		case BlockType.COLOR_YELLOW: value = "Icon_Electric"; break;
		case BlockType.COLOR_DARK: value ="Icon_Dark"; break;
		}

		return value;
	}
}
