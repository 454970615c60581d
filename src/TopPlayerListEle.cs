/*
 * One row of the top-player panel. SetupTopListElement clears the row, then shows rank tier,
 * position, name and rounded ELO score, with a medal icon for positions 1 to 3.
 */
using UnityEngine;

public class TopPlayerListEle : MonoBehaviour
{
	[SerializeField]
	protected RankIconModule m_RankIcon;

	[SerializeField]
	protected UILabel m_Position;

	[SerializeField]
	protected UILabel m_PlayerName;

	[SerializeField]
	protected UILabel m_EloPoint;

	public UISprite positionIcon;

	private void Start()
	{
	}

	private void Update()
	{
	}

	public void SetupTopListElement(PlayerData player, int Position)
	{
		ClearList();
		if (player != null)
		{
			m_RankIcon.Rank = Converter.EloScoreToRank(player.PvPInfo.ELOScore);
			m_Position.text = Position.ToString();
			positionIcon.gameObject.SetActive(Position < 4);
			if (Position < 4)
			{
				switch (Position)
				{
				case 1:
					positionIcon.spriteName = "UI_LeaderBoard_1st";
					break;
				case 2:
					positionIcon.spriteName = "UI_LeaderBoard_2nd";
					break;
				case 3:
					positionIcon.spriteName = "UI_LeaderBoard_3rd";
					break;
				}
			}
			m_PlayerName.text = player.PlayerName;
			// The score is rounded to the nearest integer, so 1523.6 shows as 1524.
			m_EloPoint.text = Mathf.RoundToInt((float)player.PvPInfo.ELOScore).ToString("0");
		}
	}

	public void ClearList()
	{
		m_RankIcon.Rank = PvPData.ERank.D;
		m_Position.text = string.Empty;
		m_PlayerName.text = string.Empty;
		m_EloPoint.text = string.Empty;
		positionIcon.gameObject.SetActive(false);
	}

	public int Position
	{
		get
		{
			// Parses the label text back into a number, so it depends on the label holding digits.
			return int.Parse(m_Position.text);
		}
		set
		{
			m_Position.text = value + string.Empty;
		}
	}

	public string PlayerName
	{
		get
		{
			return m_PlayerName.text;
		}
		set
		{
			m_PlayerName.text = value;
		}
	}
}
