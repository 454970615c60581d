/*
 * Shows the monthly card subscriptions. PageIn marks the page as opened, hides the shared page
 * background, content panel, banner and content grid, then shows this page's own background and
 * two SubscribeBanner entries set up with 1 and 2. PageOut reverses these steps. HadNew shows a
 * badge when a live subscription has not been collected today, or when the page has never been
 * opened, but only if subscription settings exist.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Welfare_MonthlyCard : WelfareSub
{

    public GameObject bgTex;
    public GameObject grid;
    public SubscribeBanner monthlyCard;
    public SubscribeBanner goldenMonthlyCard;

    public override string Title
    {
        get
        {
            return Localization.Get("welfare_monthlycard");
        }
    }

    public override string FileCatalog
    {
        get
        {
            return "Welfare_10.png";
        }
    }

    public override IEnumerator PageIn()
    {
        if (!PlayerPrefs.HasKey("Welfare10"))
        {
            PlayerPrefs.SetString("Welfare10", "1");
            PlayerPrefs.Save();
        }
        yield return StartCoroutine(base.PageIn());

        bgTex.SetActive(true);
        page.bgLoader.gameObject.SetActive(false);
        page.ContentPanel.gameObject.SetActive(false);
        banner.SetActive(false);


        page.contentGrid.gameObject.SetActive(false);

        grid.SetActive(true);
        monthlyCard.Setup(1);
        goldenMonthlyCard.Setup(2);
        yield return null;
    }

    public override IEnumerator PageOut()
    {
        grid.SetActive(false);
        bgTex.SetActive(false);

        page.bgLoader.gameObject.SetActive(true);
        page.ContentPanel.gameObject.SetActive(true);
        banner.SetActive(false);
        banner.SetActive(true);

        return base.PageOut();
    }

    public static bool HadNew()
    {
        bool flag = false;

        foreach (KeyValuePair<int, MallSubscribeSetting> pair in ServerSettingManager.Instance.dict_MallSubscribeSetting)
        {
            MallSubscribeSetting setting = pair.Value;
            SubscribeRecord record = null;
            // Records are keyed by the setting id as a string. A setting without a record is
            // skipped.
            MainGameController.RunningGame.subscribeRecord.TryGetValue(setting.id.ToString(), out record);
            if (record == null)
                continue;
            long serverTime = GameTime.Instance.ServerUnixForCountDown;
            // A record counts only when its id matches the setting and its expireTime is not
            // earlier than the server time.
            bool haveRecord = !(record.id != setting.id || record.expireTime < serverTime);

            if (haveRecord)
            {
                System.DateTime lastTime = Utility.UnixtimeToDateTime(record.lastCollectedTime, true);
                System.DateTime nowTime = Utility.UnixtimeToDateTime(serverTime, true);
                System.DateTime endTime = Utility.UnixtimeToDateTime(record.expireTime, true);

                // Only month and day are compared. For example, last collected Jan 31 and now Feb
                // 1 gives true because the month differs, while last collected Mar 10 and now Mar
                // 10 gives false.
                bool hadFree = (lastTime.Month != nowTime.Month ||
                    (lastTime.Month == nowTime.Month && lastTime.Day < nowTime.Day));
                flag = flag ? true : hadFree;
            }
        }

        // With no subscription settings, the result is false even when the page has never been
        // opened.
        return ServerSettingManager.Instance.dict_MallSubscribeSetting.Count > 0 && (flag || NewEvent());
    }

    public override bool HadNewNotification()
    {
        return HadNew();
    }

    public static bool NewEvent()
    {
        return !PlayerPrefs.HasKey("Welfare10");
    }
}
