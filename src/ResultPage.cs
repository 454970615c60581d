/*
 * Runs a battle result screen. Start fills the player's level and experience display from a
 * rank-up JSON node, or from the current player data when there is no node. It then shows or hides
 * panels by battle kind (PVP tower, PVP, or a stage battle with missions), starts the coin
 * count-up and reports the result to the activity stream. A chain of coroutines follows in a fixed
 * order: a short delay, the experience bar with any level-ups, a max-rank check, the reward icons
 * and secret shop label, and finally a rank-up popup, a friend prompt or the buttons. The last
 * steps are timed by Update, which polls two flag-and-deadline pairs. Callers must set the public
 * amounts, rewards, IsWin and UserRankUpNode before Start reads them, and hook OnConfirmed and
 * OnRetry.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using SimpleJSON;
using GameEngine_Pet;
using GameEngine_Battle;
using LitJson;

/// <summary>
/// Unity calls Start once and Update each frame. Every other step is started from Start's coroutine
/// chain or from button and popup callbacks.
/// </summary>
public class ResultPage : MonoBehaviour
{
    /// <summary>
    /// Panel roots that Start switches by battle kind. PVP shows the score and rank objects and
    /// hides the exp and coin ones, and PVP tower hides exp and coins.
    /// </summary>
    public GameObject addExpObj;
    public GameObject addCoinsObj;
    public GameObject addPVPScoreObj;
    public GameObject addPVPRankingObj;
    public GameObject _pvpRankObj;

    /// <summary>
    /// Written only in PVP battles, by AdjustPointBar and AdjustRankIcon.
    /// </summary>
    public UIProgressBar m_PointBar;
    public UILabel m_PointLabel;
    public RankIconModule m_ModRankIcon;
    
    public UILabel addExpLabel;
    public GameObject _rewardsObj;
    public GameObject _suggestionObj;
    public RankIconModule addScoreRankIcon;
    public UILabel addCoinsLabel;
    public UILabel addCoinsExtra;
    public UILabel addPVPScoreLabel;
    public UILabel addBigPVPScoreLabel;
    public UILabel addPVPRankingLabel;
    public UILabel addPVPHonorLabel;
    public UILabel levelLabel;
    /// <summary>
    /// Set writes a value at once, while SetNumberTo counts up to it; _expBarProgressAnimation uses
    /// the counting form.
    /// </summary>
    public NumberLabel _currentExpLabel;
    public NumberLabel _addExpLabel;
    public UILabel _nextLevelExpLabel;
    public UILabel _retryAPCostLabel;
    public AnimatedProgressBar _expBar;
    public UIGrid _rewardGrid;
    public UIGrid _petsGrid;
    public UIGrid _missionResultsGrid;
    public UIGrid _btnsGrid;
    /// <summary>
    /// Cells placed in advance and filled in mission order. Missions beyond this list's count are
    /// not shown, and ShowFragmentCollectTips later reads the cells' Status.
    /// </summary>
    public List<MissionResultCell> _missionResults;
    public GameObject _itemIconPrefab;
    public GameObject _missonResultCellPrefab;
    public GameObject _fragmentCollectTipsPrefab;
    public GameObject slash;

    public UIWidget button1;
    public UIWidget button2;

    public GameObject _confirmBtn;
    public GameObject _retryBtn;

    /// <summary>
    /// Double-click guards. showConfirmButton resets both to false when it reveals the buttons.
    /// </summary>
    public bool clickedConfirm = false;
    public bool clickedRetry = false;

    public UILabel StageNameLabel;
    public UILabel StageNumberLabel;
  

    public delegate void OnResultPageConfirmed();
    /// <summary>
    /// OnConfirmed is called at most once, behind the clickedConfirm guard. OnRetry is set to null
    /// after its first call, so a retry fires only once.
    /// </summary>
    public OnResultPageConfirmed OnConfirmed;
    public OnResultPageConfirmed OnRetry;
    public UIButton btnSuggestSummon;
    public UIButton btnSuggestPowerUp;

    public UI2DSprite eventPointIcon;
    public UILabel eventPointLabel;
    public UIGrid currencyGrid;

    public GameObject enoughTips;

    public UISprite coinIcon;

    public GameObject secretShopTrigger;
    public UILabel secretShopTimeLabel;

    public UILabel towerPointLabel;
    public UILabel towerEnergyLabel;
    public UIButton showCardButton;
    public PVPTowerCardController cardController;

    /// <summary>
    /// Shown by showReward, where entries with the same AssetId merge into one icon unless marked
    /// isExtra; the list is also sent with the battle result report.
    /// </summary>
    public List<RewardData> rewards = new List<RewardData>();
    public List<PetSerializedData_v2> teamPets = new List<PetSerializedData_v2>();
    
    private List<PetIconController_v2> _petLevelUpIcons = new List<PetIconController_v2>();

    /// <summary>
    /// A float change to the ELO score. Start adds it to the player's PvP score and rounds it for
    /// display, e.g. 12.6 shows as "+ 13" and -7.4 as "- 7".
    /// </summary>
    public float AddPVPScoreValue = 0;
    public int AddRankingValue = 0;
    public int AddHonorValue = 0;
    public int AddExpValue = 0;
    public int AddPetExpValue = 0;
    /// <summary>
    /// When AddCoinValue is positive, AddCoin counts it up from zero and then shows AddCoinExtra as
    /// a second sliding label; otherwise the label is written once with no animation.
    /// </summary>
    public int AddCoinValue = 0;
    public int AddCoinExtra = 0;

    public int addEventPoint = 0;

    public string stageID;

    /// <summary>
    /// Holds "old" and "new" lv/exp values and a "base" array of [levelStartExp, levelSpan] pairs,
    /// one pair per level passed through. When null, Start reads PlayerData instead and the exp
    /// animation is skipped.
    /// </summary>
    public JSONNode UserRankUpNode;
    /// <summary>
    /// When true, showReward activates the secret shop trigger and writes its duration label.
    /// </summary>
    public bool triggerShop = false;

    /// <summary>
    /// Shown only after a won PVP tower battle. The card rewards and costs go to
    /// cardController.Setup, and showConfirmButton then offers the card button instead of the plain
    /// confirm.
    /// </summary>
    public int addPVPTowerPoint = 0;
    public int addPVPTowerEnergy = 0;
    public List<RewardData> pvptowerCardRewards = new List<RewardData>();
    public List<int> pvptowerCardCost = new List<int>();
    
    /// <summary>
    /// Set only when the rank-up node spans more than one level. showReward then opens the rank-up
    /// popup before the friend check.
    /// </summary>
    private bool _hasLevelUp;
    private bool _isWin;
    /// <summary>
    /// The setter switches between the reward panel and the suggestion panel right away, so those
    /// objects must already be assigned. A loss also hides the mission grid.
    /// </summary>
    public bool IsWin
    {
        get { return _isWin; }
        set
        {
            _isWin = value;
            if(value)
            {
                _rewardsObj.SetActive(true);
                _suggestionObj.SetActive(false);
            }
            else
            {
                _rewardsObj.SetActive(false);
                _suggestionObj.SetActive(true);
                _missionResultsGrid.gameObject.SetActive(false);
            }
        }
    }
    /// <summary>
    /// Missions whose MissionId is a key here are skipped when Start marks stored completions as
    /// Got.
    /// </summary>
    public Dictionary<string, int> NewCompletedMissionIds = new Dictionary<string, int>();
    /// <summary>
    /// Flag-and-deadline pairs polled by Update. showFragment fires ShowFragmentCollectTips once
    /// Time.time reaches delayFragment, then showConfirm fires showConfirmButton at delayConfirm.
    /// If a flag is set without a new deadline, the old one, zero at first, has already passed, so
    /// it fires on the next frame.
    /// </summary>
    private bool showFragment = false;
    private float delayFragment = 0;
    private bool showConfirm = false;
    private float delayConfirm = 0;

    /// <summary>
    /// Greys out or restores a button. It resets both colours and sets the state without a
    /// transition. A null button is ignored.
    /// </summary>
    public void ButtonEnable(UIButton btn, bool isEnable)
    {
        if (btn != null)
        {
            Color buttonColor = isEnable?Color.white:Color.gray;

            btn.defaultColor = Color.white;
            btn.disabledColor = Color.gray;
            if (isEnable)
            {
                btn.SetState(UIButtonColor.State.Normal, false);
            }
            else
            {
                btn.SetState(UIButtonColor.State.Disabled, false);
            }

            // Disable the collider from clicking.
            BoxCollider btnCollider = btn.GetComponent<BoxCollider>();
            if (btnCollider != null)
            {
                btnCollider.enabled = isEnable;
            }
        }
    }

    /// <summary>
    /// Lays out everything that does not animate. The animated steps begin at the
    /// missionCompletionAnimation coroutine started near the end.
    /// </summary>
    void Start()
    {
        // Setup exp and level.
        if (UserRankUpNode != null)
        {
            // base[0][0] is the start of the old level and base[0][1] its span, so the target is
            // their sum and the fill is (old exp − start) / span. For example, start 1000, span
            // 500 and old exp 1200 give "1500" and a bar at 0.4.
            levelLabel.text = UserRankUpNode["old"]["lv"].Value;
            if (ServerSettingManager.Instance.maxRank > UserRankUpNode["old"]["lv"].AsInt)
            {
                _currentExpLabel.Set(Mathf.Max(0, UserRankUpNode["old"]["exp"].AsInt));
                _nextLevelExpLabel.text = Mathf.Max(0, UserRankUpNode["base"][0][1].AsInt + UserRankUpNode["base"][0][0].AsInt).ToString();
                _expBar.setProgress(Mathf.Clamp01((UserRankUpNode["old"]["exp"].AsFloat - UserRankUpNode["base"][0][0].AsFloat) / UserRankUpNode["base"][0][1].AsFloat));
            }
            else
            {
                // At or above the server's max rank, the counter and slash are hidden and the
                // target reads the localized "max".
                slash.SetActive(false);
                _currentExpLabel.label.text = string.Empty;
                _nextLevelExpLabel.text =  Localization.Get("max");
                _expBar.setProgress(1f, 0);
            }
        }
        else
        {
            // Same layout taken from PlayerData. The fill is (exp − current level base) over the
            // gap to the next level base, and Clamp01 keeps it within 0 to 1.
            PlayerData playerInfo = MainGameController.RunningGame.playerInfo;
            levelLabel.text = playerInfo.Level.ToString();
            if (ServerSettingManager.Instance.maxRank > MainGameController.RunningGame.playerInfo.Level)
            {
                _currentExpLabel.Set(Mathf.Max(0, (int)playerInfo.ExpAmount));
                _nextLevelExpLabel.text = Mathf.Max(0, playerInfo.NextLevelBaseExp).ToString();
                _expBar.setProgress(Mathf.Clamp01((float)(playerInfo.ExpAmount - playerInfo.CurrentLevelBaseExp) / (float)(playerInfo.NextLevelBaseExp - playerInfo.CurrentLevelBaseExp)));
            }
            else
            {
                slash.SetActive(false);
                _currentExpLabel.label.text = string.Empty;
                _nextLevelExpLabel.text =  Localization.Get("max");
                _expBar.setProgress(1f, 0);
            }
        }
        
        
        // With no event points, the event entry is hidden and moved under this object, so
        // currencyGrid.Reposition stops laying it out.
        if (addEventPoint > 0) {
            eventPointLabel.text = addEventPoint.ToString();
            
            // The icon is looked up by stage only when the prefab has none set.
            if (eventPointIcon.sprite2D == null) {                
                eventPointIcon.sprite2D = Converter.GetEventPointIcon(stageID);
            }
        } else {
            eventPointIcon.transform.parent.gameObject.SetActive(false);
            eventPointIcon.transform.parent.parent = this.transform;
        }
        
        currencyGrid.Reposition();
        
        // Counts missions already marked Got; the number goes into the battle result report.
        int missionTotalCount = 0;
        int missonsCount = 0;
        PlayerData playerData = MainGameController.RunningGame.playerInfo;

        BattleObject battle = BattleManager.GetCurrentBattle();

        // Stays null for PVP battles and when no stored completion entry matches this chapter and
        // battle.
        JArray missionCompleted = null;
        if (battle != null)
        {
            // --- PVP / PVPTower ---
            if (battle.IsPVPTower)
            {
                // Exp, coins and missions are hidden. A win shows tower points and energy, and
                // sets up cardController when cards were won. A loss shows button1 at once. Any
                // exception in this block is swallowed and Start carries on.
                _missionResultsGrid.gameObject.SetActive(false);
                _expBar.gameObject.SetActive(false);
                addExpObj.SetActive(false);
                addCoinsObj.SetActive(false);
                try
                {
                    if (IsWin)
                    {
                        towerPointLabel.gameObject.SetActive(true);
                        towerPointLabel.text = addPVPTowerPoint.ToString();
                        towerEnergyLabel.gameObject.SetActive(true);
                        towerEnergyLabel.text = addPVPTowerEnergy.ToString();
                        if (pvptowerCardRewards.Count > 0)
                        {
                            cardController.gameObject.SetActive(true);
                            cardController.Setup(pvptowerCardRewards, pvptowerCardCost);
                        }
                    }
                    else
                    {
                        button1.gameObject.SetActive(true);
                    }
                }
                catch
                {
                    // Do nothing
                }
            
            }
            // --- PVP ---
            else if (battle.IsPVPBattle)
            {
                // The score labels start transparent; _expBarProgressAnimation fades them in.
                _missionResultsGrid.gameObject.SetActive(false);
                _expBar.gameObject.SetActive(false);
                addExpObj.SetActive(false);
                addCoinsObj.SetActive(false);
                _rewardsObj.SetActive(false); 
                addPVPScoreObj.SetActive(true);
                _pvpRankObj.SetActive(true);
                addPVPScoreLabel.alpha = 0f;
                addBigPVPScoreLabel.alpha = 0f;
                
                
                // CompareTo(0f) >= 0 counts zero as a gain, so no change shows as "+ 0".
                if (AddPVPScoreValue.CompareTo(0f) >= 0)
                {
                    addPVPScoreLabel.text = "+ " + Mathf.Abs(Mathf.RoundToInt(AddPVPScoreValue));
                    addPVPScoreLabel.color = new Color(125, 206, 252, 255);
                } else {
                    addPVPScoreLabel.text = "- " + Mathf.Abs(Mathf.RoundToInt(AddPVPScoreValue));
                    addPVPScoreLabel.color = Color.red;
                }
                addBigPVPScoreLabel.text = addPVPScoreLabel.text;

                // Zero also shows as "+ 0". Only a negative change is turned red, shown with its
                // absolute value.
                if (AddRankingValue >= 0)
                {
                    addPVPRankingLabel.text = "+ " + AddRankingValue;

                } else {
                    addPVPRankingLabel.text = "- " + Mathf.Abs(AddRankingValue);
                    addPVPRankingLabel.color = Color.red;
                }
                addPVPHonorLabel.transform.parent.gameObject.SetActive(true);
                addPVPHonorLabel.text = (AddHonorValue >= 0? "+ " : "- ") + AddHonorValue;

                // -- set PVP point and RANK
                PlayerData pd = MainGameController.RunningGame.playerInfo;
                // The change is added to the cached ELO score here. The new total picks the rank,
                // and that rank's max point sets the scale of the bar.
                if (pd != null)
                {
                    pd.PvPInfo.ELOScore += AddPVPScoreValue;
                    PvPData.ERank rank = Converter.EloScoreToRank(pd.PvPInfo.ELOScore);
                    
                    AdjustPointBar(Mathf.RoundToInt((float)pd.PvPInfo.ELOScore), (int)Converter.GetRankMaxPoint(rank));
                    AdjustRankIcon(rank);
                }
            }
            else
            {
                // With no missions, every result cell is hidden.
                if(battle.Meta.Missions.Count == 0)
                {
                    foreach (MissionResultCell missions in _missionResults)
                    {
                        missions.gameObject.SetActive(false);
                    }
                }
                else 
                {
                
                    // These chapter ids, stage 25 and subspace stages read completions from
                    // "event_battle_mission"; all others read "battle_mission". Both are nested as
                    // chapter id, then battle id, then an array compared against mission serial
                    // ids.
                    if(battle.ChapterId == "997" || battle.ChapterId == "998" || battle.StageId == "25" || battle.IsSubspaceStage)
                    {
                        // Take event mission 
                        foreach (KeyValuePair<string, JToken> eventMission in (JObject)playerData.MetaNode["event_battle_mission"])
                        {
                            if (eventMission.Key == battle.ChapterId)
                            {
                                foreach (KeyValuePair<string, JToken> mission in (JObject)eventMission.Value)
                                {
                                    if(mission.Key == battle.BattleId)
                                    {
                                        missionCompleted = mission.Value.ToObject<JArray>();
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Take main mission
                        foreach (KeyValuePair<string, JToken> mainMission in (JObject)playerData.MetaNode["battle_mission"])
                        {
                            if (mainMission.Key == battle.ChapterId)
                            {
                                foreach (KeyValuePair<string, JToken> mission in (JObject)mainMission.Value)
                                {
                                    if(mission.Key == battle.BattleId)
                                    {
                                        missionCompleted = mission.Value.ToObject<JArray>();
                                    }
                                }
                            }
                        }
                    }

                    // Cells are filled in mission order until they run out. A mission is marked
                    // Got when its SerialId is in the stored array and its MissionId is not in
                    // NewCompletedMissionIds; the inner break makes each mission count once.
                    foreach (BattleMission battleMission in battle.Meta.Missions)
                    {
                        if (missonsCount < _missionResults.Count)
                        {
                            _missionResults[missonsCount].ImportMission(battleMission);
                            
                            // If the mission is completed, show the task completed.
                            if(missionCompleted != null)
                            {
                                foreach(JToken v in missionCompleted)
                                {
                                    if(v.ToString() == battleMission.SerialId && !NewCompletedMissionIds.ContainsKey(battleMission.MissionId))
                                    {
                                        _missionResults[missonsCount].Status = MissionResultCell.MissionStatus.Got;
                                        missionTotalCount ++;
                                        break;
                                    }
                                }
                            }
                            
                        }
                        else
                        {
                            break;
                        }
                        missonsCount++;
                    }
                }
            }
        }

        addExpLabel.text = "+ " + AddExpValue;

        // A positive amount is animated by AddCoin, which writes the label itself. Zero or a
        // negative amount is written as plain text.
        if (AddCoinValue > 0)
        {
            StartCoroutine(AddCoin());
        }
        else {
            addCoinsLabel.text = "+ " + AddCoinValue;
        }

        // Only the gold and normal coin types change the icon; any other type keeps the prefab
        // sprite.
        if (coinIcon != null && battle != null && battle.Meta != null) {
            switch(battle.Meta.coinType)
            {
                case CoinRewardType.gold:
                    coinIcon.spriteName = "SystemIcon_Coin_big";
                    break;
                case CoinRewardType.normal:
                    coinIcon.spriteName = "SystemIcon_Energy_big";
                    break;
            }
        }

        // Before the PetStarUp tutorial step, both suggestion buttons are greyed out. Their click
        // handlers check the same step again.
        if((int)TutorialManager.CurrentTutorial.CurrentTutorialStep() < (int)TutorialStepID.PetStarUp)
        {
            ButtonEnable(btnSuggestPowerUp, false);
            ButtonEnable(btnSuggestSummon, false);
        }
        
        // Starts the chain missionCompletionAnimation → _expBarProgressAnimation → petExpAnimation
        // → showReward; each step starts the next as a new coroutine.
        StartCoroutine(missionCompletionAnimation(missionCompleted));

        List<string> list = new List<string>();
        int reviveCount = 0, failAttempts = 0, reviveGems = 0;
        // A report is sent only when a current battle exists. It carries revive and fail counts,
        // the completed mission count, the rewards and the coin amount.
        if(battle != null)
        {
            list = battle.currentBattlePets;
            reviveCount = battle.reviveCount;
            reviveGems = battle.reviveGems;
            failAttempts = battle.failAttempts;
            
            StageBattleResult b = new StageBattleResult(
                battle.ChapterId, 
                battle.BattleId, 
                battle.BattleName, 
                battle.difficulty.ToString(), 
                battle.SType.ToString(), 
                list, 
                reviveCount, 
                reviveGems, 
                battle.Meta.ApCost, 
                IsWin, 
                failAttempts, 
                missionTotalCount, 
                rewards,
                AddCoinValue);
            UserActivityStream.Instance.BattleResult(b);
        }
    }

    /// <summary>
    /// Polls the two timers. Each flag is cleared before its step runs, so every step fires once
    /// per setting.
    /// </summary>
    void Update()
    {
        if (showFragment)   // Wait for hiding medals so that no time bias exists.
        {
            float now = Time.time;
            if (now.CompareTo(delayFragment) >= 0)
            {
                showFragment = false;
                ShowFragmentCollectTips();
            }
        }
        if (showConfirm)    // Wait for closing fragment collection tips to show confirm button
        {
            float now = Time.time;
            if (now.CompareTo(delayConfirm) >= 0)
            {
                showConfirm = false;
                showConfirmButton();
            }
        }
    }

    /// <summary>
    /// The fill is score over the rank's max, e.g. 1250 of 1500 gives about 0.83 and the label
    /// "1250/1500".
    /// </summary>
    public void AdjustPointBar(int score, int maxScore) {
        m_PointBar.value = 1f * score / maxScore;
        m_PointLabel.text = score + "/" + maxScore;
    }

    /// <summary>
    /// Both rank icons show the same rank.
    /// </summary>
    public void AdjustRankIcon(PvPData.ERank rank) {
        m_ModRankIcon.Rank = rank;
        addScoreRankIcon.Rank = rank;
    }

    /// <summary>
    /// Lets the coin count-up be replayed from the component's context menu in the editor.
    /// </summary>
    [ContextMenu("Test")]
    public void Test()
    {
        StartCoroutine(AddCoin());
    }

    /// <summary>
    /// Waits 0.2 s, then counts the coin label from 0 to AddCoinValue with a sign, polling isEnd
    /// once a frame. When there is an extra amount, a second label starts at the first label's
    /// position, fades in, then slides right while it counts up.
    /// </summary>
    private IEnumerator AddCoin() {
        yield return new WaitForSeconds(0.2f);

        NumberLabel label = addCoinsLabel.gameObject.AddMissingComponent<NumberLabel>();
        label.withSign = true;
        label.Set(0);
        label.SetNumberTo(AddCoinValue);
        
        // The extra label stays invisible until the main count has finished.
        addCoinsExtra.alpha = 0f;

        while(!label.isEnd) {
            yield return new WaitForEndOfFrame();
        }

        if (AddCoinExtra > 0)
        {
            NumberLabel label2 = addCoinsExtra.gameObject.AddMissingComponent<NumberLabel>();
            label2.withSign = true;
            label2.Set(0);

            Vector3 labelBeginPos = addCoinsLabel.transform.localPosition;
            // The end point is half the main label's width plus 5 units to the right; width is an
            // int, so a width of 121 gives 60 + 5 = 65.
            Vector3 label2EndPos = labelBeginPos + new Vector3(addCoinsLabel.width / 2 + 5, 0);


            addCoinsExtra.transform.localPosition = labelBeginPos;
            TweenAlpha.Begin(addCoinsExtra.gameObject, 0.35f, 1f);
            yield return new WaitForSeconds(0.1f);


            label2.SetNumberTo(AddCoinExtra);
            TweenPosition.Begin(addCoinsExtra.gameObject, 0.25f, label2EndPos);
            
            while(!label2.isEnd) {
                yield return new WaitForEndOfFrame();
            }
        }
    }

    /// <summary>
    /// Waits 0.3 s before starting the exp step.
    /// </summary>
    IEnumerator missionCompletionAnimation(JArray missionArray)
    {
        float mediumStarDelay = 0.3f;
        yield return new WaitForSeconds(mediumStarDelay);

        StartCoroutine(_expBarProgressAnimation());
    }
    /// <summary>
    /// In PVP, when the score object is active, fades in the two score labels over 0.5 s. Otherwise
    /// it animates exp: with several base entries, each passed level fills the bar, counts up,
    /// raises the level label and resets the bar, and the last entry gets a partial fill. A single
    /// entry means no level change, only a partial fill.
    /// </summary>
    private IEnumerator _expBarProgressAnimation()
    {
        if(addPVPScoreObj.gameObject.activeSelf)
        {
            TweenAlpha.Begin(addPVPScoreLabel.gameObject, 0.5f, 1f);
            TweenAlpha.Begin(addBigPVPScoreLabel.gameObject, 0.5f, 1f);
            yield return new WaitForSeconds(0.5f);
            StartCoroutine(petExpAnimation());
        }

        // Exp animation.
        else {
            // Seconds for a full bar; partial fills scale it, e.g. a 0.4 fill takes 0.6 s.
            float timePerPercent = 1.5f;
            // This branch is the only one that dereferences UserRankUpNode. Without the node the
            // chain goes straight on to the pet step.
            if (UserRankUpNode == null)
            {
                StartCoroutine(petExpAnimation());
            }
            else if (UserRankUpNode["base"].Count > 1)
            {
                // Loops over every entry but the last. Entry l's start plus span is the exp at
                // which level old+l+1 begins. With old lv 5 and three entries, the label steps to
                // 6, then 7, before the final partial fill.
                for (int l = 0; l < UserRankUpNode["base"].Count - 1; l++)
                {
                    _expBar.setProgress(1f, timePerPercent * 0.5f);
                    _currentExpLabel.soundEffectKey = SoundManger.SoundEffectType.battle_result_add_exp;
                    _currentExpLabel.SetNumberTo(Mathf.Max(0, UserRankUpNode["base"][l][0].AsInt + UserRankUpNode["base"][l][1].AsInt));
                    // Shows the exp gained so far, up to that level's threshold.
                    _addExpLabel.SetNumberTo(Mathf.Max(0, UserRankUpNode["base"][l][0].AsInt + UserRankUpNode["base"][l][1].AsInt - UserRankUpNode["old"]["exp"].AsInt));
                    _nextLevelExpLabel.text = Mathf.Max(0, UserRankUpNode["base"][l][0].AsInt + UserRankUpNode["base"][l][1].AsInt).ToString();
                    yield return new WaitForSeconds(timePerPercent * 0.6f);
                    levelLabel.text = (UserRankUpNode["old"]["lv"].AsInt + l + 1).ToString();
                    _expBar.setProgress(0, 0);
                }

                int index = UserRankUpNode["base"].Count - 1;
                // Fill within the last level is (new exp − its start) / span. For example, new
                // 2300, start 2000 and span 600 give 0.5 and a 0.75 s wait.
                float percent = Mathf.Clamp01((float)(UserRankUpNode["new"]["exp"].AsInt - UserRankUpNode["base"][index][0].AsInt) / (float)UserRankUpNode["base"][index][1].AsInt);
                _expBar.setProgress(percent, timePerPercent * percent);
                _currentExpLabel.soundEffectKey = SoundManger.SoundEffectType.battle_result_add_exp;
                _currentExpLabel.SetNumberTo(Mathf.Max(0, UserRankUpNode["new"]["exp"].AsInt));
                _addExpLabel.SetNumberTo(Mathf.Max(0, UserRankUpNode["new"]["exp"].AsInt - UserRankUpNode["old"]["exp"].AsInt));
                _nextLevelExpLabel.text = Mathf.Max(0, UserRankUpNode["base"][index][0].AsInt + UserRankUpNode["base"][index][1].AsInt).ToString();
                _hasLevelUp = true;
                yield return new WaitForSeconds(timePerPercent * percent);
                StartCoroutine(petExpAnimation());
            }
            else
            {
                // At max rank the bar is left as Start set it, and the chain moves straight on.
                if (ServerSettingManager.Instance.maxRank > UserRankUpNode["old"]["lv"].AsInt)
                {
                    float percent = Mathf.Clamp01((float)(UserRankUpNode["new"]["exp"].AsInt - UserRankUpNode["base"][0][0].AsInt) / (float)UserRankUpNode["base"][0][1].AsInt);
                    _expBar.setProgress(percent, timePerPercent * percent);
                    _currentExpLabel.soundEffectKey = SoundManger.SoundEffectType.battle_result_add_exp;
                    _currentExpLabel.SetNumberTo(Mathf.Max(0, UserRankUpNode["new"]["exp"].AsInt));
                    _addExpLabel.SetNumberTo(Mathf.Max(0, UserRankUpNode["new"]["exp"].AsInt - UserRankUpNode["old"]["exp"].AsInt));
                    // Waits the full bar time even for a partial fill, then writes the target
                    // label.
                    yield return new WaitForSeconds(timePerPercent);
                    _nextLevelExpLabel.text =  Mathf.Max(0, UserRankUpNode["base"][0][0].AsInt + UserRankUpNode["base"][0][1].AsInt).ToString();
                }
                StartCoroutine(petExpAnimation());
            }
        }
    }
    private IEnumerator petExpAnimation()
    {
        // Checks max rank again against the live PlayerData level, so a level-up that reaches the
        // max switches the display to "max".
        if(ServerSettingManager.Instance.maxRank <= MainGameController.RunningGame.playerInfo.Level)
        {
            slash.SetActive(false);
            _currentExpLabel.label.text = string.Empty;
            _nextLevelExpLabel.text =  Localization.Get("max");
            _expBar.setProgress(1f, 0);
        }
        yield return new WaitForSeconds(0.2f);
        StartCoroutine(showReward());
    }
    /// <summary>
    /// Reads a requested item from the restore info, builds the reward icons, sets the secret shop
    /// label, waits 0.5 s, then picks the next step.
    /// </summary>
    private IEnumerator showReward()
    {
        #region show reward
        ItemData item_rec = null;
        int item_request = 0;

        // "item_data" and "item_request_Amount" name a requested item and amount. The reward icon
        // for that asset gets the enoughTips badge.
        if (MainGameController.RunningGame.RestorePageAction.Info != null)
        {
            //request item and item request amount
            if (MainGameController.RunningGame.RestorePageAction.Info.ContainsKey("item_data"))
            {
                item_rec = MainGameController.RunningGame.RestorePageAction.Info["item_data"] as ItemData;
            }
            if (MainGameController.RunningGame.RestorePageAction.Info.ContainsKey("item_request_Amount"))
            {
                item_request = (int)MainGameController.RunningGame.RestorePageAction.Info["item_request_Amount"];
            }
        }


        // Maps AssetId to its index in rewardIconList so later rewards of the same asset can be
        // merged.
        Dictionary<string, int> rewardIndexDic = new Dictionary<string, int>();
        List<RewardIconController> rewardIconList = new List<RewardIconController>();

        //display rewards
        for (int i = 0; i < rewards.Count; i++)
        {
            RewardData rewardData = rewards[i];

            // A Gold reward with no asset id gets "Gold", so it can serve as a dictionary key; a
            // null key would throw.
            if (rewardData.RewardType == RewardType.Gold && rewardData.AssetId == null)
            {
                rewardData.AssetId = "Gold";
            }

            if (rewardData.RewardType != RewardType.None)
            {
                // An icon is created for an extra reward or for the first reward of an asset id.
                // Later non-extra rewards of that id add their Value to the first icon, so Gold
                // 100 and Gold 50 show one icon reading 150. An extra reward of a known id gets
                // its own icon but is not indexed.
                if (rewardData.isExtra || !rewardIndexDic.ContainsKey(rewardData.AssetId))
                {
                    GameObject itemIcon = Instantiate(_itemIconPrefab);
                    itemIcon.transform.parent = _rewardGrid.transform;
                    itemIcon.transform.localPosition = new Vector3(0f, 0f, -10f);

                    itemIcon.transform.localScale = Vector3.one;
                    itemIcon.GetComponent<RewardIconController>().SetupRewardData(rewardData);

                    //item requestment to show enough tips
                    if (item_request > 0 && item_rec.Item_id == rewardData.AssetId)
                    {
                        // enoughTips is a single object that gets reparented, so it ends up on the
                        // last matching icon.
                        enoughTips.transform.parent = itemIcon.transform;
                        enoughTips.transform.localPosition = new Vector3(40f, 40f, 0f);
                        enoughTips.SetActive(true);
                    }

                    if (!rewardIndexDic.ContainsKey(rewardData.AssetId))
                    {
                        rewardIndexDic.Add(rewardData.AssetId, rewardIconList.Count);
                        rewardIconList.Add(itemIcon.GetComponent<RewardIconController>());
                    }
                }
                else
                {
                    //update the amount if it is in reward list
                    RewardIconController r = rewardIconList[rewardIndexDic[rewardData.AssetId]];
                    r.rewardData.Value += rewardData.Value;
                    r.CommonAmountLabel.text = r.rewardData.Value.ToString();

                    //item requestment to show enough tips
                    if (item_request > 0 && item_rec.Item_id == rewardData.AssetId)
                    {
                        enoughTips.transform.parent = r.transform;
                        enoughTips.transform.localPosition = new Vector3(40f, 40f, 0f);
                        enoughTips.SetActive(true);
                    }
                }
            }
        }
        _rewardGrid.Reposition();
        #endregion
        #region trigger secret shop
        //trigger secret shop
        if (triggerShop)
        {
            secretShopTrigger.SetActive(true);

            // A duration of 60 or more is divided by 60 and shown with the hour unit; smaller
            // values are shown in minutes. If several settings are triggered, the last one
            // iterated sets the label.
            foreach (KeyValuePair<string, StoreSetting> ss in ServerSettingManager.Instance.dict_StoreSetting)
            {
                if (ss.Value.triggered)
                {
                    if (ss.Value.duration >= 60) {
                        secretShopTimeLabel.text = Localization.Format("SecretShopTime", ss.Value.duration/60) + Localization.Get("hour");
                    } else {
                        secretShopTimeLabel.text = Localization.Format("SecretShopTime", ss.Value.duration) + Localization.Get("minuteLong");
                    }
                }
            }
        }
        #endregion
        yield return new WaitForSeconds(0.5f);
        #region show confirm button or fragment collect tips
        BattleObject battle = BattleManager.GetCurrentBattle();
        // A level-up opens the rank-up popup, which calls checkAddFriend when closed. Otherwise,
        // normal or coop single-play battles go to the friend check, and all others show the
        // buttons directly.
        if (_hasLevelUp)
        {
            showLevelUp();
        }
        else if (battle != null && (battle.IsNormalBattle || battle.coopSinglePlay))
        {
            checkAddFriend();
        }
        else
        {
            showConfirmButton();
        }
        #endregion
    }

    private void showLevelUp()
    {
        // The popup is placed beside this page under the same parent, at z −100 so it draws in
        // front. It receives the rank-up node, and its close callback continues to checkAddFriend.
        GameObject rankUpObj = Instantiate(Resources.Load("Prefabs/Other/RankUp")as GameObject);
        rankUpObj.transform.parent = this.gameObject.transform.parent;
        rankUpObj.transform.localPosition = new Vector3(0, 0, -100);
        rankUpObj.transform.localScale = Vector3.one;
        rankUpObj.GetComponent<RankUp>().UserAddExpNode = UserRankUpNode;
        rankUpObj.GetComponent<RankUp>().rankupClosed = checkAddFriend;
        SoundManger.PlaySound(SoundManger.SoundEffectType.battle_acc_rank_up);
    }
    /// <summary>
    /// Offers a friend request for the selected teammate only when the friend system is not
    /// blocked, the friend list has room, the battle was won with no bots, and the teammate is
    /// neither a friend nor pending. Each branch either sets the fragment timer 0.5 s ahead or
    /// passes that step to the popup as its callback.
    /// </summary>
    private void checkAddFriend()
    {
        // if has unblock system guide, block tutorial
        PlayerData playerData = MainGameController.RunningGame.playerInfo;
        if (!MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.Friend) && playerData.CurrentFriendCount < playerData.FriendLimit && IsWin && BattleManager.GetCurrentBattle().BotList == null)
        {
            TeamateData selectedTeammate = MainGameController.RunningGame.playerInfo.selectedTeamateData;
            if (selectedTeammate != null && selectedTeammate.playerType == PlayerData.PlayerDataType.NotFriend && selectedTeammate.FdStatus != TeamateData.FriendRequestStatus.PENDING)
            {
                GameObject addFDPopupObj = Instantiate(Resources.Load("Prefabs/PuzzleGame/Result/AddFDConfirmPopup")as GameObject);
                addFDPopupObj.transform.parent = this.gameObject.transform.parent;
                addFDPopupObj.transform.localPosition = new Vector3(0, 0, -100);
                addFDPopupObj.transform.localScale = Vector3.one;

                AddFDPopup popup = addFDPopupObj.GetComponent<AddFDPopup>();
                if (popup != null)
                {
                    popup.importPlayerData(selectedTeammate, addFD, delegate
                    {
                        showFragment = true;
                        delayFragment = Time.time + 0.5f;
                    });
                }
            }
            else
            {
                showFragment = true;
                delayFragment = Time.time + 0.5f;
            }
        }
        else
        {
            showFragment = true;
            delayFragment = Time.time + 0.5f;
        }
    }
    /// <summary>
    /// Posts the teammate's user id. On success the teammate is marked PENDING, so checkAddFriend
    /// will not offer them again. Each callback hides the loading indicator, and when the third one
    /// receives a friend_id it accepts it through ChatSocket.
    /// </summary>
    private void addFD(TeamateData sender)
    {
        Hashtable param = new Hashtable();
        param.Add("user_id", sender.UserID);
        APIRequest req = new APIRequest(APIPath.AddFdRequest, NetworkHandler.HTTP_METHOD_POST, param);
        req.dontShowDataOutOfSync = true;
        Utility.showLoadingIndicator();
        APIRequester.Instance.SendAPIRequestWithResponse(req, delegate (JSONNode responseJSONNode)
        {
            Utility.hideHalfLoadingIndicator();
            sender.FdStatus = TeamateData.FriendRequestStatus.PENDING;
        },
        delegate (WWW www, APIError apiError)
        {
            Utility.hideHalfLoadingIndicator();
        },
        delegate(JSONNode json)
        {
            Utility.hideHalfLoadingIndicator();
            if (json ["friend_id"] != null) {
                ChatSocket.Instance.AcceptFriend ((string)json ["friend_id"]);
            }
        });
    }


    [Beebyte.Obfuscator.SkipRename]
    private void ShowFragmentCollectTips()
    {
        string petId = "1015";
        BattleObject battle = BattleManager.GetCurrentBattle();

        CharacterBaseInfo_v2 baseInfo = ServerSettingManager.Instance.dict_AllPetBaseInfo[petId];
        if (battle.ChapterId == "1" && (baseInfo.SerialPetData==null || baseInfo.SerialPetData.starData.ID==-1) && baseInfo.starSoul < ServerSettingManager.Instance.dict_AllPetRaritySettings[baseInfo.rarity][((baseInfo.SerialPetData == null) ? -1 : baseInfo.SerialPetData.starData.ID)].PetSpiritNeeded)
        {
            // do nothing
        }else{
            showConfirm = true;
            return;
        }
        int fragmentCount = 0;
        foreach (MissionResultCell mission in _missionResults)
        {
            // Sums the fragment rewards for that pet from cells in Just_Get status; if none are
            // found, the tips are skipped.
            if (mission != null && mission.Status == MissionResultCell.MissionStatus.Just_Get && mission.RewardData.RewardType == RewardType.PetFragment && mission.RewardData.AssetId == petId)
            {
                fragmentCount += mission.RewardData.Value;
            }
        }
        if (fragmentCount == 0)
        {
            showConfirm = true;
            return;
        }

        // The tips are parented to this page. Their next-step button confirms the page, and the
        // buttons still appear 0.5 s later.
        GameObject fgCollectTipsObj = Instantiate(_fragmentCollectTipsPrefab);
        fgCollectTipsObj.transform.SetParent(this.transform);
        fgCollectTipsObj.transform.localPosition = Vector3.zero;
        fgCollectTipsObj.transform.localScale = Vector3.one;

        FragmentCollectTips fgCollectTips = fgCollectTipsObj.GetComponent<FragmentCollectTips>();
        fgCollectTips.Setup(baseInfo, fragmentCount, delegate() {
            OnConfirmClicked(fgCollectTips.m_NextStepBtnModule.Btn);
        });

        showConfirm = true;
        delayConfirm = Time.time + 0.5f;
    }
    [Beebyte.Obfuscator.SkipRename]
    private void showConfirmButton()
    {
        BattleObject battle = BattleManager.GetCurrentBattle();

        // Show confirm button.
        try
        {
            if (battle != null && battle.IsNormalBattle && !battle.IsExplore && 
                (!MainGameController.RunningGame.RestorePageAction.Info.ContainsKey("god_level_up")) &&
                TutorialManager.CurrentTutorial.CurrentTutorialStep() == TutorialStepID.Ended &&
                !CoreGameHelper.IsClockTowerChaper(battle.ChapterId)
                && !battle.IsSubspaceBoss)
            {
                _retryAPCostLabel.text = Localization.Format("battle_retry_cost", battle.Meta.ApCost.ToString());
                button2.gameObject.SetActive(true);
            }else if(battle.IsPVPTower && IsWin && pvptowerCardRewards.Count > 0 && pvptowerCardCost.Count > 0)
            {
                showCardButton.gameObject.SetActive(true);
            }
            else {
                button1.gameObject.SetActive(true);
            }
        }
        catch{
            button1.gameObject.SetActive(true);
        }
        // Resets the click guards so the newly shown buttons respond, and marks gameplay to return
        // to the menu.
        clickedConfirm = false;
        clickedRetry = false;
        MainGameController.RunningGame.gameplayBackToMenu = true;
        _confirmBtn.SetActive(true);
    }

    /// <summary>
    /// Runs once, behind clickedConfirm, and clears a stored isRetry flag. On a win it advances the
    /// two listed tutorial steps, then calls OnConfirmed. When OnConfirmed is null, the click is
    /// still used up.
    /// </summary>
    public void OnConfirmClicked(UIButton sender)
    {
        if (!clickedConfirm)
        {
            clickedConfirm = true;
            if (MainGameController.RunningGame.RestorePageAction.Info != null && MainGameController.RunningGame.RestorePageAction.Info["isRetry"] != null)
            {
                MainGameController.RunningGame.RestorePageAction.Info["isRetry"] = false;
            }
            if (OnConfirmed != null)
            {
                // Set Tutorial Here
                if (IsWin) {
                    switch (TutorialManager.CurrentTutorial.CurrentTutorialStep()) {
                        case TutorialStepID.PreStageBattle1:
                        {
                            TutorialManager.CurrentTutorial.UpdateTutorialStep(TutorialStepID.ProStageBattle1);
                            break;
                        }
                        case TutorialStepID.CompanionAnimationUnlocked:
                        {
                            TutorialManager.CurrentTutorial.UpdateTutorialStep(TutorialStepID.PetStarUp);
                            break;
                        }
                    }
                }
                SoundManger.PlaySound(SoundManger.SoundEffectType.btn_confirm);
                OnConfirmed();
            }
        }
    }

    /// <summary>
    /// Disables the sender and clears the post-battle story before firing OnRetry. OnRetry is then
    /// set to null, so even with the guard reset a second retry does nothing.
    /// </summary>
    public void OnRetryClicked(UIButton sender)
    {
        if (!clickedRetry)
        {
            clickedRetry = true;
            sender.isEnabled = false;
            if (OnRetry != null)
            {
                MainGameController.postBattleStory = null;
                SoundManger.PlaySound(SoundManger.SoundEffectType.battle_retry_btn_click);
                OnRetry();
                OnRetry = null;
            }
        }
    }

    /// <summary>
    /// Does nothing before the PetStarUp step. Otherwise it sets the page to restore and goes
    /// through the normal confirm path, so the clickedConfirm guard applies too.
    /// </summary>
    public void OnSuggestPetEnhance()
    {
        if((int)TutorialManager.CurrentTutorial.CurrentTutorialStep() < (int)TutorialStepID.PetStarUp)
        {
            return;
        }
        MainGameController.RunningGame.RestorePageAction.PageId = RestorePageId.PetDetail_Summoned;

        OnConfirmClicked(_confirmBtn.GetComponent<UIButton>());
    }

    /// <summary>
    /// Same as OnSuggestPetEnhance, but restores to the summon page.
    /// </summary>
    public void OnSuggestSummon()
    {
        if((int)TutorialManager.CurrentTutorial.CurrentTutorialStep() < (int)TutorialStepID.PetStarUp)
        {
            return;
        }
        MainGameController.RunningGame.RestorePageAction.PageId = RestorePageId.Summon;

        OnConfirmClicked(_confirmBtn.GetComponent<UIButton>());
    }

    /// <summary>
    /// Hides the card button and slides the rewards panel linearly to (−720, −256) over 0.5 s.
    /// </summary>
    public void ShowCardRewards()
    {
        showCardButton.gameObject.SetActive(false);

        CommonMethod.moveTo(_rewardsObj, new Vector3(-720, -256.0f, 0), 0.5f, 0, UITweener.Style.Once, UITweener.Method.Linear, null);
    }
}
