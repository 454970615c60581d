/*
 * One row of a season reward table: a placing badge or range label, plus a grid of reward icons.
 * SetupCellData picks the normal or death-match badge style, then detaches the grid's current
 * icons and refills it from the reward list. Icons come from a private pool: an inactive one is
 * reused before a new one is instantiated from the prefab. Because clearGrid deactivates every
 * icon it removes, a row reused by the scroll list recycles its own icons instead of adding more
 * each time.
 */
using UnityEngine;
using System.Collections.Generic;


public class PvPSeasonRewardEle : ListEleBase
{
    [SerializeField]
    protected RewardIconController m_RewardIconPref;
    [SerializeField]
    protected UIGrid m_Grid;
    [SerializeField]
    protected UISprite m_PositionSprite;
    [SerializeField]
    protected UISprite m_PositionBGSprite;
    [SerializeField]
    protected UILabel m_PositionLabel;

    List<RewardIconController> _poolList;

    void setPosition(int Position)
    {
        // Places 1 to 3 get a medal sprite on the "Flag" background, and anything above 3 hides
        // the medal and uses "Flag2", leaving the label for the caller to fill. Zero or negative
        // takes the medal branch with an empty sprite name.
        if (Position>3)
        {
            m_PositionSprite.gameObject.SetActive(false);
            m_PositionBGSprite.spriteName = "Flag2";
        }
        else
        {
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
            m_PositionLabel.text = string.Empty;
            m_PositionBGSprite.spriteName = "Flag";
        }
    }

    /// <summary>
    /// 死鬥模式專用
    /// </summary>
    void setDeathMatchPosition(int Position)
    {
        // Unlike setPosition, negatives also take the plain branch. Zero takes the medal branch
        // but matches no case, so the previous sprite name stays. The label is always set from the
        // key "Ranking_Top" plus the position, for example Ranking_Top2.
        if (Position > 3 || Position <0)
        {
            m_PositionSprite.gameObject.SetActive(false);
            m_PositionBGSprite.spriteName = "Flag2";
        }
        else
        {
            m_PositionSprite.gameObject.SetActive(true);
            switch (Position)
            {
                case 1:
                    m_PositionSprite.spriteName = "DM_Ranking_1st";
                    break;
                case 2:
                    m_PositionSprite.spriteName = "DM_Ranking_2nd";
                    break;
                case 3:
                    m_PositionSprite.spriteName = "DM_Ranking_3rd";
                    break;
            }

            m_PositionBGSprite.spriteName = "Flag";
        }
            m_PositionLabel.text = Localization.Get("Ranking_Top" + Position);
    }

    void clearGrid()
    {
        foreach (Transform child in m_Grid.GetChildList())
        {
            // Detaching takes the icon out of the grid's layout, while the icon stays in _poolList
            // for reuse.
            child.parent = null;
            child.gameObject.SetActive(false);
        }
    }

    RewardIconController getObject()
    {
        if (_poolList == null)
        {
            this._poolList = new List<RewardIconController>();
        }

        foreach (var child in _poolList)
        {
            // An icon counts as free once it is inactive, which clearGrid ensures for every icon
            // it removes.
            if (child.isActiveAndEnabled == false)
            {
                return child;
            }
        }
        var instantiatedObject = Instantiate(m_RewardIconPref);
        this._poolList.Add(instantiatedObject);
        return instantiatedObject;
    }
    // Use this for initialization
    void Awake()
    {

    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// 設定排行榜單項資訊
    /// </summary>
    public void SetupCellData(DataSeasonReward seasonReward, bool isDeathMatch = false)
    {
        if (seasonReward != null)
        {
            if (isDeathMatch)
            {
                // Death-match rows key the badge off To rather than Position.
                this.setDeathMatchPosition(seasonReward.To);
            }
            else
            {
                this.setPosition(seasonReward.Position);

                if (seasonReward.Position > 3)
                {
                    // Rows past third show their range: From 4 and To 10 give "4\n~\n10", and a To
                    // of zero or less gives "11+" for From 11, an open-ended last band.
                    m_PositionLabel.text = seasonReward.From + (seasonReward.To <= 0 ? "+" : "\n~\n" + seasonReward.To);
                }
            }
            this.clearGrid();
            foreach (var reward in seasonReward.RewardDataList)
            {
                var instantiatedObject = this.getObject();
                instantiatedObject.SetupRewardData(reward);
                instantiatedObject.transform.parent = m_Grid.transform;
                // Scale is set after reparenting because assigning transform.parent keeps the
                // world scale, which can change localScale.
                instantiatedObject.transform.localScale = new Vector3(.9f, .9f, .9f);
                instantiatedObject.gameObject.SetActive(true);
                instantiatedObject.setDepth(40);
            }

            // Lays out the grid once all icons are attached.
            m_Grid.Reposition();
        }
    }
}
