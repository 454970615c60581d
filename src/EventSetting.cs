/*
 * Parses one event definition from server JSON into a value type holding its time window, pet,
 * energy refill rules, experience item, and its intimacy and level tier lists.
 */
using UnityEngine;
using SimpleJSON;
using System.Collections.Generic;

/// <summary>
/// Being a struct, copies share the cost list and both tier lists, since those are reference-typed
/// fields.
/// </summary>
public struct EventSetting {
    public int id;
    public int status;
    public long startTime;
    public long endTime;
    public int petId;
    public int energyRefillAmount;
    public List<int> energyRefillCost;
    public int enRefillTickPeriod;
    public int enRefillTickAmount;
    public int eventExpItemId;
    public int eventExpItemType;
    public List<IntimacyLevelSetting> intimacyLevelSetting;
    public List<EventLevelSetting> levelSetting;

    public EventSetting(JSONNode node) {
        id = node["id"].AsInt;
        status = node["status"].AsInt;
        startTime = node["started_at"].AsLong;
        endTime = node["ended_at"].AsLong;
        petId = node["pet_id"].AsInt;
        energyRefillAmount = node["purchase_energy"].AsInt;
        energyRefillCost = new List<int>();
        // purchase_cost holds a JSON array encoded as a string, so it is parsed a second time.
        // Each element must be an integer string, or int.Parse throws. Without the field, refill
        // costs default to 10, 20 and 30.
        if (node["purchase_cost"] != null) {
            foreach (JSONNode cost in SimpleJSON.JSONNode.Parse(node["purchase_cost"].Value).AsArray) {
                energyRefillCost.Add(int.Parse(cost.Value));
            }
        } else {
            energyRefillCost = new List<int>() {10, 20, 30};
        }
        enRefillTickPeriod = node["refill_period"].AsInt;
        enRefillTickAmount = node["refill_unit"].AsInt;
        eventExpItemId = node["exp_asset_id"].AsInt;
        eventExpItemType = node["exp_asset_type"].AsInt;

        intimacyLevelSetting = new List<IntimacyLevelSetting>();
        // Missing intimacies or tiers leave empty lists rather than null.
        if (node["intimacies"] != null) {
            foreach (JSONNode _node in node["intimacies"].AsArray) {
                intimacyLevelSetting.Add(new IntimacyLevelSetting(_node));
            }
        }

        levelSetting = new List<EventLevelSetting>();
        if (node["tiers"] != null) {
            foreach (JSONNode _node in node["tiers"].AsArray) {
                levelSetting.Add(new EventLevelSetting(_node));
            }
        }
    }
}
