/*
 * Shows details for one PVP opponent. importOpponentData stores the player and sends a GET request
 * for that opponent's detail. Its success callback fills the name, guild, ranking, win-rate and
 * ELO labels. It also sets up the leader pet icon and instantiates a team pet icon under the first
 * pet base. When the response carries a god, it adds a god sprite anchored to the god base. Label
 * layout is deferred: updateTable resizes the value widgets and raises a flag, and the next Update
 * turns that flag into one table reposition. The battle button passes the stored opponent to
 * _ATKClicked, and cancel goes back through pageManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GameEngine_Pet;
using JalleVel.NGUI_Editor.Interaction;

public class PVPEnemyInfoPage : PageControllerBase
{
	#region delegate
	public delegate void ATKClickedDelegate(PlayerData opponentData);
	/// <summary>
	/// Receives the opponentData stored by importOpponentData, so it gets null if the button is
	/// pressed before any import.
	/// </summary>
	public ATKClickedDelegate _ATKClicked = null;
	#endregion

	#region field
	[SerializeField] protected UITable tb_labels;
	[SerializeField] protected WidgetValueUI wid_ranking;
	[SerializeField] protected WidgetValueUI wid_winRate;
	[SerializeField] protected WidgetValueUI wid_eloScore;
	[SerializeField] protected UILabel lb_opponentName;
	[SerializeField] protected UILabel lb_guildName;
	[SerializeField] protected UILabel lb_ranking;
	[SerializeField] protected UILabel lb_winRate;
	[SerializeField] protected UILabel lb_eloScore;
	[SerializeField] protected UI2DSprite guildIcon;
	[SerializeField] protected PetIconController_v2 opponentLeaderPet;
	protected PetIconController_v2 displayedPet;
	[SerializeField] protected List<UISprite> petTeamBasesList;
	protected UI2DSprite displayedGod;
	[SerializeField] protected UISprite godTeamBase;
	[SerializeField] protected List<UISprite> godTeamBasesList;
	PlayerData opponentData;
	/// <summary>
	/// Set by updateTable and consumed once in Update, so the reposition happens on the frame after
	/// the labels change.
	/// </summary>
	private bool updateTableFlag;
	
	#endregion

	#region override
	public override void pageSignature()
	{
		this.signature = PageSignature.PVPEnemyInfoPage;
	}

	public new void Awake()
	{
		base.Awake();
		this.title = "對手資訊";
	}

	public new void Start()
	{
		base.Start();
	}

	public new void Update()
	{
		base.Update();
		// The flag is cleared right after use, so the table repositions once per updateTable call
		// rather than every frame.
		if (this.updateTableFlag)
		{
			this.tb_labels.repositionNow = this.updateTableFlag;
			this.updateTableFlag = false;
		}
	}
	#endregion

	#region Event
	public void OnBattleBtnClicked()
	{
		Utility.Trace("To PVP_attack team page");
		if (_ATKClicked != null)
		{
			_ATKClicked(opponentData);	
		}
	}

	public void OnCancelClicked()
	{
		if (this.pageManager != null)
		{
			this.pageManager.OnBackButtonTapped();
		}
	}
	#endregion

	#region Func
	public void importOpponentData(PlayerData opponentData)
	{
		// Stored before the request goes out, so the battle button still has the opponent even if
		// the detail request fails.
		this.opponentData = opponentData;
		Hashtable postParam = new Hashtable();
		postParam.Add("opponent_user_id", opponentData.UserID);

		APIRequest apiRequest = new APIRequest(APIPath.PVP_OpponentDetail, NetworkHandler.HTTP_METHOD_GET, postParam);
		// Only the success callback touches the UI; the error callback just hides the loading
		// indicator and leaves the labels as they were.
		APIRequester.Instance.SendAPIRequestWithResponse(apiRequest, (responseJSONNode) =>
		{
			Utility.hideHalfLoadingIndicator();

			SimpleJSON.JSONNode o_detail = responseJSONNode["opponent_detail"];

			this.lb_opponentName.text = o_detail["display_name"].Value;
			this.lb_guildName.text = o_detail["guild_info"]["guild_name"].Value;

			this.guildIcon.sprite2D = AssetsManager.CreateGuildIconSpriteWithGuildIconId(o_detail["guild_info"]["icon_id"].Value);

			this.lb_ranking.text = o_detail["ranking"].AsInt.ToString();
			// One decimal place followed by a subscript percent sign, e.g. 57.26 becomes "57.3"
			// then "%".
			this.lb_winRate.text = o_detail["win_percentage"].AsDouble.ToString("F1") + "[sub]%[/sub]";
			// The cast truncates toward zero, e.g. 1523.9 is shown as "1523".
			this.lb_eloScore.text = ((int)o_detail["elo_score"].AsDouble).ToString();

			this.updateTable();

			var leaderPedSerial = new PetSerializedData_v2(o_detail["leader_pet"]);
			this.opponentLeaderPet.setupIcon(leaderPedSerial as CharacterBaseInfo_v2, PetIconController_v2.Mode.Normal, false, true, false);

			GameObject _petTeamBase = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Common/PetIconSprite") as GameObject);
			_petTeamBase.transform.parent = this.petTeamBasesList[0].transform;
			_petTeamBase.transform.localScale = Vector3.one;
			_petTeamBase.transform.localPosition = Vector3.zero;

			this.displayedPet = _petTeamBase.GetComponent<PetIconController_v2>();
			if (this.displayedPet != null)
			{
				var petSerialization = new PetSerializedData_v2(o_detail["pet_serial"]);
				this.displayedPet.setupIcon(petSerialization, PetIconController_v2.Mode.Normal, false, true, false);
				// Placed two depth levels above the base sprite so the icon draws over it.
				this.displayedPet.setDepth(this.petTeamBasesList[0].depth + 2);
			}

			//pet god data
			if (o_detail["pet_god_serial"] != null)
			{
				// The god widget is parented to the second god base, while the anchors below
				// measure against godTeamBase.
				displayedGod = NGUITools.AddWidget<UI2DSprite>(godTeamBasesList[1].gameObject);
				displayedGod.transform.localScale = Vector3.one;
				displayedGod.transform.localPosition = Vector3.zero;
				displayedGod.depth = 2;

				var godData = new GodSerializedData(o_detail["pet_god_serial"]);
				Sprite sprite = AssetsManager.CreateGodIconSpriteWithPetId(godData.pet_id);
				displayedGod.sprite2D = sprite;

				var uiWidget = displayedGod.GetComponent<UIWidget>();
				if (uiWidget != null)
				{
					// The starting size comes from the sprite bounds; with BasedOnWidth, the
					// height follows the width once the anchors stretch it.
					uiWidget.width = (int)sprite.bounds.size.x;
					uiWidget.height = (int)sprite.bounds.size.y;
					uiWidget.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnWidth;
					// Relative anchors are fractions of godTeamBase's width from its left edge.
					// For a 200-wide base, the left edge sits at 21 and the right at 52.8.
					uiWidget.leftAnchor.target = godTeamBase.transform;
					uiWidget.leftAnchor.relative = 0.105f;
					uiWidget.leftAnchor.absolute = 0;
					uiWidget.rightAnchor.target = godTeamBase.transform;
					uiWidget.rightAnchor.relative = 0.264f;
					uiWidget.rightAnchor.absolute = 0;
					// Resetting and then updating makes the new anchor targets take effect now,
					// before the collider reads the widget size.
					uiWidget.ResetAnchors();
					uiWidget.UpdateAnchors();


					//Collider
					var box = uiWidget.gameObject.AddComponent<BoxCollider>();
					// The collider is sized from the widget after anchoring, and
					// autoResizeBoxCollider keeps it matched if the widget changes later.
					box.center = uiWidget.localCenter;
					box.size = new Vector3(uiWidget.localSize.x, uiWidget.localSize.y);
					uiWidget.autoResizeBoxCollider = true;

				}
				// A press held for 0.8 seconds only writes a trace.
				var eventTrigger = displayedGod.gameObject.AddComponent<SymeniaEventTrigger>();
				eventTrigger.longPressDuration = 0.8f;
				EventDelegate.Add(eventTrigger.onLongPress, delegate
				{
					Utility.Trace("God Pressed -> show detail");
				});
			}
		},
		(www, apiError) =>
		{
			Utility.hideHalfLoadingIndicator();
			return;
		}, null, 10.0f, false);
	}

	/// <summary>
	/// Call this after label text changes so the value widgets fit the new text before the table
	/// repositions.
	/// </summary>
	protected void updateTable()
	{
		this.wid_ranking.resize();
		this.wid_winRate.resize();
		this.wid_eloScore.resize();
		this.updateTableFlag = true;
	}
	#endregion

}
