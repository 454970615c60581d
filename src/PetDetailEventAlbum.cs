/*
 * Shows the event-album button for a pet, enabled only when the pet's config has CG entries, and
 * on click opens an EventAlbumPage for the stored pet.
 */
using UnityEngine;

public class PetDetailEventAlbum : MonoBehaviour
{
	public UIButton button;

	public GameEngine_Pet.CharacterBaseInfo_v2 mpet;

	public virtual void Load(GameEngine_Pet.CharacterBaseInfo_v2 pet)
	{
		if (pet != null)
		{
			button.gameObject.SetActive(true);
			PetConfigData petConfigData = GameEngine_Pet.PetConfigManager.instance.petConfigMap[pet.pet_id];
			if (petConfigData != null)
			{
				// Short-circuiting keeps an empty cgSettingList from being indexed; only the first
				// setting's cgInfoList is checked.
				button.isEnabled = petConfigData.cgSettingList.Count > 0 && petConfigData.cgSettingList[0].cgInfoList.Count > 0;
			}
			else
			{
				button.isEnabled = false;
			}
		}
		else
		{
			button.gameObject.SetActive(false);
		}
		// The pet is stored even when it is null; the click handler passes this value to the page.
		mpet = pet;
	}

	public void OnClickEventAlbum()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		GameObject gameObject = Object.Instantiate(Resources.Load("Prefabs/Pages UI/Event/EventAlbum/EventAlbumPage") as GameObject);
		EventAlbumPage component = gameObject.GetComponent<EventAlbumPage>();
		// The page is set up before it is pushed onto the navigation stack.
		component.Setup(mpet);
		MainGameController.RunningGame.pageManager.PushNewNavPageLayer(component);
	}
}
