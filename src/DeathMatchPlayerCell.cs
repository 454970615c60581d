using UnityEngine;

/// <summary>
/// Cell of a death match player (an opponent to challenge, or one side of a finals match): name,
/// rank, points and what beating them gives, and in the finals the outcome of their match.
/// </summary>
public class DeathMatchPlayerCell : MonoBehaviour
{
	public UILabel nameLabel;
	public UILabel rankLabel;
	public UILabel pointLabel;
	public UILabel currencyLabel;
	public GameObject winMark;
	public GameObject loseMark;

	public System.Action<object> onClickCell;

	private DeathMatchPlayer _playerData;

	public DeathMatchPlayer playerData
	{
		get { return _playerData; }
	}

	/// <summary>
	/// showPoint shows the player's points (left out in the trial, where only the reward counts).
	/// </summary>
	public void SetupPlayerData(DeathMatchPlayer player, bool showPoint = true)
	{
		_playerData = player;
		nameLabel.text = player.name;
		rankLabel.text = "Lv." + player.rank;
		pointLabel.gameObject.SetActive(showPoint);
		pointLabel.text = player.point.ToString("N0");
		if (currencyLabel != null)
		{
			currencyLabel.text = player.currency.ToString("N0");
		}
		if (winMark != null)
		{
			winMark.SetActive(player.battleStauts == BattleResultStatus.Win);
		}
		if (loseMark != null)
		{
			loseMark.SetActive(player.battleStauts == BattleResultStatus.Lose);
		}
	}

	/// <summary>
	/// Wired to the cell's button.
	/// </summary>
	public void OnClick()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		if (onClickCell != null)
		{
			onClickCell(this);
		}
	}
}
