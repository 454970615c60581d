/*
 * Fills one row of the PvP battle record list from a PvPRecord: opponent name and level, rank icon
 * from the Elo score, signed points earned, a win or lose label, the god icon or a placeholder,
 * and the pet icons. SetupRecordData resets the row before filling it, so it also clears the row,
 * which is how Awake uses it with null. The replay button is shown only when the record has a
 * PvPKey, and clicking it passes the stored record to OnPVPRecordClicked, which the owning list
 * assigns.
 */
using UnityEngine;
using LitJson;
using System.Collections.Generic;

using System;

public class PvPRecordElement : MonoBehaviour
{
    [SerializeField]
    protected UISprite m_NoGodSprite;
    public GodIcon godIcon;
    [SerializeField]
    protected RankIconModule m_RankIcon;
    [SerializeField]
    protected UILabel m_RankPoints;
    [SerializeField]
    protected List<PetIconController_v2> m_PetIconList;
    [SerializeField]
    protected UILabel m_LabPlayerName;
    [SerializeField]
    protected UILabel m_PlayerLvl;
    [SerializeField]
    protected UIButtonModule m_BtnReplay;
    [SerializeField]
    protected UILabel m_ResultLabel;

    // friend
    public delegate void EleClickedDelegate(PvPRecord pvpData);
    public EleClickedDelegate _EleClicked;

    public EleClickedDelegate OnPVPRecordClicked;
    PvPRecord _record;

     
    
    void iconClicked(PetIconController_v2 petIcon)
    {
        FriendSelected();
    }

    private void ClearPetIconList()
    {
        // Expects at least four icons in m_PetIconList; fewer throws, and icons past the fourth
        // are not hidden.
        for (int i = 0; i < 4; ++i)
        {
            if (m_PetIconList[i].IsEnabled == true)
            {
                m_PetIconList[i].IsEnabled = false;
                m_PetIconList[i].gameObject.SetActive(false);
            }
        }
    }

    void Awake()
    {
        // Null clears the row so a cell that has not been filled yet shows no stale values.
        SetupRecordData(null);
    }

    void Start()
    {
        m_BtnReplay.LabelString = Localization.Get("replay");
    }

    // Update is called once per frame
    void Update()
    {

    }

    #region interface
    // action event
    public void FriendSelected()
    {
        if (_EleClicked != null)
        {
        }
    }

    public void SetupRecordData(PvPRecord record)
    {
        _record = record;

        this.m_LabPlayerName.text = string.Empty;
        this.m_RankPoints.text = string.Empty;
        this.m_PlayerLvl.text = string.Empty;
        this.m_RankIcon.Rank = PvPData.ERank.D;
        this.ClearPetIconList();

        if (_record != null)
        {
            this.m_LabPlayerName.text = _record.PData.PlayerName;
            // A win of 12.6 points shows "+13" in light green; on a loss no plus is added, so any
            // minus comes from the rounded value itself, shown in light red.
            this.m_RankPoints.text = Converter.ColorString((@record.IsWin ? "+" : string.Empty) + Mathf.Round(@record.PointsEarned).ToString(), !@record.IsWin ? EColor.LIGHT_RED : EColor.LIGHT_GREEN);

            this.m_PlayerLvl.text = _record.PData.Level.ToString();
            this.m_RankIcon.Rank = Converter.EloScoreToRank(_record.EloScore);

            m_ResultLabel.text = Converter.ColorString(record.IsWin ? "WIN" : "LOSE", record.IsWin ? EColor.LIGHT_GREEN : EColor.LIGHT_RED);

            // Exactly one of the god icon and the no-god sprite is visible, and only the first god
            // entry is drawn.
            godIcon.gameObject.SetActive(_record.PData.GodPetList.Count > 0);
            m_NoGodSprite.gameObject.SetActive(_record.PData.GodPetList.Count == 0);

            if (_record.PData.GodPetList.Count > 0)
            {
                this.godIcon.SetGodIcon(_record.PData.GodPetList.FirstValue());
            }

            this.m_NoGodSprite.gameObject.SetActive(_record.PData.GodPetList.Count == 0);

            if (_record.PData.PetList != null && _record.PData.PetList.Count > 0)
            {
                var indexBtn = 0;

                // Pets fill icons in the dictionary's enumeration order, so the row expects no
                // more pets than m_PetIconList has icons.
                foreach (var pet in _record.PData.PetList)

                {

                    this.m_PetIconList[indexBtn].setupIcon(pet.Value);

                    this.m_PetIconList[indexBtn].IsEnabled = true;

                    this.m_PetIconList[indexBtn].gameObject.SetActive(true);

                    indexBtn++;

                }

            }

            // A null or empty PvPKey hides the replay button; with a null record the button's
            // visibility is left unchanged.
            m_BtnReplay.Btn.gameObject.SetActive(_record.PvPKey != null && _record.PvPKey != string.Empty);
        }
    }

    public void OnReplayClick()
    {
        // The sound plays only when a listener is attached; the record passed on is null if the
        // row was never filled.
        if (this.OnPVPRecordClicked != null)
        {
            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
            this.OnPVPRecordClicked(_record);
        }
    }

    #endregion
}
