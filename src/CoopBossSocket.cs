/*
 * Manages a player's entry into a co-op guild boss battle over the shared Socket.IO connection,
 * then passes the server's battle events on to callbacks. Start subscribes the handlers. The
 * JoinGuildRaid coroutine registers with GlobalSocket, resets the local state, emits the join
 * request and waits until the response handler clears isJoining. A successful response fills
 * waves, boosts and joiners from the server snapshot. Later events are parsed and handed to
 * whichever Action fields other code has assigned; the player-count and skill callbacks run once
 * and are then cleared.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using GameEngine_Battle;
using UnityEngine;
using UnityEngine.UI;

using SocketIO;

public class CoopBossSocket : MonoBehaviour
{
    /// <summary>
    /// Set by JoinGuildRaid and cleared by the join response handler whether or not the join
    /// succeeded; the coroutine polls it to know when to resume.
    /// </summary>
    public bool isJoining = false;
    /// <summary>
    /// Becomes true only on a successful join response; it gates the caching of boss damage
    /// broadcasts.
    /// </summary>
    public bool isJoined = false;
    public JSONNode joinNode = null;
    public List<BattleWave> waves = new List<BattleWave>();
    public Dictionary<string, Joiner> joiners = new Dictionary<string, Joiner>();
    public List<RaidBoost> boosts = new List<RaidBoost>();
    /// <summary>
    /// Time.time at which the last player-count reply arrived; AskHowManyInRoom drops requests made
    /// within 10 seconds of it.
    /// </summary>
    public float lastAskHowManyInRoom = 0f;
    /// <summary>
    /// Reset to true on every join; while it stays true after joining, damage broadcasts pile up in
    /// bossDamageCache.
    /// </summary>
    public bool cacheBeforeEntry = true;
    public List<JSONObject> bossDamageCache = new List<JSONObject>();

    public class Joiner
    {
        public string name = string.Empty;
        public string pet = "1006";
    }

    public class RaidBoost
    {
        public long endTime = 0;
        public int difficulty = 0;
        public string user = string.Empty;
        public string id = "1";
        /// <summary>
        /// If buff_end_time is missing or not a whole number, the boost ends 60 seconds after the
        /// server countdown time, e.g. a countdown time of 1000 gives endTime 1060.
        /// </summary>
        public static RaidBoost FromJson(JSONNode node)
        {
            long endTime = 0;
            if (!long.TryParse((string)node["buff_end_time"], out endTime))
                endTime = GameTime.Instance.ServerUnixForCountDown + 60;
            return new RaidBoost{
                user = node["user_id"].Value,
                id = node["buff_id"].Value,
                difficulty = node["difficulty"].AsInt,
                endTime = endTime
            };
        }
    }

    /// <summary>
    /// Assigned by other code; every handler checks for null before invoking.
    /// </summary>
    public Action<JSONNode> onPlayerJoin = null;
    public Action<JSONNode> onPlayerQuit = null;
    public Action<JSONNode> onBattleUpdate = null;
    public Action<JSONNode> onPlayerCount = null;
    public Action<JSONNode> onSkillActive = null;
    public Action<JSONNode> onSkillActiveUpdate = null;
    public Action<RaidBoost> onBoost = null;

    /// <summary>
    /// The component instance is held by GlobalSocket rather than found in the scene.
    /// </summary>
    public static CoopBossSocket Instance
    {
        get
        {
            return GlobalSocket.GuildBoss;
        }
    }

    void Start()
    {
        SocketIOComponent socket = GlobalSocket.Socket;
        socket.On("battle_status", OnBattleStatusUpdate, true);
        socket.On("join_battle_response", OnJoinBattleResponse, true);
        socket.On("guild_boss_join_battle_response", OnJoinGuildRaidResponse, true);
        socket.On("user_join_battle", OnNewPlayerJoined, true);
        socket.On("guildCrusadePlayerCount_response", OnAskPlayerCount, true);

        socket.On("guild_boss_buff_trigger_response", OnSkillActive, true);
        socket.On("on_broadcast_damage_response", OnBossDamageBroadcast, true);
        socket.On("boss_battle_leave_response", OnPlayerQuited, true);
    }

    public static IEnumerator JoinBattle()
    {

        yield break;
    }

    /// <summary>
    /// The order matters: the player must be registered on the socket before the join is emitted,
    /// and the state is cleared before the request so that no entries from an earlier raid remain.
    /// </summary>
    public static IEnumerator JoinGuildRaid()
    {
        CoopBossSocket csb = CoopBossSocket.Instance;
        csb.isJoining = true;
        csb.isJoined = false;
        GlobalSocket csc = GlobalSocket.Instance;
        csc.Register();
        // The ping exchange finishes first; the loop below then waits frame by frame until
        // registration is confirmed.
        yield return csc.StartCoroutine(csc.PingPong());
        while (!(csc.isRegistered))
            yield return null;

        csb.joiners.Clear();
        csb.boosts.Clear();
        csb.bossDamageCache.Clear();
        csb.cacheBeforeEntry = true;
        
        Utility.showLoadingIndicator(false, 0.5f);
        
            
        JSONNode node = JSON.Parse("{}");
       
        PlayerData player = MainGameController.RunningGame.playerInfo;
        // The pet sent is the first pet of the player's normal team, not the leader pet used as a
        // fallback in the response handler.
        node.Add("pet_id", player.battleTeams[player.localSetting.NormalTeamID].PetList[0].pet_id);
        node.Add("battle_log_id", GameEngine_Battle.BattleManager.GetCurrentBattle().Meta.BattleLogId);
        node.Add("battle_coop_id", GameEngine_Battle.BattleManager.GetCurrentBattle().Meta.BattleCoopId);
        GlobalSocket.Socket.Emit("guild_boss_join_battle", node);

       
        
        // Resumes only when a join response arrives, since that handler is the only place
        // isJoining becomes false.
        while (csb.isJoining)
            yield return null;
    }

    /// <summary>
    /// The older join response event is handled exactly like the guild raid one.
    /// </summary>
    private void OnJoinBattleResponse(SocketIO.SocketIOEvent e)
    {
        OnJoinGuildRaidResponse(e);
    }

    /// <summary>
    /// The loading indicator is hidden and isJoining cleared before success is checked, so the
    /// coroutine also resumes on failure, leaving isJoined false and the earlier state untouched.
    /// </summary>
    private void OnJoinGuildRaidResponse(SocketIO.SocketIOEvent e)
    {
        
        Utility.hideHalfLoadingIndicator();
        isJoining = false;
        string data = e.data.ToString();
        JSONNode json = JSON.Parse(data);
        if (json["success"].AsBool) {
            joinNode = json["response"];
            waves.Clear();
            foreach (JSONNode item in joinNode["current_waves"].AsArray) {
                BattleWave newItem = new BattleWave(item, false);
                waves.Add(newItem); 
            }
            // Each buff entry is parsed on its own; an entry that throws is skipped and the rest
            // are still added.
            if (joinNode["boss_Buff_list"] != null) {
                List<string> keys = new List<string>(joinNode["boss_Buff_list"].Keys);
                foreach (string key in keys)
                {
                    try {
                        JSONNode node = joinNode["boss_Buff_list"][key];
                        RaidBoost boost = RaidBoost.FromJson(node);
                        boosts.Add(boost);
                    } catch { }
                }
            }
            isJoined = true;
            // The joiner list is rebuilt from the server's snapshot, keyed by name; a repeated
            // name keeps the last pet. The raid's first join comes before its mode listens: the
            // mode takes joinNode when its battle starts.
            joiners.Clear();
            if (joinNode["battle_user_list"] != null) {
                List<string> keys = new List<string>(joinNode["battle_user_list"].Keys);
                foreach (string key in keys)
                {
                    joiners[key] = new Joiner{ name = key, pet = joinNode["battle_user_list"][key].Value };
                }
                onPlayerJoin?.Invoke(joinNode["battle_user_list"]);
            } else {
                // With no user list in the response, the local player becomes the only joiner, and
                // listeners get a one-entry object such as {"Ann":"1006"}.
                PlayerData player = MainGameController.RunningGame.playerInfo;
                string name = player.PlayerName;
                string pet = player.LeaderPetData.pet_id;
                joiners[name] = new Joiner{ name = name, pet = pet };
                onPlayerJoin?.Invoke(JSON.Parse(string.Format("{{\"{0}\":\"{1}\"}}", name, pet)));
            }
        }
    }

    /// <summary>
    /// The joiner is recorded only while a listener is assigned, so joins that arrive with no
    /// listener are not kept in joiners.
    /// </summary>
    public void OnNewPlayerJoined(SocketIO.SocketIOEvent e)
    {
        if (onPlayerJoin != null) {
            JSONObject j = e.data;
            string name = j.GetString("nickname");
            string pet = j.GetString("pet_id");
            JSONNode node = JSON.Parse("{}");
            node.Add(name, pet);
            joiners[name] = new Joiner { name = name, pet = pet };
            onPlayerJoin.Invoke(node);
        }
    }

    /// <summary>
    /// The payload is parsed only when a listener exists.
    /// </summary>
    public void OnBattleStatusUpdate(SocketIO.SocketIOEvent e)
    {
        if (onBattleUpdate != null) {
			string json_string = e.data.ToString();
            JSONNode node = JSON.Parse(json_string);
            onBattleUpdate.Invoke(node);
        }
    }

    /// <summary>
    /// A null callback sends nothing. Throttle example: if the last reply came at 100s, a call at
    /// 110s gives a difference of 10, which compares as not greater than 10, so it is dropped; a
    /// call at 110.5s is sent. Because the field starts at 0, calls in the first 10 seconds of play
    /// are also dropped. A new request replaces any callback that is still pending.
    /// </summary>
    public static void AskHowManyInRoom(string id, Action<JSONNode> callback)
    {
        if (callback != null) {
            CoopBossSocket csb = CoopBossSocket.Instance;
            if ((UnityEngine.Time.time - csb.lastAskHowManyInRoom).CompareTo(10f) <= 0)
                return;
            csb.onPlayerCount = callback;
            JSONNode node = JSON.Parse("{}");
            node.Add("battle_log_id", id);
            GlobalSocket.Instance.Emit("guild_crusade_player_count", node);
        }
    }

    /// <summary>
    /// A missing or empty response calls back with null. The callback is cleared after one use, and
    /// the throttle timestamp is taken from the reply, not from the request.
    /// </summary>
    private void OnAskPlayerCount(SocketIO.SocketIOEvent e)
    {
        if (onPlayerCount != null) {
            string json_string = null;
            if (e.data["response"] != null)
                json_string = e.data["response"].ToString();
            if (json_string != null && !string.IsNullOrEmpty(json_string)) {
                JSONNode node = JSON.Parse(json_string);
                onPlayerCount.Invoke(node);
            } else
                onPlayerCount.Invoke(null);
            onPlayerCount = null;
            CoopBossSocket.Instance.lastAskHowManyInRoom = UnityEngine.Time.time;
        }
    }

    /// <summary>
    /// The difficulty is sent as a string, taken from PlayerPrefs or "0" when no value is stored.
    /// </summary>
    public static void ActiveGuildRaidSKill(GuildRaidSkillData skillData, string battleID, Action<JSONNode> callback)
    {
        if (callback != null) {
            CoopBossSocket.Instance.onSkillActiveUpdate = callback;
            Utility.showLoadingIndicator(false, 0.5f);
            JSONNode node = JSON.Parse("{}");
            node.Add("guild_id", skillData.guildID);
            node.Add("buff_id", skillData.buffID);
            node.Add("battle_log_id", battleID);
            node.Add("battle_log_id", battleID);
            node.Add("difficulty", PlayerPrefs.HasKey("CurrentGuildRaidDifficulty") ? PlayerPrefs.GetInt("CurrentGuildRaidDifficulty").ToString() : "0");
            GlobalSocket.Instance.Emit("guild_boss_buff_trigger", node);
        }
    }

    /// <summary>
    /// Replies whose difficulty differs from the player's stored difficulty are ignored: neither
    /// callback runs, and the one-shot callback stays set. A reply without a difficulty counts as
    /// 0; for example, stored 2 against reply 1 returns early. An empty response skips the check
    /// and passes null to both callbacks.
    /// </summary>
    private void OnSkillActive(SocketIO.SocketIOEvent e)
    {
        Utility.hideHalfLoadingIndicator();
        string json_string = null;
        if (e.data["response"] != null)
            json_string = e.data["response"].ToString();
        JSONNode node = null;
        if (json_string != null && !string.IsNullOrEmpty(json_string))
            node = JSON.Parse(json_string);
        if (node != null) {
            int diff = 0;
            int myDiff = PlayerPrefs.HasKey("CurrentGuildRaidDifficulty") ? PlayerPrefs.GetInt("CurrentGuildRaidDifficulty") : 0;
            if (node["difficulty"] != null)
                diff = node["difficulty"].AsInt;
            if (diff != myDiff)
                return;
        }
        if (onSkillActive != null)
            onSkillActive.Invoke(node);
        if (onSkillActiveUpdate != null) {
            onSkillActiveUpdate.Invoke(node);
            onSkillActiveUpdate = null;
        }
    }

    protected void OnBossDamageBroadcast (SocketIOEvent e)
    {
        // Payloads are stored raw and only after a successful join; a payload that throws while
        // being added is dropped.
        if (isJoined && cacheBeforeEntry) {
            try {
                JSONObject j = e.data;
                bossDamageCache.Add(j);
            } catch { }
        }
    }

    protected void OnPlayerQuited (SocketIOEvent e)
    {
        UnityEngine.Debug.LogFormat("[Socket IN] OnPlayerQuited:{0}", e.data);
        string data = e.data.ToString();
        JSONNode json = JSON.Parse(data);
        // Quits are forwarded only when the server reports success and a listener is assigned.
        if (json["success"].AsBool && onPlayerQuit != null) {
            onPlayerQuit.Invoke(json["response"]);
        }
    }
}
