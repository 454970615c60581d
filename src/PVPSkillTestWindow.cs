/*
 * Popup for entering PVP test skill ids in label fields, remembering up to four values in
 * PlayerPrefs. loadDefault fills the labels from the saved keys and setSkills fills them from an
 * array. OnContinueClicked parses the labels, saves or deletes each key, then passes the values to
 * OnContinue.
 */
using UnityEngine;
using System;
using System.Linq;

public class PVPSkillTestWindow : PopupPageContainer {

	public Action<int[]> OnContinue;

	public UILabel[] skills;

	protected override void Start()
	{
		base.Start();
	}

	public void loadDefault() {
		for(int i = 0; i < playerPrefKeys.Length; i++) {
			if(PlayerPrefs.HasKey(playerPrefKeys[i]) && i < skills.Length)
				skills[i].text = PlayerPrefs.GetInt(playerPrefKeys[i]).ToString();
		}
	}

	public void setSkills(int[] passives) {
		for(int i = 0; i < passives.Length; i++) {
			skills[i].text = passives[i].ToString();
		}
	}


	private string[] playerPrefKeys = new string[] { "PVPSkillTest1", "PVPSkillTest2", "PVPSkillTest3", "PVPSkillTest4" };

	public void OnContinueClicked()
	{
		if (OnContinue != null)
		{
			// Empty or unparsable text such as "abc" becomes 0.
			var skillArr = skills.Select(x => {
				try{
					if(string.IsNullOrEmpty(x.text))
						return 0;
					
					return int.Parse(x.text); 
				} 
				catch{ 
					return 0; 
				}
			}).ToArray();


			// A 0 deletes its saved key instead of storing it, so loadDefault will not restore it.
			for(int i = 0; i < playerPrefKeys.Length; i++) {
				if(skillArr[i] == 0)
					PlayerPrefs.DeleteKey(playerPrefKeys[i]);
				else
					PlayerPrefs.SetInt(playerPrefKeys[i],skillArr[i]);
			}

			OnContinue.Invoke(skillArr);
		}
	}

	public void OnResetClicked()
	{
		foreach(var key in playerPrefKeys)
			PlayerPrefs.DeleteKey(key);

		foreach(var skill in skills)
			skill.text = string.Empty;
	}
}
