/*
 * Marks one background button as selected by switching its normal sprite from Big2 (idle) to Big3
 * (selected). The initial selection comes from PlayerPrefs under a key built from the server
 * prefix and the pet ID.
 */
using UnityEngine;

public class PetDetailFullViewButton : MonoBehaviour
{
	public UIButton[] button;
	public UISprite[] lockSprite;
	private UIButton selectedBtn;

	public void SetUp(int star, string petID)
	{
		star = 4;
		for (int i = 0; i < button.Length; i++)
		{
			// Buttons whose index exceeds star are disabled and show their lock sprite.
			bool isLocked = i > star;
			button[i].isEnabled = !isLocked;
			button[i].normalSprite = "Common Button_Square_Big2";
			lockSprite[i].gameObject.SetActive(isLocked);
		}
		string key = MainGameController.RunningGame.playerInfo.ServerPrefix + "Pet" + petID + "_BG";
		if (PlayerPrefs.HasKey(key))
		{
			// The stored value is 1-based: "3" selects button[2].
			int index = int.Parse(PlayerPrefs.GetString(key)) - 1;
			selectedBtn = button[index];
			button[index].normalSprite = "Common Button_Square_Big3";
		}
		else
		{
			selectedBtn = button[0];
			button[0].normalSprite = "Common Button_Square_Big3";
		}
	}

	public void OnBtnSelected(UIButton sender)
	{
		if (selectedBtn != null)
		{
			selectedBtn.normalSprite = "Common Button_Square_Big2";
		}
		selectedBtn = sender;
		selectedBtn.normalSprite = "Common Button_Square_Big3";
	}
}
