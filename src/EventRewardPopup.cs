using UnityEngine;
using System.Collections.Generic;
#if UNITY_EDITOR
using System;
#endif

public class EventRewardPopup : PopupPageContainer
{
    [HideInInspector]
    public int petId;
    [HideInInspector]
    public List<int> rewardLevel;
    [HideInInspector]
    public int curlevel;
    [HideInInspector]
    public List<EventLevelSetting> eventLevelSettings;
    [HideInInspector]
    public PetEventType eventType;
    [HideInInspector]
    public int eventId;

    public UILabel scenesTitleLabel;

    public ImageFromFile[] scenesIconLoader;

    public GameObject[] scenesLockBlock;

    public GameObject[] scenesNewTips;

    public Transform[] scenesUnlockArrow;

    public UILabel[] scenesUnlockLevel;

    public UILabel levelLabel;

    public UISprite levelBar;

    public UILabel rewardTitleLabel;

    public UIGrid rewardBarGrid;

    /// <summary>
    /// The reward bar scroll view.
    /// </summary>
    public UIScrollModule rewardBarScrollModule;

    /// <summary>
    /// Start this instance.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        TitleLabel.text = Localization.Get("eventrewardtitle");

        scenesTitleLabel.text = Localization.Get("eventhscenesname");
        rewardTitleLabel.text = Localization.Get("eventrewardsname");

        rewardBarScrollModule.ElementPrefab = Resources.Load("Prefabs/Event/EventRewardBar") as GameObject;
        StartCoroutine(rewardBarScrollModule.initPool(5, UpdateRewardBar, 1, 2));

        SetScenesIconData();
        SetRewardBarData();
    }


    /// <summary>
    /// Sets the scenes icon data.
    /// </summary>
    public void SetScenesIconData() {
        levelLabel.text = curlevel.ToString();
        levelBar.fillAmount = (float)(curlevel) / ((float)eventLevelSettings.Count - 1);

        int j = 0;
        for (int i = 0; i < eventLevelSettings.Count; i++) {
            EventLevelSetting setting = eventLevelSettings[i];

            if (setting.unlockCG != -1) {
                scenesIconLoader[j].LoadTex(string.Format("/pet_event/CGIcon/Pet{0}/Pet{0}_EventAlbum_{1}.png", petId,eventLevelSettings[i].unlockCG));
                scenesLockBlock[j].SetActive(curlevel < eventLevelSettings[i].level);
                if (!scenesLockBlock[j].activeSelf) {
                    if (!PlayerPrefs.HasKey("PetEventCG" + petId + "_" + (eventLevelSettings[i].unlockCG - 1))) {
                        scenesNewTips[j].SetActive(true);
                    }
                }
                int arrowOffset = (510 / (eventLevelSettings.Count - 1)) * i;
                scenesUnlockArrow[j].localPosition = new Vector3(arrowOffset - 255, 12, 0);
                EventLevelSetting levelSetting = eventLevelSettings[i];
                scenesUnlockLevel[j].text = levelSetting.level.ToString();
                j++;
            }
        }
    }
    /// <summary>
    /// Sets the reward bar list data.
    /// </summary>
    public void SetRewardBarData() {
        List<object> newList = new List<object>();

        //先加可領獎勵
        for (int i = 0; i < eventLevelSettings.Count; i++)
        {
            EventLevelSetting setting = eventLevelSettings[i];
            if (setting.rewardList.Count > 0)
            {
                if (!rewardLevel.Contains(eventLevelSettings[i].level))
                {
                    newList.Add(eventLevelSettings[i]);
                }
            }
        }

        //後加已領獎勵
        for (int i = 0; i < eventLevelSettings.Count; i++)
        {
            EventLevelSetting setting = eventLevelSettings[i];
            if (setting.rewardList.Count > 0)
            {
                if (rewardLevel.Contains(eventLevelSettings[i].level))
                {
                    newList.Add(eventLevelSettings[i]);
                }
            }
        }

        rewardBarScrollModule.SetDataList(newList);
    }

    /// <summary>
    /// Updates the reward bar.
    /// </summary>
    /// <param name="go">Go.</param>
    /// <param name="data">Data.</param>
    public void UpdateRewardBar(GameObject go, object data)
    {
        EventRewardBar bar = go.GetComponent<EventRewardBar>();
        bar.SetData(rewardLevel, curlevel, eventType, eventId, (EventLevelSetting)data, SetRewardBarData, this);
        bar.rewardScrollView.ResetPosition();
    }

    /// <summary>
    /// Ons the click scenes icon.
    /// </summary>
    /// <param name="sender">Sender.</param>
    public void OnClickScenesIcon(GameObject sender) {
        int index = int.Parse(sender.name);
        if (!scenesLockBlock[index].activeSelf) {
            PlayerPrefs.SetInt("PetEventCG"+petId+"_"+index, 1);
            scenesNewTips[index].SetActive(false);
            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
            GameObject popupObj = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Pages UI/Event/EventAlbum/EventAlbumPanel") as GameObject);
            EventAlbumPanel popupPage = popupObj.GetComponent<EventAlbumPanel>();
			EventAlbumBox.AlbumItemType itemType = (index == scenesLockBlock.Length - 1) ? EventAlbumBox.AlbumItemType.Spine : EventAlbumBox.AlbumItemType.CG;
			popupPage.importData(petId.ToString(),(index + 1).ToString(),itemType);
            MainGameController.RunningGame.pageManager.PushNewNavPageLayer(popupPage, transform);
        } else {
            PopupAlert.ShowAlertMessage(Localization.Get("eventhsceneslock"), 2);
        }
    }
}
