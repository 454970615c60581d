/*
 * Sets up one group button. It loads a normal and a gray icon and shows a notification dot when
 * saved PlayerPrefs keys mention the group's event_id. For timed groups it runs a once-per-second
 * check that shows the normal icon with the time remaining inside the start–end window, and the
 * gray icon outside it. Clicking plays a sound, hides the dot and calls the callback given to
 * Setup.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;


public class WhatSexMessageGroupButton : MonoBehaviour
{
    public UILabel timeLable;
    public ImageFromFile iconImage;
    public ImageFromFile icon2Image;
    public GameObject notificationIcon;
    private WhatSexGroupSetting _whatSexGroupSetting;
    public UIButton uIButton;
    private OnClick _onClick;
    public delegate void OnClick();

    public void Setup(WhatSexGroupSetting whatSexGroupSetting,OnClick onClick)
    {
        _whatSexGroupSetting = whatSexGroupSetting;
        uIButton.enabled = true;
        iconImage.LoadTex(_whatSexGroupSetting.icon_path);
        icon2Image.LoadTex(_whatSexGroupSetting.gray_icon_path);


        icon2Image.gameObject.SetActive(false);

        _onClick = onClick;

        WhatSexManager.Instance.OnCheck();
        // Starts from an empty list, so the loop below works when no "WhatSex" key has been saved.
        WhatSexPlayerPrefs whatSexPlayerPrefs = new WhatSexPlayerPrefs();
        whatSexPlayerPrefs.list = new List<string>();
        if (PlayerPrefs.HasKey("WhatSex"))
        {
            whatSexPlayerPrefs = JsonUtility.FromJson<WhatSexPlayerPrefs>(PlayerPrefs.GetString("WhatSex"));
        }
        foreach (string key in whatSexPlayerPrefs.list)
        {
            // Any saved key containing event_id followed by "_" turns the dot on. Nothing here
            // turns it off; only OnClickButton does.
            if (key.Contains(_whatSexGroupSetting.event_id + "_"))
            {
                notificationIcon.SetActive(true);
            }
        }

        // event_type 0 is untimed: the normal icon always shows and no timer starts.
        if (_whatSexGroupSetting.event_type != 0)
        {
            long endTime = _whatSexGroupSetting.end_time;
            long startTime = _whatSexGroupSetting.start_time;
            // Fires at once and then every second. AddTo disposes the subscription when this
            // GameObject is destroyed, but each call to Setup adds another subscription.
            Observable.Timer(TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(1))
                 .Subscribe(s =>
                 {
                     // The active branch needs start_time <= now < end_time. For example, with end
                     // 1000 and now 940, the label shows 60 seconds remaining.
                     long toEndTime = endTime - GameTime.Instance.ServerUnixForCountDown;
                     if (toEndTime > 0 && startTime <= GameTime.Instance.ServerUnixForCountDown)
                     {
                         timeLable.text = Utility.GetLansaviaTimerFormat(toEndTime);
                         iconImage.gameObject.SetActive(true);
                         icon2Image.gameObject.SetActive(false);
                     }
                     else
                     {
                         iconImage.gameObject.SetActive(false);
                         icon2Image.gameObject.SetActive(true);
                         if (timeLable != null) {
                             timeLable.text = string.Empty;
                         }
                     }
                 }).AddTo(gameObject);
        }
        else
        {
            iconImage.gameObject.SetActive(true);
            icon2Image.gameObject.SetActive(false);
        }
    }

    public void OnClickButton() {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        notificationIcon.SetActive(false);
        if (_onClick != null)
        {
            _onClick();
        }
    }
}
