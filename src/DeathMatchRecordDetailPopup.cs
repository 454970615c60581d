using UnityEngine;

/// <summary>
/// Popup showing a death match player's three teams with their power; unless it is only a detail
/// view, its challenge button opens the team arrangement against that player.
/// </summary>
public class DeathMatchRecordDetailPopup : PopupPageContainer
{
	[SerializeField]
	protected UILabel nameLabel;
	[SerializeField]
	protected DeathMatchBattleCell[] teamCells;
	[SerializeField]
	protected UIButton challengeButton;

	private DeathMatchPlayer _player;

	public void SetupRecordDetail(DeathMatchPlayer player, bool justDeatail)
	{
		_player = player;
		TitleLabel.text = Localization.Get("DeathMatch");
		nameLabel.text = player.name;
		for (int i = 0; i < teamCells.Length; i++)
		{
			bool hasTeam = i < player.teams.Count && player.teams[i] != null;
			teamCells[i].gameObject.SetActive(hasTeam);
			if (hasTeam)
			{
				teamCells[i].SetupBattleDetail(i, i < player.teamsAbility.Length ? player.teamsAbility[i] : 0, player.teams[i]);
			}
		}
		challengeButton.gameObject.SetActive(!justDeatail && DeathMatchManager.instance.CanChallenge);
	}

	/// <summary>
	/// Wired to the challenge button.
	/// </summary>
	public void OnChallengeClicked()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		OnClose();
		DeathMatchManager.instance.SwtichToSetTeam(_player);
	}
}
