using System;
using UnityEngine;

/// <summary>
/// Cell showing a co-op battle a player triggered: its name, the boss's HP and who found it;
/// tapping it starts the battle.
/// </summary>
public class CooperationBattleCell : MonoBehaviour
{
	public Action<CooperationBattleInfo> battleClicked;

	public UILabel NameLabel;
	public UILabel SourceUserLabel;
	public UILabel HPLabel;
	public UISprite HPBar;

	private CooperationBattleInfo _battleInfo;

	public void importBattleData(CooperationBattleInfo battleInfo)
	{
		_battleInfo = battleInfo;
		NameLabel.text = battleInfo.BattleName;
		SourceUserLabel.text = battleInfo.SourceUserName;
		HPLabel.text = battleInfo.BossCurrentHP.ToString("#,##0") + "/" + battleInfo.TotalHP.ToString("#,##0");
		HPBar.fillAmount = battleInfo.TotalHP > 0 ? (float)((double)battleInfo.BossCurrentHP / (double)battleInfo.TotalHP) : 0f;
	}

	/// <summary>
	/// Wired to the cell's button.
	/// </summary>
	public void OnBattleClicked()
	{
		if (battleClicked != null && _battleInfo != null)
		{
			battleClicked(_battleInfo);
		}
	}
}
