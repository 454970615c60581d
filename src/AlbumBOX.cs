/*
 * Sets up one album cell from a pet, a companion or a bare rarity string, and opens a detail page
 * when the cell is tapped. Each Setup overload stores the data it was given and sets itemType.
 * OnBoxClick reads itemType to choose whether to build the InfoPage from the stored pet or the
 * stored companion. Cells set up from a rarity string have itemType Null and ignore clicks.
 */
using System;
using UnityEngine;

public class AlbumBox : MonoBehaviour {
    public UISprite rarityIcon;
	public Texture lockedTexture;
	public GameEngine_Pet.CharacterBaseInfo_v2 pet;
	public UserCompanionRecord companion;
	
	/// <summary>
	/// Read by OnBoxClick. It is only changed by the pet branch of Setup and by the companion and
	/// rarity overloads.
	/// </summary>
	public ItemType itemType;
	
	public void Setup(GameEngine_Pet.CharacterBaseInfo_v2 pet)
	{
		// empty Box
		if (pet == null)
		{
			// A null pet leaves the texture, the pet field and itemType as they were, so on a
			// fresh box a click still does nothing.
			rarityIcon.gameObject.SetActive(false);
		}
		else
		{
			
			this.pet = pet;
			itemType = ItemType.Pet;
			// The texture is only replaced when the asset call returns one; otherwise the previous
			// mainTexture stays on the cell.
			Texture2D tex =  AssetsManager.CreatePetAlbumSpriteWithPetId(pet.pet_id, -1, true);
			if (tex != null)
			    this.GetComponent<UITexture>().mainTexture = tex;
			rarityIcon.gameObject.SetActive(true);
            // The rarity value's text is lowercased, so a rarity printing as R gives the sprite
            // name rare_r.
            rarityIcon.spriteName = "rare_" + pet.rarity.ToString().ToLower();
		}
		
		
	}
	
	public void Setup(UserCompanionRecord companion)
	{
		this.companion = companion;
		itemType = ItemType.Companion;
		Texture2D tex = AssetsManager.CreateCompanionAlbumIconWithId(companion.id);
		if (tex != null)
		    this.GetComponent<UITexture>().mainTexture = tex;
		rarityIcon.gameObject.SetActive (false);
	}
	
	public void Setup(string rarity)
	{
        itemType = ItemType.Null;
        this.GetComponent<UITexture>().mainTexture = lockedTexture;

        if (rarity == string.Empty)
        {
            rarityIcon.gameObject.SetActive(false);
        }
        else
        {
            rarityIcon.gameObject.SetActive(true);
            // Unlike the pet overload, the rarity text is appended as given, without lowercasing.
            rarityIcon.spriteName = "rare_" + rarity;
        }
		
	}

    #region Click Event
	/// <summary>
	/// Pet and companion cells load the InfoPage prefab, fill it from the stored record and push it
	/// as a nav layer anchored on this box. A Null cell falls through silently.
	/// </summary>
	public void OnBoxClick() {
		if (itemType == ItemType.Pet) {
			SoundManger.PlaySound (SoundManger.SoundEffectType.btn_nonFooter);
			
			GameObject infoPageObj = Instantiate(Resources.Load("Prefabs/Pages UI/Album/InfoPage") as GameObject) as GameObject;
			InfoPage infoPage = infoPageObj.GetComponent<InfoPage>();
			infoPage.Setup(this.pet);
			MainGameController.RunningGame.pageManager.PushNewNavPageLayer(infoPage, base.transform, true);
		}
		else if (itemType == ItemType.Companion) {
			SoundManger.PlaySound (SoundManger.SoundEffectType.btn_nonFooter);
			
			GameObject infoPageObj = Instantiate(Resources.Load("Prefabs/Pages UI/Album/InfoPage") as GameObject) as GameObject;
			InfoPage infoPage = infoPageObj.GetComponent<InfoPage>();
			infoPage.Setup(this.companion);
			MainGameController.RunningGame.pageManager.PushNewNavPageLayer(infoPage, base.transform, true);
		}
	}
    #endregion
		
    public enum ItemType {
    	Null,
    	Pet,
        Companion,
    }
}
