/*
 * Describes one pet quality step: its id, ability bonus, active skill level and the items needed
 * to reach it. PetInspector compares Id with the server quality limit and walks MaterialList when
 * checking for a quality-up. The item list is deep-copied on every assignment, so an instance
 * keeps its own ItemData copies of whatever it was given.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class PetQualityData{
	
	protected int id;
	protected int activeSkillLevel;
	protected List<ItemData> materialList;
	protected float abilityAddition;
	
	public PetQualityData(JSONNode node){
	}
	
	/// <summary>
	/// activeSkillLevel defaults to 1 and materialList to null, which the setter turns into an
	/// empty list.
	/// </summary>
	public PetQualityData(int id, float abilityAddition, int activeSkillLevel = 1, List<ItemData> materialList = null){
		this.id = id;
		this.abilityAddition = abilityAddition;
		this.activeSkillLevel = activeSkillLevel;
		this.MaterialList = materialList;
	}
	
	public float AbilityAddition{
		get{return abilityAddition;}
	}
	
	public int Id{
		get{return id;}
	}
	
	public int ActiveSkillLevel{
		get{return activeSkillLevel;}
	}
	
	public List<ItemData> MaterialList{
		get{return materialList;}
		// Each assignment builds a new list of item clones; a null value leaves an empty list,
		// never null.
		set{
			materialList = new List<ItemData>();
			if(value != null){
				foreach(ItemData dataItem in value){
					materialList.Add(dataItem.Clone());
				}
			}
		}
	}
	
	/// <summary>
	/// Passing materialList through the constructor runs the setter again, so the clone holds fresh
	/// ItemData copies as well.
	/// </summary>
	public PetQualityData Clone()
	{
		return new PetQualityData(id, abilityAddition, activeSkillLevel, materialList);
	}
	
	public override string ToString ()
	{
		return string.Format ("[Pet Quality Data] id:{0}, 加成:{1}", id, abilityAddition);
	}
}
