/*
 * Drives the Normal, Hard and Expert tabs of the chapter map, which are btns[0], btns[1] and
 * btns[2]; the selected tab is disabled and, in Setup and the Normal and Hard clicks, given its B
 * sprite. Each click clears the saved last-battle chapter and difficulty and picks a chapter for
 * that difficulty. If the cache holds that chapter and difficulty, its map opens directly;
 * otherwise AskGroupData fetches it, caches it and opens it. Setup should run first, since it
 * copies the current difficulty, finalGroup and the shared map cache.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public class DifficultButtonBar : MonoBehaviour
{
    public ChapterMap map;
    public TabBar buttonBar;
    public UIButton[] btns = new UIButton[3];

    private bool isHardUnlocked = false;
    private bool isExpertUnlocked = false;

    public ChapterDifficulty currentDifficulty;
    public int finalGroup = 1;

    /// <summary>
    /// Chapter data keyed by chapter id string, then difficulty. Setup points this at
    /// RunningGame.dict_MapGroup, so both names refer to one dictionary and entries added there are
    /// seen here.
    /// </summary>
    public Dictionary<string, Dictionary<ChapterDifficulty, ChapterData>> mapGroup = new Dictionary<string, Dictionary<ChapterDifficulty, ChapterData>>();

    public void Setup(bool hardUnlocked, bool expertUnlocked)
    {
        currentDifficulty = map.currentDifficulty;

        isHardUnlocked = hardUnlocked;
        isExpertUnlocked = expertUnlocked;

        // Mirrors the map's current difficulty. In the Normal branch the Hard button is enabled
        // without checking IsUnlockedHard, while the Expert button depends on chapter 1 being
        // unlocked on Expert.
        if (currentDifficulty == ChapterDifficulty.Normal)
        {
            btns[0].isEnabled = false;
            btns[0].normalSprite = "Map_stage_difficulties01B";
            btns[1].isEnabled = true;
            btns[1].normalSprite = "Map_stage_difficulties02";
            btns[2].isEnabled = MainGameController.RunningGame.playerInfo.IsUnlockedExpert(1);
        }
        else if (currentDifficulty == ChapterDifficulty.Hard)
        {
            btns[0].isEnabled = true;
            btns[0].normalSprite = "Map_stage_difficulties01";
            btns[1].isEnabled = false;
            btns[1].normalSprite = "Map_stage_difficulties02B";
            btns[2].isEnabled = MainGameController.RunningGame.playerInfo.IsUnlockedExpert(1);
        }
        else if (currentDifficulty == ChapterDifficulty.Expert)
        {
            btns[0].isEnabled = true;
            btns[0].normalSprite = "Map_stage_difficulties01";
            btns[1].isEnabled = true;
            btns[1].normalSprite = "Map_stage_difficulties02";
            btns[2].isEnabled = false;
        }

        this.finalGroup = ServerSettingManager.Instance.finalGroupId;
        this.mapGroup = MainGameController.RunningGame.dict_MapGroup;
    }

    public IEnumerator Start()
    {
        yield return new WaitForEndOfFrame();
    }

    public void NormalButtonClick()
    {
        // Removing these keys before opening a map drops the saved last-battle position.
        PlayerPrefs.DeleteKey("LastBattleChapter");
        PlayerPrefs.DeleteKey("LastBattleDifficulty");
        currentDifficulty = ChapterDifficulty.Normal;
        btns[0].isEnabled = false;
        btns[0].normalSprite = "Map_stage_difficulties01B";
        btns[1].isEnabled = MainGameController.RunningGame.playerInfo.IsUnlockedHard(1);
        btns[1].normalSprite = "Map_stage_difficulties02";
        btns[2].isEnabled = MainGameController.RunningGame.playerInfo.IsUnlockedExpert(1);
        JToken chapId = 1;
        // With no completed_chapter entry in MetaNode, no map opens; TryGetValue replaces the
        // initial 1.
        if (MainGameController.RunningGame.playerInfo.MetaNode.TryGetValue("completed_chapter", out chapId))
        {
            // Opens the next chapter after the last completed one, capped at finalGroup: completed
            // 4 with finalGroup 10 opens 5, and completed 10 opens 10.
            int id = Mathf.Min(chapId.ToObject<int>() + 1, finalGroup);
            if (!this.mapGroup.ContainsKey(id.ToString()) || !this.mapGroup[id.ToString()].ContainsKey(ChapterDifficulty.Normal))
            {
                // Ask server return group
                StartCoroutine(AskGroupData(id.ToString(), ChapterDifficulty.Normal));
            }
            else
            {
                // Open ui
                MainSceneController.LoadGroupMap(id.ToString(), ChapterDifficulty.Normal, PagesManagerLayerMaskColor.Black);
            }
        }
    }

    public void HardButtonClick()
    {
        // Hard needs chapter 1 unlocked on Hard; otherwise an alert is shown and nothing else
        // changes.
        if (!MainGameController.RunningGame.playerInfo.IsUnlockedHard(1))
        {
            PopupAlert.ShowAlertMessage(Localization.Get("unlockStoryHardCriteria"), 2, "ff0000");
            return;
        }
        PlayerPrefs.DeleteKey("LastBattleChapter");
        PlayerPrefs.DeleteKey("LastBattleDifficulty");
        currentDifficulty = ChapterDifficulty.Hard;
        btns[0].isEnabled = true;
        btns[0].normalSprite = "Map_stage_difficulties01";
        btns[1].isEnabled = false;
        btns[1].normalSprite = "Map_stage_difficulties02B";
        btns[2].isEnabled = MainGameController.RunningGame.playerInfo.IsUnlockedExpert(1);

        // Tries chapters from finalGroup downward and opens the first one unlocked on Hard. With
        // finalGroup 5 and chapters 1 to 3 unlocked, it checks 5 and 4, then opens 3. If none is
        // unlocked, no map opens.
        for (int i = 0; i < finalGroup; i++)
        {
            if (MainGameController.RunningGame.playerInfo.IsUnlockedHard(finalGroup - i))
            {
                // A chapter missing from the cache, or cached without Hard data, goes to the
                // server.
                if (!this.mapGroup.ContainsKey((finalGroup - i).ToString()) || !this.mapGroup[(finalGroup - i).ToString()].ContainsKey(ChapterDifficulty.Hard))
                {
                    // Ask server return group
                    StartCoroutine(AskGroupData((finalGroup - i).ToString(), ChapterDifficulty.Hard));
                    break;
                }
                else
                {
                    // Open ui
                    MainSceneController.LoadGroupMap((finalGroup - i).ToString(), ChapterDifficulty.Hard, PagesManagerLayerMaskColor.Black);
                    break;
                }
            }
        }
    }

    public void ExpertButtonClick()
    {
        PlayerPrefs.DeleteKey("LastBattleChapter");
        PlayerPrefs.DeleteKey("LastBattleDifficulty");
        currentDifficulty = ChapterDifficulty.Expert;
        // Only the enabled states change here; the sprites keep whatever the last Setup or click
        // set.
        btns[0].isEnabled = true;
        btns[1].isEnabled = true;
        btns[2].isEnabled = false;

        // Walks down from finalGroup to 1 and opens the highest chapter unlocked on Expert; break
        // stops the walk after the first match.
        for (int i = 0; i < finalGroup; i++)
        {
            if (MainGameController.RunningGame.playerInfo.IsUnlockedExpert(finalGroup - i))
            {
                if (!this.mapGroup.ContainsKey((finalGroup - i).ToString()) || !this.mapGroup[(finalGroup - i).ToString()].ContainsKey(ChapterDifficulty.Expert))
                {
                    // Ask server return group
                    StartCoroutine(AskGroupData((finalGroup - i).ToString(), ChapterDifficulty.Expert));
                    break;
                }
                else
                {
                    // Open ui
                    MainSceneController.LoadGroupMap((finalGroup - i).ToString(), ChapterDifficulty.Expert, PagesManagerLayerMaskColor.Black);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Fetches one chapter's data for one difficulty, adds or replaces it in the shared cache, then
    /// opens its map. A loading indicator covers the request, and it is hidden only after a
    /// callback ends the wait below.
    /// </summary>
    public IEnumerator AskGroupData(string chapterId, ChapterDifficulty difficulty)
    {
        Utility.showLoadingIndicator(false, 0.5f);
        yield return new WaitForEndOfFrame();

        bool wait = true;
        // The URL placeholders take the chapter id and the difficulty's integer value.
        string url = APIPath.MapGroup.Replace("%GROUP_ID%", chapterId).Replace("%DIFFICULTY%", ((int)difficulty).ToString());

        APIRequest apiRequest = new APIRequest(url, NetworkHandler.HTTP_METHOD_GET);
        // Errors are not shown to the player; the error callback only clears wait, so a failed
        // fetch opens no map.
        apiRequest.dontShowError = true;

        APIRequester.Instance.SendAPIRequestWithResponse(apiRequest
            , delegate (SimpleJSON.JSONNode responseJSONNode) // success
            {
                // Creates the inner dictionary for a new chapter, or adds or overwrites this
                // difficulty's entry in an existing one. Every caller here builds chapterId from
                // an int's ToString, so int.Parse succeeds.
                if (!MainGameController.RunningGame.dict_MapGroup.ContainsKey(chapterId))
                {
                    Dictionary<ChapterDifficulty, ChapterData> d = new Dictionary<ChapterDifficulty, ChapterData>();
                    d.Add(difficulty, new ChapterData(responseJSONNode, int.Parse(chapterId), difficulty));
                    MainGameController.RunningGame.dict_MapGroup.Add(chapterId, d);
                }
                else
                {
                    if (MainGameController.RunningGame.dict_MapGroup[chapterId].ContainsKey(difficulty))
                    {
                        MainGameController.RunningGame.dict_MapGroup[chapterId][difficulty] = new ChapterData(responseJSONNode, int.Parse(chapterId), difficulty);
                    }
                    else
                    {
                        MainGameController.RunningGame.dict_MapGroup[chapterId].Add(difficulty, new ChapterData(responseJSONNode, int.Parse(chapterId), difficulty));
                    }
                }
                this.mapGroup = MainGameController.RunningGame.dict_MapGroup;
                MainSceneController.LoadGroupMap(chapterId, difficulty, PagesManagerLayerMaskColor.Black);
                wait = false;
            }
            , delegate (WWW www, APIError apiError)// error
            {
                wait = false;
            }
        );
        // Polls once per frame until either callback clears wait.
        while (wait)
        {
            yield return new WaitForEndOfFrame();
        }
        Utility.hideHalfLoadingIndicator();
    }
}
