/*
 * Page where a player types a gift code and claims it with a POST request; the claim button is
 * enabled only while the input holds exactly the code length.
 */
using SimpleJSON;
using System.Collections;
using UnityEngine;

public class GiftCodeInputPage : PageControllerBase
{
	[SerializeField]
	protected UIInput _inputField;

	public UIButton claimButton;

	private int _codeSize = 10;

	public override void pageSignature()
	{
		signature = PageSignature.StageSelectionLayer;
	}

	private void Awake()
	{
	}

	public override void didAppear()
	{
		Title = Localization.Get("giftRedemption");
		claimButton.isEnabled = false;
		EventDelegate.Add(_inputField.onChange, onInputFieldChanged);
	}

	private void onInputFieldChanged()
	{
		string value = _inputField.value;
		// Longer input is cut back: pasting 12 characters keeps the first 10 and enables the
		// button, while 9 characters leaves it disabled.
		if (value.Length > _codeSize)
		{
			value = value.Remove(_codeSize);
			_inputField.value = value;
		}
		claimButton.isEnabled = value.Length == _codeSize;
	}

	public void ClaimGift()
	{
		string value = _inputField.value;
		Utility.showLoadingIndicator(false, 0.5f);
		Hashtable hashtable = new Hashtable();
		hashtable.Add("code", value);
		APIRequest request = new APIRequest(APIPath.CalimGift, NetworkHandler.HTTP_METHOD_POST, hashtable);
		// Both callbacks hide the loading indicator and clear the field, so the button is disabled
		// again whether the claim succeeds or fails.
		APIRequester.Instance.SendAPIRequestWithResponse(request, delegate
		{
			Utility.hideHalfLoadingIndicator();
			Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("claimGiftSuccess"));
			MainSceneController.GetMails();
			_inputField.value = string.Empty;
			claimButton.isEnabled = false;
		}, delegate
		{
			Utility.hideHalfLoadingIndicator();
			_inputField.value = string.Empty;
			claimButton.isEnabled = false;
		});
	}
}
