/*
 * Holds one shared copy of the client's state for the PVP tower mode and moves the player between
 * its pages. Server replies from the detail, init and reset calls feed SetUp. SetUp fills the
 * difficulty, the level index, the team, the action-point tables, the enemy wave list and the pet
 * pool. The preparation methods read and change that state before InitTowerAPICall sends the pool
 * back. The page-switch methods call the API first and push the next page only in the success
 * callback, so the page opens on fresh data.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using GameEngine_Battle;
using GameEngine_Pet;
using SimpleJSON;
using UnityEngine;

public class PVPTowerManager {
    /// <summary>
    /// Created lazily by the instance getter, and replaced wholesale by Reset.
    /// </summary>
    static PVPTowerManager _instance;

    //遊戲中玩家選擇的難度 0 2 3
    public PVPTowerDifficulty difficulty;

    //遊戲中玩家當前進度的關卡（從第一關開始 1 3 10） 記住 這是當前 當前的從0開始
    public int currentLevel;

    //重置次數
    public int resetCount;

    //遊戲開始否
    public bool hasRecord = false;

    //玩家擁有的已主動選擇的 petpool 裡的 pet 清單 key為serial id
    public Dictionary<string, PetSerializedData_v2> playerPetPool = new Dictionary<string, PetSerializedData_v2>();

    //玩家使用的已主動選擇的 petpoint 清單 key為serial id
    public Dictionary<string, int> playerPetsPoint = new Dictionary<string, int>();

    //玩家使用的已主動選擇的 godpoint 清單 key為serial id
    public Dictionary<string, int> playerGodsPoint = new Dictionary<string, int>();

    //玩家當前戰隊
    public PlayerBattleTeam playerTeam = new PlayerBattleTeam();

    //戰鬥列表
    public List<PVPBattleInfo> battleList = new List<PVPBattleInfo>();

    //當前可下戰書難度 0 普通 1 困難 2 地獄
    public PVPTowerDifficulty challengableLevel;

    //寵物行動點最大值
    public int petMaxActionPoint = 5;

    //-----------------------------------

    public static PVPTowerManager instance {
        get {
            if (_instance == null) {
                _instance = new PVPTowerManager();
            }
            return _instance;
        }
    }

    /// 呼叫initapi用來清空之前戰貼制定的k-v
    public static void Reset() {
        // A new object starts with empty dictionaries and lists, so every value parsed before is
        // dropped, including action points that SetUp would otherwise keep.
        _instance = new PVPTowerManager();
    }

    /// <summary>
    /// Applies a tower detail or init reply. With no "difficulty" key only hasRecord and
    /// eligible_difficulty are touched, and every other field keeps its earlier value.
    /// </summary>
    public void SetUp(JSONNode node) {
        if (node["difficulty"] == null) {
            this.hasRecord = false;
        }
        else {
            // A run counts as in progress only when both the team and the wave data are present.
            this.hasRecord = (node["my_team"] != null && node["waves"] != null);
            this.difficulty = (PVPTowerDifficulty)node["difficulty"].AsInt;
            // The stored level is one past the completed count. For example, completed_level 2
            // gives currentLevel 3, which GetEnemyCurrentHP and getOpponentId then use to pick an
            // entry from battleList.
            this.currentLevel = node["completed_level"].AsInt + 1; //0 for none 1 for first level
            this.resetCount = node["reset_count"].AsInt;

            //解析player team
            if (playerTeam == null) {
                // Reached only if something set playerTeam to null, because the field starts with
                // a new team.
                playerTeam = new PlayerBattleTeam(node["previous_pet_list"], node["previous_god_list"], null, null);
            }
            else {
                playerTeam.UpdateTeam(node["previous_pet_list"], node["previous_god_list"], null, null);
            }
            PlayerData playerInfo = MainGameController.RunningGame.playerInfo;

            // Appends only the listed serial ids the player still owns. Unknown ids are skipped
            // silently.
            if (node["previous_pet_list"] != null) {
                foreach (JSONNode petSerialIdNode in node["previous_pet_list"].AsArray) {
                    string petSerialId = petSerialIdNode.Value;
                    if (playerInfo.PetList.ContainsKey(petSerialId)) {
                        playerTeam.PetList.Add(playerInfo.PetList[petSerialId]);
                    }
                }
            }
            //pet_god 是空的 ""
            string petGodSerialId = node["previous_pet_god"].Value;
            if (!string.IsNullOrEmpty(petGodSerialId) && playerInfo.GodPetList.ContainsKey(petGodSerialId)) {
                playerTeam.GodList.Add(playerInfo.GodPetList[petGodSerialId]);
            }

            // 解析 actionpoint
            foreach (JSONNode petNode in node["my_team"]["pets"].AsArray.Childs) {
                string petSerialId = petNode["pet_serial_id"].Value;
                int battlePoint = petNode["battle_energy"].AsInt;
                if (playerPetsPoint.ContainsKey(petSerialId)) {
                    playerPetsPoint[petSerialId] = battlePoint;
                }
                else {
                    playerPetsPoint.Add(petSerialId, battlePoint);
                }
            }

            foreach (JSONNode godNode in node["my_team"]["pet_gods"].AsArray.Childs) {
                string godId = godNode["pet_god_id"].Value;
                int battlePoint = godNode["battle_energy"].AsInt;
                if (playerGodsPoint.ContainsKey(godId)) {
                    playerGodsPoint[godId] = battlePoint;
                }
                else {
                    playerGodsPoint.Add(godId, battlePoint);
                }
            }

            //解析pool
            {
                // Rebuilds the wave list on every call. Each entry's index is its position in
                // "waves", and getOpponentId matches that index against currentLevel.
                JSONNode[] enemyTeamArray = node["waves"].AsArray.Childs.ToArray();

                this.battleList = new List<PVPBattleInfo>();
                for (int i = 0; i < enemyTeamArray.Length; i++) {
                    this.battleList.Add(new PVPBattleInfo(i, enemyTeamArray[i]));
                }

                // Pets in my_team that the player no longer owns are skipped, like the guarded
                // loop above.
                var poolPets = node["my_team"]["pets"].AsArray.Childs.Where(x => playerInfo.PetList.ContainsKey(x["pet_serial_id"].Value)).Select<JSONNode, PetSerializedData_v2>(x => MainGameController.RunningGame.playerInfo.PetList[x["pet_serial_id"].Value]);
                // ToDictionary throws if two pool pets share a serial id. The new dictionary
                // replaces any pool the player picked locally.
                playerPetPool = poolPets.ToDictionary<PetSerializedData_v2, string>(x => x.SerialPetData.SerialId);
            }
        }

        // Read whether or not a run exists, so the selectable difficulty updates even with no
        // record.
        if (node["eligible_difficulty"] != null) {
            this.challengableLevel = (PVPTowerDifficulty)node["eligible_difficulty"].AsInt;
        }
    }

    #region 戰鬥進備

    /// <summary>
    /// Replaces the pool with the given ids, keeping only pets the player owns. A repeated id
    /// overwrites the same entry, so the pool never holds duplicates.
    /// </summary>
    public void UpdatePlayerPetPool(List<string> petSerializeIdList) {
        this.playerPetPool.Clear();
        for (int i = 0; i < petSerializeIdList.Count; i++) {
            string petSerialId = petSerializeIdList[i];
            PetSerializedData_v2 pet = MainGameController.RunningGame.playerInfo.PetList.ContainsKey(petSerialId) ? MainGameController.RunningGame.playerInfo.PetList[petSerialId] : null;
            if (pet != null) {
                this.playerPetPool[petSerialId] = pet;
            }
        }
    }

    /// <summary>
    /// A battle is refused only when the team has no pets.
    /// </summary>
    public bool CanBattle() {
        if (playerTeam.PetList.Count == 0) {
            return false;
        }
        for (int i = 0; i < playerTeam.PetList.Count; i++) {
        }

        return true;
    }

    /// <summary>
    /// 小怪打完中可直接退出中途其餘出戰就不顯示（顯示最大HP），打過怪就顯示小怪當前hp
    /// </summary>
    /// <returns></returns>
    public int GetEnemyCurrentHP() {
        // Indexes battleList directly by currentLevel, which must be below battleList.Count. A
        // wave whose fullHP is zero or less reports 0 HP instead of its currentHP.
        PVPBattleInfo enemy = battleList[currentLevel];
        if (enemy.fullHP <= 0) {
            return 0;
        }
        else {
            return battleList[currentLevel].currentHP;
        }
    }

    /// <summary>
    /// Replaces the whole pet point table with the node's key/value pairs, read as integers.
    /// </summary>
    public void UpdatePlayerPetsPoint(JSONNode node) {
        playerPetsPoint.Clear();
        foreach (KeyValuePair<string, JSONNode> pair in node.JSONDict) {
            playerPetsPoint[pair.Key] = pair.Value.AsInt;
        }
    }

    public void UpdatePlayerPetPoint(string petSerializeId, int point = 0) {
        // Negative points are clamped, so -3 is stored as 0.
        if (point <= 0) point = 0;
        this.playerPetsPoint[petSerializeId] = point;
    }

    /// <summary>
    /// Unknown ids count as 0 points, so they fail PetCanJoinTeam whenever the cost is above 0.
    /// </summary>
    public int GetTargetPetActionPoint(string petSerializeId) {
        if (playerPetsPoint.ContainsKey(petSerializeId)) {
            return playerPetsPoint[petSerializeId];
        }
        return 0;
    }

    public bool PetCanJoinTeam(string petSerializeId) {
        // A pet may join only if its points are at least the server's per-battle cost. For
        // example, 3 points against a cost of 1 passes.
        return GetTargetPetActionPoint(petSerializeId) >= ServerSettingManager.Instance.pvpTowerPetActionCost;
    }

    /// <summary>
    /// Same replace-all behavior as UpdatePlayerPetsPoint, but for the god table keyed by god id.
    /// </summary>
    public void UpdatePlayerGodsPoint(JSONNode node) {
        playerGodsPoint.Clear();
        foreach (KeyValuePair<string, JSONNode> pair in node.JSONDict) {
            playerGodsPoint[pair.Key] = pair.Value.AsInt;
        }
    }

    public void UpdatePlayerGodPoint(string godId, int point = 0) {
        if (point <= 0) point = 0;
        this.playerGodsPoint[godId] = point;
    }

    /// <summary>
    /// Missing god ids count as 0 points.
    /// </summary>
    public int GetTargetGodActionPoint(string godId) {
        if (playerGodsPoint.ContainsKey(godId)) {
            return playerGodsPoint[godId];
        }
        return 0;
    }

    public bool GodCanJoinTeam(string godId) {
        // Gods are checked against the same pet action cost setting as pets.
        return GetTargetGodActionPoint(godId) >= ServerSettingManager.Instance.pvpTowerPetActionCost;
    }

    /// <summary>
    /// Opens the summon list in backpack mode and hands it the current pool values as its starting
    /// selection.
    /// </summary>
    public void SwtichToSelectPetPoolPage() {
        var summonList = MainSceneController.Instance.GetSummonList(false);
        var backpackPage = summonList.GetComponent<CharacterBackpackPage>();

        MainGameController.RunningGame.pageManager.PushNewNavPageLayer(backpackPage, null, true);
        //0630為了修復點他變說非戰鬥編組時點搜索 列清單跳選角介面時的SummonList的pageL
        backpackPage.StartupUIMode = NavBar.Instance.UIMode;
        backpackPage.SetupPVPTowerPetPoolMode(this.playerPetPool.Values.ToList());
    }

    public void SwitchToBattleReadyPage(PVPBattleInfo info) {
        BattleObject battleObject = new BattleObject();
        // The stage name shows currentLevel + 1.
        battleObject.BattleName = Localization.Format("PVPTowerStageName", currentLevel + 1);
        battleObject.OpponentUserId = info.playerData.UserID;
        battleObject.BattleNumber = "9998";
        battleObject.IsPVPBattle = battleObject.IsPVPTower = true;
        battleObject.Meta.OpponentData = info.playerData;
        BattleManager.PrepareBattle(battleObject, null);

        // Sets the battle mode before pushing the team arrangement page.
        MainGameController.RunningGame.playerInfo.currentBattleMode = PlayerData.PlayerBattleMode.PVP_TOWER;
        TeamArrangementPage.PushPage(TeamArrangementPage.TeamPageMode.PVP_Tower, true);
    }

    //用在山洞主頁提示
    public void SwithcToModeSelectPage() {
        // Below the unlock level the player only gets an alert. isPetEventClick is cleared so the
        // main page accepts the next click.
        if (MainGameController.RunningGame.playerInfo.Level < ServerSettingManager.Instance.pvpTowerNormalUnlockLevel) {
            MainPageController.instance.isPetEventClick = false;
            PopupAlert.ShowAlertMessage(Localization.Format("tipsStringFormat_rank", ServerSettingManager.Instance.pvpTowerNormalUnlockLevel.ToString()), 2f, "ff0000");
            return;
        }

        // hasRecord is tested inside the callback, after SetUp has applied the new reply, so the
        // choice between the tower page and the difficulty page uses current data.
        RefreshTowerInfo(() => {
            //遊戲中就跳過困難度選擇page
            if (hasRecord) {
                var towerPage = (UnityEngine.Object.Instantiate(Resources.Load("Prefabs/PageControllers/PVPTowerUI/PVPTowerPage")) as GameObject).GetComponent<PVPTowerPage>();
                towerPage.testShow(PVPTowerManager.instance.battleList.Count);
                MainGameController.RunningGame.pageManager.PushNewNavPageLayer(towerPage, null, true);
            }
            else {
                var difficultyPage = (UnityEngine.Object.Instantiate(Resources.Load("Prefabs/PageControllers/PVPTowerUI/PVPTowerDifficluty")) as GameObject).GetComponent<PVPTowerDifficultySelection>();
                MainGameController.RunningGame.pageManager.PushNewNavPageLayer(difficultyPage, null, true);
            }
        });
    }

    #endregion 戰鬥進備

    #region API

    /// 這個api才會去刷新選定的action point
    public void InitTowerAPICall(Action whenDone) {
        // Sends the chosen difficulty and the serial ids of the pool pets as a JSON array.
        Hashtable hashtable = new Hashtable();
        JSONNode tempJSONNode = JSON.Parse("[]");

        foreach (KeyValuePair<string, PetSerializedData_v2> kvp in PVPTowerManager.instance.playerPetPool) {
            tempJSONNode.Add(kvp.Value.SerialId);
        }

        hashtable.Add("difficulty", (int)PVPTowerManager.instance.difficulty);
        hashtable.Add("pet_serial_id_list", tempJSONNode);

        Utility.showLoadingIndicator(false, 0f);
        APIRequest request = new APIRequest(APIPath.PVPTower_InitTower, NetworkHandler.HTTP_METHOD_POST, hashtable);
        APIRequester.Instance.SendAPIRequestWithResponse(request, delegate (JSONNode responseJSONNode) {
            Utility.hideHalfLoadingIndicator();
            // The init reply goes through SetUp, so the manager's state is replaced by what the
            // server returns.
            SetUp(responseJSONNode);
            if (whenDone != null)
                whenDone();
        }, delegate (WWW www, APIError error) {
            //居然沒處理error
            Utility.hideHalfLoadingIndicator();
        });
    }

    /// <summary>
    /// Fetches the current tower state with a GET and applies it through SetUp before calling
    /// whenDone. whenDone runs only on success.
    /// </summary>
    public void RefreshTowerInfo(Action whenDone) {
        Hashtable hashtable = new Hashtable();

        APIRequest request = new APIRequest(APIPath.PVPTower_GetDetail, NetworkHandler.HTTP_METHOD_GET, hashtable);
        Utility.showLoadingIndicator(false, 0f);
        APIRequester.Instance.SendAPIRequestWithResponse(request, delegate (JSONNode responseJSONNode) {
            Utility.hideHalfLoadingIndicator();
            SetUp(responseJSONNode);
            if (whenDone != null)
                whenDone();
        }, delegate (WWW www, APIError error) {
            //居然沒處理error
            Utility.hideHalfLoadingIndicator();
            // On failure whenDone never runs, so only the click flag is reset here.
            MainPageController.instance.isPetEventClick = false;
        });
    }

    /// <summary>
    /// Sends the gem cost. The success reply is not passed to SetUp, and the difficulty selection
    /// page is opened instead.
    /// </summary>
    public void ResetTowerBattle(int cost) {
        Hashtable hashtable = new Hashtable();
        hashtable.Add("gem_cost", cost);

        APIRequest request = new APIRequest(APIPath.PVPTower_ResetBattle, NetworkHandler.HTTP_METHOD_POST, hashtable);
        Utility.showLoadingIndicator(false, 0f);
        APIRequester.Instance.SendAPIRequestWithResponse(request, delegate (JSONNode responseJSONNode) {
            Utility.hideHalfLoadingIndicator();
            var difficultyPage = (UnityEngine.Object.Instantiate(Resources.Load("Prefabs/PageControllers/PVPTowerUI/PVPTowerDifficluty")) as GameObject).GetComponent<PVPTowerDifficultySelection>();
            MainGameController.RunningGame.pageManager.PushNewNavPageLayer(difficultyPage, null, true);
            // Back from the difficulty page after a reset goes to the main page instead of the
            // previous layer.
            difficultyPage.backButtonHandler = () => {
                MainSceneController.Instance.OnClick_PageMain();
            };
        }, delegate (WWW www, APIError error) {
            //居然沒處理error
            Utility.hideHalfLoadingIndicator();
        });
    }

    /// <summary>
    /// Uses three outcomes. Success returns the parsed "reward". Error calls onError. The third
    /// callback receives a modified-data node holding the draw count and the already drawn items.
    /// </summary>
    public void DrawCardReward(int cost, int count, Action<RewardData> onComplete, Action onError, Action<int, List<RewardData>> onModified) {
        Hashtable hashtable = new Hashtable();
        hashtable.Add("cost", cost);
        hashtable.Add("draw_count", count);

        APIRequest request = new APIRequest(APIPath.PVPTower_CardDraw, NetworkHandler.HTTP_METHOD_POST, hashtable);
        Utility.showLoadingIndicator(false, 0f);
        APIRequester.Instance.SendAPIRequestWithResponse(request, delegate (JSONNode responseJSONNode) {
            Utility.hideHalfLoadingIndicator();
            RewardData rewardData = new RewardData(responseJSONNode["reward"]);
            if (onComplete != null)
                onComplete(rewardData);
        }, delegate (WWW www, APIError error) {
            Utility.hideHalfLoadingIndicator();
            //居然沒處理error
            if (onError != null)
                onError();
        }, delegate (JSONNode modifiedDataNode) {
            Utility.hideHalfLoadingIndicator();
            if (onModified != null) {
                int drawCount = modifiedDataNode["draw_count"].AsInt;
                List<RewardData> drawnItems = new List<RewardData>();
                // Each entry of drew_item_list becomes one RewardData, in server order.
                foreach (JSONNode node in modifiedDataNode["drew_item_list"].AsArray) {
                    drawnItems.Add(new RewardData(node));
                }

                onModified(drawCount, drawnItems);
            }
        });
    }

    #endregion API

    #region Provider

    /// <summary>
    /// Finds the wave by its stored index, not by list position, and returns that wave's user id.
    /// </summary>
    public string getOpponentId() {
        return battleList.FirstOrDefault(x => x.index == currentLevel).userId;
    }

    #endregion Provider

    #region Animation

    #endregion Animation

    #region Action

    public void ShowGamePlay() {
        // Shows the rules text in a scrolling popup. The member selection page uses it as its
        // instruction button handler.
        Utility.ShowScrollAlertMessageBox(Localization.Get("PVPTower"), Localization.Get("PVPTower_Instruction"), "");
    }

    #endregion Action
}
