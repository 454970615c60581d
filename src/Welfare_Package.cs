/*
 * Shows daily, weekly and monthly period packages under a tab bar. CheckAvail records which of the
 * three types has buyable packages and makes the page available if any type does. Init then moves
 * the tabs of missing types into buttonPool and picks the first available type as the default.
 * PageIn requests the user's package record, and when that returns it clicks the default tab.
 * onTabBarSelected loads the chosen type's banner, package list and a reset countdown that updates
 * every second. A purchase from an EventPackageBar calls RefreshPackage, which reloads the current
 * tab and its badges. resetTimeCountDown is shared by tab switches, PageOut and OnDisable.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using System;

public class Welfare_Package : WelfareSub
{
    /// <summary>
    /// These flags are only ever set to true, in CheckAvail, so CheckAvail has to run before Init
    /// reads them.
    /// </summary>
    bool day;
    bool week;
    bool month;
    /// <summary>
    /// This is the current per-second countdown subscription. Each tab switch replaces it, so the
    /// old one is disposed first.
    /// </summary>
    public IDisposable resetTimeCountDown;
    public UILabel resetTextLabel;
    public UILabel resetTimeLabel;
    public int packageType;
    public int defaultType;
    public string bannerPath = "Welfare_TopBG_Daily";
    public TabBar tabBar;
    public GameObject[] freeNotifications;
    public UIScrollModule scrollModule;
    public UIGrid buttonGrid;
    public Transform buttonPool;
    public UILabel dailyBtnLabel;
    public UILabel weeklyBtnLabel;
    public UILabel monthlyBtnLabel;

    public override string Title
    {
        get
        {
            return Localization.Get("welfare_package");
        }
    }

    public override string FileBanner
    {
        get
        {
            return bannerPath;
        }
    }

    public override string FileCatalog
    {
        get
        {
            return "Welfare_11.png";
        }
    }

    protected internal override IEnumerator CheckAvail()
    {
        yield return StartCoroutine(base.CheckAvail());
        if (MainGameController.GetCanBuyPeriodPackage(true, MallPeriodPackageSetting.PackageType.Daily, false).Count > 0)
            day = true;

        if (MainGameController.GetCanBuyPeriodPackage(true, MallPeriodPackageSetting.PackageType.Weekly, false).Count > 0)
            week = true;

        if (MainGameController.GetCanBuyPeriodPackage(true, MallPeriodPackageSetting.PackageType.Monthly, false).Count > 0)
            month = true;

        isAvail = day || week || month;
    }

    protected override IEnumerator Init()
    {
        yield return StartCoroutine(base.Init());
        resetTextLabel.text = Localization.Get("nextRefreshTime");
        dailyBtnLabel.text = Localization.Get("DailyPackage");
        weeklyBtnLabel.text = Localization.Get("WeeklyPackage");
        monthlyBtnLabel.text = Localization.Get("MonthlyPackage");

        // When all three types exist, the layout stays unchanged. When only one type is missing,
        // its tab is parked in buttonPool. Any other combination, including a single available
        // type, parks all three tabs.
        if (day && week && month)
        {
        }
        else if (!day && week && month)
        {
            tabBar.TabBtns[0].transform.parent = buttonPool;
            // The weekly tab becomes the first visible tab here, so it takes the daily tab's
            // sprite.
            tabBar.TabBtns[1].gameObject.GetComponent<UISprite>().spriteName = tabBar.TabBtns[0].gameObject.GetComponent<UISprite>().spriteName;
        }
        else if (day && !week && month)
        {
            tabBar.TabBtns[1].transform.parent = buttonPool;
        }
        else if (day && week && !month)
        {
            tabBar.TabBtns[2].transform.parent = buttonPool;
            // The weekly tab becomes the last visible tab here, so it takes the monthly tab's
            // sprite.
            tabBar.TabBtns[1].gameObject.GetComponent<UISprite>().spriteName = tabBar.TabBtns[2].gameObject.GetComponent<UISprite>().spriteName;
        }
        else
        {
            tabBar.TabBtns[0].transform.parent = buttonPool;
            tabBar.TabBtns[1].transform.parent = buttonPool;
            tabBar.TabBtns[2].transform.parent = buttonPool;
        }

        // Picks the first available type in daily, weekly, monthly order, or 0 when none is
        // available. For example, with only weekly and monthly available, this gives 1.
        defaultType = day ? 0 : week ? 1 : month ? 2 : 0;
        buttonGrid.Reposition();

        scrollModule.ElementPrefab = Resources.Load("Prefabs/Event/EventPackageBar") as GameObject;
        // The pool setup is started without waiting for it, so Init finishes before the pool is
        // ready.
        StartCoroutine(scrollModule.initPool(7, UpdatePackageBar, 1, 2));
    }

    public override IEnumerator PageIn()
    {
        if (!PlayerPrefs.HasKey("Welfare11"))
        {
            PlayerPrefs.SetString("Welfare11", "1");
            PlayerPrefs.Save();
        }
        yield return StartCoroutine(base.PageIn());
        
        page.contentGrid.gameObject.SetActive(false);

        scrollModule.gameObject.SetActive(true);
        tabBar.OnTabBarSelected = onTabBarSelected;
        // Keeps the tab bar drawn three sorting orders above the scroll view.
        tabBar.GetComponent<UIPanel>().sortingOrder = scrollModule.scrollViewPanel.sortingOrder + 3;
        resetTimeLabel.gameObject.SetActive(true);
        // The default tab is cleared here and clicked only in the record callback. The tab bar
        // also stays hidden until that callback runs.
        tabBar.TabBtns[defaultType].On = false;
        MainGameController.GetUserPeriodPackageRecord(() =>
        {
            tabBar.ButtonDidClick(tabBar.TabBtns[defaultType]);
            tabBar.gameObject.SetActive(true);
        }, null);
        // Each badge index matches a package type index, so badge i shows HadNew(i).
        for (int i = 0; i < freeNotifications.Length; i++)
        {
            freeNotifications[i].SetActive(HadNew(i));
        }
    }

    public override IEnumerator PageOut()
    {
        yield return StartCoroutine(base.PageOut());

        scrollModule.ClearGrid();
        scrollModule.gameObject.SetActive(false);

        page.contentGrid.gameObject.SetActive(true);
        tabBar.gameObject.SetActive(false);
        resetTimeLabel.gameObject.SetActive(false);
        // Disposing the countdown stops the per-second label updates after the page leaves.
        if (resetTimeCountDown != null)
            resetTimeCountDown.Dispose();
    }

    protected void onTabBarSelected(int selectedIndex)
    {
        if (resetTimeCountDown != null)
            resetTimeCountDown.Dispose();
        packageType = selectedIndex;
        // Indices 0, 1 and 2 map to Daily, Weekly and Monthly. Any other index only disposes the
        // timer and stores packageType.
        switch (selectedIndex)
        {
            case 0:
                ToDailyPackage();
                break;
            case 1:
                ToWeeklyPackage();
                break;
            case 2:
                ToMonthlyPackage();
                break;
            default:
                break;
        }
    }

    public void ToDailyPackage()
    {
        // bannerPath is set first because FileBanner returns it to build the texture path.
        bannerPath = "Welfare_TopBG_Daily";
        page.topLoader.LoadTex("/menu/Welfare/Banner/" + FileBanner);
        List<System.Object> list = GetPackage(MallPeriodPackageSetting.PackageType.Daily);
        scrollModule.SetDataList(list, true, -250);

        // Uses a fixed reset time when no package is buyable. Otherwise the first package's
        // dailyResetTime applies to the whole list.
        float dailyResetTime = 18000f;
        if (list.Count > 0)
        {
            dailyResetTime = ((MallPeriodPackageSetting)list.First()).dailyResetTime;
        }

        // A zero due time and a one-second period update the label at once and then every second
        // until disposed.
        resetTimeCountDown = Observable.Timer(System.TimeSpan.FromSeconds(0), System.TimeSpan.FromSeconds(1)).Subscribe(s =>
        {
            resetTimeLabel.text = GameTime.Instance.GetDailyResetCountdownString(dailyResetTime, true);
        });
    }

    public void ToWeeklyPackage()
    {
        bannerPath = "Welfare_TopBG_Weekly";
        page.topLoader.LoadTex("/menu/Welfare/Banner/" + FileBanner);
        List<System.Object> list = GetPackage(MallPeriodPackageSetting.PackageType.Weekly);
        scrollModule.SetDataList(list, true, -250);

        // Both values fall back to fixed defaults when the list is empty. Otherwise both come from
        // the first package.
        int weeklyResetDay = 1;
        float dailyResetTime = 18000f;
        if (list.Count > 0)
        {
            weeklyResetDay = ((MallPeriodPackageSetting)list.First()).weeklyResetDay;
            dailyResetTime = ((MallPeriodPackageSetting)list.First()).dailyResetTime;
        }

        resetTimeCountDown = Observable.Timer(System.TimeSpan.FromSeconds(0), System.TimeSpan.FromSeconds(1)).Subscribe(s =>
        {
            resetTimeLabel.text = GameTime.Instance.GetWeeklyResetCountdownString(weeklyResetDay, dailyResetTime);
        });
    }

    public void ToMonthlyPackage()
    {
        bannerPath = "Welfare_TopBG_Monthly";
        page.topLoader.LoadTex("/menu/Welfare/Banner/" + FileBanner);
        List<System.Object> list = GetPackage(MallPeriodPackageSetting.PackageType.Monthly);
        scrollModule.SetDataList(list, true, -250);

        // Same fallback as the weekly tab, using monthlyResetDay instead of weeklyResetDay.
        int monthlyResetDay = 1;
        float dailyResetTime = 18000f;
        if (list.Count > 0)
        {
            monthlyResetDay = ((MallPeriodPackageSetting)list.First()).monthlyResetDay;
            dailyResetTime = ((MallPeriodPackageSetting)list.First()).dailyResetTime;
        }

        resetTimeCountDown = Observable.Timer(System.TimeSpan.FromSeconds(0), System.TimeSpan.FromSeconds(1)).Subscribe(s =>
        {
            resetTimeLabel.text = GameTime.Instance.GetMonthlyResetCountdownString(monthlyResetDay, dailyResetTime);
        });
    }

    private void UpdatePackageBar(GameObject go, System.Object data)
    {
        EventPackageBar element = go.GetComponent<EventPackageBar>();
        // Passing RefreshPackage lets a bar reload the current tab after a purchase.
        element.SetData((MallPeriodPackageSetting)data, RefreshPackage);
    }

    /// <summary>
    /// Stops the countdown when the object is disabled, even if PageOut never ran.
    /// </summary>
    private void OnDisable()
    {
        if (resetTimeCountDown != null)
            resetTimeCountDown.Dispose();
    }

    public void RefreshPackage()
    {
        onTabBarSelected(packageType);
        UpdateNotification();
        // The bounds and null check keep a packageType without a badge from throwing.
        if (freeNotifications.Length > packageType && freeNotifications[packageType] != null)
        {
            freeNotifications[packageType].SetActive(HadNew(packageType));
        }
    }

    /// <summary>
    /// Copies the buyable settings into an object list, the form the scroll module takes.
    /// </summary>
    public List<System.Object> GetPackage(MallPeriodPackageSetting.PackageType packageType)
    {
        List<System.Object> list = new List<System.Object>();
        List<MallPeriodPackageSetting> canBuyList = MainGameController.GetCanBuyPeriodPackage(true, packageType, false);
        foreach (MallPeriodPackageSetting setting in canBuyList)
        {
            list.Add(setting);
        }
        return list;
    }

    /// <summary>
    /// The default 999 queries Daily with false as the first argument; any other value queries that
    /// package type with true. The flag is set when any free package still has purchases left. For
    /// example, with purchaseLimit 1, no record gives 1 - 0 &gt; 0, so true, while purchaseCount 1
    /// gives 0, so false.
    /// </summary>
    public static bool HadNew(int packageType = 999)
    {
        bool flag = false;
        List<MallPeriodPackageSetting> canBuyList = new List<MallPeriodPackageSetting>();
        if (packageType == 999)
        {
            canBuyList = MainGameController.GetCanBuyPeriodPackage(false, MallPeriodPackageSetting.PackageType.Daily, false);
        }
        else
        {
            canBuyList = MainGameController.GetCanBuyPeriodPackage(true, (MallPeriodPackageSetting.PackageType)packageType, false);
        }

        foreach (MallPeriodPackageSetting setting in canBuyList)
        {
            if (setting.isFree)
            {
                PurchasedPackage record = setting.FindPurchaseRecord();
                int purchasedTime = record == null ? 0 : record.purchaseCount;
                if (setting.purchaseLimit - purchasedTime > 0)
                {
                    flag = true;
                    break;
                }
            }
        }
        // An empty list gives false even when the page has never been opened.
        return canBuyList.Count > 0 && (flag || NewEvent());
    }

    public override bool HadNewNotification()
    {
        return HadNew();
    }

    public static bool NewEvent()
    {
        return !PlayerPrefs.HasKey("Welfare11");
    }
}
