/*
 * Defines a minimal state framework and the states of the PVP replay viewer. SimpleState keeps a
 * status flag that the owning machine polls, plus one fixed successor; a transition calls OnExist
 * on the old state and OnEnter on the new one. The start-battle state posts the submitted
 * parameters to a replay API and builds a BattleObject from the response. It then switches to the
 * PVP game level and marks itself Finish three seconds after the dry play ends. The cleanup state
 * reloads the replay scene and marks Finish once a scene load completes.
 */
using SimpleJSON;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using GameEngine_Battle;
using System.Linq;

#region Base State Stuffs
public abstract class SimpleState
{
    /// <summary>
    /// Polled by the machine every frame. Finish is the only value that triggers a transition.
    /// </summary>
    protected SimpleStateStatus status;
    private SimpleState nextState;

    #region Public Methods
    public SimpleStateStatus Status()
    {
        return status;
    }
    /// <summary>
    /// Exits this state and enters the successor. With no successor it returns a fresh NothingState
    /// without calling its OnEnter, so nothing further happens.
    /// </summary>
    public SimpleState ToNextState()
    {
        OnExist();
        if (nextState != null)
        {
            Debug.Log("enter next state");
            nextState.OnEnter();
            return nextState;
        }
        return new NothingState();
    }
    public void SetNextState(SimpleState incoming)
    {
        nextState = incoming;
    }
    /// <summary>
    /// Like ToNextState, but targets an arbitrary state and ignores nextState.
    /// </summary>
    public SimpleState switchState(SimpleState incoming)
    {
        OnExist();
        incoming.OnEnter();
        return incoming;
    }
    #endregion

    #region State Interface
    public virtual void OnUpdate() { }
    /// <summary>
    /// Overrides must call base so status is reset to Init on every entry. A state re-entered after
    /// finishing would otherwise transition again at once.
    /// </summary>
    public virtual void OnEnter()
    {
        Debug.Log("Enter State: " + this);
        status = SimpleStateStatus.Init;
    }
    public virtual void OnExist()
    {
        Debug.Log("Exists State: " + this);
    }
    public virtual void HandleInput(object inputObj) { }
    #endregion
}
#endregion

//doing nothing...
public class NothingState : SimpleState { }

//Wait for user assets downloaded
public class ReplayPlayerInitState : SimpleState
{
    
}

//user clicked start battle... send the request and start the battle here
public class ReplayPlayerStartBattleState : SimpleState
{
    private string replayInfo;

    public override void OnEnter()
    {
        base.OnEnter();

        // Loads the scene only when it isn't already active, so re-entry from the cleanup state,
        // which has just loaded it, doesn't load it twice.
        if (SceneManager.GetActiveScene().name != "PVP_ReplayMatch")
        {
            SceneManager.LoadScene("PVP_ReplayMatch");
        }

        status = SimpleStateStatus.Init;
    }
    public override void OnExist()
    {
        base.OnExist();
        replayInfo = null;
    }

    /// <summary>
    /// inputObj must be a Hashtable, or the cast throws. The error callback is empty, so on failure
    /// status stays Init and the state simply waits for another submission.
    /// </summary>
    public override void HandleInput(object inputObj)
    {
        Hashtable param = (Hashtable)inputObj;
        APIRequest pvpReplayReq = new APIRequest("pvp/debug_pvp_replay", NetworkHandler.HTTP_METHOD_POST, param);

        APIRequester.Instance.SendAPIRequestWithResponse(pvpReplayReq, response =>
        {
            this.status = SimpleStateStatus.Update;
            setBattleObjectAndLoadScene(response);
        }, (www, apiError) => { }, null, 10f, false);
    }


    /// <summary>
    /// Builds the whole BattleObject from the replay response. Any exception is logged and
    /// swallowed, leaving status at Update, so the machine never leaves this state for that replay.
    /// </summary>
    public void setBattleObjectAndLoadScene(JSONNode dataOB)
    {
        try
        {
            JSONNode replayData = dataOB["replay"];

            // An empty replay returns before any level switch, with status already at Update.
            if (replayData.Count == 0)
            {
                return;
            }
            JSONNode myData = dataOB["me"];


            BattleObject battleObject = new BattleObject();

            //Step.0 是否PVP战斗
            battleObject.IsPVPBattle = true;

            battleObject.Meta.IsReplay = true;

            //step 1 load Player Profile
            battleObject.playerData = new PlayerData(myData);

            //testing
            battleObject.playerData.Level = 100;

            battleObject.Meta.Replay_MyTeam = new PlayerBattleTeam(replayData["my_team"]);
            battleObject.Meta.Replay_PVPActionScript = replayData["pvp_data"];

            //check who if the enemy
            //load Monster info
            //PlayerInfo
            if (replayData["opponent_user_detail"] != null)
            {
                PlayerData profile = new PlayerData();
                profile.PlayerName = replayData["opponent_user_detail"]["display_name"].Value;
                profile.Level = 100;
                profile.PvPInfo.ELOScore = replayData["opponent_user_detail"]["elo_score"].AsDouble;
                battleObject.Meta.OpponentData = profile;
            }
            if(replayData["pvp_data"]["bot_data"] != null)
            {
                PlayerData profile = new PlayerData();
                profile.PlayerName = replayData["pvp_data"]["bot_data"]["opponent_display_name"].Value;
                profile.Level = 100;
                profile.PvPInfo.ELOScore = replayData["pvp_data"]["bot_data"]["opponent_elo_score"].AsDouble;
                battleObject.Meta.OpponentData = profile;
            }
            //step 3 load waves
            List<BattleWave> waves = new List<BattleWave>();

            foreach (JSONNode node in replayData["waves"].AsArray)  //json data
            {
                var wave = new BattleWave(node, battleObject.IsPVPBattle);

                // Waves without enemies are dropped.
                if (wave.Enemies.Count > 0)
                {
                    waves.Add(wave);
                }
            }
            Dictionary<string, Dictionary<string, int>> opponentCompanionSkills = new Dictionary<string, Dictionary<string, int>>();
            Dictionary<string, Dictionary<string, int>> playerCompanionSkills = new Dictionary<string, Dictionary<string, int>>();
            //PVPBOT中未存储其companions的详细数据
            JSONNode opponent_companions = JSONNode.Parse(replayData["opponent_companions"].Value);
            // Companion data arrives as a JSON string inside the node, hence the second Parse.
            // ToDictionary throws on a duplicate id, which ends up in the catch below.
            if (replayData["opponent_companions"] != null)
            {
                opponentCompanionSkills = opponent_companions.JSONDict.Values.Select(v => new UserCompanionRecord(v)).ToDictionary
                    (r => r.id, r => r.skillLevels.Value);
            }
            JSONNode my_companions = JSONNode.Parse(replayData["my_companions"].Value);
            if (replayData["my_companions"] != null)
            {
                playerCompanionSkills = my_companions.JSONDict.Values.Select(v => new UserCompanionRecord(v)).ToDictionary
                    (r => r.id, r => r.skillLevels.Value);
            }

            battleObject.Meta.PlayerCompanionSkills = playerCompanionSkills;
            battleObject.Meta.OpponentCompanionSkills = opponentCompanionSkills;

            if(replayData["guild_addition"] != null)
            {
                foreach(var key in replayData["guild_addition"].Keys)
                {
                    // Writes into the shared ServerSettingManager dictionary, so the replay's
                    // guild bonuses remain after the replay. Keys not already in the dictionary
                    // are ignored.
                    var dict = ServerSettingManager.Instance.dict_GuildBuildingsInfo;
                    if(dict.ContainsKey(key))
                    {
                        dict[key].Addition.Value = replayData["guild_addition"][key].AsFloat;
                    }
                }
            }

            if (replayData["max_coin_reward"] != null)
            {
                battleObject.Meta.maxCoinReward = replayData["max_coin_reward"].AsInt;
            }

            if(replayData["roundLimit"] != null)
            {
                battleObject.Meta.roundLimit = replayData["roundLimit"].AsInt;
            }

            //predefined skills from json script, can be empty
            battleObject.Meta.pvpKizunaPlayer = null;
            battleObject.Meta.pvpKizunaEnemy = null;

            // Like the companions, these four fields are JSON strings that are parsed again.
            battleObject.Meta.pvpKizunaPlayer = JSONNode.Parse(replayData["my_team_skill_complement"].Value);
            battleObject.Meta.pvpKizunaEnemy = JSONNode.Parse(replayData["opponent_team_skill_complement"].Value);
            battleObject.Meta.pvpMyBuilding = JSONNode.Parse(replayData["my_team_guild_building"].Value);
            battleObject.Meta.pvpEnemyBuilding = JSONNode.Parse(replayData["opponent_team_guild_building"].Value);

            if (replayData["bg"] != null)
            {
                battleObject.Meta.BattleBgId = replayData["bg"].Value;
            }

            battleObject.Waves = waves;

            //step 2 Prepare battle data (Wave of monsters, attr, skills models & animations,... etc.)
            BattleManager.PrepareBattle(battleObject);


            //Step.0 同跟平台登陆
            string memUid = MainGameController.RunningGame.playerInfo.UserID;
            string memToken = MainGameController.RunningGame.playerInfo.UserToken;
            string memServer = MainGameController.RunningGame.playerInfo.ServerPrefix;

            //Step.1 临时存储成我方的数据
            MainGameController.RunningGame.playerInfo = new PlayerData(myData);
            // Restores the identity values captured before playerInfo was replaced with the
            // replayed player's data. Reading them after the overwrite would lose the logged-in
            // values.
            MainGameController.RunningGame.playerInfo.UserID = memUid;
            MainGameController.RunningGame.playerInfo.UserToken = memToken;
            MainGameController.RunningGame.playerInfo.ServerPrefix = memServer;


            //Step.2 设置为PVP回放模式

            //setup callback when battle finish
            battleObject.Meta.DryPlay = true;
            // DryPlayFinish is how the battle reports completion back to this state.
            battleObject.Meta.DryPlayFinish = this.OnReplayFinish;

            //go to the battle
            MainGameController.RunningGame.SwitchToLevelAsyncly(GameSceneLevel.Game_PVP);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    private void OnReplayFinish()
    {
        Debug.Log(" replay finish");

        // SimpleState has no coroutine support of its own, so the three-second delay runs through
        // MainThreadExecutor.
        MainThreadExecutor.instance.StartCoroutine(this.EndStateAfter(3f));
    }

    IEnumerator EndStateAfter(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        // On the next update the machine moves on to the cleanup state.
        this.status = SimpleStateStatus.Finish;
    }
}

public class ReplayPlayerCleanUpState : SimpleState
{
    /// <summary>
    /// If the replay scene is already active, nothing is loaded and status stays Init, so the
    /// machine stays here.
    /// </summary>
    public override void OnEnter()
    {

        base.OnEnter();


        //change scene back
        if (SceneManager.GetActiveScene().name != "PVP_ReplayMatch")
        {
            MainThreadExecutor.instance.StartCoroutine(this.LoadLevelAsync("PVP_ReplayMatch"));
            // Any later scene load sets Finish. The machine then returns to the start-battle
            // state, ready for the next replay id.
            SceneManager.sceneLoaded += (scene, arg1) =>
            {
                //无列表界面，直接再启动一次
                status = SimpleStateStatus.Finish;
            };
        }
    }


    IEnumerator LoadLevelAsync(string level)
    {
        // Yielding the AsyncOperation suspends the coroutine until the load completes.
        yield return Application.LoadLevelAsync(level);
    }
}
