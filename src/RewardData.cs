/*
 * Holds one reward as a type, asset id and amount, built from a server JSON node, from explicit
 * values, or from an online reward step's details, which go into Items. On construction, item and
 * game-currency rewards look up their item base info into Setting, and other types leave it null.
 * The static helpers read a reward back as pet, god or item info, or as a coin, gem, AP or BP
 * amount, and give null or zero when the type doesn't match. FindItemCurrentValue reports how much
 * of an asset the player holds now.
 */
using System.Collections.Generic;
using GameEngine_Pet;
using SimpleJSON;

public class RewardData
{
    public RewardType RewardType;

    public string AssetId;

    public int Value;

    /// <summary>
    /// Set only by the JSON and explicit-value constructors through FindDataByRewardTypeID; the
    /// empty and online-step constructors leave it null.
    /// </summary>
    private object _setting;

    public bool isExtra;

    /// <summary>
    /// Kept only by the JSON constructor.
    /// </summary>
    public JSONNode rawData;

    /// <summary>An online reward step's item category (an ItemCategory number).</summary>
    public int kind;

    /// <summary>The items of an online reward step.</summary>
    public List<RewardItem> Items;

    public class RewardItem
    {
        public long itemId;

        public RewardItem(JSONNode node)
        {
            itemId = node["item_id"].AsLong;
        }
    }

    public object Setting
    {
        get
        {
            return this._setting;
        }
    }

    public RewardData()
    {
    }

    public RewardData(JSONNode dataNode)
    {
        this.RewardType = (RewardType)dataNode["asset_type"].AsInt;
        this.rawData = dataNode;
        // The asset id comes from the first key present among asset_id, pet_id and pet_god_id; if
        // none is present, AssetId stays null.
        if (dataNode["asset_id"] != null)
        {
            this.AssetId = dataNode["asset_id"].Value;
        }
        else if (dataNode["pet_id"] != null)
        {
            this.AssetId = dataNode["pet_id"].Value;
        }
        else if (dataNode["pet_god_id"] != null)
        {
            this.AssetId = dataNode["pet_god_id"].Value;
        }
        this.Value = dataNode["value"].AsInt;
        this._setting = RewardData.FindDataByRewardTypeID(this.RewardType, this.AssetId);
        // isExtra stays false unless extra_reward is present.
        if (dataNode["extra_reward"] != null)
        {
            this.isExtra = dataNode["extra_reward"].AsBool;
        }
    }

    public RewardData(RewardType type, string assetID, int value = 0)
    {
        this.RewardType = type;
        this.AssetId = assetID;
        this.Value = value;
        this._setting = RewardData.FindDataByRewardTypeID(this.RewardType, this.AssetId);
    }

    /// <summary>
    /// An online reward step's reward. details is the step's reward_details JSON: one item
    /// ({"item_id"...}) when kind is countKind, an array of them when kind is listKind.
    /// </summary>
    public RewardData(int kind, ItemCategory countKind, string details, ItemCategory listKind)
    {
        this.kind = kind;
        this.RewardType = RewardType.Item;
        this.Items = new List<RewardItem>();
        JSONNode node = JSON.Parse(details);
        // listKind is checked first, so if both categories are equal the details are read as an
        // array. A kind matching neither leaves Items empty. A kind equal to countKind with
        // details {"item_id":5} gives one item with id 5.
        if (kind == (int)listKind)
        {
            foreach (JSONNode itemNode in node.AsArray)
            {
                this.Items.Add(new RewardItem(itemNode));
            }
        }
        else if (kind == (int)countKind)
        {
            this.Items.Add(new RewardItem(node));
        }
    }

    public static CharacterBaseInfo_v2 FindPetDataByRewardData(RewardData rewardData)
    {
        // Pet and pet-fragment rewards both resolve to the pet's base info by AssetId; an unknown
        // id or any other type gives null.
        if (rewardData.RewardType == RewardType.Pet || rewardData.RewardType == RewardType.PetFragment)
        {
            if (ServerSettingManager.Instance.dict_AllPetBaseInfo.ContainsKey(rewardData.AssetId))
            {
                return ServerSettingManager.Instance.dict_AllPetBaseInfo[rewardData.AssetId];
            }
            return null;
        }
        return null;
    }

    public static GodBaseInfo FindGodDataByRewardData(RewardData rewardData)
    {
        // Works the same way as the pet lookup, but for god and god-fragment rewards in the god
        // table.
        if (rewardData.RewardType == RewardType.GodPet || rewardData.RewardType == RewardType.GodFragment)
        {
            if (ServerSettingManager.Instance.dict_AllGodBaseInfo.ContainsKey(rewardData.AssetId))
            {
                return ServerSettingManager.Instance.dict_AllGodBaseInfo[rewardData.AssetId];
            }
            return null;
        }
        return null;
    }

    public static object FindDataByRewardTypeID(RewardType type, string id)
    {
        object result = null;
        RewardType rewardType = type;
        switch (rewardType)
        {
            // Only items and game currency have settings. Both are looked up in the item table,
            // and a missing id is traced and gives null.
            case RewardType.Item:
            case RewardType.GameCurrency:
                if (ServerSettingManager.Instance.dict_AllItemBaseInfo.ContainsKey(id))
                {
                    result = ServerSettingManager.Instance.dict_AllItemBaseInfo[id];
                }
                else
                {
                    Utility.Trace("[Server Error] item id not found [" + id + "]");
                }
                break;
        }
        return result;
    }

    /// <summary>
    /// Unlike FindDataByRewardTypeID, this returns null for game-currency rewards.
    /// </summary>
    public static ItemData FindItemDataByRewardData(RewardData rewardData)
    {
        if (rewardData.RewardType == RewardType.Item && ServerSettingManager.Instance.dict_AllItemBaseInfo.ContainsKey(rewardData.AssetId))
        {
            return ServerSettingManager.Instance.dict_AllItemBaseInfo[rewardData.AssetId];
        }
        return null;
    }

    /// <summary>
    /// Returns the amount only for coin rewards, e.g. a coin reward of 500 gives 500 and a gem
    /// reward gives 0. The gem, AP and BP helpers below follow the same pattern.
    /// </summary>
    public static int FindCoinValueByRewardData(RewardData rewardData)
    {
        if (rewardData.RewardType == RewardType.Coin)
        {
            return rewardData.Value;
        }
        return 0;
    }

    public static int FindGemValueByRewardData(RewardData rewardData)
    {
        if (rewardData.RewardType == RewardType.Gem)
        {
            return rewardData.Value;
        }
        return 0;
    }

    public static int FindAPValueByRewardData(RewardData rewardData)
    {
        if (rewardData.RewardType == RewardType.AP)
        {
            return rewardData.Value;
        }
        return 0;
    }

    public static int FindBPValueByRewardData(RewardData rewardData)
    {
        if (rewardData.RewardType == RewardType.BP)
        {
            return rewardData.Value;
        }
        return 0;
    }

    /// <summary>
    /// Reads what the player holds now for the type. Item uses assetID and gives 0 when the player
    /// has none. Types not listed, such as Pet, give 0.
    /// </summary>
    public static int FindItemCurrentValue(RewardType assetType, string assetID = "")
    {
        int result = 0;
        RewardType rewardType = assetType;
        switch (rewardType)
        {
            case RewardType.Coin:
                result = MainGameController.RunningGame.playerInfo.CoinsAmount;
                break;
            case RewardType.Gem:
                result = MainGameController.RunningGame.playerInfo.GemsAmount;
                break;
            case RewardType.Item:
                result = ((!MainGameController.RunningGame.playerInfo.itemDict.ContainsKey(assetID)) ? 0 : MainGameController.RunningGame.playerInfo.itemDict[assetID].ItemQTY);
                break;
            case RewardType.GuildCoin:
                result = MainGameController.RunningGame.playerInfo.GuildCoin;
                break;
            case RewardType.SpiritPoint:
                result = MainGameController.RunningGame.playerInfo.SpiritPoint;
                break;
            case RewardType.GodSpiritPoint:
                result = MainGameController.RunningGame.playerInfo.GodSpiritPoint;
                break;
            case RewardType.PVPTowerPoint:
                result = MainGameController.RunningGame.playerInfo.PVPTowerPoint;
                break;
            case RewardType.DeathMatchPoint:
                result = MainGameController.RunningGame.playerInfo.DeathMatchPoint;
                break;
        }
        return result;
    }
}
