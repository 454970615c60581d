/*
 * Draws one floor of the guild raid tower. SetUp fills the cell from a battle wave: it picks the
 * frame art by difficulty, marks the floor clear when no enemy has HP left, and shows the floor's
 * first reward from the server settings. Select and OnSelect toggle the highlight frame and report
 * a new selection to selectCallBack, so a parent can track which floor is chosen.
 */
using UnityEngine;

public class GuildRaidFloorCell : MonoBehaviour
{
    public UIButton bgButton;
    public UISprite frameSprite;
    public GameObject bossFrame;
    public GameObject selectFrame;
    public GameObject chainLayer;
    public GameObject clearLayer;

    public UISprite bossMark;
    public UILabel floorIndexLabel;

    public RewardIconController rewardIcon;

    private bool _isSelect;
    public bool isSelectFloor { get { return _isSelect; } }
    public bool isClear;

    public GameEngine_Battle.BattleWave wave;

    public int index;

    public System.Action<GuildRaidFloorCell> selectCallBack;

    public void SetUp(int index, GameEngine_Battle.BattleWave wave, bool isUnLock, int difficulty = 0)
    {
        this.index = index;

        this.wave = wave;
        _isSelect = false;
        // This starts true and is cleared by the first living enemy, so a wave with no enemies
        // counts as clear.
        isClear = true;
        // Difficulty 1 and 2 share the hard background but use different frames. Any other value,
        // including the default 0, gets the normal art.
        switch (difficulty)
        {
            case 1:
                bgButton.normalSprite = "Boss_Tower_BG_Hard";
                frameSprite.spriteName = "Boss_Tower_Hard";
                break;
            case 2:
                bgButton.normalSprite = "Boss_Tower_BG_Hard";
                frameSprite.spriteName = "Boss_Tower_Abyss";
                break;
            default:
                bgButton.normalSprite = "Boss_Tower_BG";
                frameSprite.spriteName = "Boss_Tower";
                break;
        }
        
        foreach (var p in wave.Enemies)
        {
            if (p.CurrentHP > 0)
            {
                isClear = false;
                break;
            }
        }

        // Floors are shown 1-based, so index 0 replaces "@num" with "1". Boss waves hide this
        // number and show the boss frame and mark instead.
        floorIndexLabel.text = Localization.Get("floorLabel").Replace("@num", (index + 1).ToString());
        floorIndexLabel.gameObject.SetActive(!wave.isBossWave);
        bossFrame.SetActive(wave.isBossWave);
        bossMark.gameObject.SetActive(wave.isBossWave);

        clearLayer.SetActive(isClear);
        chainLayer.SetActive(!isUnLock);

        selectFrame.SetActive(false);

#region rewardData Setup
        // rewardData
        if (rewardIcon == null)
        {
            // The reward icon is created once per cell and reused by later SetUp calls. It is made
            // a child of the cell, shrunk to half size and drawn two orders above the cell.
            rewardIcon = ((GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Common/RewardIconPrefab"))).GetComponent<RewardIconController>();
            rewardIcon.transform.parent = transform;
            rewardIcon.transform.localPosition = new Vector3(-40f, 0f, 0);

            rewardIcon.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            rewardIcon.CommonAmountLabel.depth = 14;
          
            Utility.AddRenderOrder(rewardIcon.gameObject, 2, true);
        }
	
		// Reward lists are indexed by difficulty and then by floor index, so the list for this
		// difficulty needs an entry for every floor. The icon stays hidden when that entry is
		// empty.
		if(ServerSettingManager.Instance.dict_AllGuildRaidFloorRewards.ContainsKey(difficulty))
		{
		    rewardIcon.gameObject.SetActive(true);
            rewardIcon.gameObject.SetActive(ServerSettingManager.Instance.dict_AllGuildRaidFloorRewards[difficulty][index].Count > 0);
        }
		else
		{
            rewardIcon.gameObject.SetActive(false);
		}

        if(ServerSettingManager.Instance.dict_AllGuildRaidFloorRewards.ContainsKey(difficulty)
            && ServerSettingManager.Instance.dict_AllGuildRaidFloorRewards[difficulty][index].Count > 0)
        {
            rewardIcon.SetupRewardData(ServerSettingManager.Instance.dict_AllGuildRaidFloorRewards[difficulty][index][0]);
        }
        #endregion
    }

    public void Select(bool isSelect)
    {
        // Selecting a cell that is already selected does nothing, so the callback fires once per
        // change to selected. Deselecting never calls it.
        if(_isSelect && isSelect)
            return;
        _isSelect = isSelect;
        selectFrame.SetActive(_isSelect);
        if(_isSelect && selectCallBack != null)
            selectCallBack(this);
    }

    public void OnSelect()
    {
        Select(true);
    }
}
