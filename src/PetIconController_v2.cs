using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GameEngine_Pet.Skill;
using GameEngine_Pet;

public class PetIconController_v2 : MonoBehaviour
{
    public delegate void LongPressDelegate(PetIconController_v2 petIcon);

    public delegate void SelectedDelegate(PetIconController_v2 petIcon, bool isSelected, bool isTeamFirstSetting = false);

    public delegate void IconClickedDelegate(PetIconController_v2 petIcon);

    public enum Mode
    {
        Normal,
        Selection,
        BattleResult,
        PetDetailIcon,
        BattleIcon,
        BattleIconPVP,
        CoopBattleRankingIcon,
        CanSummon,
        PetNonSummon,
        PetFragmentReward,
        PetKizunaNonSummon,
        SpiritExchange,
        PvpPowerPetPoolMode,
        DeathMatchMode,
        IconOnly
    }

    public enum PetIconStatus
    {
        Normal,
        Selected
    }

    public LongPressDelegate longPressed;
    public SelectedDelegate selected;
    public IconClickedDelegate _iconClicked;
    public UIWidget PetIconWidget;

    [SerializeField]
    protected Mode _mode;

    public UITexture petIconSprite;
    public UITexture _petSkillReadyMask;
    public UISprite bound;
    public UISprite rarity;
    public UISprite property;
    public List<UISprite> starList;
    public UILabel lb_level;
    public UIWidget selectedLayer;

    public AnimatedProgressBar _expBar;
    public UILabel _addExpLabel;
    public UILabel _attackChargeLabel;
    public UILabel _skillCDLabel;
    public UISprite _btnSummon;
    public UILabel _isInUseLabel;
    public UILabel lb_DeathMatchTeam;
    public GameObject blackMask;

    public GameObject skillCdGroup;
    public AnimatedProgressBar SkillCDBar;
    public PromptRoot promptRoot;
    public UILabel notSummonedLabel;
    public GameObject leftArrow;
    public GameObject rightArrow;

    [Header("Pet Fragment Icon")]
    public UIWidget nonSummonModeContainer;
    [Header("Pet Fragment Icon")]
    public UIWidget PetFragmentRewardContainer;
    public UILabel lb_fragmentAmount;
    public UIProgressBar fragmentBar;

    [Header("Spirit Shop Icon")]
    public UIWidget spiritShopModeContainer;
    public UILabel shopfragmentAmount;
    public UILabel shopprice;

    [Header("Coop Battle Ranking Icon")]
    public UIWidget _coopBattleRankingContainer;
    public UISprite _rankingIcon;
    public UILabel _playerNameLabel;
    public UILabel _rankingLabel;
    public UILabel _totalDamageLabel;
    public UISprite _damageHoldingSprite;
    private int _coopBattleRanking = 1;
    public UISprite DamageHoldingSprite
    {
        get
        {
            return _damageHoldingSprite;
        }
    }
    public UILabel PlayerNameLabel
    {
        get
        {
            return _playerNameLabel;
        }
    }
    public UILabel TotalDamageLabel
    {
        get
        {
            return _totalDamageLabel;
        }
    }

    public int CoopBattleRanking
    {
        get
        {
            return _coopBattleRanking;
        }
        set
        {
            _coopBattleRanking = value;
            _rankingLabel.text = value.ToString();
            if (value == 1)
            {
                _rankingIcon.spriteName = "UI_LeaderBoard_1st";
            }
            else if (value == 2)
            {
                _rankingIcon.spriteName = "UI_LeaderBoard_2nd";
            }
            else if (value == 3)
            {
                _rankingIcon.spriteName = "UI_LeaderBoard_3rd";
            }
            else
            {
                _rankingIcon.spriteName = "   ";
            }
        }
    }

    public PVPTowerActionBar pvpTowerActionBar;
    public GameObject pvpTowerBlockObj;
    public bool IsUserGuideMode;

    #region - Battle Icon -

    [Header("Battle Icon")]
    public GameObject _skillReadyIcon;

    #endregion

    [Header("PVP Alert Icon (Character Backpack)")]
    [SerializeField]
    protected UIWidget _PVP_Alert_Container;

    #region - PVP Alert Icon -

    [SerializeField]
    protected bool pvpAlertMode = false;

    #endregion

    #region - Effect Prefabs -

    [Header("Effect Prefabs")]
    [SerializeField]
    protected GameObject skillReadyEffectPrefab;

    #endregion

    public bool IsPVPAlertrMode
    {
        get
        {
            return pvpAlertMode;
        }
    }

    public CharacterBaseInfo_v2 PetData
    {
        get
        {
            return petData;
        }
    }

    public Mode DisplayMode
    {
        get { return _mode; }
        set { _mode = value; }
    }

    public GameObject BattleSkillCDObj
    {
        get
        {
            return skillCdGroup;
        }
    }

    public int Tag;

    public int defaultDepth;

    private int _currentAttackChargeValue;

    private CharacterBaseInfo_v2 petData;
    private bool canSelect;

    public bool isSelectMode;
    public bool isSelectExploreTeam;
    public bool isDeathMatchTeamPet;

    public PetSerializedData_v2 SerializedPetData
    {
        get
        {
            if (petData.GetType() == typeof(PetSerializedData_v2))
            {
                return petData as PetSerializedData_v2;
            }
            return null;
        }
    }

    public bool CanSelect
    {
        get { return canSelect; }
    }

    private Texture2D GetPetIcon(string petID, int star = -1)
    {
        Texture2D texture = AssetsManager.CreatePetIconSpriteWithPetId(petData.pet_id,
                    petData.SerialPetData == null
                            || petData.SerialPetData.starData == null
                            ? -1
                            : petData.SerialPetData.starData.ID,
                            true);

        
        return texture;
    }

    private bool isSelected = true;
    public bool IsSelected
    {
        get
        {
            return isSelected;
        }

        set
        {
            if (isSelected != value)
            {
                isSelected = value;
                if (!canSelect)
                {
                    selectedLayer.gameObject.SetActive(false);
                    isSelected = false;
                }
                else if (isSelected)
                {
                    selectedLayer.gameObject.SetActive(false);
                    selectedLayer.gameObject.SetActive(true);
                    if (blackMask != null)
                    {
                        blackMask.SetActive(false);
                    }
                }
                else
                {
                    selectedLayer.gameObject.SetActive(false);
                }
            }
        }
    }

    private bool isEnabled = true;

    private int starLimit = 8;
    private int qualityLimit = 9;
    private int currentStar = -1;
    private int currentQuality = -1;

    public bool IsEnabled
    {
        get
        {
            return isEnabled;
        }

        set
        {
            if (isEnabled != value)
            {
                isEnabled = value;
                if (isEnabled)
                {
                    canSelect = true;
                    petIconSprite.color = Color.white;
                }
                else
                {
                    canSelect = false;
                    petIconSprite.color = Color.gray;
                }
            }
        }
    }

    public override int GetHashCode()
    {
        return defaultDepth.GetHashCode();
    }

    private TweenScale tween;
    private UIWidget _widget;
    private UITable promptRootUITable;
    public UIWidget widget
    {
        get
        {
            if (_widget == null)
            {
                _widget = GetComponent<UIWidget>();
            }
            return _widget;
        }
    }

    private void Awake()
    {
        if (defaultDepth >= 0)
        {
            setDepth(defaultDepth);
        }
    }

    public void CheckPrompt()
    {
        promptRoot.setupProperty(petData.pet_id, PromptInspector.PromptType.None);
        promptRoot.checkPrompt(true);
        {
            if (promptRootUITable == null)
            {
                promptRootUITable = promptRoot.GetComponent<UITable>();
            }

            if (promptRootUITable != null)
            {
                promptRootUITable.Reposition();
            }
        }
    }

    public void SetRarity(Rarity rarityType)
    {
        if (rarity != null)
        {
            rarity.keepAspectRatio = UIWidget.AspectRatioSource.Free;
            rarity.width = rarityType != Rarity.Event ? 30 : 51;
            rarity.height = rarityType != Rarity.Event ? 30 : rarity.height;
            switch (rarityType)
            {
                case Rarity.N:
                    rarity.spriteName = "CharacterIcon_N";
                    break;
                case Rarity.R:
                    rarity.spriteName = "CharacterIcon_R";
                    break;
                case Rarity.SR:
                    rarity.spriteName = "CharacterIcon_SR";
                    break;
                case Rarity.SSR:
                    rarity.spriteName = "CharacterIcon_SSR";
                    break;
                case Rarity.SSR_Plus:
                    rarity.spriteName = "CharacterIcon_SSR+";
                    break;
                case Rarity.Event:
                    rarity.spriteName = "CharacterIcon_Event";
                    break;
            }

        }
    }

    public virtual void setupIcon(CharacterBaseInfo_v2 petData, Mode mode = Mode.Normal, bool isPVPMode = false, bool isCheckPrompt = true, bool isPVPTowerMode = false)
    {
        if (petData != null)
        {
            _mode = mode;
            this.petData = petData;
            if (petIconSprite != null)
            {

                petIconSprite.mainTexture = GetPetIcon(petData.pet_id,
                    petData.SerialPetData == null
                            || petData.SerialPetData.starData == null
                            ? -1
                            : petData.SerialPetData.starData.ID);
            }

            property.spriteName = GetPropertySpriteName(petData.PropertyList.Count <= 0 ? 1 : petData.PropertyList[0].ID);

            lb_level.gameObject.SetActive(false);
            IsSelected = false;

            SetRarity(this.petData.rarity);
            if (this.petData.GetType() == typeof(PetSerializedData_v2))
            {
                PetSerializedData_v2 serializedPetData = (PetSerializedData_v2)this.petData;
                if (mode != Mode.PetDetailIcon && mode != Mode.BattleIcon && mode != Mode.PetNonSummon && mode != Mode.PetFragmentReward && mode != Mode.BattleIconPVP)
                {
                    lb_level.gameObject.SetActive(true);
                }
                lb_level.text = SerializedPetData.LvDisplayString;

                //bound
                if (SerializedPetData.starData != null && SerializedPetData.starData.ID != -1)
                {
                    createStar(SerializedPetData.starData.ID + 1);
                }
                    bound.spriteName = "CharacterIcon_Border_Lv" + (SerializedPetData.QualityData.Id + 1);

                if (mode == Mode.BattleIcon)
                {
                    skillCdGroup.SetActive(false);
                    SkillCDBar.gameObject.SetActive(false);
                    if (serializedPetData.ActiveSkills.Count > 0)
                    {
                        SkillInfo_v2 skill = serializedPetData.ActiveSkills[0];

                        _skillCDLabel.text = skill.cd.ToString();
                        skillCdGroup.SetActive(true);
                    }
                }
                else if (mode == Mode.BattleIconPVP)
                {
                    skillCdGroup.SetActive(false);
                    SkillCDBar.gameObject.SetActive(false);
                    if (serializedPetData.ActiveSkills.Count > 0)
                    {
                        SkillCDBar.gameObject.SetActive(true);
                    }
                }
            }
            if (mode == Mode.CoopBattleRankingIcon)
            {
            }
            else if (mode == Mode.PetNonSummon)
            {
                float starSoul = this.petData.starSoul;
                int targetStarSoul = ServerSettingManager.Instance.dict_AllPetRaritySettings[petData.rarity][-1].PetSpiritNeeded;
                lb_fragmentAmount.text = "[" + ((starSoul >= targetStarSoul) ? "B6FF00FF" : "FF0000FF") + "]" + (int)starSoul + "[-]/" + targetStarSoul;

                fragmentBar.value = starSoul / (float)targetStarSoul;
                bound.spriteName = "CharacterIcon_Border_Lv" + (ServerSettingManager.Instance.pet_quality_limit + 1);
            }
            else if (mode == Mode.PetDetailIcon)
            {
                if(SerializedPetData != null && SerializedPetData.starData != null)
                {
                    if (SerializedPetData.starData.ID == -1)
                    {
                        bound.spriteName = "CharacterIcon_Border_Lv" + (ServerSettingManager.Instance.pet_quality_limit + 1);
                    }
                }
                else
                {
                    bound.spriteName = "CharacterIcon_Border_Lv" + (ServerSettingManager.Instance.pet_quality_limit + 1);
                }

                if (_attackChargeLabel != null)
                {
                    _attackChargeLabel.gameObject.SetActive(false);
                }
            }
            else if (mode == Mode.SpiritExchange)
            {
                shopfragmentAmount.text = petData.starSoul.ToString();
                if (PetData.collectType == CollectType.Summon)
                {
                    shopprice.text = ServerSettingManager.Instance.dict_SummonPetSpiritRecycle[petData.rarity].ToString();
                }
                else
                {
                    shopprice.text = ServerSettingManager.Instance.dict_EventPetSpiritRecycle[petData.rarity].ToString();
                }
                clearStarList();
            }

            if (PetFragmentRewardContainer != null)
            {
                if (mode == Mode.PetFragmentReward)
                {
                    PetFragmentRewardContainer.gameObject.SetActive(true);
                    bound.spriteName = "PuzzleBorder_Pet";
                }
                else
                {
                    PetFragmentRewardContainer.gameObject.SetActive(false);
                }
            }



            setupMode(mode);
            if (promptRoot != null)
            {
                if (mode == Mode.CanSummon || mode == Mode.Normal || mode == Mode.Selection)
                {
                    if (!isPVPMode)
                    {
                        promptRoot.gameObject.SetActive(true);
                        if (isCheckPrompt)
                        {
                            CheckPrompt();
                        }
                    }
                    else
                    {
                        promptRoot.gameObject.SetActive(false);
                    }
                }
                else
                {
                    promptRoot.gameObject.SetActive(false);
                }
            }
            if (petData == null || petData.SerialPetData == null || petData.SerialPetData.starData == null || petData.SerialPetData.starData.ID < 0)
            {
                foreach (UISprite star in starList)
                {
                    star.gameObject.SetActive(false);
                }
            }
            pvpAlertMode = isPVPMode;

            if (_PVP_Alert_Container != null)
            {

            }

            if (isPVPTowerMode)
            {
                GameObject barObj;
                if (pvpTowerActionBar == null)
                {
                    barObj = Instantiate(Resources.Load("Prefabs/PVPTower/PVPTowerActionBar")
                                         , transform) as GameObject;
                    pvpTowerActionBar = barObj.GetComponent<PVPTowerActionBar>();
                    pvpTowerActionBar.transform.localPosition = new Vector3(0, -55, 0);
                    pvpTowerActionBar.transform.localScale = new Vector3(0.8f, 0.8f, 1);
                }
                else
                {
                    pvpTowerActionBar.gameObject.SetActive(true);
                }

                int nowActionPoint = PVPTowerManager.instance.GetTargetPetActionPoint(petData.SerialPetData.SerialId);
                pvpTowerActionBar.Setup(nowActionPoint, PVPTowerManager.instance.petMaxActionPoint);
                if (pvpTowerBlockObj == null)
                {
                    pvpTowerBlockObj = Instantiate(Resources.Load("Prefabs/PVPTower/PVPTowerPetBlockLayer")
                                       , transform) as GameObject;
                }
                pvpTowerBlockObj.SetActive(!PVPTowerManager.instance.PetCanJoinTeam(petData.SerialPetData.SerialId));
            }

            if (mode == Mode.IconOnly)
            {
                property.gameObject.SetActive(false);
                bound.gameObject.SetActive(false);
                lb_level.gameObject.SetActive(false);
                selectedLayer.gameObject.SetActive(false);
                _addExpLabel.gameObject.SetActive(false);
                _expBar.gameObject.SetActive(false);
                _attackChargeLabel.gameObject.SetActive(false);
                rarity.gameObject.SetActive(false);
                activateInUseLabel(false);
                if (_btnSummon != null)
                {
                    _btnSummon.gameObject.SetActive(false);
                }
                clearStarList();
            }
        }
        else
        {
            petIconSprite.mainTexture = null;
            property.gameObject.SetActive(false);
            bound.gameObject.SetActive(false);
            lb_level.gameObject.SetActive(false);
            selectedLayer.gameObject.SetActive(false);
            _addExpLabel.gameObject.SetActive(false);
            _expBar.gameObject.SetActive(false);
            _attackChargeLabel.gameObject.SetActive(true);
            rarity.gameObject.SetActive(false);
            activateInUseLabel(false);
            if (_btnSummon != null)
            {
                _btnSummon.gameObject.SetActive(false);
            }
            clearStarList();
        }
        if (mode == Mode.BattleIcon || mode == Mode.BattleIconPVP || mode == Mode.CoopBattleRankingIcon)
        {
            if (_btnSummon != null)
            {
                DestroyImmediate(_btnSummon.gameObject);
            }
        }
    }

    public virtual void setupIcon(string petId, int level, int star, int quality, int propertyId, int rarity, Mode mode = Mode.Normal, bool isPVPMode = false)
    {
        _mode = mode;

        if (petIconSprite != null)
        {
            petIconSprite.mainTexture = AssetsManager.CreatePetIconSpriteWithPetId(petId, star, true);
        }

        property.spriteName = GetPropertySpriteName(propertyId);
        lb_level.text = level.ToString();
        IsSelected = false;
        SetRarity((Rarity)rarity);

        createStar(star + 1);
        bound.spriteName = "CharacterIcon_Border_Lv" + (quality + 1);
        setupMode(mode);
        lb_level.gameObject.SetActive(true);
    }

    protected void setupMode(Mode mode)
    {
        DisplayMode = mode;

        property.gameObject.SetActive(true);
        bound.gameObject.SetActive(true);

        if (blackMask != null)
        {
            blackMask.gameObject.SetActive(false);
        }

        switch (mode)
        {
            case Mode.Normal:
            case Mode.PvpPowerPetPoolMode:
            case Mode.DeathMatchMode:
                unlockSelectMode(false);
                IsSelected = isDeathMatchTeamPet = false;
                selectedLayer.gameObject.SetActive(false);
                _addExpLabel.gameObject.SetActive(false);
                _expBar.gameObject.SetActive(false);
                if (_btnSummon != null)
                {
                    _btnSummon.gameObject.SetActive(false);
                }

                bool isInUse = false;
                if (PetData != null && PetData.SerialPetData != null)
                {
                    isInUse = PetData.SerialPetData.IsTeamPet;
                    if (mode == Mode.DeathMatchMode)
                    {
                        int teamNum = 0;
                        isDeathMatchTeamPet = DeathMatchManager.instance.IsPetInTeam(PetData.SerialPetData, ref teamNum);
                        if (lb_DeathMatchTeam != null)
                        {
                            lb_DeathMatchTeam.gameObject.SetActive(isDeathMatchTeamPet);
                            if (isDeathMatchTeamPet)
                            {
                                lb_DeathMatchTeam.text = Localization.Get("DeathMatch_Team" + teamNum);
                            }
                        }
                    }
                }
                activateInUseLabel(isInUse);
                break;
            case Mode.Selection:
                unlockSelectMode(true);
                IsSelected = false;
                selectedLayer.gameObject.SetActive(false);
                _addExpLabel.gameObject.SetActive(false);
                _expBar.gameObject.SetActive(false);

                if (_btnSummon != null)
                {
                    _btnSummon.gameObject.SetActive(false);
                }

                bool canSelect = false;
                if (PetData != null && PetData.SerialPetData != null)
                {
                    canSelect = PetData.SerialPetData.IsTeamPet;
                }
                activateInUseLabel(canSelect);
                break;
            case Mode.BattleResult:
                unlockSelectMode(false);
                IsSelected = false;
                selectedLayer.gameObject.SetActive(false);
                _addExpLabel.gameObject.SetActive(true);
                _expBar.gameObject.SetActive(true);
                _expBar.setProgress((float)SerializedPetData.levelEXP / (float)SerializedPetData.nextLevelEXPLimit, 0f);
                if (_btnSummon != null)
                {
                    _btnSummon.gameObject.SetActive(false);
                }
                activateInUseLabel(false);
                break;
            case Mode.PetDetailIcon:
                unlockSelectMode(false);
                IsSelected = false;
                selectedLayer.gameObject.SetActive(false);
                _addExpLabel.gameObject.SetActive(false);
                _expBar.gameObject.SetActive(false);
                if (_btnSummon != null)
                {
                    _btnSummon.gameObject.SetActive(false);
                }
                activateInUseLabel(false);
                break;
            case Mode.BattleIcon:
                unlockSelectMode(true);
                IsSelected = false;
                selectedLayer.gameObject.SetActive(false);
                _addExpLabel.gameObject.SetActive(false);
                _expBar.gameObject.SetActive(false);
                lb_level.gameObject.SetActive(false);
                _attackChargeLabel.gameObject.SetActive(true);
                activateInUseLabel(false);

                if (_btnSummon != null)
                {
                    _btnSummon.gameObject.SetActive(false);
                }

                int runeId = petData.PropertyList[0].ID;
                SetColor(runeId);
                break;
            case Mode.CoopBattleRankingIcon:
                lb_level.gameObject.SetActive(false);
                _coopBattleRankingContainer.gameObject.SetActive(true);
                activateInUseLabel(false);
                break;
            case Mode.CanSummon:
                unlockSelectMode(false);
                IsSelected = false;
                selectedLayer.gameObject.SetActive(false);
                _addExpLabel.gameObject.SetActive(false);
                _expBar.gameObject.SetActive(false);
                _btnSummon.gameObject.SetActive(true);
                lb_level.gameObject.SetActive(false);
                activateInUseLabel(false);
                break;
            case Mode.PetNonSummon:
                unlockSelectMode(false);
                IsSelected = false;
                selectedLayer.gameObject.SetActive(false);
                _addExpLabel.gameObject.SetActive(false);
                _expBar.gameObject.SetActive(false);
                nonSummonModeContainer.gameObject.SetActive(true);
                if (_btnSummon != null)
                {
                    _btnSummon.gameObject.SetActive(false);
                }
                activateInUseLabel(false);
                break;
            case Mode.PetKizunaNonSummon:
                unlockSelectMode(false);
                IsSelected = false;
                lb_level.gameObject.SetActive(false);
                rarity.gameObject.SetActive(false);
                property.gameObject.SetActive(false);
                selectedLayer.gameObject.SetActive(false);
                _addExpLabel.gameObject.SetActive(false);
                _expBar.gameObject.SetActive(false);
                nonSummonModeContainer.gameObject.SetActive(false);
                if (_btnSummon != null)
                {
                    _btnSummon.gameObject.SetActive(false);
                }
                activateInUseLabel(false);
                break;
            case Mode.BattleIconPVP:
                activateInUseLabel(false);
                break;
            case Mode.PetFragmentReward:
                activateInUseLabel(false);
                foreach (UISprite star in starList)
                {
                    star.enabled = false;
                }
                break;
            case Mode.SpiritExchange:
                unlockSelectMode(false);
                IsSelected = false;
                lb_level.gameObject.SetActive(false);
                selectedLayer.gameObject.SetActive(false);
                _addExpLabel.gameObject.SetActive(false);
                _expBar.gameObject.SetActive(false);
                spiritShopModeContainer.gameObject.SetActive(true);
                if (_btnSummon != null)
                {
                    _btnSummon.gameObject.SetActive(false);
                }
                activateInUseLabel(false);
                break;
        }
    }

    public void SetProperty(BlockType rune)
    {
        SetColor((int)rune);
        property.spriteName = Pet.GetPropertySpriteName(rune);
    }

    public void SetColor(int rune)
    {
        switch (rune)
        {
            case 1://Red
                _attackChargeLabel.color = new Color32(255, 75, 0, System.Convert.ToByte((_attackChargeLabel.color.a * 255f)));
                break;
            case 2://Blue
                _attackChargeLabel.color = new Color32(0, 196, 255, System.Convert.ToByte((_attackChargeLabel.color.a * 255f)));
                break;
            case 3://Green
                _attackChargeLabel.color = new Color32(174, 255, 0, System.Convert.ToByte((_attackChargeLabel.color.a * 255f)));
                break;
            case 4://Yellow
                _attackChargeLabel.color = new Color32(255, 204, 0, System.Convert.ToByte((_attackChargeLabel.color.a * 255f)));
                break;
            case 5://Purple
                _attackChargeLabel.color = new Color32(255, 114, 240, System.Convert.ToByte((_attackChargeLabel.color.a * 255f)));
                break;
        }
    }

    public void iconClicked()
    {
        if (petIconSprite.mainTexture == null)
        {
            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
            if (_mode == Mode.Normal || _mode == Mode.PetNonSummon || _mode == Mode.BattleIcon)
            {
                StartCoroutine(clickAnimation());
            }
            return;
        }

        if (selected != null)
        {
            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
            if (_mode == Mode.Normal || _mode == Mode.PetNonSummon || _mode == Mode.BattleIcon)
            {
                StartCoroutine(clickAnimation());
            }
            selected(this, !isSelected);
        }

        if (_iconClicked != null)
        {
            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
            if (_mode == Mode.Normal || _mode == Mode.PetNonSummon || _mode == Mode.BattleIcon)
            {
                StartCoroutine(clickAnimation());
            }
            _iconClicked(this);
        }
    }

    private IEnumerator clickAnimation()
    {
		CommonMethod.scaleTo(gameObject, new Vector3(0.8f, 0.8f, 1f), 0.08f, 0f, UITweener.Style.Once, UITweener.Method.Linear, resetIcon);
        yield break;
    }

    private void resetIcon()
    {
		CommonMethod.scaleTo(gameObject, Vector3.one, 0.05f, 0f, UITweener.Style.Once, UITweener.Method.Linear);
    }

    public void iconStartLongPressed()
    {
        if (petIconSprite.mainTexture == null)
        {
            return;
        }

        if (StoryPlayer.isShow)
        {
            return;
        }

        if (longPressed != null)
        {
            longPressed(this);
        }
    }

    public void addExp(int exp)
    {
        _addExpLabel.text = "EXP+" + exp;
        StartCoroutine(addExpAnimation(exp));
    }

    private IEnumerator addExpAnimation(int exp)
    {
        if (SerializedPetData != null)
        {
            if (SerializedPetData.currentLv != SerializedPetData.maxLv)
            {
                _addExpLabel.gameObject.SetActive(true);
                float addExpSpan = 0.5f;
                long totalExp = SerializedPetData.levelEXP + exp;
                if (totalExp > SerializedPetData.nextLevelEXPLimit)
                {
                    int isUpLv_expRemainder = (int)(totalExp - SerializedPetData.nextLevelEXPLimit);

                    float timeOffset_1 = (1 - _expBar.getProgress()) * addExpSpan;
                    _expBar.setProgress(1f, timeOffset_1);
                    SerializedPetData.EXP += SerializedPetData.nextLevelEXPLimit - SerializedPetData.levelEXP;
                    SerializedPetData.currentLv++;

                    yield return new WaitForSeconds(addExpSpan);

                    setupIcon(PetData, _mode);

                    TweenScale.Begin(lb_level.gameObject, 0.1f, new Vector3(1.5f, 1.5f, 1.5f));

                    yield return new WaitForSeconds(0.1f);

                    TweenScale.Begin(lb_level.gameObject, 0.1f, Vector3.one);

                    StartCoroutine(addExpAnimation(isUpLv_expRemainder));
                }
                else
                {
                    SerializedPetData.EXP += exp;
                    float currentExpProgress = (float)SerializedPetData.levelEXP / (float)SerializedPetData.nextLevelEXPLimit;
                    _expBar.setProgress(currentExpProgress, addExpSpan * currentExpProgress);
                    yield return new WaitForSeconds(addExpSpan * 2);

                    TweenAlpha.Begin(_addExpLabel.gameObject, 0.4f, 0f);
                    TweenPosition.Begin(_addExpLabel.gameObject, 0.4f, new Vector3(0, 60, 0));
                }
            }
            else
            {
                setupIcon(PetData, _mode);
            }
        }
    }

    public void unlockSelectMode(bool _canSelect)
    {
        canSelect = _canSelect;
    }

    public void setDepth(int targetDepth)
    {
        if (petIconSprite != null && targetDepth != petIconSprite.depth)
        {
            int depthOffset = targetDepth - widget.depth;
            CommonMethod.resetDepthOfAllChild(depthOffset ,transform);
        }
    }

    public static string GetPropertySpriteName(int propertyID)
    {
        return Pet.GetPropertySpriteName((BlockType)propertyID);
    }

    protected void clearStarList()
    {
        if (starList != null)
        {
            foreach(UISprite star in starList)
            {
                Destroy(star.gameObject);
            }
            starList.Clear();
        }
    }

    public void createStar(int numOfStar)
    {
        if (starList == null)
        {
            starList = new List<UISprite>();
        }
        float[] posX = calculateStarsPosX(numOfStar);
        float posY = (-widget.height / 2) + ((widget.height) * 0.1f);

        if (starList != null)
        {
            for (int i = 0; i < starList.Count; i++)
            {
                starList[i].gameObject.SetActive(i < numOfStar);
                if (i < numOfStar)
                {
                    starList[i].transform.localPosition = new Vector3(posX[i], posY, starList[i].transform.localPosition.z);
                }
            }
        }

        UIAtlas atlas = bound.atlas;
        if (atlas != null && numOfStar > starList.Count)
        {
            int width = (int)((widget.width / 100f) * 18);
            int height = (int)((widget.height / 100f) * 18);
            int depthOffset = widget.depth + 4;
            for (int i = starList.Count; i < numOfStar; i++)
            {
                UISprite star = NGUITools.AddSprite(gameObject, atlas, "Icon_1Star");
                star.transform.localScale = Vector3.one;
                star.width = width;
                star.height = height;
                star.transform.localPosition = new Vector3(posX[i], posY, star.transform.localPosition.z);
                star.depth = depthOffset;
                starList.Add(star);
            }
        }

    }

    protected float[] calculateStarsPosX(int num)
    {
        float perSpriteSizeX = (widget.width / 100f) * 18;
        float offsetX = (perSpriteSizeX / 2);
        float offsetBetweenSprites = (widget.width / 100f) * 4;
        float[] posX = new float[num];
        float step = -(num / 2f) * (perSpriteSizeX - offsetBetweenSprites) - offsetBetweenSprites / 2f;
        for (int i = 0; i < num; i++)
        {
            float temp = step + (i * (perSpriteSizeX - offsetBetweenSprites) + perSpriteSizeX / 2);
            posX[i] = temp;
        }
        return posX;
    }

    public void activateInUseLabel(bool activate)
    {
        if (_isInUseLabel != null)
        {
            if (activate)
			{

				if (petData.SerialPetData.IsExplorePet)
				{
					_isInUseLabel.text = "[FF7200FF]" + Localization.Get("exploring") + "[-]";
					if (blackMask != null)
					{
						blackMask.gameObject.SetActive(isSelectExploreTeam);
					}
				}
				else
				{
					_isInUseLabel.text = "[AEFF00FF]" + Localization.Get("inUse") + "[-]";
					if (blackMask != null)
					{
						blackMask.gameObject.SetActive(false);
					}
				}
			}
			_isInUseLabel.gameObject.SetActive(activate);
			if (_mode == Mode.DeathMatchMode && blackMask != null)
			{
				blackMask.gameObject.SetActive(isDeathMatchTeamPet);
			}

			{
                if (tween == null)
				{
                    tween = CommonMethod.scaleTo(_isInUseLabel.gameObject, Vector3.one * 0.7f, EAnimation.PET_IN_USE_LABEL_TWEEN_DURATION, 0f, UITweener.Style.PingPong, UITweener.Method.EaseOut);
                }
                tween.enabled = activate;
			}
        }
    }

    public void SetArrowOn(bool left, bool right)
    {
        leftArrow.SetActive(left);
        rightArrow.SetActive(right);
    }

    public void SetAttackChargeValue(int value, bool animation = false)
    {
        if (animation)
        {
			gameObject.AddComponent<TextUpdater>().Set(_attackChargeLabel, _currentAttackChargeValue, value, 0.3f, "N0");
        }
        else
        {
			_attackChargeLabel.text = string.Format(" {0} ", value.ToString());
        }
        _currentAttackChargeValue = value;
        if (_currentAttackChargeValue == 0)
        {
            if (_attackChargeLabel.color.a != 0)
            {
                var tween = TweenAlpha.Begin(_attackChargeLabel.gameObject, 0.1f, 0f);
                tween.delay = 0.3f;
            }
        }
        else if (_currentAttackChargeValue > 0)
        {
            _attackChargeLabel.alpha = 1;
        }
    }

    public void SetSkillCDValue(int cd, int max)
    {
        if (this.IsUserGuideMode == true)
        {
            return;
        }

        if (_mode == Mode.BattleIcon)
        {
            int preCD = int.Parse(_skillCDLabel.text);
            _skillCDLabel.text = cd.ToString();
            if (cd <= 0)
            {
                if (_skillReadyIcon == null)
                {
                    _skillReadyIcon = Instantiate(skillReadyEffectPrefab) as GameObject;
                    _skillReadyIcon.transform.parent = gameObject.transform;
                    _skillReadyIcon.transform.localScale = new Vector3(0.88f, -0.83f, 1f);
                    _skillReadyIcon.transform.localPosition = new Vector3(12.4f, -5.4f, 0f);
                    Utility.ResetRenderOrder(_skillReadyIcon, 10, true);
                    SoundManger.PlaySound(SoundManger.SoundEffectType.battle_skill_ready);
                }

                AudioSource _src = _skillReadyIcon.GetComponentInChildren<AudioSource>();
                if (_src != null)
                {
                    _src.volume = Config.CurrentSetting[ConfigKey.kLocalSettingSFX].AsFloat;
                }

                Invoke("hideEffect", 4);

                if (!_petSkillReadyMask.gameObject.activeSelf)
                {
                    PetIconBounce bounce = NGUITools.AddMissingComponent<PetIconBounce>(gameObject);
                    bounce.hasSkill = true;
                    bounce.Bounce();
                }
                _petSkillReadyMask.gameObject.SetActive(true);
                skillCdGroup.SetActive(false);
            }
            else
            {
                if (_skillReadyIcon != null)
                {
                    Destroy(_skillReadyIcon);
                }

                _petSkillReadyMask.gameObject.SetActive(false);
                PetIconBounce _tmpBounce = NGUITools.AddMissingComponent<PetIconBounce>(gameObject);
                _tmpBounce.hasSkill = false;
                _tmpBounce.whenGround = () => {
                    skillCdGroup.SetActive(true);
                };
            }
        }
        else if (_mode == Mode.BattleIconPVP)
        {
            if (SkillCDBar.gameObject.activeSelf)
            {
                float preValue = SkillCDBar.getProgress();
                float newValue = Mathf.Clamp01((float)(max - cd) / (float)max);

                if (newValue == 1)
                {
                    SkillCDBar.setProgress(newValue, 0.25f);

                    if (_skillReadyIcon == null)
                    {
                        _skillReadyIcon = Instantiate(skillReadyEffectPrefab) as GameObject;
                        _skillReadyIcon.transform.parent = gameObject.transform;
                        _skillReadyIcon.transform.localScale = new Vector3(0.1f, 0.1f, 1);
                        _skillReadyIcon.transform.localPosition = new Vector3(0, 0, 0);
                        Utility.ResetRenderOrder(_skillReadyIcon, 10, true);
                    }

                    AudioSource _src = _skillReadyIcon.GetComponentInChildren<AudioSource>();
                    if (_src != null)
                    {
                        _src.volume = Config.CurrentSetting[ConfigKey.kLocalSettingSFX].AsFloat;
                    }

                    SoundManger.PlaySound(SoundManger.SoundEffectType.battle_skill_ready);

                    _petSkillReadyMask.gameObject.SetActive(true);
					if (_petSkillReadyMask.GetComponent<TweenAlpha>() != null)
					{
						_petSkillReadyMask.GetComponent<TweenAlpha>().enabled = true;
					}
                }
                else
                {
                    if (_skillReadyIcon != null)
                    {
                        Destroy(_skillReadyIcon);
                    }
                    _petSkillReadyMask.gameObject.SetActive(false);
                    if (newValue == 0)
                    {
                        SkillCDBar.setProgress(newValue, 0f);
                    }
                    else
                    {
                        SkillCDBar.setProgress(newValue, 0.25f);
                    }
                }
            }
        }
    }

	[Beebyte.Obfuscator.SkipRename]
	void hideEffect()
    {
        if (_skillReadyIcon != null)
        {
            _skillReadyIcon.SetActive(false);
        }
    }

    public IEnumerator useSkillAnimation()
    {
        if (_skillReadyIcon == null)
        {
            _skillReadyIcon = Instantiate(Resources.Load("Prefabs/Other/SkillReadyIcon") as GameObject);
            _skillReadyIcon.transform.parent = gameObject.transform;
            _skillReadyIcon.transform.localScale = new Vector3(0.88f, -0.83f, 1f);
            _skillReadyIcon.transform.localPosition = new Vector3(12.4f, -5.4f, 0f);
            Utility.ResetRenderOrder(_skillReadyIcon, 1, true);
        }

        AudioSource _src = _skillReadyIcon.GetComponentInChildren<AudioSource>();
        if (_src != null)
        {
            _src.volume = Config.CurrentSetting[ConfigKey.kLocalSettingSFX].AsFloat;
        }

        if (!_petSkillReadyMask.gameObject.activeSelf)
        {
            PetIconBounce bounce = NGUITools.AddMissingComponent<PetIconBounce>(gameObject);
            bounce.hasSkill = true;
            bounce.Bounce();
        }

        _petSkillReadyMask.gameObject.SetActive(true);
        yield return new WaitForSeconds(2f);

        //not destory if gameObject was destory
#if !UNITY_EDITOR
		if (_skillReadyIcon) {
			Destroy(_skillReadyIcon);
		}
#else
        if (_skillReadyIcon != null)
        {
            Destroy(_skillReadyIcon);
        }
#endif
        _petSkillReadyMask.gameObject.SetActive(false);
        PetIconBounce _tmpBounce = NGUITools.AddMissingComponent<PetIconBounce>(gameObject);
        _tmpBounce.hasSkill = false;
        yield return null;
    }
}
