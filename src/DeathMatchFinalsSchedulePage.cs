using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Schedule tab of the death match finals: tab 0 lists the top-32 bracket in bracket order with
/// each finalist's furthest round, tab 1 the last four and their final places.
/// </summary>
public class DeathMatchFinalsSchedulePage : MonoBehaviour
{
	public const int TAB_FINALS = 1;

	public TabBar tabBar;
	public UIGrid grid;
	public GameObject rowPrefab;

	private List<GameObject> rows = new List<GameObject>();

	public void Setup()
	{
		tabBar.OnTabBarSelected = ShowTab;
		ShowTab(tabBar.SelectedIndex >= 0 ? tabBar.SelectedIndex : tabBar.defaultClickIndex);
	}

	public void ShowTab(int index)
	{
		DeathMatchManager manager = DeathMatchManager.instance;
		List<DeathMatchFinalPlayerInfo> players = new List<DeathMatchFinalPlayerInfo>(manager.final32PlayerInfos.Values);
		if (index == TAB_FINALS)
		{
			players.RemoveAll(x => x.status > 4);
			players.Sort((x, y) => x.status.CompareTo(y.status));
		}
		else
		{
			players.Sort((x, y) => x.id.CompareTo(y.id));
		}

		for (int i = 0; i < players.Count; i++)
		{
			if (i == rows.Count)
			{
				rows.Add(NGUITools.AddChild(grid.gameObject, rowPrefab));
			}
			GameObject row = rows[i];
			row.SetActive(true);
			DeathMatchFinalPlayerInfo info = players[i];
			UILabel label = row.GetComponentInChildren<UILabel>();
			if (label != null)
			{
				label.text = manager.GetFinalsTitle(info.status, info.id) + "  " + info.userName;
			}
		}
		for (int i = players.Count; i < rows.Count; i++)
		{
			rows[i].SetActive(false);
		}
		grid.Reposition();
	}
}
