/*
 * Fills one progression-rank benefit panel. SetData takes a rank index, shows it as the displayed
 * level, looks up that rank's ProgressionSetting, and then checks a fixed series of benefit
 * fields. For each benefit that applies, it writes a localized line into the next free label of
 * powerLabelList. Labels are used in order through one counter, so the order of the checks sets
 * the on-screen order, and benefits beyond the list's length are dropped without notice.
 * ShowInfoPopup is separate and opens a scrolling text box that explains the system.
 */
using System.Collections.Generic;
using UnityEngine;

public class NewProgressionDetail: MonoBehaviour
{
    /// <summary>
    /// Holds the rank passed to SetData. It is stored before the lookup, so it is set even when no
    /// setting exists for that rank.
    /// </summary>
    public int index;
    public UILabel showVIPLevel;

    [Header("- Power Group -")]
	public UIWidget powerGroup;
	/// <summary>
	/// Pool of benefit labels, filled front to back. Each label's parent object is what gets shown
	/// or hidden.
	/// </summary>
	public List<UILabel> powerLabelList;
    
    
    public MallPackageSetting targetPackage;

    public void SetData(int index)
    {
        this.index = index;

        // The displayed level is index minus one, so index 3 shows "2". It is written before the
        // lookup, so the text updates even when the method returns early below.
        showVIPLevel.text = (index - 1).ToString();

        ProgressionSetting currentRankSetting;
        // With no setting for this rank, the method returns before the rows are reset, so the rows
        // from the previous call stay as they were.
        if ( ServerSettingManager.Instance.dict_ProgressionSetting.TryGetValue(index, out currentRankSetting) == false )
        {
            return;
        }

        //刷新所有的福利項目
        int usedLabel = 0;
        // Hides every row first so that rows from an earlier call do not linger. usedLabel then
        // counts the rows filled again.
        foreach (UILabel lb in powerLabelList)
        {
            lb.transform.parent.gameObject.SetActive(false);
        }

        UILabel curLB = null;
        #region google rule

        // Rank 1 gets no requirement line. For later ranks this row shows the rank table's vipExp
        // and id minus one. Unlike the checks below, it does not compare usedLabel with the list
        // length, so it expects at least one label.
        if (index != 1 && ServerSettingManager.Instance.dict_ProgressionRankSetting.ContainsKey(index - 1))
        {
            var t = ServerSettingManager.Instance.dict_ProgressionRankSetting[index];
            curLB = powerLabelList[usedLabel];
            curLB.text = Localization.Format("vipGemPurchaseRequirement", t.vipExp, t.id - 1);
            curLB.transform.parent.gameObject.SetActive(true);
            usedLabel++;
        }
        #endregion         

        // Every benefit block follows one pattern: show the line only when the value is positive
        // and a label remains, fill the next label, reveal its row, and advance usedLabel. For
        // example, with three labels, a rank that has the requirement line, sweep tickets and an
        // AP limit fills all three, and every later benefit is skipped.
        if ((currentRankSetting.sweepTicket > 0) && (usedLabel < powerLabelList.Count))
		{
			curLB = powerLabelList[usedLabel];
			// Uses Get with a literal "@num" replacement instead of Format, so this localized text
			// must contain that token.
			curLB.text = Localization.Get("getSweepTicket").Replace("@num", currentRankSetting.sweepTicket.ToString());
			curLB.transform.parent.gameObject.SetActive(true);
			usedLabel ++;
		}
        if ((currentRankSetting.APPurchaseLimit > 0) && (usedLabel < powerLabelList.Count))
        {
            curLB = powerLabelList[usedLabel];
            curLB.text = Localization.Format("progression_apPurchaseLimit", currentRankSetting.APPurchaseLimit);
            curLB.transform.parent.gameObject.SetActive(true);
            usedLabel++;
        }

        if ((currentRankSetting.goldPurchaseLimit > 0) && (usedLabel < powerLabelList.Count))
        {
            curLB = powerLabelList[usedLabel];
            curLB.text = Localization.Format("progression_goldPurchaseLimit", currentRankSetting.goldPurchaseLimit);
            curLB.transform.parent.gameObject.SetActive(true);
            usedLabel++;
        }

        if ((currentRankSetting.resetHardBattleLimit > 0) && (usedLabel < powerLabelList.Count))
        {
            curLB = powerLabelList[usedLabel];
            curLB.text = Localization.Format("progression_resetHardBattleCount", currentRankSetting.resetHardBattleLimit);
            curLB.transform.parent.gameObject.SetActive(true);
            usedLabel++;
        }

        if ((currentRankSetting.resetDailyChapterCountLimit > 0) && (usedLabel < powerLabelList.Count))
        {
            curLB = powerLabelList[usedLabel];
            curLB.text = Localization.Format("progression_resetItemBattleCount", currentRankSetting.resetDailyChapterCountLimit);
            curLB.transform.parent.gameObject.SetActive(true);
            usedLabel++;
        }

        if ((currentRankSetting.exploreTeam > 0) && (usedLabel < powerLabelList.Count))
        {
            curLB = powerLabelList[usedLabel];
            curLB.text = Localization.Format("progression_exploreTeam", currentRankSetting.exploreTeam);
            curLB.transform.parent.gameObject.SetActive(true);
            usedLabel++;
        }

        if ((currentRankSetting.exploreLimit > 0) && (usedLabel < powerLabelList.Count))
        {
            curLB = powerLabelList[usedLabel];
            curLB.text = Localization.Format("progression_exploreLimit", currentRankSetting.exploreLimit);
            curLB.transform.parent.gameObject.SetActive(true);
            usedLabel++;
        }

        if ((currentRankSetting.pvpResetLimit > 0) && (usedLabel < powerLabelList.Count))
        {
            curLB = powerLabelList[usedLabel];
            curLB.text = Localization.Format("progression_pvpResetLimit", currentRankSetting.pvpResetLimit);
            curLB.transform.parent.gameObject.SetActive(true);
            usedLabel++;
        }

        if ((currentRankSetting.companionTrainEnLimit > 0) && (usedLabel < powerLabelList.Count))
        {
            curLB = powerLabelList[usedLabel];
            curLB.text = Localization.Format("progression_companionTrainEnLimit", currentRankSetting.companionTrainEnLimit);
            curLB.transform.parent.gameObject.SetActive(true);
            usedLabel++;
        }

        if ((currentRankSetting.companionTrainingEnergyPurchaseLimit > 0) && (usedLabel < powerLabelList.Count))
        {
            curLB = powerLabelList[usedLabel];
            curLB.text = Localization.Format("progression_companionTrainingEnergyPurchaseLimit", currentRankSetting.companionTrainingEnergyPurchaseLimit);
            curLB.transform.parent.gameObject.SetActive(true);
            usedLabel++;
        }


        if ((currentRankSetting.companionTrainingExtraLoyalty > 0) && (usedLabel < powerLabelList.Count))
        {
            curLB = powerLabelList[usedLabel];
            curLB.text = Localization.Format("progression_companionTrainingExtraLoyalty", currentRankSetting.companionTrainingExtraLoyalty);
            curLB.transform.parent.gameObject.SetActive(true);
            usedLabel++;
        }

        //gachaponGuaranteeReward
        if ((currentRankSetting.gachaponGuaranteeRewardEnabled > 0) && (usedLabel < powerLabelList.Count))
        {
            curLB = powerLabelList[usedLabel];
            curLB.text = Localization.Format("progression_gachaponGuaranteeRewardEnabled", currentRankSetting.gachaponGuaranteeRewardEnabled);
            curLB.transform.parent.gameObject.SetActive(true);
            usedLabel++;
        }

        if ((currentRankSetting.pvpTowerResetLimit > 0) && (usedLabel < powerLabelList.Count))
        {
            curLB = powerLabelList[usedLabel];
            curLB.text = Localization.Format("progression_pvpTowerResetLimit", currentRankSetting.pvpTowerResetLimit);
            curLB.transform.parent.gameObject.SetActive(true);
            usedLabel++;
        }

        if ((currentRankSetting.pvpTowerExtraPointRate > 0) && (usedLabel < powerLabelList.Count))
        {
            curLB = powerLabelList[usedLabel];
            curLB.text = Localization.Format("progression_pvpTowerExtraPointRate", currentRankSetting.pvpTowerExtraPointRate);
            curLB.transform.parent.gameObject.SetActive(true);
            usedLabel++;
        }

        if ((currentRankSetting.companionFreeTrain > 0) && (usedLabel < powerLabelList.Count))
        {
            curLB = powerLabelList[usedLabel];
            curLB.text = Localization.Format("progression_companionFreeTrain", currentRankSetting.companionFreeTrain);
            curLB.transform.parent.gameObject.SetActive(true);
            usedLabel++;
        }

        if ((currentRankSetting.secretShopRefreshLimit > 0) && (usedLabel < powerLabelList.Count))
        {
            curLB = powerLabelList[usedLabel];
            curLB.text = Localization.Format("progression_secretShopRefresh", currentRankSetting.secretShopRefreshLimit);
            curLB.transform.parent.gameObject.SetActive(true);
            usedLabel++;
        }

        // Unlike the numeric benefits, this one tests for non-zero. The companion id, as a string,
        // must also be found in CompanionManager's settings; if the lookup fails, no label is
        // used.
        if (currentRankSetting.companionUnlockId != 0 && usedLabel < powerLabelList.Count)
        {
            CompanionSetting unlockCompanionSetting;

            if (CompanionManager.Instance.CompanionSettings.TryGetValue(currentRankSetting.companionUnlockId.ToString(), out unlockCompanionSetting))
            {
                curLB = powerLabelList[usedLabel];
                // Shows the companion's name from its setting rather than its id.
                curLB.text = Localization.Format("progression_companionUnlock", unlockCompanionSetting.name);
                curLB.transform.parent.gameObject.SetActive(true);
                usedLabel++;
            }
        }
    }

    public void ShowInfoPopup()
    {
        // Passes the localized title and body, then an empty string and null for the last two
        // arguments.
        Utility.ShowScrollAlertMessageBox(Localization.Get("progressionSystem"), Localization.Get("progressionInstruction"), string.Empty, null);
    }
}
