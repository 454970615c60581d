/*
 * Fills one row of the guild raid ranking table from plain values given by the caller.
 */
using UnityEngine;

public class GuildRaidRankingCell : MonoBehaviour {
    public UILabel guildLevelLabel;
    public UILabel guildNameLabel;
    public UILabel joinCountLabel;
    public UILabel scoreLabel;
    public UILabel floorLabel;
    public UILabel PVPRaningLabel;
    public UISprite PVPRankingIcon;
    public UISprite PositionBGSprite;

    public void Setup(int ranking, string name, string level, string joinCount, int score, int floor) {
        guildNameLabel.text = name;
        guildLevelLabel.text = level;
        joinCountLabel.text = joinCount;
        // The score gets thousands separators, so 1234567 becomes "1,234,567".
        scoreLabel.text = score.ToString("#,##0");
        // The floor group, which is the label's parent, is hidden when floor is zero or less.
        floorLabel.transform.parent.gameObject.SetActive(floor > 0);
        floorLabel.text = floor.ToString();

        // Ranks above 3 show their number on the "Flag2" background. Ranks 1 to 3 show a medal
        // icon on the "Flag" background instead.
        if (ranking > 3) {
            PVPRaningLabel.text = ranking.ToString("N0");
            PVPRankingIcon.gameObject.SetActive(false);
            PositionBGSprite.spriteName = "Flag2";
        } else {
            PositionBGSprite.spriteName = "Flag";

            PVPRankingIcon.gameObject.SetActive(true);
            switch (ranking) {
                case 1:
                    PVPRankingIcon.spriteName = "UI_LeaderBoard_1st";
                    break;
                case 2:
                    PVPRankingIcon.spriteName = "UI_LeaderBoard_2nd";
                    break;
                case 3:
                    PVPRankingIcon.spriteName = "UI_LeaderBoard_3rd";
                    break;
            }
        }
    }
}
