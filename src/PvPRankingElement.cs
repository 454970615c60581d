/*
 * Displays one leaderboard row. SetupPlayerData first resets the name, points, rank icon and pet
 * icons. It then fills them from a TeamateData: a medal for positions 1 to 3, the first god pet or
 * a placeholder, and one icon per pet. Start turns off colliders under the pet and god icons so
 * those icons take no touch input. GetPlayerData returns the bound data to the page's click
 * handler.
 */
using System.Collections.Generic;
using GameEngine_Pet;
using UnityEngine;

public class PvPRankingElement : ListEleBase
{
	private TeamateData _playerData;

	[SerializeField]
	protected RankIconModule m_RankIcon;

	[SerializeField]
	protected UILabel m_RankPoints;

	[SerializeField]
	protected UILabel m_LabPlayerName;

	[SerializeField]
	protected UISprite m_DeathMatchTitle;

	[SerializeField]
	protected UILabel m_Position;

	[SerializeField]
	protected UISprite m_PositionSprite;

	[SerializeField]
	protected UISprite m_PositionBGSprite;

	[SerializeField]
	protected UISprite m_NoGodSprite;

	public GodIcon godicon;

	[SerializeField]
	protected List<PetIconController_v2> m_PetIconList;

	public TeamateData GetPlayerData
	{
		get
		{
			return _playerData;
		}
	}

	/// <summary>
	/// Positions above 3 show the number on "Flag2". Positions 1 to 3 hide the number and show a
	/// medal on "Flag". A value of 0 or below takes the medal branch with an empty sprite name.
	/// </summary>
	private void setPosition(int Position)
	{
		if (Position > 3)
		{
			m_PositionSprite.gameObject.SetActive(false);
			m_Position.text = Position.ToString();
			m_PositionBGSprite.spriteName = "Flag2";
			return;
		}
		m_PositionSprite.gameObject.SetActive(true);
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
		m_PositionSprite.spriteName = spriteName;
		m_Position.text = string.Empty;
		m_PositionBGSprite.spriteName = "Flag";
	}

	/// <summary>
	/// Hides whichever of the first four pet icons are enabled, so m_PetIconList must hold at least
	/// four entries.
	/// </summary>
	private void ClearPetIconList()
	{
		for (int i = 0; i < 4; i++)
		{
			if (m_PetIconList[i].IsEnabled)
			{
				m_PetIconList[i].IsEnabled = false;
				m_PetIconList[i].gameObject.SetActive(false);
			}
		}
	}

	private void Awake()
	{
	}

	private void Start()
	{
		m_PetIconList.ForEach(delegate(PetIconController_v2 i)
		{
			DisableCollider(i.gameObject);
		});
		if (godicon != null)
		{
			DisableCollider(godicon.gameObject);
		}
	}

	private void Update()
	{
	}

	/// <summary>
	/// Disables every collider found on the object and its children.
	/// </summary>
	private void DisableCollider(GameObject ob)
	{
		Collider[] componentsInChildren = ob.GetComponentsInChildren<Collider>();
		foreach (Collider collider in componentsInChildren)
		{
			collider.enabled = false;
		}
	}

	/// <summary>
	/// Fields are reset before the null check, so a null player leaves a blank row at rank D.
	/// Position is the one-based place in the current list.
	/// </summary>
	public void SetupPlayerData(TeamateData playerData, int Position)
	{
		_playerData = playerData;
		m_LabPlayerName.text = string.Empty;
		m_RankPoints.text = string.Empty;
		m_RankIcon.Rank = PvPData.ERank.D;
		ClearPetIconList();
		if (_playerData == null)
		{
			return;
		}
		m_LabPlayerName.text = _playerData.PlayerName;
		if (m_DeathMatchTitle != null)
		{
			Utility.GetDeathMatchTitle(_playerData.UserID, m_DeathMatchTitle);
		}
		// The ELO score is floored for display, so 1523.8 shows as 1523. The same score is also
		// mapped to a rank tier.
		m_RankPoints.text = Mathf.FloorToInt((float)_playerData.PvPInfo.ELOScore).ToString();
		m_RankIcon.Rank = Converter.EloScoreToRank(_playerData.PvPInfo.ELOScore);
		setPosition(Position);
		// The god icon and the no-god placeholder are mutually exclusive, and only the first god
		// pet is shown.
		godicon.gameObject.SetActive(playerData.GodPetList.Count > 0);
		if (playerData.GodPetList.Count > 0)
		{
			godicon.SetGodIcon(playerData.GodPetList.FirstValue());
		}
		m_NoGodSprite.gameObject.SetActive(playerData.GodPetList.Count == 0);
		if (_playerData.PetList != null)
		{
			// Pets fill icons from index 0 in dictionary enumeration order.
			int iconIndex = 0;
			using (Dictionary<string, PetSerializedData_v2>.Enumerator enumerator = _playerData.PetList.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					KeyValuePair<string, PetSerializedData_v2> current = enumerator.Current;
					m_PetIconList[iconIndex].setupIcon(current.Value, PetIconController_v2.Mode.Normal, false);
					m_PetIconList[iconIndex]._isInUseLabel.gameObject.SetActive(false);
					m_PetIconList[iconIndex].IsEnabled = true;
					m_PetIconList[iconIndex].gameObject.SetActive(true);
					iconIndex++;
				}
			}
		}
	}
}
