/*
 * Queues limited event popups and remembers, for each user and event, whether the player ticked it
 * for today. Records are kept in saveNode as {"tick","time"} under a key of user ID plus event id;
 * GetSaveNode loads them from PlayerPrefs, and the popup and ClearEventSave write them back. Add
 * registers events and refreshes their records. ShowAllPopup then walks the list through showNext,
 * with each popup's close handler calling the next step.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class MainPageLimitedEvent : MonoBehaviour
{
    public GameObject prefab;
    public List<BattleBannerSetting> datalist = new List<BattleBannerSetting>();

    /// <summary>
    /// A 1-based count of list items already visited; Resetshow must set it back to 0 before the
    /// list is walked again.
    /// </summary>
    public int nowshownum = 0;
    public SimpleJSON.JSONNode saveNode = SimpleJSON.JSON.Parse("{}");

    public void GetSaveNode()
    {
        SimpleJSON.JSONNode Node = JSON.Parse("{}");
        // With no saved data, the empty object from the field initializer stays in place.
        if (PlayerPrefs.HasKey("LimitedEventSave"))
        {
            Node = JSON.Parse(PlayerPrefs.GetString("LimitedEventSave"));
            saveNode = Node;
        }
    }

    public void Add(BattleBannerSetting item)
    {
        datalist.Add(item);

        PlayerData p = MainGameController.RunningGame.playerInfo;
        string savekey = p.UserID + item.id;
        // A record that has both fields is kept if its day matches today; otherwise it is replaced
        // with tick 0, e.g. a stored time of "14" with today being 15 resets the tick, so the
        // popup shows again.
        if (saveNode[savekey].Count == 2)
        {
            var today = GameTime.Instance.DailyResetTimeOf(MainGameController.RunningGame.playerInfo.LastLoginTime, 18000f, false).Day;
            if (today.ToString() != saveNode[savekey]["time"].Value)
            {
                saveNode.Remove(savekey);
                SimpleJSON.JSONNode Node = JSON.Parse("{}");
                Node["tick"] = 0.ToString();
                Node["time"] = GameTime.Instance.DailyResetTimeOf(MainGameController.RunningGame.playerInfo.LastLoginTime, 18000f, false).Day.ToString();
                saveNode.Add(savekey, Node);
            }
        }
        else
        {
            // There is no complete record yet, so a fresh unticked record for today is added.
            SimpleJSON.JSONNode Node = JSON.Parse("{}");
            Node["tick"] = 0.ToString();
            Node["time"] = GameTime.Instance.DailyResetTimeOf(MainGameController.RunningGame.playerInfo.LastLoginTime, 18000f, false).Day.ToString();
            saveNode.Add(savekey, Node);
        }
    }

    PopupPageContainer.OnCloseDelegate onCloseLastPopup;
    public void ShowAllPopup(PopupPageContainer.OnCloseDelegate onCloseLastPopupDelegate = null)
    {
        onCloseLastPopup = onCloseLastPopupDelegate;
        showNext();
    }

    public void showNext()
    {
        // Example with three items where the second is ticked: the first call shows item 0. Its
        // close calls this again; at nowshownum 2 the item is ticked, so recursion moves on to 3
        // and shows the last item, whose close calls onCloseLastPopup.
        nowshownum++;
        PlayerData p = MainGameController.RunningGame.playerInfo;

        if (nowshownum <= datalist.Count)
        {
            string savekey = p.UserID + datalist[nowshownum - 1].id;
            if (saveNode[savekey]["tick"].AsInt == 0)
            {
                show(nowshownum - 1);
            }
            else
            {
                showNext();
            }
        }
        else if (onCloseLastPopup != null)
        {
            // Once past the end, e.g. when all trailing items are ticked or the list is empty, the
            // final callback runs directly.
            onCloseLastPopup();
        }
    }

    public void Resetshow()
    {
        nowshownum = 0;
    }

    public void show(int datanum)
    {
        GameObject LimitedEventPopup = CommonMethod.ShowPopUpPage(prefab);
        LimitedEventPopupPage LimitedEventPopupComp = LimitedEventPopup.GetComponent<LimitedEventPopupPage>();

        LimitedEventPopupComp.LimitedEventManager = this;
        LimitedEventPopupComp.popupId = datalist[datanum].id;
        LimitedEventPopupComp.PackageTexture.LoadTex(datalist[datanum].imgPath);

        // The last item closes straight into the final callback, and every other item chains to
        // showNext.
        if (datanum + 1 == datalist.Count)
        {
            LimitedEventPopupComp.onCloseDelegate = onCloseLastPopup;
        }
        else
        {
            LimitedEventPopupComp.onCloseDelegate = showNext;
        }
    }

    public void ClearEventSave()
    {
        // Keys are collected first and removed after the loop, because removing from the
        // dictionary while enumerating it would throw.
        List<string> removeKeyList = new List<string>();
        PlayerData p = MainGameController.RunningGame.playerInfo;
        foreach (KeyValuePair<string, SimpleJSON.JSONNode> KeyIter in saveNode.JSONDict)
        {
            bool exist = false;
            for (int i = 0; i < datalist.Count; i++)
            {
                string savekey = p.UserID + datalist[i].id;
                // A key is kept when it has the length of a current item's key and its text after
                // the user ID equals that item's id; e.g. with user "abc" and ids 5 and 12,
                // "abc12" stays and "abc7" is removed.
                if (KeyIter.Key.Length == savekey.Length)
                {
                    if (KeyIter.Key.Substring(p.UserID.Length) == datalist[i].id.ToString())
                    {
                        exist = true;
                        break;
                    }
                }
            }
            if (!exist)
            {
                removeKeyList.Add(KeyIter.Key);
            }
        }
        foreach (string key in removeKeyList)
        {
            saveNode.Remove(key);
        }
        PlayerPrefs.SetString("LimitedEventSave", saveNode.ToString());
        PlayerPrefs.Save();
    }

    public void ClearAllEventSave()
    {
        // Only the stored copy is deleted; saveNode in memory keeps its records.
        if(PlayerPrefs.HasKey("LimitedEventSave"))
        {
            PlayerPrefs.DeleteKey("LimitedEventSave");
        }
    }
}
