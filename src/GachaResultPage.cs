/*
 * Runs the summon result screen in three stages. ShowRewards (or ShowRewardsFuture) resets the
 * page and plays a "Normal" or "Rare" Spine intro, chosen by the highest rarity among the rewards.
 * When the intro's track ends, the ShowPetSpine coroutine shows each newly obtained pet one at a
 * time, with a fade and a name and dialogue text. OnShowSpineEnded then switches the background
 * and builds the reward icon grid. OnConfirm closes the page and notifies the caller through the
 * subject or the callback, while OnAgain draws again from currentGachaBanner.
 */
using Spine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx;

public class GachaResultPage : PageControllerBase
{
    public ImageFromFile Background;

    public UIGrid rewardIconGrid;
    public RewardIconController rewardIconPrefab;

    public SkeletonAnimation gachaAnimationPrefab;

    public UIButton confirmBtn;
    public UIButton againBtn;
    public UILabel infoLabel;
    public GameObject ssr_summon_effect;
    public GameObject petSummonEffect;
    public GameObject fxPanel;
    public GameObject nameSprite;
    public GameObject descriptionLabel;
    public UIWidget petBGContainer;
    public UIPanel petSpinePanel;
    public UIPanel uiPanel;

    public PetPanel petBG;
    public Pet PetBGSpine;

    public GachaBanner currentGachaBanner;

    /// <summary>
    /// Rewards from the latest ShowRewards call. The end-of-intro coroutine and the icon grid both
    /// read this list.
    /// </summary>
    List<RewardData> rewardsList;
    /// <summary>
    /// Largest rarity across rewardsList. It picks the intro animation and the final background,
    /// and anything above N counts as rare.
    /// </summary>
    GameEngine_Pet.Rarity heighestRarity;
    /// <summary>
    /// Created lazily by ShowRewards and destroyed in didDisappear, so its End and Event handlers
    /// are attached once per instance.
    /// </summary>
    SkeletonAnimation gachaAnimationInstance;
    /// <summary>
    /// Maps an AssetId to the showcase object for that asset. Entries are added and never removed
    /// here, so each pet asset is showcased at most once for the life of this page.
    /// </summary>
    private Dictionary<string, GameObject> showPetDetailDict = new Dictionary<string, GameObject>();

    /// <summary>
    /// Pets whose AssetId is a key of this map get no showcase. OnAgain fills it with a copy of the
    /// player's PetIdMap, and OnShowSpineEnded resets it to null.
    /// </summary>
    public Dictionary<string, string> petMap;
    bool bSkipAnimation;
    /// <summary>
    /// bSkipShowPet ends the current showcase wait early. It is only set through OnSkipShowPet,
    /// which requires bCanSkipShowPet.
    /// </summary>
    bool bSkipShowPet;
    bool bCanSkipShowPet;

    public bool isStepGachaEvent = false;
    List<GameObject> SSREffectList = new List<GameObject>();

    private System.Action onClose;
    /// <summary>
    /// Recreated on each ShowRewardsFuture call, then given one value and completed in OnConfirm.
    /// </summary>
    Subject<bool> onPageClose;

    public override void pageSignature()
    {
        this.signature = PageSignature.SummonMultiResult;
    }

    /// <summary>
    /// Destroying the intro instance makes the next ShowRewards create a fresh one and subscribe
    /// its handlers again.
    /// </summary>
    public override void didDisappear()
    {
        base.didDisappear();
        infoLabel.gameObject.SetActive(false);

        if (gachaAnimationInstance != null)
        {
            Destroy(gachaAnimationInstance.gameObject);
            gachaAnimationInstance = null;
        }
    }

    protected void OnShowSpineEnded()
    {
        nameSprite.SetActive(false);
        descriptionLabel.SetActive(false);

        petMap = null;

        Background.filePath = "/menu/gachaNormal.png";
        if (heighestRarity > GameEngine_Pet.Rarity.N)
        {
            Background.filePath = "/menu/gachaRare.png";
        }
        Background.LoadTex();
        SetupRewards(rewardsList);
    }

    /// <summary>
    /// Takes the fade progress and reaches full size and opacity at the halfway point. For example,
    /// alpha 0.25 gives progress 0.5 (half width, half opaque), and alpha 0.6 clamps to 1.
    /// </summary>
    void OnUpdateSpineAlpha(float alpha)
    {
        // The Vector3 has a z of 0, so only x grows from 0 to 1 while y stays 1.
        float progress = Mathf.Min(1.0f, alpha * 2.0f);

        descriptionLabel.transform.localScale = new Vector3(progress, 1f);

        var labelColor = descriptionLabel.GetComponent<UILabel>().color;
        labelColor.a = progress;
        descriptionLabel.GetComponent<UILabel>().color = labelColor;
    }

    /// <summary>
    /// Fixes the label at full scale and opacity once the fade ends, in case the last progress
    /// update fell short of 1.
    /// </summary>
    void OnFadeInFinish(GameObject go)
    {
        descriptionLabel.transform.localScale = new Vector3(1f, 1f);
        var desto = descriptionLabel.GetComponent<UILabel>().color;
        desto.a = 1f;
        descriptionLabel.GetComponent<UILabel>().color = desto;

        foreach (var mesh in go.GetComponentsInChildren<MeshRenderer>())
        {
            for (int i = 0; i < mesh.sharedMaterials.Length; ++i)
            {
                mesh.material.SetFloat("_Fade", 1f);
            }
        }
    }

    /// <summary>
    /// Coroutine started by the intro's End handler. It walks rewardsList in order and blocks on
    /// each qualifying pet until its timer runs out or the player skips.
    /// </summary>
    private IEnumerator ShowPetSpine()
    {
        if (nameSprite != null) { nameSprite.SetActive(true); }
        if (descriptionLabel != null) { descriptionLabel.SetActive(true); }
        if (infoLabel != null) { infoLabel.gameObject.SetActive(true); }
        if (petBGContainer != null) { petBGContainer.gameObject.SetActive(true); }
        for (int i = 0; i <= rewardsList.Count - 1; i++)
        {
            // A reward qualifies if it is a whole pet, or a pet fragment with a Value above 10.
            // For example, 11 fragments qualify and 10 do not.
            if (rewardsList[i].RewardType == RewardType.Pet || (rewardsList[i].RewardType == RewardType.PetFragment && rewardsList[i].Value > 10))
            {
                if (!petMap.ContainsKey(rewardsList[i].AssetId) && !showPetDetailDict.ContainsKey(rewardsList[i].AssetId))
                {
                    // Skipping is locked at the start of each showcase. It unlocks once the
                    // five-second timer drops below 4, which is about one second in.
                    bCanSkipShowPet = false;
                    float showTime = 5f;

                    #region change to pet bg
                    AssetsManager.CreatePetAnimationSpine(rewardsList[i].AssetId, petSpinePanel.gameObject, out petBG);
                    if (petBG != null)
                    {
                        // Every material on the pet's meshes is switched to the fade shader, so
                        // the SpineFadeComponent can drive its _Fade value.
                        Shader shader = Shader.Find("Spine/SkeletonFade");

                        var go = petBG.gameObject;
                        foreach (var mesh in go.GetComponentsInChildren<MeshRenderer>())
                        {
                            for (int j = 0; j < mesh.sharedMaterials.Length; ++j)
                            {
                                mesh.sharedMaterials[j].shader = shader;
                            }
                        }

                        var spineFade = go.AddComponent<SpineFadeComponent>();
                        spineFade.Fade(0.8f, 0.0f, 1.0f, 0.3f, 0.0f, 1.0f, 0.1f, 0.5f, 1.0f, OnUpdateSpineAlpha, OnFadeInFinish);
                        SoundManger.PlaySound("gacha_result.wav");
                    }

                    if (petBG != null)
                    {
                        GameObject petEffect = Instantiate(petSummonEffect);
                        petEffect.transform.parent = petBG.gameObject.transform;
                        petEffect.transform.localScale = new Vector3(1f, 1f, 1f);
                        petEffect.transform.localPosition = Vector3.zero        ;
                        PetBGSpine = petBG._petObject.GetComponent<Pet>();
                        // The pet mesh draws at sorting order 5 and uiPanel at 6, so the UI stays
                        // in front of the pet.
                        PetBGSpine.SkeletonAnim.gameObject.GetComponent<MeshRenderer>().sortingOrder = 5;
                        uiPanel.sortingOrder = 6;
                        infoLabel.gameObject.SetActive(false);
                        fxPanel.SetActive(true);
                        PetBGSpine.SkeletonAnim.state.SetAnimation(0, "star1", true);

                        // The pet is recorded before waiting, which keeps a second reward with the
                        // same AssetId from showcasing it again.
                        showPetDetailDict.Add(rewardsList[i].AssetId, petBG.gameObject);
                        ShowPetNameAndDescription(rewardsList[i]);
                        while (showTime > 0f && !bSkipShowPet)
                        {
                            showTime -= Time.deltaTime;
                            if (showTime < 4f)
                            {
                                bCanSkipShowPet = true;
                            }
                            yield return null;
                        }
                        // The skip flag is reset so a tap on this pet does not also skip the next
                        // one.
                        bSkipShowPet = false;
                        PetBGSpine.gameObject.SetActive(false);
                        fxPanel.SetActive(false);
                    }
                    #endregion
                }
            }
        }
        // Reached after every reward has been checked, including when none qualified. It hands off
        // to the background swap and the icon grid.
        petBGContainer.gameObject.SetActive(false);
        OnShowSpineEnded();
    }

    /// <summary>
    /// Fills in the name and dialogue only for non-god rewards that have base info and serial data;
    /// otherwise the labels keep their previous text.
    /// </summary>
    void ShowPetNameAndDescription(RewardData data)
    {
        bool isGod = data.RewardType == RewardType.GodFragment || data.RewardType == RewardType.GodPet;

        GameEngine_Pet.CharacterBaseInfo_v2 petInfo = null;
        if (!isGod && ServerSettingManager.Instance.dict_AllPetBaseInfo.ContainsKey(data.AssetId))
        {
            petInfo = ServerSettingManager.Instance.dict_AllPetBaseInfo[data.AssetId];
            var serialData = petInfo.SerialPetData;

            if (serialData != null)
            {
                // A name containing '・' shows only the part after the first separator. For
                // example, "A・B" displays "B". The dialogue key is "summonDialogue" followed by
                // pet_id in both branches.
                string[] sPetName = serialData.Name.Split('・');
                if (sPetName.Length > 1)
                {
                    UILabel name = nameSprite.GetComponentInChildren<UILabel>();
                    if (name != null)
                    {
                        name.text = sPetName[1];
                    }

                    UILabel description = descriptionLabel.GetComponent<UILabel>();
                    if (description != null)
                    {
                        description.text = Localization.Get("summonDialogue" + serialData.pet_id);
                    }
                }
                else
                {
                    UILabel name = nameSprite.GetComponentInChildren<UILabel>();
                    if (name != null)
                    {
                        name.text = serialData.Name;
                    }

                    UILabel description = descriptionLabel.GetComponent<UILabel>();
                    if (description != null)
                    {
                        description.text = Localization.Get("summonDialogue" + serialData.pet_id);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Opens the full-screen pet detail page in Summoning mode. Only fragment rewards pass their
    /// Value as the free fragment amount; a whole pet passes 0.
    /// </summary>
    void ShowPetDetail(RewardData data)
    {
        bool isGod = data.RewardType == RewardType.GodFragment || data.RewardType == RewardType.GodPet;

        GameEngine_Pet.CharacterBaseInfo_v2 petInfo = null;
        if (!isGod && ServerSettingManager.Instance.dict_AllPetBaseInfo.ContainsKey(data.AssetId))
        {
            petInfo = ServerSettingManager.Instance.dict_AllPetBaseInfo[data.AssetId];
            var serialData = petInfo.SerialPetData;

            if (serialData != null)
            {
                MainSceneController.ActivateMainScene(true);

                GameObject obj = MainSceneController.Instance.GetPetDetail(false);
                PetDetailPage_v2 page = obj.GetComponent<PetDetailPage_v2>();
                page.StartupUIMode = NavBar.NavBarMode._6FullScreen;
                page.changeMode(PetDetailPage_v2.DisplayMode.Summoning);
                page.onSkipToNext = new PetDetailPage_v2.SkipToNextPetDetail(onDetailClicked);
                int freeSummonPetFragmentAmount = data.RewardType == RewardType.PetFragment ? data.Value : 0;
                page.ImportSummonPetData(serialData, freeSummonPetFragmentAmount);
                MainGameController.RunningGame.pageManager.PushNewNavPageWithBuffer(page);
            }
        }
    }

    private void onDetailClicked()
    {
        bSkipAnimation = true;
    }

    /// <summary>
    /// The caller subscribes to the returned stream, which emits true once and completes when the
    /// player confirms.
    /// </summary>
    public IObservable<bool> ShowRewardsFuture(List<RewardData> rewards)
    {
        this.onPageClose = new Subject<bool>();
        ShowRewards(rewards);
        return this.onPageClose.AsObservable();
    }

    /// <summary>
    /// Clears the previous result (background, buttons, icons), records the rewards and starts the
    /// intro animation. The rest of the flow continues from the animation's End event.
    /// </summary>
    public void ShowRewards(List<RewardData> rewards, System.Action onCloseAction = null)
    {
        Background.Unload();
        confirmBtn.gameObject.SetActive(false);
        againBtn.gameObject.SetActive(false);

        foreach (var child in rewardIconGrid.GetChildList())
        {
            Destroy(child.gameObject);
        }
        infoLabel.gameObject.SetActive(false);

        rewardsList = rewards;
        // The rewards list must not be empty, because Max over an empty sequence throws.
        heighestRarity = rewards.Select(GetRarity).Max();

        if (gachaAnimationInstance == null)
        {
            gachaAnimationInstance = Instantiate(gachaAnimationPrefab, this.transform);
            // Swaps to the character background and starts the pet showcase whenever the intro
            // track ends.
            gachaAnimationInstance.state.End += delegate (Spine.AnimationState state1, int trackIndex1)
            {
                Background.filePath = "/menu/Char_BG.png";
                Background.LoadTex();
                Background.GetComponent<UITexture>().alpha = 1.0f;

                StartCoroutine(ShowPetSpine());
            };
            gachaAnimationInstance.state.Event += OnEvent;
        }

        gachaAnimationInstance.state.SetAnimation(0, (heighestRarity <= GameEngine_Pet.Rarity.N ? "Normal" : "Rare"), false);

        // A null action keeps whatever onClose was set before.
        if (onCloseAction != null)
        {
            onClose = onCloseAction;
        }
    }

    /// <summary>
    /// Only "PlaySound" events are handled. Any sound already playing on the SFX source is stopped
    /// first, and the event string is trimmed of CR and LF before being used as the sound name.
    /// </summary>
    public void OnEvent(Spine.AnimationState state, int trackIndex, Spine.Event e)
    {
        if(e.Data.name == "PlaySound")
        {
            SoundManger.Instance._sfxAudioSource.Stop();
            SoundManger.PlaySound(e.String.Trim(new char[] { '\r', '\n' }));
        }
    }

    /// <summary>
    /// Setups the rewards.
    /// </summary>
    ///	<param name="data">rewards to show</param>
    void SetupRewards(List<RewardData> data)
    {
        // Effects from an earlier result are destroyed immediately and the list is replaced, so
        // ShowSSREffect only touches the current icons.
        SSREffectList.ForEach((go) =>
        {
            DestroyImmediate(go);
        });

        SSREffectList = new List<GameObject>();
        if (currentGachaBanner != null)
        {
            // Single and free draws centre the grid at local (0, 75), while other draw types lay
            // it out from the top-left. Without a banner, the grid keeps its current pivot.
            if (currentGachaBanner.drawType == GachaBanner.DrawType.DrawTypeSingle ||
                currentGachaBanner.drawType == GachaBanner.DrawType.DrawTypeFree)
            {
                rewardIconGrid.pivot = UIWidget.Pivot.Center;
                rewardIconGrid.transform.position = new Vector3(0, 0);
                rewardIconGrid.transform.localPosition = new Vector3(0, 75);

            }
            else
            {
                rewardIconGrid.pivot = UIWidget.Pivot.TopLeft;
            }
        }

        foreach (var reward in data)
        {
            RewardIconController icon = Instantiate(rewardIconPrefab, rewardIconGrid.transform);
            icon.SetupRewardData(reward);

            UI2DSprite sprite = icon.GetComponent<UI2DSprite>();

            if (sprite != null)
                sprite.depth = 1;

            var rarity = GetRarity(reward);
            // Every reward above N rarity gets the rare effect, parented to its pet icon and
            // scaled to 102 so it matches the icon's pixel size.
            if (rarity > GameEngine_Pet.Rarity.N)
            {
                GameObject obj = Instantiate(ssr_summon_effect);

                obj.transform.parent = icon.petIcon.transform;
                obj.transform.localScale = new Vector3(102, 102, 0);
                obj.transform.localPosition = Vector3.zero;
                SSREffectList.Add(obj);
            }
        }

        rewardIconGrid.Reposition();
        confirmBtn.gameObject.SetActive(true);
        // The again button appears only when there is a banner to draw from and this is not a step
        // gacha event; otherwise the confirm button is centred.
        if (currentGachaBanner != null && !isStepGachaEvent)
        {
            againBtn.gameObject.SetActive(true);
        }
        else
        {
            DisableAgainBtn();
        }

        infoLabel.gameObject.SetActive(true);
        TutorialCheck();
    }

    public void ShowSSREffect(bool show)
    {
        SSREffectList.ForEach((go) =>
        {
            if (go)
            {
                go.gameObject.SetActive(show);
            }
        });
    }


    /// <summary>
    /// Gets the rarity of a reward
    /// </summary>
    /// <returns>The rarity.</returns>
    /// <param name="reward">Reward.</param>
    GameEngine_Pet.Rarity GetRarity(RewardData reward)
    {
        // God rewards read from the god table and pet rewards from the pet table. The AssetId must
        // be present there, because the indexer throws on a missing key. Items, BP and any other
        // type count as N.
        switch (reward.RewardType)
        {
            case RewardType.GodPet:
            case RewardType.GodFragment:
                return ServerSettingManager.Instance.dict_AllGodBaseInfo[reward.AssetId].rarity;
            case RewardType.PetFragment:
            case RewardType.Pet:
                return ServerSettingManager.Instance.dict_AllPetBaseInfo[reward.AssetId].rarity;
            case RewardType.Item:
            case RewardType.BP:
            default:
                return GameEngine_Pet.Rarity.N;
        }
    }

    public void OnSkipShowPet()
    {
        if (bCanSkipShowPet)
        {
            bSkipShowPet = true;
        }
    }

    /// <summary>
    /// The page is popped and unused assets unloaded before the stream subscriber and then the
    /// callback are notified.
    /// </summary>
    public void OnConfirm()
    {
        this.pageManager.OnBackButtonTapped();

        Resources.UnloadUnusedAssets();

        if (onPageClose != null)
        {
            onPageClose.OnNext(true);
            onPageClose.OnCompleted();
        }

        if (onClose != null)
        {
            onClose();
        }
    }

    /// <summary>
    /// Ten-draw banners repeat a ten draw, and other draw types repeat a single draw. PetIdMap is
    /// then copied into petMap for the next showcase to check against.
    /// </summary>
    public void OnAgain()
    {
        if (currentGachaBanner != null)
        {
            if (currentGachaBanner.drawType == GachaBanner.DrawType.DrawTypeTen)
            {
                currentGachaBanner.GachaTenClicked();
            }
            else
            {
                currentGachaBanner.GachaOneClicked();
            }

            petMap = new Dictionary<string, string>(MainGameController.RunningGame.playerInfo.PetIdMap);
        }
    }

    /// <summary>
    /// Moves the confirm button to world x 0, keeping y and z, so it sits centred once the again
    /// button is hidden.
    /// </summary>
    public void DisableAgainBtn()
    {
        confirmBtn.gameObject.transform.position = new Vector3(0f, confirmBtn.gameObject.transform.position.y, confirmBtn.gameObject.transform.position.z);
        againBtn.gameObject.SetActive(false);
    }

    /// <summary>
    /// During either pet summon tutorial step, drawing again is disabled.
    /// </summary>
    public void TutorialCheck()
    {
        var step = TutorialManager.CurrentTutorial.CurrentTutorialStep();

        var blockPage = MainGameController.RunningGame.pageManager.TutorialControl;

        switch (step)
        {
            case TutorialStepID.PetSummon:
            case TutorialStepID.PetSummon2:
                DisableAgainBtn();
                break;
        }
    }
}
