/*
 * One row of the general leaderboard. SetupPlayerData stores the player, fills in name, level,
 * title sprite and leader pet icon, and draws the position badge through setPosition. The page
 * reads the stored player back through GetPlayerData when the row is tapped.
 */
using UnityEngine;
using SimpleJSON;

public class LeaderBoardRankingEle : ListEleBase {

    private TeamateData _playerData;
    [SerializeField]
    protected UILabel PlayerName;
    [SerializeField]
    protected UILabel PlayerRank;
    [SerializeField]
    protected UISprite DeathMatchTitle;
    [SerializeField]
    protected UILabel GuildRank;
    [SerializeField]
    protected UILabel GuildName;
    [SerializeField]
    protected UILabel PositionLabel;
    [SerializeField]
    protected UISprite PositionSprite;
    [SerializeField]
    protected UISprite PositionBGSprite;
    [SerializeField]
    protected PetIconController_v2 PetIcon;

    public TeamateData GetPlayerData
    {
        get
        {
            return _playerData;
        }
    }

    /// <summary>
    /// Positions 1 to 3 get a medal sprite on the "Flag" background and no number; above 3, the
    /// number is printed on "Flag2", e.g. 7 shows "7". A value of 0 or below takes the medal branch
    /// with an empty sprite name.
    /// </summary>
    void setPosition(int Position)
    {
        if (Position > 3)
        {
            PositionSprite.gameObject.SetActive(false);
            PositionLabel.text = Position.ToString();
            PositionBGSprite.spriteName = "Flag2";
        }
        else
        {
            PositionSprite.gameObject.SetActive(true);
            string spriteName = string.Empty;
            switch (Position)
            {
                case 1:
                    spriteName = "UI_LeaderBoard_1st";
                    break;
                case 2:
                    spriteName = "UI_LeaderBoard_2nd";
                    break;
                case 3:
                    spriteName = "UI_LeaderBoard_3rd";
                    break;
            }

            PositionSprite.spriteName = spriteName;
            PositionLabel.text = string.Empty;
            PositionBGSprite.spriteName = "Flag";
        }
    }

    public void SetupPlayerData(TeamateData playerData, int Position)
    {
        _playerData = playerData;

        // Only the name is cleared up front, so a null player blanks the name but leaves the other
        // fields from the row's previous use.
        PlayerName.text = string.Empty;

        if (_playerData != null)
        {
            PlayerName.text = _playerData.PlayerName;
            PlayerRank.text = _playerData.Level.ToString();

            // The title sprite reference may be unset in the prefab, in which case it is skipped.
            if (DeathMatchTitle != null)
            {
                Utility.GetDeathMatchTitle(_playerData.UserID, DeathMatchTitle);
            }

            setPosition(Position);

            // The icon shows LeaderPetData, but it is set up only when PetList is not null.
            if (_playerData.PetList != null)
            {
                PetIcon.setDepth(20);
                PetIcon.setupIcon(_playerData.LeaderPetData, PetIconController_v2.Mode.PetDetailIcon);
                PetIcon.lb_level.gameObject.SetActive(true);
                PetIcon.lb_level.depth = 14;
                PetIcon.IsEnabled = true;
                PetIcon.gameObject.SetActive(true);
            }
        }
    }
}
