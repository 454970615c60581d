/*
 * Ranking row that writes a member's name, donation points and experience into its labels; the
 * donation ranking page sets the rank icon and background.
 */
using UnityEngine;

public class GuildDonateRankingCell : MonoBehaviour
{
	public UILabel nameLabel;
	public UILabel donatePointLabel;
	public UILabel expLabel;
    public UILabel PVPRaningLabel;
    public UISprite PVPRankingIcon;
    public UISprite PositionBGSprite;

    public void importData(string memberName, int donatePointPoint, int exp)
	{
		this.nameLabel.text = memberName;
		this.donatePointLabel.text = donatePointPoint.ToString();
		this.expLabel.text = exp.ToString();
	}
}
