/*
 * Quantity popup for using several units of an item at once: it offers one unit or a capped
 * maximum and reports the choice through SetitemUseAmount before closing.
 */
using UnityEngine;

public class MultiItemUsePopup : PopupPageContainer {
	
	public delegate void ItemUseDelegate(int amount);
	public ItemUseDelegate SetitemUseAmount;

	public UILabel confirmLabel;
	public ImageFromFile itemIcon;
	public UIButton useOnceButton;
	public UIButton useLimitButton;
	public UIButton closeButton;
	public UILabel useOnceLabel;
	public UILabel useLimitLabel;

	private ItemData itemData;
	private int limit;
	public void SetupData(ItemData itemData)
	{
		this.itemData = itemData;
		confirmLabel.text = Localization.Format("itemUseStringFormat", new object[1]{itemData.ItemName});
		itemIcon.filePath = itemData.ItemIconPath;
    		itemIcon.LoadTex();
		useOnceLabel.text = Localization.Format("itemUseMulti",new object[1]{1});
		// limit is the smaller of the owned quantity and the cap, where the cap is apItemUseLimit
		// for AP consumables and itemUseLimit otherwise; with 30 owned and a cap of 10, limit is
		// 10.
		if(itemData.Item_Type == ItemData.ItemType.consumable && itemData.Consumable_Item == ItemData.ConsumableItem.Ap_item)
			limit = itemData.ItemQTY <= ServerSettingManager.Instance.apItemUseLimit ? itemData.ItemQTY : ServerSettingManager.Instance.apItemUseLimit;
		else	
			limit = itemData.ItemQTY <= ServerSettingManager.Instance.itemUseLimit ? itemData.ItemQTY : ServerSettingManager.Instance.itemUseLimit;
		useLimitLabel.text = Localization.Format("itemUseMulti",new object[1]{limit.ToString()});
		// When limit is 1 both buttons would mean the same, so the single-use button is hidden and
		// the close button takes its place.
		if(limit == 1)
		{
			useOnceButton.gameObject.SetActive(false);
			closeButton.transform.localPosition = useOnceButton.transform.localPosition;
		}
	}
	
	public void OnClick_ItemUse (UIButton sender)
	{
		// If the item cannot be used now, the popup stays open and no amount is reported.
		if(!Utility.CheckUseItemAvailable (itemData)) return;
		
		if(sender == useOnceButton)
		{
			if(SetitemUseAmount!=null)
				SetitemUseAmount(1);
		}
		else if(sender == useLimitButton)
		{
			if(SetitemUseAmount!=null)
				SetitemUseAmount(limit);
		}
		OnClose();
	}
	
	/// <summary>
	/// Reports 0 so the backpack page's ItemUseCall sends no request.
	/// </summary>
	public void OnCancelUse()
	{
		if(SetitemUseAmount!=null)
			SetitemUseAmount(0);
		OnClose();
	}
}
