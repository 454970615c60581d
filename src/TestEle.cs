/*
 * Displays one PvP opponent: name, rank points, rank icon, god pet icon and team pet icons.
 * SetupPvPData first resets every field and hides the pet icons, then fills them from the given
 * player. Passing null, as Awake does, therefore leaves an empty row.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using SimpleJSON;


public class TestEle : MonoBehaviour {
    /// <summary>
    /// The number of icons ClearPetIconList walks; m_PetIconList needs at least this many entries.
    /// </summary>
    private const int MAX_PET_PER_TEAM = 4;

    private PlayerData _playerData;

    [SerializeField]
    protected UIButtonModule m_BtnChallenge;

    [SerializeField]
    protected UI2DSprite m_PetGodSprite;

    [SerializeField]
    protected UISprite m_NoGodSprite;

    [SerializeField]
    protected RankIconModule m_RankIcon;

    [SerializeField]
    public UILabel m_RankPoints;

    [SerializeField]
    protected List<PetIconController_v2> m_PetIconList;

    [SerializeField]
    protected UILabel m_LabPlayerName;

    public delegate void EleClickedDelegate(PvPPlayerElement sender);
    public EleClickedDelegate _EleClicked;
    


    public PlayerData playerData
    {
        get
        {
            return _playerData;
        }
    }

    private void iconClicked(PetIconController_v2 petIcon)
    {
        
    }

    private void ClearPetIconList()
    {
        for (int i = 0; i < MAX_PET_PER_TEAM; ++i)
        {
            // Only icons that are currently enabled get turned off and hidden.
            if (m_PetIconList[i].IsEnabled)
            {
                m_PetIconList[i].IsEnabled = false;
                m_PetIconList[i].gameObject.SetActive(false);
            }
        }
    }

    public EleClickedDelegate OnPVPBattleBtnClicked;

    void Awake()
    {
        SetupPvPData(null);

        // This runs after the reset above and replaces its null sprite with one created from an
        // empty pet id.
        m_PetGodSprite.sprite2D = AssetsManager.CreateGodIconSpriteWithPetId(string.Empty);
    }

    void Start()
    {
        m_BtnChallenge.LabelString = Localization.Get("challenge");
    }

    void Update()
    {
    }

    public void SetupPvPData(PlayerData playerData)
    {
        _playerData = playerData;

        m_LabPlayerName.text = string.Empty;
        m_PetGodSprite.sprite2D = null;
        m_RankPoints.text = string.Empty;
        m_RankIcon.Rank = PvPData.ERank.D;

        ClearPetIconList();

        if (_playerData != null)
        {
            m_LabPlayerName.text = _playerData.PlayerName;
            // The "#" format rounds to whole points and prints nothing for 0, e.g. 1523.6 gives
            // "1524".
            m_RankPoints.text = _playerData.PvPInfo.ELOScore.ToString("#");
            m_RankIcon.Rank = Converter.EloScoreToRank(_playerData.PvPInfo.ELOScore);

            // Only the first god pet is shown, and the "no god" sprite appears exactly when the
            // list is empty.
            if (playerData.GodPetList.Count > 0)
            {
                m_PetGodSprite.sprite2D = AssetsManager.CreateGodIconSpriteWithPetId(playerData.GodPetList.FirstValue().pet_id);
            }

            m_NoGodSprite.gameObject.SetActive(playerData.GodPetList.Count == 0);

            //Setup pet icon, use all pet;
            if (_playerData.PetList != null)
            {
                int idx = 0;
                // Icons are filled in PetList order, one per entry, starting at index 0.
                foreach (KeyValuePair<string, GameEngine_Pet.PetSerializedData_v2> keyValuePair in _playerData.PetList)
                {
                    m_PetIconList[idx].setupIcon(keyValuePair.Value, PetIconController_v2.Mode.Normal);
                    m_PetIconList[idx].IsEnabled = true;
                    m_PetIconList[idx].gameObject.SetActive(true);
                    idx++;
                }
            }
        }
    }

    public void OnChallengeClick(TestEle sender)
    {
        if (OnPVPBattleBtnClicked != null)
        {
            Utility.Trace("OnChallengeClick");
        }
    }

    public void OnButtonClicked()
    {
        if (OnPVPBattleBtnClicked != null)
        {
            Utility.Trace("OnButtonClicked");
        }
    }

    public void OnDisable()
    {

    }

}
