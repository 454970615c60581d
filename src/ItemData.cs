/*
 * Describes an item built from a JSON node, from explicit values or by copying another item; only
 * the quantity can change afterwards. The item_type string becomes an ItemType, and for
 * consumables the effect value also selects a ConsumableItem kind. Clone rebuilds through the
 * explicit-value constructor, passing the enum names and numbers back in.
 */
using System;
using SimpleJSON;
using UnityEngine;

public class ItemData
{
    public enum ItemType
    {
        evolute_item,
        god_level_up_item,
        /// <summary>
        /// Values jump to 100 here, so bp is 101, key 102 and so on, while the first two stay 0 and
        /// 1.
        /// </summary>
        consumable = 100,
        bp,
        key,
        summon_coupon,
        event_item,
        others,
        guild_building,
        gacha_box,
        universal_spirit,
        gacha_ticket,
        runes_item,
    }

    public enum ConsumableItem
    {
        Normal_item,
        Ap_item,
        GuildRaid_item,
        Pvp_item,
    }

    protected string item_id;
    protected string itemName;
    protected ItemType itemType;
    protected ConsumableItem consumableItem;
    protected int effectValue;
    protected int itemQTY;
    protected string description;
    protected string itemIconPath;
    /// <summary>
    /// Stays -1 when the parameterless constructor gets no node.
    /// </summary>
    protected int quality = -1;

    public ItemData(SimpleJSON.JSONNode itemDataNode = null)
    {
        if (itemDataNode != null)
        {
            // Parsing ignores case; an unknown or missing type throws, and the catch turns it into
            // others.
            try
            {
                itemType = (ItemType)Enum.Parse(typeof(ItemType), itemDataNode["item_type"].Value, true);
            }
            catch
            {
                itemType = ItemType.others;
            }
            // ConsumableItem is set only for consumable items and otherwise keeps its default,
            // Normal_item.
            if (itemType == ItemType.consumable)
            {
                // The same integer is also stored as effectValue below, so effect value 1 gives
                // Ap_item for a consumable.
                consumableItem = (ConsumableItem)itemDataNode["item_effect_value"].AsInt;
            }
            effectValue = itemDataNode["item_effect_value"].AsInt;
            itemQTY = itemDataNode["value"].AsInt;
            item_id = itemDataNode["item_id"].Value;
            // Name and description keys are looked up through Localization rather than stored raw.
            itemName = Localization.Get(itemDataNode["name"].Value);
            description = Localization.Get(itemDataNode["description"].Value);
            itemIconPath = itemDataNode["icon_file_path"].Value;
            quality = itemDataNode["item_quality"].AsInt;
        }
    }

    public ItemData(string itemTypeStr, string item_id, int itemQTY, int quality, string itemIconPath = "", string itemName = "", string description = "", int citem = 0, int effectValue = 0)
    {
        // No fallback here: an unrecognized type string throws out of the constructor.
        itemType = (ItemType)Enum.Parse(typeof(ItemType), itemTypeStr, true);
        this.item_id = item_id;
        this.itemQTY = itemQTY;
        this.itemIconPath = itemIconPath;
        this.itemName = itemName;
        this.description = description;
        this.quality = quality;
        consumableItem = (ConsumableItem)citem;
        this.effectValue = effectValue;
    }

    /// <summary>
    /// Copies field by field from data, which must not be null.
    /// </summary>
    public ItemData(ItemData data)
    {
        this.description = data.Description;
        this.item_id = data.Item_id;
        this.itemName = data.ItemName;
        this.itemType = data.Item_Type;
        this.consumableItem = data.Consumable_Item;
        this.effectValue = data.effectValue;
        this.itemQTY = data.itemQTY;
        this.itemIconPath = data.ItemIconPath;
        this.quality = data.quality;
    }

    public string Description
    {
        get
        {
            return description;
        }
    }

    public string ItemName
    {
        get
        {
            return itemName;
        }
    }

    public String Item_id
    {
        get
        {
            return item_id;
        }
    }

    public ItemType Item_Type
    {
        get
        {
            return itemType;
        }
    }

    public ConsumableItem Consumable_Item
    {
        get
        {
            return consumableItem;
        }
    }

    public int EffectValue
    {
        get
        {
            return effectValue;
        }
    }

    public int ItemQTY
    {
        get
        {
            return itemQTY;
        }
        set
        {
            itemQTY = value;
        }
    }

    public string ItemIconPath
    {
        get
        {
            return itemIconPath;
        }
    }

    public int ItemQuality
    {
        get
        {
            return quality;
        }
    }

    public ItemData Clone()
    {
        // Enum names survive ToString and parse back, so the clone gets the same type and
        // consumable kind.
        return new ItemData(itemType.ToString(), item_id, itemQTY, quality, itemIconPath, itemName, description, (int)consumableItem, effectValue);
    }

    public override string ToString()
    {
        // {4} places quality right after the name.
        return string.Format("[ItemData: item_id={0}, itemName={1}, itemQuality:{4}, itemType={2}, itemQTY={3}]", item_id, itemName, itemType, itemQTY, quality);
    }

}
