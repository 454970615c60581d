/*
 * Drives a single event banner: it shows a countdown for the event's start or end, forwards press
 * and release to optional callbacks, and slides itself out on request. Update refreshes the timer
 * label once per whole second of game time. A click opens the page for the game system set in
 * data, or shows the blocker's tip when that system is blocked for the player. Some branches push
 * new pages through the page manager, while Summon, Guild and most shop cases call the main scene
 * controller.
 */
using UnityEngine;
using System.Collections;

public class EventMarquee : MonoBehaviour 
{   
    public BattleBannerSetting data = null;
    public ImageFromFile loader;
    public UITexture image;
    public UILabel timer;
    public BoxCollider box;
    public System.Action onPress;
    public System.Action onRelease;


    /// <summary>
    /// Last whole second seen by Update; it starts at 0, so the first automatic refresh waits until
    /// Time.time reaches 1 second.
    /// </summary>
    int time;


    void Update()
    {
        int _t = (int)Time.time;
        if (_t != time)
        {
            time = _t;
            UpdateTimer();
        }
    }

    public void UpdateTimer()
    {
        // With no data the label keeps its previous text.
        if (data != null)
        {
            long unixTime = GameTime.Instance.ServerUnixForCountDown;
            // At exactly the start or end time the running branch is used, which counts down to
            // the end.
            if (unixTime < data.event_start_time)
            {
                // The [RRGGBB]...[-] tags are NGUI colour markup around the remaining-time text.
                timer.text = string.Format("{0}[04FE00]{1}[-]", Localization.Get("battleBeforeStartTime"), Utility.TimeString(data.event_start_time, unixTime, false));

            }
            else if (unixTime > data.event_end_time)
            {
                timer.text = Localization.Get("battleEnd");
            }
            else
            {
                timer.text = string.Format("{0}[FF3C3C]{1}[-]", Localization.Get("battleBeforeEndTime"), Utility.TimeString(data.event_end_time, unixTime, false));
            }
        }
    }

    public void OnPress()
    {
        if (onPress != null)
            onPress();
    }

    public void OnRelease()
    {
        if (onRelease != null)
            onRelease();
    }

    public void MoveOut()
    {
        image.depth = 11;
        // Disabling the collider stops further presses and clicks while the banner leaves.
        box.enabled = false;
        StartCoroutine(cOut());
    }
    IEnumerator cOut()
    {
        Vector3 _pos1 = Vector3.zero;
        Vector3 _pos2 = Vector3.right * 300;
        // Over 0.35 s the banner moves 300 units right, and its alpha stays 1 until t reaches 0.2;
        // at t = 0.5 it is 0.7, and at the end it is 0.2.
        return Utility.Timer(0.35f, t =>
        {
            transform.localPosition = Vector3.Lerp(_pos1, _pos2, t);
            image.alpha = Mathf.Clamp01(1.2f - t);
        }, true);
    }

    public void OnClick_Marquee()
    {
        MainSceneController mainCtrl = MainSceneController.Instance;
        // 系统限制
        var _blockedSystem = MainGameController.RunningGame.dict_blockSysGuide;
        Debug.Log(GetInstanceID());
        // Each blocked branch shows the blocker's own tip instead of opening the page.
        switch (data.system)
        {
            case GameSystem.ClockTower:
                if (_blockedSystem.ContainsKey(GameSystemBlocker.BlockedSystemType.ClockTower))
                {
                    PopupAlert.ShowAlertMessage(_blockedSystem[GameSystemBlocker.BlockedSystemType.ClockTower].Tips, 2, "eb3b1e");
                }
                else
                {
                    if (mainCtrl)
                    {
                        Transform localTransform = mainCtrl._controllerContainer.transform;
                        

						UserActivityStream.Instance.ViewPage("ClockTower_View");

                        // The portal check runs after the page view is logged, so a refused
                        // attempt is still recorded.
                        if (!TutorialManager.CurrentTutorial.IsPortalUnlock())
                        {
                            PopupAlert.ShowAlertMessage(Localization.Get("unlockPortalCriteria"), 2, "ff0000");
                            return;
                        }
                        // The blocker is checked again against current player info before the
                        // Clock Tower page is built.
                        if (GameSystemBlocker.checkSystemIsBlock(MainGameController.RunningGame.playerInfo).
                                ContainsKey(GameSystemBlocker.BlockedSystemType.ClockTower) == false)
                        {   
                            GameObject select = GameObject.Instantiate(MainPageController.instance.prefabClockTower);
                            ClockTowerChapter obj = select.GetComponent<ClockTowerChapter>();
                            MainGameController.RunningGame.pageManager.PushNewNavPageLayer(obj, localTransform, true);
                        }
                    }

                }
                break;
            case GameSystem.Summon:
                if (_blockedSystem.ContainsKey(GameSystemBlocker.BlockedSystemType.Summon))
                {
                    PopupAlert.ShowAlertMessage(_blockedSystem[GameSystemBlocker.BlockedSystemType.Summon].Tips, 2, "eb3b1e");
                }
                else
                {
                    mainCtrl.OnClick_PageSummon();
                }
                break;
            case GameSystem.Mall:
                if (_blockedSystem.ContainsKey(GameSystemBlocker.BlockedSystemType.Shop))
                {
                    PopupAlert.ShowAlertMessage(_blockedSystem[GameSystemBlocker.BlockedSystemType.Shop].Tips, 2, "eb3b1e");
                }
                else
                {
                    // Sub-system 1 opens the shop with the gem tab, 2 pushes the package list page
                    // with no parent transform, and any other value opens the plain shop.
                    switch (data.subSystemId)
                    {
                        case 1:
                            mainCtrl.OnClick_PageShop();
                            mainCtrl.pageShop.GetComponent<ShopController>().GemShopOnClick();
                            break;
                        case 2:
                            // Package list page
                            GameObject select = GameObject.Instantiate(mainCtrl.pageShop.GetComponent<ShopController>().packageListPagePrefab);
                            PackageListPage obj = select.GetComponent<PackageListPage>();
                            MainGameController.RunningGame.pageManager.PushNewNavPageLayer(obj, null, true);
                            break;
                        default:
                            mainCtrl.OnClick_PageShop();
                            break;
                    }
                }
                break;
            case GameSystem.GameEvent:
                {
                    SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
                    GameObject select = GameObject.Instantiate(Resources.Load("Prefabs/Pages UI/Welfare/WelfarePage") as GameObject);
                    WelfarePage page = select.GetComponent<WelfarePage>();
                    if (page != null)
                    {
                        // The event IDs are refreshed before the page is pushed under the
                        // marquee's own transform.
                        MainGameController.UpdateTopupEventID();
                        MainGameController.UpdateSpendingEventID();
                        MainGameController.UpdateSingleConsumerEventID();
                        MainGameController.RunningGame.pageManager.PushNewNavPageLayer(page, this.transform, true);
                        UserActivityStream.Instance.ViewPage("Welfare_View");
                    }
                }
                break;
            case GameSystem.GUILD:
                if (_blockedSystem.ContainsKey(GameSystemBlocker.BlockedSystemType.Guild))
                {
                    PopupAlert.ShowAlertMessage(_blockedSystem[GameSystemBlocker.BlockedSystemType.Guild].Tips, 2, "eb3b1e");
                }
                else
                {
                    mainCtrl.OnClick_PageGuild(false);
                }
                break;
            case GameSystem.CMS:
                SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
                
                // Opens the link held in the server settings in the system browser without any
                // blocker check.
                Application.OpenURL(ServerSettingManager.Instance.discordLink);
                break;
            default:
                break;
        }



    }
}
