/*
 * Tracks tutorial progress stored in the player's meta data, where step flags are kept as a JSON
 * object under the tutorial-record key. GetTutorialStep reads those flags, and SetTutorialStep and
 * UpdateTutorialStep send the record back to the server. CurrentTutorialStep combines the flags
 * with unlock checks to pick the step to run, giving four feature introductions priority over the
 * ordered main steps. Reads use Newtonsoft JSON, while the record sent to the server is built as a
 * SimpleJSON node. Callers reach the manager through one instance created on first access.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using SimpleJSON;
using Newtonsoft.Json.Linq;

public class TutorialManager
{
    public static bool DoingTutorial;

    public enum TutorialMode
    {
        Freely,
        Forcibly,
    }

    public static bool TutorialEnabled = true;

    /// <summary>
    /// Holds the last step passed to SetTutorialStep. It starts at the intro conversation.
    /// </summary>
    public TutorialStepID currentTmpTutorialId = TutorialStepID.IntroConversation;

    public Dictionary<int, TutorialRundown> TutorialSettingDict = new Dictionary<int, TutorialRundown>();

    private static TutorialManager _currentTutorial;

    static public TutorialManager CurrentTutorial
    {
        get
        {
            if (_currentTutorial == null)
            {
                _currentTutorial = new TutorialManager();
            }
            return _currentTutorial;
        }
    }

    public static UIRoot mRoot;

    #region public function
    private PlayerData m_playerInfo
    {
        get { return MainGameController.RunningGame.playerInfo; }
    }

    /// <summary>
    /// Feature intros are checked first, in the order portal, explore, tower, PVP. Each is returned
    /// while its flag is unset and its unlock condition holds. Otherwise the steps are scanned from
    /// the highest enum value down, skipping those intros and several unlock steps, and the first
    /// step whose flag reads true is returned. If none is true, Ended is returned.
    /// </summary>
    public TutorialStepID CurrentTutorialStep()
    {
        TutorialStepID result = TutorialStepID.Ended;

        if (GetTutorialStep(TutorialStepID.PortalIntro).AsBool() == false
            && IsPortalUnlock() == true)
        {
            return TutorialStepID.PortalIntro;
        }
        if (GetTutorialStep(TutorialStepID.ExploreIntro).AsBool() == false
            && MainGameController.RunningGame.playerInfo.Level >= ServerSettingManager.Instance.exploreUnlockRank)
        {
            return TutorialStepID.ExploreIntro;
        }
        if (GetTutorialStep(TutorialStepID.TowerIntro).AsBool() == false
            && MainGameController.RunningGame.playerInfo.Level >= ServerSettingManager.Instance.pvpTowerNormalUnlockLevel)
        {
            return TutorialStepID.TowerIntro;
        }
        if (GetTutorialStep(TutorialStepID.PVPIntro).AsBool() == false
            && IsPvpUnlock())
        {
            return TutorialStepID.PVPIntro;
        }

        Array AllSteps = Enum.GetValues(typeof(TutorialStepID));
        // Reversing makes the highest flagged step win. For example, if steps A, B and C exist in
        // that order and A and B are true, B is returned.
        Array.Reverse(AllSteps);
        foreach (TutorialStepID i in AllSteps)
        {
            if (i == TutorialStepID.UnlockKizuna) continue;
            if (i == TutorialStepID.PortalIntro) continue;
            if (i == TutorialStepID.ExploreIntro) continue;
            if (i == TutorialStepID.TowerIntro) continue;
            if (i == TutorialStepID.PVPIntro) continue;
            if (i == TutorialStepID.UnlockPvP) continue;
            if (i == TutorialStepID.PVPBattle1) continue;
            if (GetTutorialStep(i).AsBool() == true)
            {
                return i;
            }
        }

        return result;
    }

    /// <summary>
    /// Reads the stored record, sets this step's key to the given string, and posts the whole
    /// record to the user-meta endpoint. This method does not modify the local MetaNode. The
    /// callback receives true only on success; on error nothing is called.
    /// </summary>
    public void SetTutorialStep(TutorialStepID step, string value, Action<bool> callback = null)
    {
        currentTmpTutorialId = step;

        JSONNode Record;
        // A missing record starts as an empty object, so the first step written creates it.
        if (m_playerInfo.MetaNode[PlayerMetaKey.TUTORIAL_STEP_RECORD_KEY] == null)
        {
            Record = JSON.Parse("{}");
        }
        else
            Record = JSON.Parse(m_playerInfo.MetaNode[PlayerMetaKey.TUTORIAL_STEP_RECORD_KEY].ToString());

        Record[step.ToString()] = value;

        Hashtable param = new Hashtable();
        param.Add("key", PlayerMetaKey.TUTORIAL_STEP_RECORD_KEY);
        param.Add("value", Record.ToString());
        APIRequest req = new APIRequest(APIPath.UpdateUserMeta, NetworkHandler.HTTP_METHOD_POST, param);
        APIRequester.Instance.SendAPIRequestWithResponse(req, delegate(JSONNode responseJSONNode)
        {
            if (callback != null)
                callback(true);
        },(UnityEngine.WWW www, APIError apiError)=>{
        });
    }

    /// <summary>
    /// Marks the step true in local meta right away. The server update, the activity log and the
    /// client log are sent only when the record did not already contain the step, so repeated calls
    /// for a finished step send no requests.
    /// </summary>
    public void UpdateTutorialStep(TutorialStepID step)
    {
        JSONNode Record;
        // Holds only this step as true. It is merged into the local meta entry, or becomes that
        // entry.
        JObject record = new JObject();
        record.Add(step.ToString(), true);

        if (m_playerInfo.MetaNode[PlayerMetaKey.TUTORIAL_STEP_RECORD_KEY] == null)
        {
            Record = JSON.Parse("{}");
            m_playerInfo.MetaNode.Add(PlayerMetaKey.TUTORIAL_STEP_RECORD_KEY, record);
        }
        else
        {
            // Parsed before the merge, so the check below sees the previously stored state, not
            // the merged one.
            Record = JSON.Parse(m_playerInfo.MetaNode[PlayerMetaKey.TUTORIAL_STEP_RECORD_KEY].ToString());
            JObject orgData = JObject.Parse(m_playerInfo.MetaNode[PlayerMetaKey.TUTORIAL_STEP_RECORD_KEY].ToString());
            orgData.Merge(record);
            m_playerInfo.MetaNode[PlayerMetaKey.TUTORIAL_STEP_RECORD_KEY] = orgData.ToString();
        }

        if (Record[step.ToString()] == null)
        {
            JObject newData = new JObject();
            // Stored as the string "True", which AsBool reads back as true.
            Record[step.ToString()] = true.ToString();

            Hashtable param = new Hashtable();
            param.Add("key", PlayerMetaKey.TUTORIAL_STEP_RECORD_KEY);
            param.Add("value", Record.ToString());

            UpdateUserActivity(step);

            Utility.showLoadingIndicator(false);
            APIRequest.APICall(APIPath.UpdateUserMeta, NetworkHandler.HTTP_METHOD_POST, param, APIRequest.APICallDefaultCallback, ()=>{
                Utility.hideHalfLoadingIndicator();
            }, 10f, false, true);

            Hashtable param2 = new Hashtable();
            // Logs an event named "tutorial_" plus the step name, for example tutorial_Ended.
            param2["e"] = "tutorial_"+step;
            APIRequest.APICall(APIPath.ClientLog, NetworkHandler.HTTP_METHOD_GET, param2, null, null, 10f, false, false);
        }
    }

    #region User Activity Log
    /// <summary>
    /// Every step is reported. Ended also reports the end of the tutorial, and IntroConversation
    /// reports its start.
    /// </summary>
    private void UpdateUserActivity(TutorialStepID step)
    {
        switch (step)
        {
            case TutorialStepID.Ended:
                {
                    UserActivityStream.Instance.TutorialStepUpdate(step);
                    UserActivityStream.Instance.TutorialEnd();
                }
                break;
            case TutorialStepID.IntroConversation:
                {
                    UserActivityStream.Instance.TutorialStepUpdate(step);
                    UserActivityStream.Instance.TutorialStart();
                }
                break;
            default:
                {
                    UserActivityStream.Instance.TutorialStepUpdate(step);
                }
                break;
        }
    }
    #endregion User Activity Log

    /// <summary>
    /// Never returns null. Missing player info, missing meta or an absent step all yield a value
    /// holding "False".
    /// </summary>
    public TutorialStepValue GetTutorialStep(TutorialStepID step)
    {
        TutorialStepValue result = null;

        if (m_playerInfo != null && m_playerInfo.MetaNode != null)
        {
            // The intro conversation has no flag of its own. Its state comes from the completion
            // entry of the first tutorial battle.
            if (step == TutorialStepID.IntroConversation)
            {
                string key = TutorialHelper.GET_TUTORIAL_BATTLE_ID(TutorialStepID.Stage1Battle1);

                // With no completed-battle map the result is false. With an entry for that battle
                // it is true unless the entry is "0". If the map exists but lacks the entry, the
                // result stays null and becomes false below.
                if (m_playerInfo.MetaNode[PlayerMetaKey.COMPLETED_BATTLE] == null ||
                    m_playerInfo.MetaNode[PlayerMetaKey.COMPLETED_BATTLE][key] != null) // 沒做過隨便給個值讓去戰鬥
                {
                    if (m_playerInfo.MetaNode[PlayerMetaKey.COMPLETED_BATTLE] == null)
                        result = new TutorialStepValue(false.ToString());
                    else
                    {
                        bool value = m_playerInfo.MetaNode[PlayerMetaKey.COMPLETED_BATTLE][key].ToObject<string>() != "0";
                        result = new TutorialStepValue(value.ToString());
                    }
                }
            }
            else
            {
                string json = (m_playerInfo.MetaNode.GetValue(PlayerMetaKey.TUTORIAL_STEP_RECORD_KEY) != null ? m_playerInfo.MetaNode.GetValue(PlayerMetaKey.TUTORIAL_STEP_RECORD_KEY).ToString() : string.Empty);
                // An absent record, or one that is the literal text "null", is treated as an empty
                // object, so the parse never gets empty input.
                if ((string.IsNullOrEmpty(json) == true) || (json.Equals("null") == true))
                {
                    json = "{}";
                }
                JToken Record = JToken.Parse(json);

                var stepToken = Record[step.ToString()];

                if (Record[step.ToString()] != null)
                {
                    result = new TutorialStepValue(Record[step.ToString()].ToString());
                }
            }
        }

        if (result == null)
        {
            result = new TutorialStepValue(false.ToString());
        }

        return result;
    }

    public bool IsPortalUnlock()
    {
        PlayerData playerData = MainGameController.RunningGame.playerInfo;
        string portalUnlockId = ServerSettingManager.Instance.portalUnlockBattleId.ToString();
        return playerData.IsCompleteBattle(portalUnlockId);
    }

    public bool IsPvpUnlock()
    {
        PlayerData playerData = MainGameController.RunningGame.playerInfo;
        string pvpUnlockId = ServerSettingManager.Instance.pvpUnlockBattleId.ToString();
        return playerData.IsCompleteBattle(pvpUnlockId);
    }
    #endregion public function
}

public class TutorialStepValue
{
    public string RawValue;

    public TutorialStepValue(string value)
    {
        RawValue = value;
    }

    /// <summary>
    /// Each converter falls back to its default (0, false or 0f) when RawValue does not parse; for
    /// example, "abc" gives 0.
    /// </summary>
    public int AsInt()
    {
        int value = 0;
        int.TryParse(RawValue, out value);
        return value;
    }

    public bool AsBool()
    {
        bool value = false;
        bool.TryParse(RawValue, out value);
        return value;
    }

    public float AsFloat()
    {
        float value = 0f;
        float.TryParse(RawValue, out value);
        return value;
    }

    public string AsString()
    {
        return RawValue;
    }
}

#region Tutorial Rundown data class
/// <summary>
/// Data holder for a rundown id and its steps. Each step carries a mode and a list of integer node
/// ids.
/// </summary>
public class TutorialRundown
{
    public int TutorialRunDown;
    public List<TutorialStep> stepsList = new List<TutorialStep>();
}

public class TutorialStep
{
    public int stepID;
    public TutorialManager.TutorialMode _TutorialMode;
    public List<int> nodesList = new List<int>();
}
#endregion Tutorial Rundown data class
