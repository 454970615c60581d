/*
 * Builds one page of a progression tier view from a JSON node of player totals and the tier's
 * server settings. SetData has four stages. It first draws five condition bars comparing the
 * player's counts with the tier's requirements. It then fills a fixed pool of perk labels in a set
 * order, followed by the tier's package entry. Last, it shows or hides the package group with its
 * rewards, buy button and price. The package that SetData chooses is kept in targetPackage, which
 * PurchasePackage later sends to the server, so SetData must run before a purchase.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ProgressionDetail : MonoBehaviour
{
    /// <summary>
    /// Tier key shared by the rank, progression and package settings lookups, and also used to
    /// build the sprite names.
    /// </summary>
    public int index;

    public UISprite progressionIcon;
    public UISprite progressionName;
    public ProgressionDetailConditionBar barPrefab;
    public UIGrid conditionGrid;

    [Header("- Power Group -")]
    public UIWidget powerGroup;
    public List<UILabel> powerLabelList;

    [Header("- Package Group -")]
    public UIWidget packageGroup;
    public UIScrollView packageScrollView;
    public UIGrid packageContentGrid;
    public UIButton buyButton;
    public UISprite costIcon;
    public UILabel costLabel;
    public UILabel realMoneyCostLabel;
    public UILabel oriCostLabel;
    public UILabel discountLabel;
    public UILabel packageNameLabel;

    /// <summary>
    /// Set by SetData to the first package whose progressionLevel matches index, or null when none
    /// matches.
    /// </summary>
    public MallPackageSetting targetPackage;

	/// <summary>
	/// Rebuilds everything on the page for one tier. It can be called again on the same object,
	/// because the condition bars and reward icons are destroyed before they are recreated and all
	/// perk labels are hidden first.
	/// </summary>
	public void SetData(SimpleJSON.JSONNode node, int index)
	{
	    this.index = index;

	    PlayerData pData = MainGameController.RunningGame.playerInfo;
        // Both lookups index the dictionaries directly, so index must be a key in each.
        ProgressionRankSetting rankSetting = ServerSettingManager.Instance.dict_ProgressionRankSetting[index];
        ProgressionSetting powerSetting = ServerSettingManager.Instance.dict_ProgressionSetting[index];

	    progressionIcon.spriteName = "VIP_Icon_" + index;
        progressionName.spriteName = "VIP_Icon_" + index + "B";

        // Removes the bars from any earlier call. The grid panel is then drawn one sorting order
        // above this page's panel so that the bars render on top.
        Utility.DestroyChildren(conditionGrid.transform);
        UIPanel gridPanel = conditionGrid.GetComponent<UIPanel>();
	    UIPanel selfPanel = this.GetComponent<UIPanel>();
	    if(gridPanel != null && selfPanel != null)
	    {
	        gridPanel.sortingOrder = selfPanel.sortingOrder + 1;
	    }

        // Tier 1 always shows a full bar. Otherwise the fill is the player value divided by the
        // requirement; for example, level 12 against rank 30 gives 0.4 and the text "12/30". The
        // value is not clamped, so a player above the requirement gives a fill above 1. The next
        // four bars follow the same pattern using totals read from the node.
        GameObject.Instantiate(barPrefab, conditionGrid.transform).Show("Rank", (index == 1? 1 : (float)pData.Level / (float)rankSetting.rank), pData.Level + "/" + rankSetting.rank);

	    int totalPet = node["total_pets"].AsInt;
        GameObject.Instantiate(barPrefab, conditionGrid.transform).Show(Localization.Get("profile_own_pet"), (index == 1? 1 : (float)totalPet / (float)rankSetting.totalPets), totalPet + "/" + rankSetting.totalPets);

	    int totalPetGod = node["total_pet_gods"].AsInt;
        GameObject.Instantiate(barPrefab, conditionGrid.transform).Show(Localization.Get("profile_own_god"), (index == 1? 1 : (float)totalPetGod / (float)rankSetting.totalGods), totalPetGod + "/" + rankSetting.totalGods);

	    int totalStarUp = node["total_star_ups"].AsInt;
        GameObject.Instantiate(barPrefab, conditionGrid.transform).Show(Localization.Get("profile_starup"), (index == 1? 1 : (float)totalStarUp / (float)rankSetting.totalStarUp), totalStarUp + "/" + rankSetting.totalStarUp);

	    int totalEvolution = node["total_evolutions"].AsInt;
        GameObject.Instantiate(barPrefab, conditionGrid.transform).Show(Localization.Get("profile_qualityup"), (index == 1? 1 : (float)totalEvolution / (float)rankSetting.totalEvolution), totalEvolution + "/" + rankSetting.totalEvolution);

        conditionGrid.Reposition();

	    // The perk labels are used as a pool. Each label's parent is hidden here, and every perk
	    // below then takes the next free label only when its setting is above zero and a label is
	    // left, so later perks are dropped once the pool runs out.
	    int powerLabelCount = 0;
        foreach (UILabel lbl in powerLabelList)
	    {
            lbl.transform.parent.gameObject.SetActive(false);
	    }

        UILabel useLabel = null;

        if (powerSetting.exploreTeam > 0)
        {
            if (powerLabelCount < powerLabelList.Count)
            {
                useLabel = powerLabelList[powerLabelCount];
                // Some perks substitute the value for the "@num" token, while others pass it to
                // Localization.Format. Which one to use depends on how the localized string is
                // written.
                useLabel.text = Localization.Get("exploreTeamCount").Replace("@num", powerSetting.exploreTeam.ToString());
                useLabel.transform.parent.gameObject.SetActive(true);

                powerLabelCount++;
            }
        }

        if (powerSetting.exploreTime > 0)
        {
            if (powerLabelCount < powerLabelList.Count)
            {
                useLabel = powerLabelList[powerLabelCount];
                useLabel.text = Localization.Get("exploreTimeReduce").Replace("@num", powerSetting.exploreTime.ToString());
                useLabel.transform.parent.gameObject.SetActive(true);

                powerLabelCount++;
            }
        }

        if (powerSetting.stageCoinKey > 0)
        {
            if (powerLabelCount < powerLabelList.Count)
            {
                useLabel = powerLabelList[powerLabelCount];
                useLabel.text = Localization.Get("getCoinKey").Replace("@num", powerSetting.stageCoinKey.ToString());
                useLabel.transform.parent.gameObject.SetActive(true);

                powerLabelCount++;
            }
        }
						
        if (powerSetting.stageItemKey > 0)
        {
            if (powerLabelCount < powerLabelList.Count)
            {
                useLabel = powerLabelList[powerLabelCount];
                useLabel.text = Localization.Get("getItemKey").Replace("@num", powerSetting.stageItemKey.ToString());
                useLabel.transform.parent.gameObject.SetActive(true);

                powerLabelCount++;
            }
        }

        if (powerSetting.sweepTicket > 0)
        {
            if (powerLabelCount < powerLabelList.Count)
            {
                useLabel = powerLabelList[powerLabelCount];
                useLabel.text = Localization.Get("getSweepTicket").Replace("@num", powerSetting.sweepTicket.ToString());
                useLabel.transform.parent.gameObject.SetActive(true);

                powerLabelCount++;
            }
        }

        if (powerSetting.sweepPurchaseLimit > 0)
        {
            if (powerLabelCount < powerLabelList.Count)
            {
                useLabel = powerLabelList[powerLabelCount];
                useLabel.text = Localization.Format("getSweepTicketPurchase", powerSetting.sweepPurchaseLimit);
                useLabel.transform.parent.gameObject.SetActive(true);

                powerLabelCount++;
            }
        }

        if (powerSetting.totalExpeditions > 0)
        {
            if (powerLabelCount < powerLabelList.Count)
            {
                useLabel = powerLabelList[powerLabelCount];
                useLabel.text = Localization.Get("totalExpeditions").Replace("@num", powerSetting.totalExpeditions.ToString());
                useLabel.transform.parent.gameObject.SetActive(true);

                powerLabelCount++;
            }
        }

        if (powerSetting.extraCoin > 0)
        {
            if (powerLabelCount < powerLabelList.Count)
            {
                useLabel = powerLabelList[powerLabelCount];
                useLabel.text = Localization.Format("progression_extracoin", powerSetting.extraCoin);
                useLabel.transform.parent.gameObject.SetActive(true);

                powerLabelCount++;
            }
        }

        if (powerSetting.APPurchaseLimit > 0)
        {
            if (powerLabelCount < powerLabelList.Count)
            {
                useLabel = powerLabelList[powerLabelCount];
                useLabel.text = Localization.Format("progression_apPurchaseLimit", powerSetting.APPurchaseLimit);
                useLabel.transform.parent.gameObject.SetActive(true);

                powerLabelCount++;
            }
        }

        if (powerSetting.exploreLimit > 0)
        {
            if (powerLabelCount < powerLabelList.Count)
            {
                useLabel = powerLabelList[powerLabelCount];
                useLabel.text = Localization.Format("progression_exploreLimit", powerSetting.exploreLimit);
                useLabel.transform.parent.gameObject.SetActive(true);

                powerLabelCount++;
            }
        }

        if (powerSetting.secretShopRefreshLimit > 0)
        {
            if (powerLabelCount < powerLabelList.Count)
            {
                useLabel = powerLabelList[powerLabelCount];
                useLabel.text = Localization.Format("progression_secretShopRefresh", powerSetting.secretShopRefreshLimit);
                useLabel.transform.parent.gameObject.SetActive(true);

                powerLabelCount++;
            }
        }

        targetPackage = null;
	    // Takes the first matching package in the dictionary's enumeration order. If no package
	    // matches, the package group is hidden below.
	    foreach (MallPackageSetting mpSetting in ServerSettingManager.Instance.dict_MallPackageSetting.Values)
	    {
	        if (index == mpSetting.progressionLevel)
	        {
	            targetPackage = mpSetting;
	            break;
	        }
	    }

	    // Like the perk entries above, this checks powerLabelCount against the list size and is
	    // skipped when no free slot is left after the perks.
	    if (targetPackage != null && powerLabelCount < powerLabelList.Count)
	    {
	        useLabel = powerLabelList[powerLabelCount];
            useLabel.text = Localization.Get("canBuyPackage").Replace("@name", targetPackage.name);
            useLabel.transform.parent.gameObject.SetActive(true);

	        powerLabelCount++;
	    }

        packageGroup.gameObject.SetActive(targetPackage != null);

	    if (targetPackage != null)
	    {
	        packageNameLabel.text = targetPackage.name;
            // Clears the icons from any earlier call before the package's rewards are added, one
            // icon per reward. Each icon is scaled to 0.8 and given depth 200.
            packageContentGrid.RemoveAllChild();

	        for(int i=0; i<targetPackage.rewards.Count; i++)
	        {
                RewardData rData = targetPackage.rewards[i];
                
                GameObject bufferObj = Instantiate(Resources.Load("Prefabs/Common/RewardIconPrefab")) as GameObject;
                RewardIconController bufferCtrl = bufferObj.GetComponent<RewardIconController>();
                bufferCtrl.SetupRewardData(rData);
                bufferCtrl.transform.parent = packageContentGrid.transform;
                bufferCtrl.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
                bufferCtrl.name = "RewardIcon_" + i;
                bufferCtrl.setDepth(200);
            }

            packageContentGrid.Reposition();
            // Scrolls back to the start of the reward list each time the page is filled.
            packageScrollView.horizontalScrollBar.value = 0;

	        // The button state is forced so its look matches isEnabled. The sprite size is set
	        // again after SetState.
	        buyButton.isEnabled = targetPackage.CouldBuy();
	        buyButton.SetState(buyButton.isEnabled ? UIButtonColor.State.Normal : UIButtonColor.State.Disabled, true);
            buyButton.GetComponent<UISprite>().width = 180;
            buyButton.GetComponent<UISprite>().height = 50;

	        oriCostLabel.text = Localization.Get("oriCost").Replace("@num", targetPackage.oriCost.ToString());
	        discountLabel.text = "x" + targetPackage.extraValue;

            // Gem packages show the asset value in costLabel. Every other cost type shows the
            // currency prefix and the price with two decimals in realMoneyCostLabel; for example,
            // 4.5 becomes "4.50".
            if (targetPackage.costType == RewardType.Gem)
            {
                costLabel.gameObject.SetActive(true);
                realMoneyCostLabel.gameObject.SetActive(false);
                costLabel.text = targetPackage.assetValue.ToString();
            }
            else
            {
                costLabel.gameObject.SetActive(false);
                realMoneyCostLabel.gameObject.SetActive(true);
                realMoneyCostLabel.text = Converter.GetCurrency() + targetPackage.price.ToString("#0.00");
            }
	    }
	}

    public void ShowInfoPopup()
    {
        Utility.ShowScrollAlertMessageBox(Localization.Get("progressionSystem"), Localization.Get("progressionInstruction"), string.Empty, null, NGUIText.Alignment.Left, false);
    }

    /// <summary>
    /// Posts the package id chosen by SetData with an empty transaction id. On success, it passes
    /// the response to the package record handler, shows a notice and disables the buy button. On
    /// failure, it only hides the loading indicator.
    /// </summary>
    public void PurchasePackage()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

        Hashtable postParams = new Hashtable();
        postParams.Add("id", targetPackage.id);
        postParams.Add("transaction_id", string.Empty);

        APIRequest request = new APIRequest(APIPath.PurchasePackage, NetworkHandler.HTTP_METHOD_POST, postParams);

        Utility.showLoadingIndicator(false, 0.5f);

        APIRequester.Instance.SendAPIRequestWithResponse(request,
            delegate(SimpleJSON.JSONNode responseJSONNode)
            {
                Utility.hideHalfLoadingIndicator();
                
                MainGameController.GetUserPackageRecordCallBack(responseJSONNode);     
                Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("purchaseSuccess"));

                buyButton.isEnabled = false;
                buyButton.SetState(UIButtonColor.State.Disabled, true);
            },
            delegate(WWW www, APIError apiError)
            {
                Utility.hideHalfLoadingIndicator();
            });
    }
}
