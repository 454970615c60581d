/*
 * Drives a guild-creation form: on wake it asks the server for the icon list and creation costs,
 * fills the cost labels and shows the first icon, and keeps the create button enabled only while
 * the name field holds text. The change-icon button spawns a popup under the scene's "Camera"
 * object, hands it the fetched icon list and a callback that swaps the shown icon and closes the
 * popup. Creating posts the name and the selected icon id, and on success replaces the main
 * scene's controller with the guild panel prefab.
 */
using UnityEngine;
using System.Collections;
using SimpleJSON;

public class CreateGuildPage : MonoBehaviour {
	[SerializeField]
	protected UIInput _inputField;
	[SerializeField]
	protected UIButton _createBtn;
	[SerializeField]
	protected UI2DSprite _iconSprite;
	[SerializeField]
	protected UILabel _gemCostLabel;
	[SerializeField]
	protected UILabel _coinCostLabel;
	[SerializeField]
	protected UILabel _alertLabel;

	private string lastInputValue = string.Empty;

	/// <summary>
	/// Raw "icon_list" array from the pre-create response; stays null until that response arrives.
	/// </summary>
	private JSONNode _iconIds;
	private string _selectedIconId;
	private GuildIconSeletionPopupPage _iconSelectionPage;


	private void Awake()
	{
		// Starts disabled because the name field is empty until the user types.
		_createBtn.isEnabled = false;

		EventDelegate.Add(_inputField.onChange, new EventDelegate.Callback(onInputFieldChanged));

		getPreGuildInfo();

		_inputField.label.text = Localization.Get ("guild_name_tips");
	}

	private void onInputFieldChanged()
	{
		// Each edit is rewritten through Config.NameRule before the button state is decided, so
		// input that the rule reduces to empty leaves the button disabled.
		_inputField.value = Config.NameRule(_inputField.value);
		
		_createBtn.isEnabled = !string.IsNullOrEmpty (_inputField.value);
	}

	private void getPreGuildInfo()
	{
		Utility.showLoadingIndicator (false, 0.5f);
		
		APIRequest request = new APIRequest(APIPath.PreCreateGuild, NetworkHandler.HTTP_METHOD_GET);

		APIRequester.Instance.SendAPIRequestWithResponse (request, ( responseJSONNode ) =>
		{
			Utility.hideHalfLoadingIndicator();
			
			// Both keys are optional: a missing icon_list leaves _selectedIconId null, and a
			// missing cost leaves the labels as they were.
			if (responseJSONNode["icon_list"] != null)
			{
				_iconIds = responseJSONNode["icon_list"];

				if(_iconIds.Count > 0)
				{
					_selectedIconId = _iconIds[0]["icon_id"].Value;

					_iconSprite.sprite2D = AssetsManager.CreateGuildIconSpriteWithGuildIconId (_selectedIconId);
				}
			}
			
			if (responseJSONNode["cost"] != null)
			{
				foreach(JSONNode response in responseJSONNode["cost"].AsArray)
				{
					// asset_type 1 fills the gem label and 0 the coin label; any other type is
					// ignored. "N0" formats with group separators and no decimals, so 12000
					// becomes "12,000" under an English culture.
					if(response["asset_type"].AsInt == 1)
					{
						_gemCostLabel.text = response["value"].AsInt.ToString("N0");
					}
					else if(response["asset_type"].AsInt == 0)
					{
						_coinCostLabel.text = response["value"].AsInt.ToString("N0");
					}
				}
			}
			
		}, (www, apiError) =>
		{
			// On failure only the indicator is hidden; the costs and icon keep whatever they
			// showed before.
			Utility.hideHalfLoadingIndicator();
		});	
	}

	private void onIconChanged(string iconId)
	{
		_selectedIconId = iconId;

		_iconSprite.sprite2D = AssetsManager.CreateGuildIconSpriteWithGuildIconId (_selectedIconId);

		_iconSelectionPage.OnClose ();
	}
	

	public void OnCreateGuild()
	{
		// Guards against a call while the name is empty, matching the disabled button state.
		if(!string.IsNullOrEmpty(_inputField.value))
		{
			SoundManger.PlaySound (SoundManger.SoundEffectType.btn_nonFooter);

			Utility.showLoadingIndicator (false, 0.5f);

			Hashtable attributes = new Hashtable();
			
			attributes.Add("guild_name", _inputField.value);
			
			attributes.Add("icon_id", _selectedIconId);
			
			APIRequest request = new APIRequest(APIPath.CreateGuild, NetworkHandler.HTTP_METHOD_POST, attributes);
			
			APIRequester.Instance.SendAPIRequestWithResponse (request, (responseJSONNode) =>
			{
				// The recorded gem spend is read from ServerSettingManager's CreateGuildPrice, not
				// from the cost shown on this page.
				UserActivityStream.Instance.UseGemOnFeature("Create Guild", ServerSettingManager.Instance.CreateGuildPrice);

				Utility.hideHalfLoadingIndicator();

				MainGameController.RunningGame.GetMainScene().ReplaceController(Resources.Load("Prefabs/Pages UI/Guild/GuildPanel") as GameObject);

				NavBar.Instance.ShowChatButton(true, true);
			}, 
			(www, apiError) =>
			{
				Utility.hideHalfLoadingIndicator();
			});	
			
		}
	}

	public void OnChangeIconBtnClicked()
	{
		//Create Icon Selection.
		GameObject camera = GameObject.Find ("Camera");

		if (camera != null) 
		{
			SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

			GameObject guildIconSelectionView = (GameObject) (GameObject.Instantiate(Resources.Load("Prefabs/Pages UI/Guild/GuildIconSelectionPopupPage")));
			
			guildIconSelectionView.transform.parent = camera.transform;
			
			guildIconSelectionView.transform.localScale = Vector3.one;
			
			guildIconSelectionView.transform.localPosition = Vector3.zero;
			
			_iconSelectionPage = guildIconSelectionView.GetComponent<GuildIconSeletionPopupPage> ();
			
			// If the prefab lacks the popup component, the popup still appears but gets no icon
			// list or callback.
			if (_iconSelectionPage != null) 
			{
				_iconSelectionPage.IconIds = _iconIds;

				_iconSelectionPage.OnSelectedIconId = onIconChanged;
			}
		}
	}
}
