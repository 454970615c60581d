/*
 * Shows one material slot for a pet quality-up. setupItem stores the owned and required counts
 * from an ItemData, and isEnough compares them, repainting the icon tint and the owned/required
 * label each time it is read.
 */
using UnityEngine;
using GameEngine_Pet;
using GameEngine_Pet.Skill;

public class PetQualityMaterialCell : MonoBehaviour {
	
	[SerializeField] public ItemIconController itemController;
	 
	public int RequestQTY
	{
		get
		{ 
			return this.requestQTY;
		}
	}
	public ItemData MyItemData
	{
		get
		{
			return this.itemController.MyItemData;
		}
	}
	/// <summary>
	/// Each read sets the icon white or grey and rewrites lb_owmQty. For example, displayQTY 3 and
	/// requestQTY 5 give a grey icon and a tagged 3 followed by /5, and the getter returns false.
	/// With no item data it returns true and changes nothing.
	/// </summary>
	public bool isEnough
	{
		get
		{
			if(this.itemController.MyItemData != null)
			{
				if (this.displayQTY >= this.requestQTY)
				{ 
					this.itemController.GetComponent<UI2DSprite>().color = Color.white;          
					this.lb_owmQty.text = "[AEFF00FF]"+this.displayQTY.ToString()+"[-]/"+this.requestQTY.ToString();
					return true;
				}	
				else
				{
					this.itemController.GetComponent<UI2DSprite>().color = Color.grey; 
					this.lb_owmQty.text = "[FF2B00FF]"+this.displayQTY.ToString()+"[-]/"+this.requestQTY.ToString();
					return false;
				}
			}
			else
			{
				return true;
			}
		}
	}
	/// <summary>
	/// ItemQTY is read from item, so item must be non-null. playerQTY defaults to 0, so a caller
	/// that omits it shows the slot as short unless the request is 0.
	/// </summary>
	public void setupItem (ItemData item, string pet_id, int playerQTY = 0)
	{
		this.itemController.setupItemData(item, RestorePageId.Pet_QualityUp_RedirectPopup, pet_id);
		this.displayQTY = playerQTY;
		this.requestQTY = item.ItemQTY;
		this.itemController.SetAmountRequest(this.requestQTY);
		// Reading isEnough here is what draws the tint and count label for the new values.
		if(this.isEnough)
		{				
		}
	}
	[SerializeField] private UILabel lb_owmQty;
	public int displayQTY = 0;
	protected int requestQTY = 0;
	
	// Use this for initialization
	void Start () {	
	
	}

	// Update is called once per frame
	void Update () {	
	
	}
}
