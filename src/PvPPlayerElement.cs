/*
 * A list entry showing one player: name, level, rank icon, ELO points, god icon and pet icons. The
 * same element also serves as a co-op member slot through SetupCoopMemberData. Awake calls
 * SetupPvPData(null) to start from the empty state. Clicks leave through two delegates:
 * _EleClicked via FriendSelected, and OnPVPBattleBtnClicked via OnChallengeClick or
 * OnButtonClicked. Only OnChallengeClick checks canChallenge and advances the tutorial steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameEngine_Pet;
using UnityEngine;

public class PvPPlayerElement : MonoBehaviour
{
	public delegate void EleClickedDelegate(PvPPlayerElement sender);
	public EleClickedDelegate _EleClicked = null;
	private PlayerData _playerData;

	public PlayerData playerData
	{
		get
		{
			return _playerData;
		}
	}

	public GameObject ReadyObject;

	#region const
	/// <summary>
	/// Bounds the loop in ClearPetIconList, so m_PetIconList needs at least this many entries.
	/// </summary>
	public const int MAX_PET_PER_TEAM = 4;
	#endregion

	#region Public
	public UILabel PlayerNameLabel
	{
		get
		{
			return m_LabPlayerName;
		}
	}
	public UIButton BtnChallenge
	{
		get
		{
			return m_BtnChallenge.Btn;
		}
	}
	#endregion

	#region Protected
	[SerializeField] protected UILabel m_LevelLabel;
	[SerializeField] protected UISprite m_DeathMatchTitle;
	[SerializeField] protected UIButtonModule m_BtnChallenge;
	[SerializeField] protected UISprite m_NoGodSprite;
	public TeamPropertyIcon speedIcon;
	public GodIcon godIcon;
	[SerializeField]
	protected RankIconModule m_RankIcon;
	[SerializeField]
	protected UILabel m_RankPoints;
	[SerializeField]
	protected List<PetIconController_v2> m_PetIconList;
	[SerializeField]
	protected UILabel m_LabPlayerName;
	#endregion

	#region Private
	private readonly string titleFormat = "{0}";
	#endregion


	/// <summary>
	/// A pet icon tap is treated the same as selecting the whole element.
	/// </summary>
	private void iconClicked(PetIconController_v2 petIcon)
    {
        FriendSelected();
    }

    /// <summary>
    /// Only enabled icons are reset: each is disabled and set up with null data.
    /// </summary>
    private void ClearPetIconList()
    {
		for (int i = 0; i < MAX_PET_PER_TEAM; i++)
		{
			if (m_PetIconList[i].IsEnabled)
			{
				m_PetIconList[i].IsEnabled = false;
				m_PetIconList[i].setupIcon(null, PetIconController_v2.Mode.Normal, false, true, false);
			}		
		}
    }

    private void Awake()
	{
		this.SetupPvPData(null);
	}

	private void Start()
	{
		m_BtnChallenge.LabelString = Localization.Get("challenge");
	}

	private void Update()
	{
	}

	public void FriendSelected() 
	{
		if(_EleClicked != null)
		{
			_EleClicked(this);	
		}
	}

    /// <summary>
    /// With a null player, this shows the vacancy placeholder markup and an empty level. Otherwise,
    /// it shows the name in black markup and the level, and fills only the first pet icon when a
    /// pet is given. The god argument is not read.
    /// </summary>
    public void SetupCoopMemberData(PlayerData playerData, PetSerializedData_v2 pet, GodSerializedData god = null)
    {
        _playerData = playerData;
        this.ClearPetIconList();

        m_LabPlayerName.color = Color.white;

        m_LabPlayerName.text = "[A10000FF]空缺中[-]";
        m_LevelLabel.text = string.Empty;

        if (_playerData != null)
        {
            m_LabPlayerName.color = Color.white;
            m_LabPlayerName.text = string.Concat("[000000]", _playerData.PlayerName, "[-]");
            m_LevelLabel.text = playerData.Level.ToString();

			if(m_DeathMatchTitle != null)
				Utility.GetDeathMatchTitle(playerData.UserID, m_DeathMatchTitle);

			if (pet != null)
			{
				m_PetIconList[0].setupIcon(pet, PetIconController_v2.Mode.PetDetailIcon, false, true, false);
				m_PetIconList[0].IsEnabled = true;
				m_PetIconList[0].lb_level.gameObject.SetActive(true);
				m_PetIconList[0].gameObject.SetActive(true);
			}
        }
    }

	/// <summary>
	/// Clears the element first: name and points go empty, rank becomes D and the level label shows
	/// "1" when playerData is null. It then fills these from the player when one is given.
	/// </summary>
	public void SetupPvPData(PlayerData playerData)
    {
        this._playerData = playerData;

        m_LabPlayerName.text = string.Empty;
		m_RankPoints.text = string.Empty;
		m_RankIcon.Rank = PvPData.ERank.D;
		playerRankLabel.text = _playerData == null ? "1" : playerData.Level.ToString();

        ClearPetIconList();

		if (_playerData != null)
		{
			m_LabPlayerName.text = _playerData.PlayerName;
			// The "#" format drops a zero value entirely, so a score of 0 leaves the label empty.
			m_RankPoints.text = _playerData.PvPInfo.ELOScore.ToString("#");
			m_RankIcon.Rank = Converter.EloScoreToRank(_playerData.PvPInfo.ELOScore);

			if(m_DeathMatchTitle != null)
				Utility.GetDeathMatchTitle(playerData.UserID, m_DeathMatchTitle);

			// Exactly one of the god icon and the no-god sprite is shown, and only the first god
			// in the list is displayed.
			godIcon.gameObject.SetActive(playerData.GodPetList.Count > 0);

			m_NoGodSprite.gameObject.SetActive(playerData.GodPetList.Count == 0);
			if (playerData.GodPetList.Count > 0)
			{
				godIcon.SetGodIcon(playerData.GodPetList.FirstValue());
			}

			if (_playerData.PetList != null)
			{
				int petCounter = 0;
				int speedSum = 0;
				int powerSum = 0;
				// Pets fill icon slots in the dictionary's enumeration order, starting from slot
				// 0.
				foreach (KeyValuePair<string, PetSerializedData_v2> data in _playerData.PetList)
				{
					m_PetIconList[petCounter].setupIcon(data.Value, PetIconController_v2.Mode.PetDetailIcon, false, true, false);
					m_PetIconList[petCounter].IsEnabled = true;
					m_PetIconList[petCounter].lb_level.gameObject.SetActive(true);
					m_PetIconList[petCounter].lb_level.fontSize = 6;
					m_PetIconList[petCounter].gameObject.SetActive(true);
					m_PetIconList[petCounter].rarity.gameObject.SetActive(true);

					speedSum += Mathf.FloorToInt(GlyphHelper.GetEquipedGlyph(data.Value, true, false).Sum(x => x.BattleAbility().speed));
					powerSum += data.Value.ability;

					petCounter++;
					if (petCounter >= _playerData.PetList.Count) break;
				}

				if ((_playerData.GodPetList != null))
				{
					foreach (KeyValuePair<string, GodSerializedData> data in _playerData.GodPetList)
					{
						powerSum += data.Value.ability;
					}
				}

				if(speedIcon != null)
				    speedIcon.gameObject.SetActive(false);

				// Slots after the last filled pet hide their charge label and rarity; with 2 pets,
				// slots 2 and 3 are hidden.
				for (int i = petCounter; i < m_PetIconList.Count; i++)
				{
					m_PetIconList[i]._attackChargeLabel.gameObject.SetActive(false);
					m_PetIconList[i].rarity.gameObject.SetActive(false);
				}
			}
        }
    }

	/// <summary>
	/// A false canChallenge shows a cooldown alert for 2 seconds and stops. Otherwise, the tutorial
	/// steps advance and the handler runs, but only when OnPVPBattleBtnClicked is assigned.
	/// </summary>
	public void OnChallengeClick(PvPPlayerElement sender)
	{
		if (canChallenge == false)
		{
			PopupAlert.ShowAlertMessage(Localization.Get("challengeInCooldown"), 2f, "eb3b1e", 10002, false);
			return;
		}

		if (this.OnPVPBattleBtnClicked != null)
		{
            TutorialManager.CurrentTutorial.SetTutorialStep(TutorialStepID.PVPBattle1, true.ToString(), null);
            TutorialManager.CurrentTutorial.UpdateTutorialStep(TutorialStepID.PVPBattle1);
            TutorialManager.CurrentTutorial.UpdateTutorialStep(TutorialStepID.UnlockPvP);
			Utility.Trace("OnChallengeClick");
			this.OnPVPBattleBtnClicked(this);
		}
	}

	/// <summary>
	/// Calls the same handler as OnChallengeClick but skips the cooldown check and the tutorial
	/// updates.
	/// </summary>
	public void OnButtonClicked()
	{
		if(this.OnPVPBattleBtnClicked != null)
		{
			Utility.Trace("OnButtonClicked");
			this.OnPVPBattleBtnClicked(this);
		}
	}

	public EleClickedDelegate OnPVPBattleBtnClicked = null;

	public UILabel playerRankLabel;
	/// <summary>
	/// Defaults to false, so OnChallengeClick refuses until the owner sets it.
	/// </summary>
	public bool canChallenge;
}
