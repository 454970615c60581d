/*
 * Collects the rewards a glyph sale would give and shows them in a grid, alongside a count of
 * queued items against a server-set limit and the player's rune point balances. Setup makes one
 * hidden GlyphSellEle per reward in the first decompose setting and indexes it by AssetId.
 * AddSellItem and RemoveSellItem route each reward to its element by that id, update the count and
 * enable confirm only above zero. Close clears the count, index and grid so that Setup can build
 * them again.
 */
using System.Collections.Generic;
using UnityEngine;

public class GlyphSellingPage : MonoBehaviour
{

    public UI2DSprite[] pointSprite;
    public UILabel[] pointLabel;
    public UILabel sellCountLabel;

    public UIGrid resultGrid;
    public GameObject glyphSellPrefab;
    public UIButton confirmSellButton;


    /// <summary>
    /// Read from server settings on each access, and used here only in the count label.
    /// </summary>
    private static int MAX_SELL_COUNT
    {
        get { return ServerSettingManager.Instance.maxGlyphDecompose; }
    }

    private int currentCount = 0;

    public Dictionary<string, GlyphSellEle> totalRewardList = new Dictionary<string, GlyphSellEle>();

    // Use this for initialization
    public  void Setup () {
        sellCountLabel.text = currentCount + " / " + MAX_SELL_COUNT;
        gameObject.SetActive(true);
        var dictionary = InfoManagerOf<GlyphDecomposeSetting>.instance.InfoMap;
        List<RewardData> rewardDatas = dictionary.FirstValue().rewards;

        for (int i = 0; i < rewardDatas.Count; i++)
        {
            GlyphSellEle ele = Instantiate(glyphSellPrefab).GetComponent<GlyphSellEle>();
            ele.Setup(rewardDatas[i]);
            ele.transform.parent = resultGrid.transform;
            // A later reward with the same AssetId replaces the earlier entry in the index.
            totalRewardList[rewardDatas[i].AssetId] = ele;
            ele.transform.localScale = Vector3.one;
        }
        resultGrid.Reposition();
        confirmSellButton.isEnabled = false;
        UpdatePointLabel();
    }

    public void Close()
    {
        currentCount = 0;
        totalRewardList.Clear();
        resultGrid.RemoveAllChild();
        gameObject.SetActive(false);
    }

    public void AddSellItem(List<RewardData> rewardList)
    {
        currentCount++;
        for (int i = 0; i < rewardList.Count; i++)
        {
            // Each AssetId must be one that Setup indexed, since an unknown id makes the
            // dictionary indexer throw.
            totalRewardList[rewardList[i].AssetId].Setup(rewardList[i]);
        }
        resultGrid.Reposition();
        sellCountLabel.text = currentCount + " / " + MAX_SELL_COUNT;
        confirmSellButton.isEnabled = currentCount > 0;
    }

    public void RemoveSellItem(List<RewardData> rewardList)
    {
        currentCount--;
        for (int i = 0; i < rewardList.Count; i++)
        {
            totalRewardList[rewardList[i].AssetId].Setup(rewardList[i], false);
        }
        resultGrid.Reposition();
        sellCountLabel.text = currentCount + " / " + MAX_SELL_COUNT;
        confirmSellButton.isEnabled = currentCount > 0;
    }

    public void UpdatePointLabel()
    {
        var itemDict = MainGameController.RunningGame.playerInfo.itemDict;
        int i = 0;
        foreach (var item in ServerSettingManager.Instance.dict_AllItemBaseInfo)
        {
            // Fills at most four slots with rune items, in the dictionary's enumeration order; a
            // slot whose item the player lacks keeps its current text.
            if(item.Value.Item_Type == ItemData.ItemType.runes_item && i<4)
            {
                pointSprite[i].sprite2D = AssetsManager.CreateSpriteFromDocumentPath(item.Value.ItemIconPath);
                if(itemDict.ContainsKey(item.Key))
                    pointLabel[i].text = itemDict[item.Key].ItemQTY.ToString();
                i++;
            }
        }
    }
}
