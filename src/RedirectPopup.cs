/*
 * Shows a popup for one reward: its icon, name and owned amount, plus one cell for each place it
 * can be obtained. setupPopup fills the header by reward type, then walks a sorted copy of the
 * RedirectData's systems and calls AddCell for each target. AddCell names every cell with a sort
 * key, so the grid's alphabetic sorting sets the final order, and RefreshGrid lays out the grid
 * after the frame ends. If the game is restoring this popup after a pet quality-up battle,
 * setupPopup then finds the cell for that battle and either re-enters the battle or ends the
 * restore. RefreshItemAfterSweep reads the data stored by setupPopup, so it must run after
 * setupPopup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GameEngine_Battle;
using GameEngine_Pet;
using System.Linq;

public class RedirectPopup : PopupPageContainer
{
    /// <summary>
    /// Set in Awake, so it points to the most recently awakened popup.
    /// </summary>
    public static RedirectPopup instance;

    [Header("Redirect Popup")]
    public GameObject redirectCellPrefab;
    public RewardIconController rewardIcon;
    public UILabel rewardName;
    public UILabel rewardQuantity;

    [SerializeField]
    private UIScrollView scrollView;
    [SerializeField]
    private UIGrid grid;
    [SerializeField]
    private SymeniaDragScrollView dragView;
    /// <summary>
    /// AddCell appends to this list, and setupPopup does not clear it, so calling setupPopup again
    /// adds cells after the existing ones. Its count also sets each new cell's starting position
    /// and whether the empty label shows.
    /// </summary>
    [SerializeField]
    private List<RedirectCell> cellList;

    /// <summary>
    /// Visible only while no cell has been added.
    /// </summary>
    public UILabel lb_noGetWay;

    /// <summary>
    /// Stored by setupPopup so that RefreshItemAfterSweep can rebuild the RewardData later.
    /// </summary>
    RedirectData data;

    protected void Awake()
    {
        // The static reference is set before base.Awake runs.
        instance = this;
        base.Awake();
    }

    protected void Start()
    {
        base.Start();

        // The drag collision box is resized after the base Start has run.
        dragView.resizeCollisionBox();
    }

    protected void Update()
    {
        base.Update();
    }

    public void setupPopup(RedirectData data, System.Collections.Hashtable reDirectInfo = null)
    {
        RewardData rd = new RewardData(data.assetTypeKey, data.assetID);
        rewardIcon.SetupRewardData(rd);
        // The icon's own amount label is hidden; the owned count is shown in rewardQuantity
        // instead.
        rewardIcon.CommonAmountLabel.gameObject.SetActive(false);

        bool isLightBoard = false;
        switch (data.assetTypeKey)
        {
            case RewardType.Item:
                // The item's count comes from the player's itemDict and shows "0" when the item is
                // not owned.
                ItemData iData = rd.Setting as ItemData;
                if (rewardQuantity != null && MainGameController.RunningGame.playerInfo.itemDict.ContainsKey(iData.Item_id))
                {
                    rewardQuantity.text = MainGameController.RunningGame.playerInfo.itemDict[iData.Item_id].ItemQTY.ToString();
                }
                else if (rewardQuantity != null)
                {
                    rewardQuantity.text = "0";
                }
                rewardName.text = iData.ItemName;
                break;
            case RewardType.PetFragment:
            case RewardType.Pet:
                // For pets and pet fragments, starSoul is shown as the quantity.
                CharacterBaseInfo_v2 pData = RewardData.FindPetDataByRewardData(rd);
                rewardName.text = pData.Name;
                if (rewardQuantity != null)
                {
                    rewardQuantity.text = pData.starSoul.ToString();
                }
                break;
            case RewardType.GodPet:
            case RewardType.GodFragment:
                // God rewards set only the name; the quantity label keeps whatever text it had.
                GodBaseInfo gData = RewardData.FindGodDataByRewardData(rd);
                rewardName.text = gData.Name;
                break;
            case RewardType.Glyph:
                GlyphInfo gly = InfoManagerOf<GlyphInfo>.instance.Get(data.assetID);
                rewardName.text = gly.name;
                break;
            case RewardType.GameCurrency:
                GameCurrencySetting gcs = null;
                if (ServerSettingManager.Instance.dict_GameCurrencySetting.ContainsKey(data.assetID))
                {
                    gcs = ServerSettingManager.Instance.dict_GameCurrencySetting[data.assetID];
                }
                // gcs stays null when the currency id is not in the settings, and the name is left
                // blank.
                rewardName.text = gcs != null ? gcs.name : string.Empty;
                break;
            // These types, and any type not listed, leave both the name and the quantity
            // untouched.
            case RewardType.GodSpiritPoint:
                break;
            case RewardType.PVPTowerPoint:
                break;
            default:
                break;
        }
        this.data = data;
        // A copy is sorted so the order of data.systemIDList is not changed. Sort follows the
        // enum's underlying values, but the order on screen comes from the cell names.
        List<GameSystem> sortedSystemIDList= new List<GameSystem>(data.systemIDList);
        sortedSystemIDList.Sort();
        foreach (GameSystem sys in sortedSystemIDList)
        {
            switch (sys)
            {
                case GameSystem.BATTLE:
                    {
                        // This list also holds ClockTower battles. Subsystem "1" is passed
                        // through, while any other subsystem falls back to AddCell's default of
                        // "0".
                        List<RedirectBattleInfo> list = data.redirectedBattleList;
                        foreach (RedirectBattleInfo item in list)
                        {
                            if (item.subSystem != "1")
                            {
                                AddCell(sys, reDirectInfo, item);
                            }
                            else
                            {
                                AddCell(sys, reDirectInfo, item, item.subSystem);
                            }
                        }
                    }
                    break;
                default:

                    // A listed system with no time-slot entry still gets one cell, with subsystem
                    // "0" and no time-slot data.
                    if (data.systemTimeSlot.ContainsKey(sys))
                    {
                        foreach (KeyValuePair<string, List<RedirectData.TimeSlotData>> pairs in data.systemTimeSlot[sys])
                        {
                            // A parameter whose list is empty gets one cell with no TimeSlotData
                            // (see the else branch).
                            if (pairs.Value.Count > 0)
                            {
                                foreach (RedirectData.TimeSlotData tsd in pairs.Value)
                                {
                                    bool isAdd = false;

                                    if (!isAdd || tsd.timeslot.Count != 0)
                                    {
                                        // Every system except Summon gets one cell per
                                        // TimeSlotData, whether or not its windows are open now.
                                        if (sys != GameSystem.Summon)//召唤不管邮差设置，以自己为准
                                        {
                                            AddCell(sys, reDirectInfo, null, pairs.Key, tsd);
                                        }
                                        else
                                        {
                                            // For Summon, a TimeSlotData with no windows adds a
                                            // cell, and the break then skips the remaining entries
                                            // under this parameter key.
                                            if (tsd.timeslot != null && tsd.timeslot.Count == 0)
                                            {
                                                AddCell(sys, reDirectInfo, null, pairs.Key, tsd);
                                                break;
                                            }
                                            bool isBreak = false;
                                            // Windows are checked against server time; the start
                                            // is inclusive and the end is exclusive. For example,
                                            // a window from 10:00 to 12:00 no longer matches at
                                            // 12:00 exactly.
                                            var nowDate = GameTime.Instance.ServerTime;

                                            for (int j = 0; j < tsd.timeslot.Count; j++)
                                            {
                                                if (nowDate >= tsd.timeslot[j].startDateTime && nowDate < tsd.timeslot[j].endDateTime)
                                                {
                                                    AddCell(sys, reDirectInfo, null, pairs.Key, tsd);

                                                    isBreak = true;
                                                    break;
                                                }
                                            }

                                            // After the first open window adds a cell, the
                                            // remaining TimeSlotData under this key are skipped,
                                            // so Summon gets at most one cell per parameter key.
                                            if (isBreak)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    if (tsd.timeslot.Count == 0)
                                    {
                                        isAdd = true;
                                    }
                                }
                            }
                            else
                            {
                                AddCell(sys, reDirectInfo, null, pairs.Key);
                            }
                        }
                    }
                    else
                    {
                        AddCell(sys, reDirectInfo, null, "0");
                    }
                    break;
            }
        }

        // The grid orders children by GameObject name, which is the "[system]stage" key built in
        // AddCell.
        grid.sorting = UIGrid.Sorting.Alphabetic;

        // Layout is deferred to the end of the frame so the cells created above are in place
        // before Reposition runs.
        StartCoroutine(RefreshGrid());

        // This runs only when the pending restore targets this popup. A stored "battle" entry is
        // matched by battle_id against the battle cells.
        if (MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.Pet_QualityUp_RedirectPopup)
        {
            if ((MainGameController.RunningGame.RestorePageAction.Info != null) && MainGameController.RunningGame.RestorePageAction.Info.ContainsKey("battle"))
            {
                BattleObject battleObject = MainGameController.RunningGame.RestorePageAction.Info["battle"] as BattleObject;
                foreach (RedirectCell cell in cellList)
                {
                    if (cell.battleRedirectedData != null && cell.battleRedirectedData.battle_id.Equals(battleObject.BattleId))
                    {
                        // The "battle" entry is removed once it is matched. "isRetry" defaults to
                        // false when it is absent.
                        MainGameController.RunningGame.RestorePageAction.Info.Remove("battle");
                        bool isRetry = false;
                        if (MainGameController.RunningGame.RestorePageAction.Info.Contains("isRetry"))
                        {
                            isRetry = (bool)MainGameController.RunningGame.RestorePageAction.Info["isRetry"];
                        }
                        if (isRetry)
                        {
                            // On retry, the battle is entered again using the remaining restore
                            // info.
                            enterBattle(battleObject, MainGameController.RunningGame.RestorePageAction.Info);
                        }
                        else
                        {
                            MainGameController.RunningGame.RestorePageActionEnd();
                        }
                    }
                }
            }
            else
            {
                // With no stored battle, the restore simply ends. When a battle is stored but no
                // cell matches it, neither branch runs and the restore action is left as it is.
                MainGameController.RunningGame.RestorePageActionEnd();
            }
        }
    }

    /// <summary>
    /// Reposition applies the alphabetic order and replaces the provisional positions; the scroll
    /// view then goes back to its start.
    /// </summary>
    public IEnumerator RefreshGrid()
    {
        yield return new WaitForEndOfFrame();
        grid.Reposition();
        scrollView.ResetPosition();
    }

    /// <summary>
    /// Builds one cell whose GameObject name is "[system key]stage key". Because the grid sorts by
    /// that name, the keys decide the order on screen.
    /// </summary>
    public void AddCell(GameSystem sys, System.Collections.Hashtable redirectInfo = null, RedirectBattleInfo battleInfo = null, string subSystem = "0", RedirectData.TimeSlotData timeSlotData = null)
    {
        GameObject o_cell = Instantiate(redirectCellPrefab);
        if (o_cell != null)
        {
            string sysNameSortKey = string.Empty;
            string stageNameSortKey = string.Empty;
            switch (sys)
            {
                // Summon uses "A", EventShop "B" and Mall "C", so they come first. Battles use K,
                // L, M or N, and every other system uses "Z", which puts it last.
                case GameSystem.Summon:
                    sysNameSortKey = "A";
                    break;
                case GameSystem.Mall:
                    sysNameSortKey = "C";
                    break;
                case GameSystem.EventShop:
                    sysNameSortKey = "B";
                    break;
                case GameSystem.BATTLE: //DONT REMOVE THIS LINE
                    {
                        if (battleInfo != null)
                        {
                            // Chapter "998" adds a "K" prefix. Coop battles, when
                            // Config.coopEnable is on, then add "L"; all other battles add "N". So
                            // a PvP coop battle is "[KL]" and a plain battle is "[N]".
                            if (battleInfo.chapter_id.Equals("998"))
                            {//pvp檢查
                                sysNameSortKey = "K"; 
                            }
                            if (battleInfo.battle_type.Equals("coop") && Config.coopEnable)
                            {
                                sysNameSortKey += "L";
                            }
                            else
                            {
                                sysNameSortKey += "N";
                            }
                        }
                        else
                        {
                            // A BATTLE cell with no battle info gets "M", which places it between
                            // coop and plain battles.
                            sysNameSortKey = "M";
                        }
                    }
                    break;
                default:
                    sysNameSortKey = "Z";
                    break;
            }

            if (battleInfo != null)
            {
                int chapterId = 0;
                // Chapter ids above 10000 get an "h" prefix, which keeps them apart from the keys
                // that are all digits.
                if (int.TryParse(battleInfo.chapter_id, out chapterId))
                {
                    if (chapterId > 10000)
                    {
                        stageNameSortKey = "h";
                    }
                }
                // PadLeft only sets a minimum width and never cuts a string. For example, chapter
                // "3", stage_position "12" and battle "105" give "03", "0012" and "00000105",
                // joined as "03001200000105".
                stageNameSortKey += battleInfo.chapter_id.PadLeft(2, '0'); // just make sure the sort string is alphabetic, pad to 2 digits
                stageNameSortKey += battleInfo.stage_position.PadLeft(4, '0');//把id補足四位，確保戰役位置是讀小數位
                stageNameSortKey += battleInfo.battle_id.PadLeft(8, '0');//把id補足八位，確保戰役位置是讀個位數起

            }

            // The count is read before this cell is added, so cells start 105 units apart until
            // RefreshGrid repositions them.
            var cellCount = cellList.Count;
            o_cell.name = string.Format("[{0}]{1}", sysNameSortKey, stageNameSortKey);
            // After the cell is parented to the grid, its scale is reset to one.
            o_cell.transform.parent = grid.transform;
            o_cell.transform.localPosition = new Vector3(0, 105 * cellCount, 0);
            o_cell.transform.localScale = Vector3.one;

            RedirectCell cell = o_cell.GetComponent<RedirectCell>();
            if (cell != null)
            {
                // Battle cells use the battle overload. Subsystem "1" is passed through, and any
                // other subsystem is sent as "0".
                if (sys == GameSystem.BATTLE || sys == GameSystem.ClockTower)
                {
                    if (battleInfo != null)
                    {
                        if (subSystem == "1")
                        {
                            cell.setupCell(battleInfo, redirectInfo, sys, subSystem);
                        }
                        else
                        {
                            cell.setupCell(battleInfo, redirectInfo, sys, "0");
                        }
                    }
                    else
                    {
                        cell.setupCell(sys, redirectInfo, subSystem, timeSlotData);
                    }
                }
                else
                {
                    cell.setupCell(sys, redirectInfo, subSystem, timeSlotData);
                }
                // Lets the cell close this popup.
                cell.closePopUp = closePopup;
                cellList.Add(cell);
            }

        }

        // This runs even when no cell was created, so the empty label always matches the list's
        // count.
        lb_noGetWay.gameObject.SetActive(cellList.Count <= 0);
    }

    void closePopup()
    {
        OnClose();
    }

    /// <summary>
    /// CheckAPBeforeBattle is added to this GameObject if it is missing. The callback checks AP
    /// again before preparing the battle and opening friend selection, and does nothing if AP is
    /// still too low.
    /// </summary>
    void enterBattle(BattleObject battleObject, System.Collections.Hashtable info)
    {
        int needAP = battleObject.Meta.ApCost;
        CheckAPBeforeBattle ca = NGUITools.AddMissingComponent<CheckAPBeforeBattle>(gameObject);

        ca.CheckAP(needAP, () => {
            PlayerData playerData = MainGameController.RunningGame.playerInfo;
            if (playerData.APAmount >= needAP)
            {
                BattleManager.PrepareBattle(battleObject, info);
                FriendSelectionPage.PushPage(battleObject);
            }
        });
    }

    /// <summary>
    /// The item count is updated only when the item is in itemDict; unlike setupPopup, it is not
    /// reset to "0". Reward types other than items and pets are not refreshed.
    /// </summary>
    public void RefreshItemAfterSweep()
    {
        RewardData rd = new RewardData(data.assetTypeKey, data.assetID);
        if (rd.RewardType == RewardType.Item)
        {
            ItemData iData = rd.Setting as ItemData;
            if (rewardQuantity != null && MainGameController.RunningGame.playerInfo.itemDict.ContainsKey(iData.Item_id))
            {
                rewardQuantity.text = MainGameController.RunningGame.playerInfo.itemDict[iData.Item_id].ItemQTY.ToString();
            }
        }
        else if (rd.RewardType == RewardType.Pet || rd.RewardType == RewardType.PetFragment)
        {
            CharacterBaseInfo_v2 pData = RewardData.FindPetDataByRewardData(rd);
            rewardName.text = pData.Name;
            if (rewardQuantity != null)
            {
                rewardQuantity.text = pData.starSoul.ToString();
            }
        }
    }
}
