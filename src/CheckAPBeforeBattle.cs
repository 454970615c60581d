/*
 * Checks whether the player has enough AP before a battle and runs the given callback if so. The
 * public entry point starts the check as a coroutine. When AP is short, it looks up the
 * progression setting for the player's level and shows one of three dialogs: an AP purchase
 * dialog, a top-level notice, or a VIP prompt.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;

public class CheckAPBeforeBattle : MonoBehaviour
{
    public void CheckAP(int ap, UnityAction callback = null)
    {
        // Unity cannot start a coroutine on an inactive GameObject, so the check and the callback
        // are skipped entirely in that case.
        if (gameObject.activeInHierarchy) StartCoroutine(Check(ap, callback));
    }

    public IEnumerator Check(int ap, UnityAction callback)
    {
        PlayerData playerData = MainGameController.RunningGame.playerInfo;
        // Wrapping the callback makes a null callback harmless and gives the dialogs a single
        // action to invoke.
        System.Action startEvent = () =>
            {
                if (callback != null) callback();
            };

        if (playerData.APAmount < ap)
        {
            ProgressionSetting progressionSetting = null;
            if (ServerSettingManager.Instance.dict_ProgressionSetting.TryGetValue(MainGameController.RunningGame.playerInfo.progressionLevel, out progressionSetting))
            {
                // Both actions passed to the purchase dialog are startEvent.
                if (MainGameController.RunningGame.playerInfo.dailyAPPurchaseTimes < progressionSetting.goldPurchaseLimit)
                {
                    //購買次數-
                    Utility.showAPPurchaseDialog(100, startEvent, startEvent, progressionSetting);
                    yield break;
                }
                else
                {
                    //到達VIP ap購買上限
                    //注意:如果玩家的VIP等級已經是最高等
                    //連接VIP按鈕必須避免導致背景關閉且VIP頁面無法透出，會出現黑畫面的問題
                    if (MainGameController.RunningGame.playerInfo.progressionLevel >= ServerSettingManager.Instance.dict_ProgressionSetting.Count)
                    {
                        // A level at or above the number of settings counts as the top level, so
                        // no VIP page is offered.
                        Utility.ShowConfirmDialog(Localization.Get("notice"), Localization.Get("outOfPurchaseAPChances_VIPMax"));
                        yield break;
                    }
                    else
                    {
                        Utility.ShowConfirmVIPDialog(Localization.Get("notice"), Localization.Get("outOfPurchaseAPChances"), () =>
                        {
                            NavBar.Instance.navTopBar.OnVIPButtonClick();
                        });
                        yield break;
                    }
                }
            }
            else
            {
                // If no setting exists for the level, this waits one frame and ends without
                // invoking the callback.
                yield return 0;
                yield break;
            }
        }

        // This is reached only when the player's AP covers the cost.
        startEvent();
    }
}
