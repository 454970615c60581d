/*
 * Shows one reward icon for a stage, built from a prefab the first time it is needed and reused
 * afterward. Only pet fragment rewards are drawn; other types hide the icon.
 */
using System.Collections.Generic;
using UnityEngine;

public class StageDropTips : MonoBehaviour {

	private			GameObject					go;
	public			GameObject					prefabIcon;
	public			RewardIconController		icon;
	
	public List<BattleReward> rewards = null;
	public BattleReward show = null;
	/// <summary>
	/// Keeps the whole list but displays only its first reward; an empty or null list leaves the
	/// current icon unchanged.
	/// </summary>
	public void Set (List<BattleReward> rewards) {
		this.rewards = rewards;
		
		if (rewards != null && rewards.Count > 0) {
			Set (rewards.First ());
		}
	}
	public void Set (BattleReward rewards) {
		if (rewards != null) {
			// The icon is created once and then reused, so render order is reset only on that
			// first creation.
			if (icon == null) {
				// Create Prefab
				GameObject go = null;
				go = GameObject.Instantiate (prefabIcon);
				
				// Set RewardIconController
				icon = go.GetComponent<RewardIconController>();
				
				// Settings
				go.transform.SetParent (this.transform);
				go.transform.Reset ();
				
				Utility.ResetRenderOrder (this.gameObject, 11, true);
			}
			
			if (icon != null) {
				icon.gameObject.SetActive (true);
				
				switch (rewards.type) {
				case RewardType.PetFragment :
					var dict = ServerSettingManager.Instance.dict_AllPetBaseInfo;
					// A pet key missing from the dictionary leaves the icon active and showing
					// whatever it showed before.
					if (dict.ContainsKey (rewards.key)) {
						icon.SetPetIcon (dict [rewards.key], true);
					}
					break;
				
				default :
					icon.gameObject.SetActive (false);
					break;
				}
			}
		}
	}
}
