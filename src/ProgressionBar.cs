/*
 * Shows the player's progress toward the next progression rank. SetData reads the current level
 * from player info and total_vip_exp from the node, then fills the level, the
 * remaining-requirement text and a fill bar, or shows a MAX state at the top rank. The node is
 * kept so the benefits button can rebuild a copy of this bar inside a detail popup.
 */
using UnityEngine;
using SimpleJSON;
using System;

public class ProgressionBar : MonoBehaviour 
{
	public JSONNode _progressionRecord;

    public UILabel playerVIPLevel;
    public UILabel conditionLabel;
    public UILabel gemPurchasedLabel;
    public UILabel gemRequirementLabel;
    public UISprite gemBar;

    public void SetData(JSONNode node)
    {
        
        _progressionRecord = node;        

        int currentLevel = MainGameController.RunningGame.playerInfo.progressionLevel;

        playerVIPLevel.text = (currentLevel - 1).ToString();

        //滿級了就把後面的清空
        if (currentLevel >= ServerSettingManager.Instance.dict_ProgressionRankSetting.Count)
        {
            ProgressionRankSetting setting = ServerSettingManager.Instance.dict_ProgressionRankSetting[currentLevel];
            conditionLabel.text = string.Empty;
            gemPurchasedLabel.text = "MAX";
            gemRequirementLabel.text = string.Empty;
            gemBar.fillAmount = 1f;
        }
        else
        {
            ProgressionRankSetting nextSetting = ServerSettingManager.Instance.dict_ProgressionRankSetting[currentLevel + 1];
            int playerExp = node["total_vip_exp"].AsInt;
            int levelLimit = nextSetting.vipExp;

            // A zero requirement is replaced with 999999, so the division below never divides by
            // zero.
            if (levelLimit == 0)
            {
                levelLimit = 999999;
            }

            conditionLabel.text = Localization.Get("getConditionKey")
                .Replace("@num1", (levelLimit - playerExp).ToString())
                .Replace("@num2", "VIP" + currentLevel);

            gemPurchasedLabel.text = playerExp.ToString();
            gemRequirementLabel.text = "/" + levelLimit.ToString();

            // Clamped to 0..1. For example, 250 of 1000 exp gives 0.25, and exp above the limit
            // stays at 1.
            gemBar.fillAmount = Mathf.Clamp01((float)playerExp / (float)levelLimit);
        }        
    }

    public void OnTopUpButtonClick()
    {
        MainSceneController.Instance.OnClick_PageShop();
        // Switches to the shop first, then destroys this bar's parent, which closes the popup that
        // holds it.
        Destroy(gameObject.transform.parent.gameObject);
    }

    public void OnBenefitsButtonClick()
    {
        if (_progressionRecord != null)
        {
            GameObject btn = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/VIP/ProgressionBar") as GameObject);
            btn.GetComponent<ProgressionBar>().SetData(_progressionRecord);

            GameObject popupPage = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/VIP/ProgressionDetailPopup") as GameObject);
            popupPage.GetComponent<ProgressionDetailPopupPage>().SetData(_progressionRecord);

            // The new bar becomes a child of the popup and sits at local y 435 within it.
            btn.transform.parent = popupPage.transform;
            btn.transform.localPosition = new Vector3(0f, 435f, 0f);
        }
    }
}
