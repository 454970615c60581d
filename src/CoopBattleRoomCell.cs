/*
 * Shows one co-op battle entry in a list. ImportBattleNode parses a JSON battle node into a
 * BattleObject. It then fills in the chapter, name, difficulty stars, up to four reward icons and
 * AP cost. In CreateRoom mode it also shows the room owner, message and member slots; in the other
 * modes it shows an end time. The play button passes the cell to OnPlay. SwapInfo cross-fades
 * between the reward panel and the room info panel. Rewards are cleared before they are rebuilt.
 * Stars are appended to DifficultGrid without clearing it.
 */
using System;
using System.Collections.Generic;
using GameEngine_Battle;
using SimpleJSON;
using UnityEngine;

public class CoopBattleRoomCell : MonoBehaviour {

	public delegate void OnPlayDelegate(CoopBattleRoomCell sender);
	/// <summary>
	/// Assigned by the owner of the cell; while it is null, the play button does nothing and plays
	/// no sound.
	/// </summary>
	public OnPlayDelegate OnPlay = null;

	public string roomPass = string.Empty;

	public JSONNode BattleNode = null;
	public BattleObject BattleObject = null;
	public List<RewardIconController> rewardObjects = new List<RewardIconController>();

	public UILabel lb_Chapter;
	public UILabel NameLabel;
	public UILabel RewardLabel;
	public UILabel roomOwner;
	public UILabel roomMessage;
	public UILabel CostLabel;
	public UILabel EndTimeLabel;
	public UILabel JoinLimitLabel;
	public UILabel JoinBtnLabel;
    public UIGrid DifficultGrid;
	public UI2DSprite iconSprite;

	public UIButton btnJoin;
	public UIButton btnFull;

	public CoopLobbyPageMode PageMode = CoopLobbyPageMode.CreateRoom;

	public UIWidget reward;
	public UIGrid rewardGrid;

	public UIWidget roomInfo;
	private bool showInfo = false;

	/// <summary>
	/// Caps both the visible member slots and the room-full check.
	/// </summary>
	private int memberLimit = 4;

	[SerializeField]
	protected List<UISprite> memberSprite_list = null;

	[SerializeField]
	private UISprite _starSprite;

	private int numOfMember;

	public void ImportBattleNode(JSONNode battleNode)
	{
		BattleNode = battleNode;

		// converted to BattleObject
		BattleObject = new BattleObject(battleNode);

		if (BattleObject == null)
		{
			return;
        }

		// Adds Difficulty minus one stars, e.g. a difficulty of 3 adds 2 stars.
		for(int i = 1 ; i < BattleObject.Meta.Difficulty ; i++)
		{
			GameObject star = GameObject.Instantiate(_starSprite.gameObject);
			star.transform.parent = DifficultGrid.transform;
			star.transform.localPosition = Vector3.zero;
			star.transform.localScale = Vector3.one;
		}

        int chapter = 0;
        // On a failed parse chapter stays 0, so non-numeric chapter ids are treated as non-event.
        int.TryParse(BattleObject.ChapterId, out chapter);
        // Chapter ids above 900 mark event battles, labelled with the localized lowercase SType
        // instead of chapter-battle numbers.
        bool isEvent = chapter > 900;

		if (isEvent) lb_Chapter.text = Localization.Get(BattleObject.SType.ToString().ToLower());
		else lb_Chapter.text = string.Format("{0}-{1}", BattleObject.ChapterId, BattleObject.BattleNumber);
        var stageNameList = ServerSettingManager.Instance.battleName;
        // Uses the localized stage name when the server list has this BattleId; otherwise it falls
        // back to the name in the node.
        if (stageNameList.ContainsKey (BattleObject.BattleId)) 
		{
            NameLabel.text = Localization.Get(stageNameList[BattleObject.BattleId]);
		} 
		else 
		{
			NameLabel.text = BattleObject.BattleName;
		}
		
		int i_reward = 0;
		GameObject objRewardIconPrefab = (GameObject)Resources.Load("Prefabs/Common/RewardIconPrefab");

		rewardObjects.Clear();
		rewardGrid.RemoveAllChild();

		foreach (var rewardPair in BattleObject.Meta.RewardsPool)
		{
			// Only the first four pool entries get icons, but i_reward counts every entry, so icon
			// names follow the pool index.
			if (rewardObjects.Count < 4)
			{
				RewardIconController rewardIcon = GameObject.Instantiate(objRewardIconPrefab).GetComponent<RewardIconController>();
				rewardIcon.SetupRewardData(rewardPair.Value);
				rewardIcon.transform.parent = rewardGrid.transform;
				rewardIcon.transform.localScale = new Vector3(0.6f, 0.6f, 0.6f);

				rewardIcon.name = "RewardIcon_" + i_reward;
				rewardIcon.setDepth(5);

				rewardObjects.Add(rewardIcon);
			}
			++i_reward;
		}
		rewardGrid.Reposition();

		if (PageMode == CoopLobbyPageMode.CreateRoom)
		{
			roomOwner.text = string.Format("{0}：{1}", Localization.Get("roomOwner"), battleNode["owner"].Value);
			roomMessage.text = battleNode["message"].Value;
		}
		else if (Utility.GetTimeRemain(BattleObject.EndTime).TotalDays.CompareTo(365.0) < 0)
		{
			EndTimeLabel.gameObject.SetActive(true);
			EndTimeLabel.text = Localization.Get("endTime") + ": " + Utility.TimeLeftStringByDateTime(BattleObject.EndTime);
		}

		CostLabel.text = BattleObject.Meta.ApCost.ToString();

		if (PageMode == CoopLobbyPageMode.CreateRoom)
		{
			// A missing amount field counts as zero members.
			numOfMember = battleNode["amount"] == null ? 0 : battleNode["amount"].AsInt;
			for (int i = 0; i < memberSprite_list.Count; i++)
			{
				UISprite tempSprite = memberSprite_list[i];
				// With amount 2 and six sprites, slots 0 to 1 are white and opaque, slots 2 to 3
				// are black at 75 percent, and slots 4 to 5 are hidden.
				if (i < memberLimit)
				{
					tempSprite.gameObject.SetActive(true);
					if (i < numOfMember)
					{
						tempSprite.color = Color.white;
						tempSprite.alpha = 1f;
					}
					else
					{
						tempSprite.color = Color.black;
						tempSprite.alpha = 0.75f;
					}
				}
				else
				{
					tempSprite.gameObject.SetActive(false);
				}
			}

			// At four or more members the join button is replaced by the full button, which shows
			// the full notice.
			bool roomfull = numOfMember >= memberLimit;
			btnJoin.gameObject.SetActive(!roomfull);
			btnFull.gameObject.SetActive(roomfull);
		}

	}

	public void OnPlayButtonClicked()
	{
		if (OnPlay != null)
		{
			SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
			OnPlay(this);
		}
	}

	public void OnClick_RoomisFull()
	{
        Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("coop_full_notice"));
	}

	public void SwapInfo()
	{
		if (PageMode == CoopLobbyPageMode.CreateRoom)
		{
			if (!showInfo)
			{
				// The visible panel fades out over 0.3 seconds, while the other starts fading in
				// after 0.15 seconds, so the two overlap.
				TweenAlpha.Begin(reward.gameObject, 0.3f, 0);
				TweenAlpha.Begin(roomInfo.gameObject, 0.3f, 1f).delay = 0.15f;
			}
			else
			{
				TweenAlpha.Begin(roomInfo.gameObject, 0.3f, 0);
				TweenAlpha.Begin(reward.gameObject, 0.3f, 1f).delay = 0.15f;
			}
			// showInfo records which panel is showing; it is toggled only in CreateRoom mode.
			showInfo = !showInfo;
		}
	}
}
