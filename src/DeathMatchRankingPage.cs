using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Leaderboard tab of the death match page: the season's current phase and the rewards for each
/// final place (the season reward settings), listed like the PvP season rewards; the season info
/// is refreshed from the server each time the tab is shown.
/// </summary>
public class DeathMatchRankingPage : MonoBehaviour
{
	[SerializeField]
	protected UILabel m_SeasonLabel;
	[SerializeField]
	protected UILabel m_MyRankingLabel;

	private UIScrollModule _scrollModule;
	private bool _poolReady;

	void OnCellUpdate(GameObject go, object data)
	{
		PvPSeasonRewardEle cell = go.GetComponent<PvPSeasonRewardEle>();
		cell.SetupCellData((DataSeasonReward)data, true);
	}

	void Awake()
	{
		_scrollModule = GetComponent<UIScrollModule>();
	}

	void OnEnable()
	{
		DeathMatchManager.instance.GetSeasonInfo(node => Refresh());
	}

	private void Refresh()
	{
		if (!gameObject.activeInHierarchy)
		{
			return;
		}
		StartCoroutine(FillList());
	}

	private System.Collections.IEnumerator FillList()
	{
		DeathMatchManager manager = DeathMatchManager.instance;
		if (!_poolReady)
		{
			_poolReady = true;
			yield return StartCoroutine(_scrollModule.initPool(4, OnCellUpdate, 1, 2));
		}
		m_SeasonLabel.text = Localization.Get("DeathMatch") + " " + manager.season;

		// The player's place is shown once the finals have placed them.
		string myId = MainGameController.RunningGame.playerInfo.UserID;
		DeathMatchFinalPlayerInfo mine = null;
		foreach (DeathMatchFinalPlayerInfo info in manager.final32PlayerInfos.Values)
		{
			if (info.userId == myId)
			{
				mine = info;
			}
		}
		m_MyRankingLabel.text = mine == null ? "-" : manager.GetFinalsTitle(mine.status, mine.id);

		_scrollModule.SetDataList(new List<object>(manager.seasonRewardList.ToArray()));
	}
}
