/*
 * One album entry cell. Setup records the pet, CG id and unlock state, and for unlocked entries it
 * shows a generated CG icon on the cell's UITexture. A click on an unlocked entry plays a sound
 * and opens an album panel from a resource prefab with the same pet id, CG id and type. It then
 * pushes that panel as a navigation layer.
 */
using UnityEngine;
using GameEngine_Pet;

public class EventAlbumBox : MonoBehaviour {
	public enum AlbumItemType {
		UnClaimedCgOrSpine,
		CG,
		Spine
	}
	public Texture lockedTexture;
	public CharacterBaseInfo_v2 pet;
	public UserCompanionRecord companion;
	private string cgId;
	public EventAlbumBox.AlbumItemType itemType;
	public void Setup(CharacterBaseInfo_v2 pet,string cgId,AlbumItemType itemType)
	{
		this.pet = pet;
		this.cgId = cgId;
		this.itemType=itemType;
		
		Texture2D capturedImage = null;
		if(itemType!=AlbumItemType.UnClaimedCgOrSpine)
		{
			capturedImage=AssetsManager.CreatePetCgIconSprite(pet.pet_id,cgId);
		}
		
		if (capturedImage != null) {
			GetComponent<UITexture>().mainTexture = capturedImage;
		}
	}
	
	public void OnBoxClick ()
	{
		// Locked entries ignore clicks entirely and play no sound.
		if(itemType==AlbumItemType.UnClaimedCgOrSpine)
			return;
		
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

		GameObject eventAlbumPanel = Instantiate(Resources.Load ("Prefabs/Pages UI/Event/EventAlbum/EventAlbumPanel") as GameObject) as GameObject;
		EventAlbumPanel eventAlbumScript = eventAlbumPanel.GetComponent<EventAlbumPanel>();
		
		eventAlbumScript.importData(pet.pet_id,cgId,itemType);
		MainGameController.RunningGame.pageManager.PushNewNavPageLayer(eventAlbumScript,transform,true);
	}
}
