using System.Collections.Generic;
using SimpleJSON;

namespace GameEngine_Pet
{
    /// <summary>
    /// The items one god level costs; each is a copy of the item's settings carrying the amount
    /// needed in ItemQTY. Items missing from the item settings are logged and skipped.
    /// </summary>
    public class GodLevelMaterialData
    {
        public List<ItemData> RequestItemDataList { get; private set; }

        public GodLevelMaterialData(int level, JSONNode itemsNode)
        {
            RequestItemDataList = new List<ItemData>();
            foreach (JSONNode itemNode in itemsNode.AsArray)
            {
                string itemId = itemNode["item_id"].Value;
                if (ServerSettingManager.Instance.dict_AllItemBaseInfo.ContainsKey(itemId))
                {
                    ItemData itemData = ServerSettingManager.Instance.dict_AllItemBaseInfo[itemId].Clone();
                    itemData.ItemQTY = itemNode["value"].AsInt;
                    RequestItemDataList.Add(itemData);
                }
                else
                {
                    Utility.Trace("[Data Error] Item data (" + itemId + ") not found for god level " + level);
                }
            }
        }
    }
}
