/*
 * Parses server JSON for a step-based gacha event into plain structs: the pool's settings, costs
 * and rewards, each pool entry, and the player's draw and step-reward history. Each constructor
 * reads fields from a SimpleJSON node. It allocates its lists and dictionaries before checking the
 * optional sections, so callers get empty collections rather than null when a section is absent.
 * Nothing here calls the server or touches shared state.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using SimpleJSON;
using UnityEngine;

public struct SubspaceGachaSetting {
    public bool active;
    public int eventId;
    public int stepId;
    public int totalStep;
    public string poolName;
    public string poolDescription;
    public string bannerPath;
    public long startTime;
    public long endTime;
    public string canDrawOnce;
    public string canDrawTen;

    public List<RewardData> drawOnceCost;
    public List<RewardData> drawTenCost;
    public List<SubspaceGachaReward> poolRewards;
    public Dictionary<string, List<RewardData>> stepRewards;

    public SubspaceGachaSetting(JSONNode node) {
        this.eventId = node["event_id"].AsInt;
        this.poolName = node["pool_name"].Value;
        this.poolDescription = node["description"].Value;
        this.canDrawOnce = node["can_draw_once"].Value;
        this.canDrawTen = node["can_draw_ten_times"].Value;
        this.startTime = node["start_time"].AsLong;
        this.endTime = node["end_time"].AsLong;
        this.bannerPath = node["banner_path"].Value;
        // Only the exact string "1" counts as active; any other value leaves the pool inactive.
        this.active = node["active"].Value == "1";
        this.stepId = node["step_id"].AsInt;

        drawOnceCost = new List<RewardData>();
        drawTenCost = new List<RewardData>();
        poolRewards = new List<SubspaceGachaReward>();
        stepRewards = new Dictionary<string, List<RewardData>>();

        if (node["draw_once_cost"] != null) {
            foreach (JSONNode costNode in node["draw_once_cost"].AsArray) {
                drawOnceCost.Add(new RewardData(costNode));
            }
        }
        if (node["draw_ten_times_cost"] != null) {
            foreach (JSONNode costNode in node["draw_ten_times_cost"].AsArray) {
                drawTenCost.Add(new RewardData(costNode));
            }
        }
        if (node["pool"] != null) {
            foreach (JSONNode rewardNode in node["pool"].AsArray) {
                poolRewards.Add(new SubspaceGachaReward(rewardNode));
            }
        }
        if (node["step_extra_reward"] != null) {
            // Each entry of step_extra_reward maps a step key to the list of extra rewards parsed
            // from its array.
            foreach (var step in node["step_extra_reward"].JSONDict) {
                List<RewardData> reward = new List<RewardData>();
                foreach (JSONNode rewardNode in step.Value.AsArray) {
                    reward.Add(new RewardData(rewardNode));
                }
                stepRewards.Add(step.Key, reward);
            }
        }

        // The step count is the number of step reward entries, not the step_id field, so a pool
        // with no step_extra_reward gets totalStep 0.
        this.totalStep = stepRewards.Count;
    } 
}

public struct SubspaceGachaReward {
    public string id;
    public RewardData reward;
    public bool isMainReward;
    public int limit;

    public SubspaceGachaReward(JSONNode node) {
        reward = new RewardData(node);
        isMainReward = node["special"].AsBool;
        limit = node["limit"].AsInt;
        // Builds a key from asset id, numeric reward type and amount. For example, asset "A", type
        // 2 and value 5 give "A_2_5", and entries that match in all three share the same id.
        id = reward.AssetId + "_" + (int)reward.RewardType + "_" + reward.Value;
    }
}

public struct UserSubspaceGachaRecord {
    public int eventId;
    public int currentStep;

    public Dictionary<string, RewardData> drawedRecord;
    public Dictionary<string, SubspaceStepRewardStatus> stepRewardRecord;

    public UserSubspaceGachaRecord(JSONNode node) {
        this.eventId = node["event_id"].AsInt;
        this.currentStep = node["step_id"].AsInt;

        drawedRecord = new Dictionary<string, RewardData>();
        stepRewardRecord = new Dictionary<string, SubspaceStepRewardStatus>();

        if (node["reward_draw"] != null) {
            foreach (JSONNode record in node["reward_draw"].AsArray) {
                // Draw history is keyed by each record's key field, and Dictionary.Add throws if
                // two records share a key.
                drawedRecord.Add(record["key"], new RewardData(record));
            }
        }
        if (node["step_extra_reward"] != null) {
            foreach (var record in node["step_extra_reward"].JSONDict) {
                // Stored integers are cast straight to the status enum, so a number with no named
                // member still becomes a value of that type.
                stepRewardRecord.Add(record.Key, (SubspaceStepRewardStatus)record.Value.AsInt);
            }
        }
    }
}
