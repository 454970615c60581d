/*
 * Shows one companion skill's level, upgrade cost and description, and asks for the next level
 * when clicked. Setup subscribes to the companion's skill level map, and each emission refreshes
 * the cached cost, level and labels. OnLevelUpClick sends those cached values, so it always acts
 * on the most recent emission.
 */
using UnityEngine;
using System;
using UniRx;
using System.Collections.Generic;
using UnityEngine.UI;

public class CompanionSkillBar : MonoBehaviour { 

	public string skillId = string.Empty;
	public string companionID = string.Empty;
	public int requiredGold;
	public int requiredSkillPoint;
	public int skillLevel;
	public UILabel skillNameLabel;
	public UILabel skillDescriptionLabel;
	public UILabel skillPointLabel;
	public UILabel goldLabel;
	public UIButton levelUpBtn;


	public void Setup(string companionID, CompanionSkillSetting companionSkillSetting, Dictionary<int,CompanionSkillValueSetting> companionSkillValueSettingDictionary , int num)
	{

		this.companionID = companionID;
		skillId = companionSkillSetting.skillId;

		UserCompanionRecord userCompanionRecord;
		if (CompanionManager.Instance.UserCompanions.TryGetValue (companionID, out userCompanionRecord)) 
		{
			// AddTo disposes the subscription together with this component. If the companion is
			// not owned, nothing is subscribed and the costs keep their default values.
			userCompanionRecord.skillLevels.Subscribe (SkillChange => 
			{

				// A skill missing from the map is treated as level 1, and that level's entry
				// supplies the cost shown.
				if(!SkillChange.TryGetValue(companionSkillSetting.skillId, out skillLevel))
				{
					skillLevel = 1;
				}
	            var newSkillSetting = companionSkillValueSettingDictionary[skillLevel];

				requiredGold = newSkillSetting.requiredGold;
	            requiredSkillPoint = newSkillSetting.requiredSkillPoint;

                Debug.Log("skillId: " + newSkillSetting.skillId+ " skill level : " + skillLevel + " required gold: " + requiredGold  + " point:" + requiredSkillPoint);

	            goldLabel.text =  ChangeUnit(requiredGold);
	            skillPointLabel.text = ChangeUnit(requiredSkillPoint);
	            skillNameLabel.text = num + "." + companionSkillSetting.name + " (Lv." + skillLevel + ")";


	            try
                {
					// If the description's placeholders do not fit the single effect value, Format
					// throws and the raw description is shown instead.
					skillDescriptionLabel.text = string.Format(companionSkillSetting.description, newSkillSetting.effectValue);
                }
                catch
				{
					skillDescriptionLabel.text = companionSkillSetting.description;
				}
			}).AddTo (this);
		}
	}


	/// <summary>
	/// Raises the level up click event.
	/// </summary>
	public void OnLevelUpClick()
	{
		// The target level is the cached level plus one. The empty handler swallows failures, so
		// only a success plays the effect and, one second later, checks for newly unlocked
		// animations.
		CompanionManager.Instance.LevelUpSkill(companionID, skillId, requiredGold, requiredSkillPoint, skillLevel +1).CatchIgnore((Exception ex) => {

		}).Subscribe(x =>{
			ShowSuccessEffectOn(levelUpBtn.gameObject);
            Observable.Timer (TimeSpan.FromSeconds (1)).Subscribe (t => {
                CompanionManager.CheckAnyAnimationUnlockAndShowPopup (null);
			}).AddTo(this);
		});
	}

	public void ShowSuccessEffectOn(GameObject obj)
	{
        var effectGO = (GameObject)Instantiate (Resources.Load ("Prefabs/Other/LvUp"));
		effectGO.transform.parent = obj.transform;
		effectGO.transform.localScale = new Vector3 (1.7f, 1.7f, 1.1f);
        effectGO.transform.localPosition = Vector3.zero;
		Utility.ResetRenderOrder (effectGO, 300, true);
        var skeleton = effectGO.GetComponentInChildren<SkeletonAnimation>();
        if (skeleton != null)
        {
            // The effect plays its "play" animation once and is removed after four seconds.
            skeleton.state.SetAnimation(0, "play", false);
            Destroy(effectGO, 4);
        }
        
	}

	//Converts a number into a appropriate unit to display.
	public string ChangeUnit(int input){
		// Integer division truncates: 1,500,000 shows as 1M, 2,750 shows as 2K, and 999 is shown
		// unchanged.
		if(input>=1000000)
		{
			return ((input/1000000))+"M"; 
		}
		if(input>=1000)
		{
			return ((input/1000))+"K"; 
		}
		return ""+input;
	}
}
