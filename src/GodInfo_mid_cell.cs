/*
 * Drives one god cell in a list. importGodData fills the name, property icon and banner from real
 * data, while importDemoCell fills in placeholder art and deactivates the cell. Active sets the
 * border art and whether clicked forwards to CellCkicked, and MyCellMode sets the stage caption
 * over the card.
 */
using UnityEngine;
using System;

public class GodInfo_mid_cell : MonoBehaviour {

	public enum CellMode{
		non,mainGod,R1God,R2God,Selected
	}

	public delegate void CellClickedDelegate(GodInfo_mid_cell cell);
	public CellClickedDelegate CellCkicked;

	protected GodInfo_mid_cell.CellMode myMode;

	[SerializeField]
	protected UI2DSprite stageCover;

	[SerializeField]
	protected UILabel lb_stage;
	
	public UISprite boundSprite;
	public UISprite propertySprite;

	public UISprite breakthroughLimitSprite;
	public UISprite breakthroughTimeSprite;
	public UISprite raritySprite;
	public UISprite religionSprite;

	public UI2DSprite bannerBGSprite;

	public UILabel lb_name;

	protected GameEngine_Pet.GodSerializedData godData;

	protected bool active = true;


	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// Gold borders mark an active cell and silver an inactive one. The stored flag is what clicked
	/// checks before raising the event.
	/// </summary>
	public bool Active{
		set{
			boundSprite.spriteName = (value)?"God_Border_Gold":"God_Border_Silver";
			breakthroughLimitSprite.spriteName = (value) ? "God_Border_Crystal4_Gold":"God_Border_Crystal4_Silver" ;
			active = value;
		}
	}

	public GodInfo_mid_cell.CellMode MyCellMode{
		get{
			return myMode;
		}
		set{
			myMode = value;

			String cMod = "[FF0000]";
			String cRed = "[00FF16]";
			String cWgr= "[C4C4C4]";

			// Alphas are reset before the switch so that a cell leaving the non mode shows its
			// caption and cover again. Only non hides both.
			lb_stage.alpha = 1f;
			stageCover.alpha = 0.6f;

			if(godData != null){
				Utility.Trace("God cell[ID " + godData.pet_id + ". " + godData.Name + "] - Try to change to CellMode:" + value.ToString());
			}

			// Captions use NGUI colour tags, with [RRGGBB] to start and [-] to end. mainGod uses
			// cMod, while both resonance modes share cRed.
			switch(value){
			case CellMode.non:
				lb_stage.alpha = 0f;
				stageCover.alpha = 0;
				break;
			case CellMode.mainGod:
				lb_stage.text = cMod + "主界王神[-]";
				break;
			case CellMode.R1God:
				lb_stage.text = cRed + "共嗚界王神1[-]";
				break;
			case CellMode.R2God:
				lb_stage.text = cRed + "共嗚界王神2[-]";
				break;
			case CellMode.Selected:
				lb_stage.text = cWgr + "已選擇[-]";
				break;
			}

		}
	}

	private string starBoardString(int level, int limit){
		// For example, level 5 and limit 10 give 5[sub]/10[/sub], with the limit shown in NGUI
		// subscript.
		return string.Format("{0}" + "[sub]/{1}[/sub]",level,limit);
	}

	public void clicked(){
		if(active && CellCkicked != null) CellCkicked(this);
	}

	public void importGodData(GameEngine_Pet.GodSerializedData godData){
	
		this.godData = godData;
		lb_name.text = godData.Name;

		// The icon shows only for exactly one property and hides for none. With more than one,
		// neither branch runs, so the sprite keeps whatever it showed before.
		if(godData.PropertyList.Count == 1){
			propertySprite.spriteName = "property_" + godData.PropertyList[0].ID;
			propertySprite.alpha = 1f;
		}else if(godData.PropertyList.Count <= 1){
			propertySprite.alpha = 0;
		}
		
		// Card
		Sprite card = AssetsManager.CreateGodBannerSpriteWithPetId (godData.pet_id);
		// When there is no banner asset for the pet id, the previous banner stays.
		if(card != null){
			bannerBGSprite.sprite2D = card;
		}
		
		// Clear irrevelent sprite
		breakthroughTimeSprite.fillAmount = 0f;
		
		religionSprite.fillAmount = 0f;
	}

	public void importDemoCell(String bannerPath, string godName){
		Active = false;
		Texture2D cardTexture = Resources.Load(bannerPath) as Texture2D;

		if(cardTexture != null) {
			bannerBGSprite.sprite2D = Sprite.Create(cardTexture, new Rect (0,0, cardTexture.width, cardTexture.height), new Vector2(0.5f,0.5f), 1f);
		} else{
			Utility.Trace(gameObject.name + "-------------------- Error Sprite: " + bannerPath);
		}

		// Random.Range with int bounds excludes the upper one. So the property is 1 to 6, the
		// rarity is 3 to 5, and the limit fill is 2/4 or 3/4 (0.5 or 0.75).
		propertySprite.spriteName = "property_" + UnityEngine.Random.Range(1, 7).ToString();
		raritySprite.spriteName = "petRarity_" + UnityEngine.Random.Range(3, 6).ToString();

		breakthroughLimitSprite.fillAmount = UnityEngine.Random.Range(2, 4) / 4f;
		breakthroughTimeSprite.fillAmount = 0;
		religionSprite.fillAmount = 0f;

		lb_name.text = godName;
	}

	public GameEngine_Pet.GodSerializedData GodData{
		get{
			return godData;
		}
	}
}
