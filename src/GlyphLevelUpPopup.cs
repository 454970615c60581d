/*
 * Popup for raising a glyph's level or star: it shows the glyph before and after, lists the effect
 * changes, shows item and rune costs, and sends the upgrade to the glyph service. Setup must run
 * first. It loads the stored glyph into glyphFormManager, and every later step reads that field.
 * Rune costs are picked one slot at a time through a sub-popup that reports back to
 * GlyphCostSelected, which fills selectedGlyphList. After a level-up, the callback clears the
 * grids and runs Setup again. After a star-up, the callback switches to a result layout that
 * reuses the effect cells Setup created, in the same order.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class GlyphLevelUpPopup : PopupPageContainer
{
    // Function
    public delegate void UpdateDetailDelegate(UserGlyph glyphData, bool updateGlyphBackpack = false);

    // Parameters
    public UpdateDetailDelegate updateDeatil;

    public GameObject pointGroup;
    public UI2DSprite[] pointSprite;
    public UILabel[] pointLabel;

    public GlyphIcon beforeGlyph;
    public GlyphIcon afterGlyph;

    public GameObject arrowObj;

    public GameObject levelUpBtnGroup;
    public GameObject costGroup;
    public UIButton resultButton;

    public UIGrid effectGrid;
    public GameObject effectCellPrefab;

    public UILabel confirmLabel;
    public UIButton confirmButton;

    public UI2DSprite[] costSprite;
    public UILabel[] costLabel;
    public UIGrid glyphCostGrid;

    public UILabel maxLabel;

    public GlyphIcon glyphIconPrefab;

    UserGlyph glyphFormManager;
    List<UserGlyph> selectedGlyphList = new List<UserGlyph>();

    /// <summary>
    /// Index of the next effectGrid child to rewrite in result mode. StarUpCallBack resets it to 0,
    /// status cells advance it, and special cells start from it.
    /// </summary>
    int starupUpdateIndex = 0;

    /// <summary>
    /// Only ever set to true, in SetupCost, when rune costs exist. It is forwarded to updateDeatil
    /// so the caller knows glyphs may have been consumed.
    /// </summary>
    bool updateBackpack = false;

    /// <summary>
    /// Item-cost result kept from SetupCost, because GlyphCostSelected may enable Confirm only if
    /// this is still true.
    /// </summary>
    bool costItemsEnough = true;

    LevelUpMode pageMode = LevelUpMode.LevelUp;

    public enum LevelUpMode
    {
        LevelUp = 0,
        StarUp
    }

    // Functions
    public void Setup(LevelUpMode mode, UserGlyph glyphData)
    {
        // Loads the stored record by id, so the page shows the manager's current data rather than
        // whatever the caller passed.
        glyphFormManager = InfoManagerOf<UserGlyph>.instance.Get(glyphData.id);
        beforeGlyph.Setup(glyphFormManager,false);
        UpdatePointLabel();

        pageMode = mode;
        switch (mode)
        {
            case LevelUpMode.LevelUp:
                {
                    TitleLabel.text = Localization.Get("GlyphLevelUp_Title");
                    confirmLabel.text = Localization.Get("GlyphLevelUp");

                    // Level 10 is the cap here. A glyph at 10 shows the same icon on both sides,
                    // dashes for costs and the max message, and Confirm stays disabled.
                    if (glyphData.level >= 10)
                    {
                        afterGlyph.Setup(glyphFormManager, false);
                        confirmButton.isEnabled = false;

                        for (int i=0; i<costLabel.Length; i++)
                        {
                            costLabel[i].text = "-----";
                        }
                        maxLabel.text = Localization.Get("GlyphLevelUp_Max");
                        maxLabel.gameObject.SetActive(true);
                    }
                    else
                    {
                        // For a glyph at level 7, the after icon and the effect cells are built
                        // for level 8, and the costs come from the stored glyph's current state.
                        UserGlyph nextLevelGlyph = glyphData;
                        nextLevelGlyph.level += 1;
                        afterGlyph.Setup(nextLevelGlyph, false);

                        SetupStautsEffectCell(nextLevelGlyph);
                        SetupCost(GlyphHelper.LevelUpCost(glyphFormManager), GlyphHelper.LevelUpGlyphCost(glyphFormManager));
                    }
                }
                break;
            case LevelUpMode.StarUp:
                {
                    TitleLabel.text = Localization.Get("GlyphStarUp_Title");
                    confirmLabel.text = Localization.Get("GlyphStarUp");

                    // Star-up needs level exactly 10 and fewer than 5 stars. For example, star 3
                    // at level 7 lands here and shows the not-enough message; star 5 shows the max
                    // message.
                    if (glyphData.star >= 5 || glyphData.level != 10)
                    {
                        if (glyphData.star >= 5)
                            afterGlyph.Setup(glyphFormManager, false);
                        else
                        {
                            UserGlyph nextStarGlyph = glyphData;
                            nextStarGlyph.level = 0;
                            nextStarGlyph.star = nextStarGlyph.star + 1;
                            afterGlyph.Setup(nextStarGlyph, false);
                        }

                        confirmButton.isEnabled = false;

                        for (int i = 0; i < costLabel.Length; i++)
                        {
                            costLabel[i].text = "-----";
                        }
                        maxLabel.text = glyphData.level < 10 ? Localization.Get("GlyphStarUp_NotEnough") : Localization.Get("GlyphStarUp_Max");
                        maxLabel.gameObject.SetActive(true);
                    }
                    else
                    {
                        // A star-up resets the level. Star 3 at level 10 previews as star 4 at
                        // level 0.
                        UserGlyph nextStarGlyph = glyphData;
                        nextStarGlyph.level = 0;
                        nextStarGlyph.star = nextStarGlyph.star + 1;
                        afterGlyph.Setup(nextStarGlyph, false);
                        // Status cells are created before special cells. StarUpCallBack depends on
                        // this order when it rewrites the children by index.
                        SetupStautsEffectCell(nextStarGlyph);
                        SetupSpecialEffectCell();
                        effectGrid.Reposition();

                        SetupCost(GlyphHelper.StarUPCost(glyphFormManager), GlyphHelper.StarUPGlyphCost(glyphFormManager));
                    }
                }
                break;
        }
    }

    /// <summary>
    /// In result mode, this rewrites the existing grid child at starupUpdateIndex instead of
    /// creating one, so it depends on Setup having built the same cells in the same order.
    /// </summary>
    public void CreateEffectCell(UserGlyph changedData, GlyphEffectType glyphEffectType, bool isResult=false)
    {
        if (isResult)
        {
            effectGrid.GetChild(starupUpdateIndex).GetComponent<GlyphEffectCell>().Setup(pageMode, glyphFormManager, changedData, glyphEffectType, isResult);
            starupUpdateIndex++;
        }
        else
        {
            GlyphEffectCell effectCell = Instantiate(effectCellPrefab).GetComponent<GlyphEffectCell>();
            effectCell.Setup(pageMode, glyphFormManager, changedData, glyphEffectType);
            effectCell.transform.parent = effectGrid.transform;
            // Assigning transform.parent keeps the world scale, so the local scale is reset to one
            // to match the grid's layout.
            effectCell.transform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Adds or updates one cell each for attack, HP and RHP, in that order, and only for stats
    /// above zero on glyphFormManager. The same test runs in result mode so the indices match the
    /// cells Setup made.
    /// </summary>
    public void SetupStautsEffectCell(UserGlyph changedData, bool isResult=false)
    {
        if (GlyphHelper.BattleAbility(glyphFormManager).atk > 0)
        {
            CreateEffectCell(changedData, GlyphEffectType.IncreaseAtk, isResult);
        }

        if (GlyphHelper.BattleAbility(glyphFormManager).hp > 0)
        {
            CreateEffectCell(changedData, GlyphEffectType.IncHp, isResult);
        }

        if (GlyphHelper.BattleAbility(glyphFormManager).rhp > 0)
        {
            CreateEffectCell(changedData, GlyphEffectType.IncRHP, isResult);
        }

        effectGrid.Reposition();
    }

    /// <summary>
    /// The effect list and the current-value list are read in parallel by index. newAbiCount
    /// effects at the end of the list have no cell yet in result mode.
    /// </summary>
    public void SetupSpecialEffectCell(bool isResult=false, int newAbiCount=0)
    {
        List<GlyphEffect> effectList = GlyphHelper.ListOfEffect(glyphFormManager).ToList();
        List<float> effectValueList = GlyphHelper.ListOfEffectCurrentValue(glyphFormManager);
        if (isResult)
        {
            // If the old glyph had 2 effect descriptions and the new one has 3, newAbiCount is 1.
            // Entries 0 and 1 rewrite children starupUpdateIndex and starupUpdateIndex+1, and
            // entry 2 gets a new cell below.
            for (int i = 0; i < effectList.Count - newAbiCount; i++)
            {
                effectGrid.GetChild(i + starupUpdateIndex).GetComponent<GlyphEffectCell>().Setup(pageMode, effectList[i], effectValueList[i], isResult);
            }

            if (newAbiCount > 0)
            {
                int baseCount = effectList.Count - newAbiCount;
                for (int i=0; i< newAbiCount; i++)
                {
                    GlyphEffectCell effectCell = Instantiate(effectCellPrefab).GetComponent<GlyphEffectCell>();
                    effectCell.Setup(pageMode, effectList[i + baseCount], effectValueList[i + baseCount], isResult, true);
                    effectCell.transform.parent = effectGrid.transform;
                    effectCell.transform.localScale = Vector3.one;
                }
            }
        }
        else
        {
            for(int i=0; i< effectList.Count; i++)
            {
                GlyphEffectCell effectCell = Instantiate(effectCellPrefab).GetComponent<GlyphEffectCell>();
                effectCell.Setup(pageMode, effectList[i], effectValueList[i]);
                effectCell.transform.parent = effectGrid.transform;
                effectCell.transform.localScale = Vector3.one;
            }
            effectGrid.Reposition();
        }
    }

    /// <summary>
    /// Fills cost slot i for each item cost in costList, so the costSprite and costLabel arrays
    /// must hold at least that many entries.
    /// </summary>
    public void SetupCost(GlyphUpgradeCost[] costList, GlyphCost[] glyphCostList)
    {
        bool icanUpg = true;
        bool isEnough = true;
        for (int i=0; i<costList.Length; i++)
        {
            ItemData itemdata = (ItemData)RewardData.FindDataByRewardTypeID(costList[i].assetType, costList[i].itemId);
            costSprite[i].sprite2D = AssetsManager.CreateSpriteFromDocumentPath(itemdata.ItemIconPath, true);

            costLabel[i].text = costList[i].amount.ToString();

            // An item counts as short when the player has no entry for it or holds fewer than the
            // amount. Short items are shown in red and block Confirm.
            if (!MainGameController.RunningGame.playerInfo.itemDict.ContainsKey(itemdata.Item_id) 
                || (MainGameController.RunningGame.playerInfo.itemDict.ContainsKey(itemdata.Item_id) && MainGameController.RunningGame.playerInfo.itemDict[itemdata.Item_id].ItemQTY < costList[i].amount))
            {
                costLabel[i].color = Color.red;
                isEnough = false;
            }
            else
            {
                costLabel[i].color = Color.green;
                isEnough &= icanUpg;
            }
        }

        costItemsEnough = isEnough;
        // When rune costs exist, the item labels are stacked down the left side: -70, -120, -170
        // and so on. Confirm starts disabled and is enabled in GlyphCostSelected once every rune
        // slot is filled and the item costs are met.
        if (glyphCostList.Length > 0)
        {
            for (int i=0; i<costLabel.Length; i++)
            {
                costLabel[i].transform.localPosition = new Vector3(-150f, -70 - i * 50);
            }
            for (int i=0; i< glyphCostList.Length; i++)
            {
                // Creates one clickable slot per rune cost. Each click opens the selection popup,
                // and the number of slots is what GlyphCostSelected compares against.
                GlyphIcon glyphicon = Instantiate(glyphIconPrefab, glyphCostGrid.transform);
                glyphicon.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
                glyphicon.SetupSelectCostMode(glyphFormManager.info.shape, glyphCostList[i]);
                glyphicon.levelLabel.gameObject.SetActive(false);
                glyphicon.onClick = ShowSelectGlyphCostPopup;
            }

            glyphCostGrid.Reposition();
            updateBackpack = true;
            isEnough = false;
        }


        confirmButton.isEnabled = isEnough;
    }

    /// <summary>
    /// Sends the stored glyph and the chosen rune glyphs to the glyph service. The mode's callback
    /// is passed in two argument positions, with null between them.
    /// </summary>
    public void LevelUpClicked()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);

        switch (pageMode)
        {
            case LevelUpMode.LevelUp:
                {
                    MainGameController.glyphService.LevelUpGlyph(glyphFormManager, selectedGlyphList, LevelUpCallBack, null, LevelUpCallBack);
                }
                break;
            case LevelUpMode.StarUp:
                {
                    MainGameController.glyphService.StarUpGlyph(glyphFormManager, selectedGlyphList, StarUpCallBack, null, StarUpCallBack);
                }
                break;
        }
    }

    public void LevelUpCallBack(UserGlyph glyph, bool showEffect = true, int setLevel = -1)
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.func_pet_levelUp);
        // A setLevel of -1 means no set level was supplied. Any other value is written to the pvp
        // or pve set level of the pet wearing this glyph, if that pet is in PetList.
        if (setLevel != -1)
        {
            var pet_dict = MainGameController.RunningGame.playerInfo.PetList;
            GameEngine_Pet.PetSerializedData_v2 pet;
            if (glyph.equipedPetId != null && pet_dict.TryGetValue(glyph.equipedPetId, out pet))
            {
                if (glyph.info.pvp)
                {
                    pet.pvp_glyph_set_lv = setLevel;
                }
                else
                {
                    pet.pve_glyph_set_lv = setLevel;
                }
            }
        }
        
        ShowSucessEffect(beforeGlyph.transform);
        glyphFormManager = InfoManagerOf<UserGlyph>.instance.Get(glyph.id);
        // Setup instantiates new effect cells and rune slots, so the old ones and the previous
        // selection are cleared first to avoid duplicates.
        effectGrid.RemoveAllChild();
        selectedGlyphList.Clear();
        glyphCostGrid.RemoveAllChild();
        Setup(pageMode, glyphFormManager);

        if (updateDeatil != null)
            updateDeatil(glyphFormManager, updateBackpack);
    }

    public void StarUpCallBack(UserGlyph glyph, bool showEffect = true)
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.func_pet_levelUp);
        // The pre-upgrade data is kept so the status cells can show the change and the count of
        // new abilities can be found.
        UserGlyph oldData = glyphFormManager;
        glyphFormManager = InfoManagerOf<UserGlyph>.instance.Get(glyph.id);
        
        TitleLabel.text = Localization.Get("GlyphStarUp_Result");

        // Switches to the result layout: the single upgraded icon is moved up, and the points,
        // buttons and costs are hidden in favour of the result button.
        beforeGlyph.gameObject.SetActive(false);
        arrowObj.SetActive(false);
        afterGlyph.transform.localPosition = new Vector3(0f, 200f);

        pointGroup.SetActive(false);
        levelUpBtnGroup.SetActive(false);
        costGroup.SetActive(false);
        resultButton.gameObject.SetActive(true);

        starupUpdateIndex = 0;
        // The difference in effect-description counts gives how many abilities the star-up added;
        // SetupSpecialEffectCell creates cells only for those.
        int newAbiCount = GlyphHelper.ListOfEffectDesc(glyphFormManager).Count - GlyphHelper.ListOfEffectDesc(oldData).Count;

        SetupStautsEffectCell(oldData, true);
        SetupSpecialEffectCell(true, newAbiCount);
        ShowSucessEffect(afterGlyph.transform);

        if (updateDeatil != null)
            updateDeatil(glyphFormManager, updateBackpack);
    }

    public void ShowSucessEffect(Transform glyphTransform)
    {
        // The effect is parented to the given glyph so it plays at its position. Destroy is
        // scheduled only when a SkeletonAnimation is found.
        var go = (GameObject)Instantiate(Resources.Load("Prefabs/Other/LvUp"));
        go.transform.parent = glyphTransform;
        go.transform.localScale = new Vector3(1.7f, 1.7f, 1.1f);
        go.transform.localPosition = Vector3.zero;
        Utility.ResetRenderOrder(go, 240);
        var animationComponent = go.GetComponentInChildren<SkeletonAnimation>();
        if (animationComponent != null)
        {
            animationComponent.state.SetAnimation(0, "play", false);
            Destroy(go, 4);
        }
    }


    /// <summary>
    /// Shows up to four rune items, in the order the item dictionary yields them. A slot's label
    /// changes only when the player owns that item.
    /// </summary>
    public void UpdatePointLabel()
    {
        Dictionary<string, ItemData> userData = MainGameController.RunningGame.playerInfo.itemDict;
        int pointItemNum = 0;

        foreach (KeyValuePair<string, ItemData> base_item in ServerSettingManager.Instance.dict_AllItemBaseInfo)
        {
            if (base_item.Value.Item_Type == ItemData.ItemType.runes_item && pointItemNum < 4)
            {
                pointSprite[pointItemNum].sprite2D = AssetsManager.CreateSpriteFromDocumentPath(base_item.Value.ItemIconPath, true);

                if (userData.ContainsKey(base_item.Key))
                {
                    pointLabel[pointItemNum].text = userData[base_item.Key].ItemQTY.ToString();
                }

                pointItemNum++;
            }
        }
    }

    public void ShowSelectGlyphCostPopup(GlyphIcon icon)
    {
        // 開啟Popup
        GameObject glyphSelectPopupObj = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Pages UI/Glyph/GlyphSelectCostPopup") as GameObject);
        GlyphSelectCostPopup blyphSelectPopup = glyphSelectPopupObj.GetComponent<GlyphSelectCostPopup>();


        // 取得所有符文並過濾可用符文
        List<UserGlyph> validGlyph = InfoManagerOf<UserGlyph>.instance.InfoMap.Values.Where(x => x.info.shape == glyphFormManager.info.shape
                                                                                                    && x.info.glyphGrade == icon.glyphCost.grade
                                                                                                    && x.star >= icon.glyphCost.star
                                                                                                    && !x.is_equiped
                                                                                                    && x.id != glyphFormManager.id
                                                                                                    && !selectedGlyphList.Contains(x)).ToList();

        // Finds the glyph already chosen for this slot, if any. It is excluded from validGlyph, so
        // it is passed to the popup separately and stays at its default otherwise.
        UserGlyph selectedGlyph = default(UserGlyph);
        for (int i=0; i<selectedGlyphList.Count; i++)
        {
            if (icon.glyph.id == selectedGlyphList[i].id)
            {
                selectedGlyph = selectedGlyphList[i];
                break;
            }
        }

        // Setup Popup
        if (blyphSelectPopup != null)
        {
            blyphSelectPopup.Setup(glyphFormManager.info.shape, icon, selectedGlyph, validGlyph);
            blyphSelectPopup.glyphSelected = GlyphCostSelected;
        }
    }

    /// <summary>
    /// The popup reports the new choice and the glyph it replaced. A null replacement means the
    /// slot was empty, so the list grows by one.
    /// </summary>
    public void GlyphCostSelected(UserGlyph addGlyphCost, UserGlyph removeGlyphCost)
    {
        selectedGlyphList.Add(addGlyphCost);
        if(!GlyphHelper.IsNull(removeGlyphCost))
            selectedGlyphList.Remove(removeGlyphCost);

        // Confirm is enabled only when every cost slot in glyphCostGrid has a rune and the item
        // costs are met.
        if (selectedGlyphList.Count == glyphCostGrid.transform.childCount && costItemsEnough)
        {
            // Confirm is only enabled here, never disabled.
            confirmButton.isEnabled = true;
        }
    }
}
