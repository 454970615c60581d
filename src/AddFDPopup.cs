/*
 * Shows a confirmation popup for one player: a localized title, a message built from the player's
 * name, and the player's leader pet icon. One of the importPlayerData overloads must run first; it
 * stores the confirm callback and can chain a cancel callback onto the inherited close delegate.
 * OnConfirm then plays a button sound, hands the stored data to the callback and closes the popup.
 */
using System;

using GameEngine_Pet;

using UnityEngine;

public class AddFDPopup : PopupPageContainer
{
	public delegate void ConfirmDelegate(TeamateData data);

	[SerializeField]
	PetIconController_v2 petIcon;

	[SerializeField]
	UILabel message;

	ConfirmDelegate callBack;

	OnCloseDelegate cancelCallBack;

	TeamateData data;

	public void OnConfirm()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		if (callBack != null)
		{
			// The name/id overload never assigns data, so after it the callback receives whatever
			// data an earlier call stored, or null.
			callBack.Invoke(data);
		}
		this.OnClose();
	}

	public void importPlayerData(TeamateData data, ConfirmDelegate callBack, OnCloseDelegate cancelCallBack = null)
	{
		this.callBack = callBack;
		if (cancelCallBack != null)
		{
			// Delegate.Combine appends rather than replaces, so every import call with a cancel
			// callback adds one more handler.
			this.onCloseDelegate = (OnCloseDelegate)Delegate.Combine(this.onCloseDelegate, cancelCallBack);
		}

		this.data = data;
		TitleLabel.text = Localization.Get("addFrdRequest");
		message.text = Localization.Format("battle_addfd", data.PlayerName);
		petIcon.setupIcon(data.LeaderPetData, PetIconController_v2.Mode.Normal, false, true, false);
	}

	public void importPlayerData(string name, string leaderId, ConfirmDelegate callBack, OnCloseDelegate cancelCallBack = null)
	{
		this.callBack = callBack;
		if (cancelCallBack != null)
		{
			this.onCloseDelegate = (OnCloseDelegate)Delegate.Combine(this.onCloseDelegate, cancelCallBack);
		}
		TitleLabel.text = Localization.Get("addFrdRequest");
		message.text = Localization.Format("battle_addfd", name);
		// The icon is built from the id alone with placeholder stats of 1, so the following lines
		// hide the property, stars, rarity and level that would show those values.
		petIcon.setupIcon(leaderId, 1, 1, 1, 1, 1, PetIconController_v2.Mode.Normal, false);
		petIcon.property.gameObject.SetActive(false);
		foreach (UISprite sprite in petIcon.starList)
		{
			sprite.transform.gameObject.SetActive(false);
		}
		if (petIcon.rarity != null)
		{
			petIcon.rarity.gameObject.SetActive(false);
		}
		petIcon.lb_level.gameObject.SetActive(false);
	}
}
