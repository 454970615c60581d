using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Explore page: one cell per explore quest of the player (from MainGameController's quest list),
/// each showing its state; claiming a finished quest's rewards reloads the list from the server.
/// </summary>
public class ExploreMainPage : PageControllerBase
{
	public static ExploreMainPage instance;

	public UIScrollView questScrollView;
	public UIGrid questGrid;
	public GameObject questCellPrefab;
	public UILabel exploreLeftLabel;

	private List<ExploreQuestCell> questCells = new List<ExploreQuestCell>();

	public override void pageSignature()
	{
		signature = PageSignature.ExploreMainPage;
	}

	public override void Awake()
	{
		base.Awake();
		instance = this;
	}

	void OnDestroy()
	{
		if (instance == this)
			instance = null;
	}

	public override void Start()
	{
		base.Start();
		title = Localization.Get("explore");
	}

	/// <summary>
	/// Back from a quest's team page: the quests MainGameController holds may have changed (a team
	/// sent, a result fetched), so the cells are built again.
	/// </summary>
	public override void WillBeBack()
	{
		base.WillBeBack();
		SetData();
	}

	/// <summary>Builds the quest cells from the quests MainGameController holds.</summary>
	public void SetData()
	{
		foreach (ExploreQuestCell cell in questCells)
			Destroy(cell.gameObject);
		questCells.Clear();

		foreach (var pair in MainGameController.RunningGame.dict_PlayerExploreQuest)
		{
			GameObject go = NGUITools.AddChild(questGrid.gameObject, questCellPrefab);
			ExploreQuestCell cell = go.GetComponent<ExploreQuestCell>();
			cell.Setup(pair.Value, gameObject);
			questCells.Add(cell);
		}
		questGrid.Reposition();
		questScrollView.ResetPosition();
		exploreLeftLabel.text = MainGameController.RunningGame.playerInfo.exploreLeft.ToString();
	}

	/// <summary>Reloads the player's quests from the server and rebuilds the list.</summary>
	public void SetupQuestData()
	{
		MainGameController.GetPlayerExploreData(SetData);
	}

	/// <summary>
	/// Shows a finished quest's rewards; once the popup closes, the player's quests are fetched
	/// again (the claimed quest is replaced) and onClaimed runs.
	/// </summary>
	public static void ClamReward(ExploreQuestData questData, Action onClaimed)
	{
		GameObject popupPage = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Pages UI/Explore/ExploreRewardPopup") as GameObject);
		popupPage.GetComponent<ExploreRewardPopup>().SetData(questData, () =>
		{
			MainGameController.GetPlayerExploreData(onClaimed);
		});
	}
}
