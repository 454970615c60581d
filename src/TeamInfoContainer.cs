/*
 * Drives one team card on the team arrangement screen: a row of pet icons and god banners. Icons 0
 * to 3 hold the team's own pets and icon 4 holds a teammate's leader pet. importTeamInfo loads a
 * PlayerBattleTeam into the icons and banners for a page mode, and UpdateIcons lays the row out
 * for that mode. Clicking an icon or banner opens a selection page, and its confirm callback
 * (confirmPetSelection or confirmGodSelection) writes the choice back; drag swaps go through
 * swapIcon. After changes, battle restrictions are re-applied and onTeamUpdated receives totals
 * from calculateTeamCombat. God banner refreshes are buffered, and they wait for OnEnable if the
 * card is inactive.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameEngine_Battle;
using GameEngine_Pet;
using SimpleJSON;
using UnityEngine;

public class TeamInfoContainer : MonoBehaviour
{
    /// <summary>
    /// Raised after a swap, after a confirmed pet selection and after a god banner refresh, each
    /// time with freshly summed totals from calculateTeamCombat.
    /// </summary>
    public delegate void TeamUpdatedDelegate(TeamCombatPower combat);

    /// <summary>
    /// Raised by swapIcon with this card's teamID before the swap animation starts.
    /// </summary>
    public delegate void TeamSwapedDelegate(int changeTeamID);

    [SerializeField]
    protected UISprite m_TeamPlate;

    [SerializeField]
    protected UILabel lb_teamID;

    [SerializeField]
    protected UISprite title_text;

    public UIGrid iconGrid;

    /// <summary>
    /// Optional listener; every raise site checks it for null first.
    /// </summary>
    public TeamInfoContainer.TeamUpdatedDelegate onTeamUpdated;

    public TeamInfoContainer.TeamSwapedDelegate onTeamSwaped;

    /// <summary>
    /// Icon order matters: indices 0 to 3 are the team's pet slots and index 4 is the teammate
    /// slot. Several methods index up to 3 or 4 directly.
    /// </summary>
    [SerializeField]
    private List<TeamPetIconController> petIconList;

    [SerializeField]
    private List<GodBannerController> godBannerList;

    protected PlayerBattleTeam teamData;

    /// <summary>
    /// pet_id of the team's current god, or empty when there is none. Swap and pet confirmation use
    /// it as a key into playerInfo.GodPetList to find the god data that is passed to each icon.
    /// </summary>
    protected string teamGod = string.Empty;

    /// <summary>
    /// Teammate whose leader pet fills icon 4; null when there is no teammate.
    /// </summary>
    protected TeamateData teamate;

    protected BlockSysGuide petTeamBlocker;

    protected BlockSysGuide godTeamBlocker;

    /// <summary>
    /// Zero-based team index. It starts at -1 so that the first importTeamInfo call always counts
    /// as a team change.
    /// </summary>
    public int teamID = -1;

    /// <summary>
    /// Per-slot ownership flags for the coop page, indexed by selectIdx in iconClicked.
    /// </summary>
    public bool[] coopIsMyPet = new bool[4];

    public List<string> coopPets = new List<string>();

    public bool inCoopPage;

    public bool coopIsMyGod;

    public bool coopIsReady;

    /// <summary>
    /// Index of the icon last clicked. iconClicked finds it by matching SerialId; if no icon
    /// matches, it is left equal to petIconList.Count.
    /// </summary>
    public int selectIdx;

    public string selectPet = string.Empty;

    /// <summary>
    /// pet_id of the first entry of the last confirmed god selection, or empty.
    /// </summary>
    public string selectGod = string.Empty;

    /// <summary>
    /// Set by swapIcon and cleared by importTeamInfo.
    /// </summary>
    private bool isTeamSwaped;

    public bool isExploring;

    public GameObject prefabAddByGod;

    /// <summary>
    /// Page mode last passed to importTeamInfo or UpdateIcons. Layout, titles, click handling and
    /// restrictions all branch on it.
    /// </summary>
    private TeamArrangementPage.TeamPageMode mode;

    /// <summary>
    /// Reads the UIWidget size each time; nothing is cached.
    /// </summary>
    public int Width
    {
        get
        {
            return base.GetComponent<UIWidget>().width;
        }
    }

    public int Height
    {
        get
        {
            return base.GetComponent<UIWidget>().height;
        }
    }

    public List<TeamPetIconController> PetIconList
    {
        get
        {
            return petIconList;
        }
    }

    public List<GodBannerController> GodBannerList
    {
        get
        {
            return godBannerList;
        }
    }

    private void Start()
    {
        // Lays out the grid once before the click handlers are wired.
        iconGrid.Reposition();
        // Stops at Count - 1, so the last icon in the list gets no click handler.
        for (int i = 0; i < petIconList.Count - 1; i++)
        {
            TeamPetIconController teamPetIconController = petIconList[i];
            teamPetIconController.onIconClicked = iconClicked;
        }
        for (int j = 0; j < godBannerList.Count; j++)
        {
            GodBannerController godBannerController = godBannerList[j];
            godBannerController.iconClicked = godBannerClicked;
        }
        // Drag-to-swap exists only if a TeamSwapIconController sits on the same object; its swap
        // event is routed to iconSwaped.
        TeamSwapIconController component = GetComponent<TeamSwapIconController>();
        if (component != null)
        {
            component.OnItemSwaped = iconSwaped;
        }
    }

    private void Update()
    {
    }

    /// <summary>
    /// Set when a god selection arrives while this card is inactive, so that OnEnable can apply the
    /// buffered banner update later.
    /// </summary>
    private bool _requireUpdateGod;
    private void OnEnable()
    {
        // Replays the update that confirmGodSelection could not run while inactive; the flag is
        // cleared first so the update runs once.
        if (_requireUpdateGod)
        {
            _requireUpdateGod = false;
            updateGodBanner();
        }
    }

    /// <summary>
    /// Re-runs setupIcon on icons 0 to 3 with their current pets and a new god, rebuilding the
    /// guild bonus and bond gift each time. At least four icons are needed.
    /// </summary>
    public void PetIconUpdateGodData(GodSerializedData god)
    {
        // Guild bonus JSON holds only the buildings keyed "3", "4" and "5", mapped to their
        // Addition values; other keys are skipped. The same block appears in several methods
        // below.
        JSONNode guildBonus = JSONNode.Parse("{}");
        JSONNode gift = null;
        // Iterates a copy of the server dictionary, not the shared instance.
        Dictionary<string, GuildBuildingItem> guildBuildings = new Dictionary<string, GuildBuildingItem>(ServerSettingManager.Instance.dict_GuildBuildingsInfo);
        foreach (KeyValuePair<string, GuildBuildingItem> item in guildBuildings)
        {
            switch (item.Key)
            {
            case "3":
            case "4":
            case "5":
                guildBonus[item.Key] = new JSONData(item.Value.Addition.Value);
                break;
            }
        }
        for (int i = 0; i < 4; i++)
        {
            // A bond gift is sent only when the bond system is open and this pet has a bond entry;
            // otherwise gift is reset to null so one slot's gift does not carry over to the next.
            if (petIconList[i].PetData != null && KizunaManager.Opened && KizunaManager.Has(petIconList[i].PetData.pet_id))
            {
                gift = KizunaManager.PetToJson(petIconList[i].PetData);
            }
            else
            {
                gift = null;
            }
            petIconList[i].setupIcon(petIconList[i].PetData, god, guildBonus, gift, true, null, null);
        }
    }

    /// <summary>
    /// Shows four icons at cell width 148, or five in BattleWithTeamate mode at width 118.4. In the
    /// narrower layout, each pet texture is cropped horizontally to u from 0.105 to 0.895 (0.105 +
    /// 0.79).
    /// </summary>
    public void UpdateIcons(TeamArrangementPage.TeamPageMode mode)
    {
        this.mode = mode;
        // Every icon is first shown and flagged as friend only at index 4; the branches below then
        // hide the icons that fall outside the mode.
        for (int i = 0; i < petIconList.Count; i++)
        {
            petIconList[i].isFriend = (i == 4);
            petIconList[i].gameObject.SetActive(true);
        }
        if (mode != TeamArrangementPage.TeamPageMode.BattleWithTeamate)
        {
            iconGrid.cellWidth = 148f;
            for (int k = 4; k < petIconList.Count; k++)
            {
                petIconList[k].gameObject.SetActive(false);
            }
            foreach (TeamPetIconController petIcon in petIconList)
            {
                petIcon.pet2DTexture.uvRect = new Rect(0f, 0f, 1f, 1f);
            }
        }
        else
        {
            iconGrid.cellWidth = 118.4f;
            for (int j = 5; j < petIconList.Count; j++)
            {
                petIconList[j].gameObject.SetActive(false);
            }
            foreach (TeamPetIconController petIcon in petIconList)
            {
                petIcon.pet2DTexture.uvRect = new Rect(0.105f, 0f, 0.79f, 1f);
            }
        }
        foreach (TeamPetIconController petIcon in petIconList)
        {
            petIcon.setupMode(mode);
        }
        // Alphabetic sorting orders the grid by child object name, so icon order on screen follows
        // the object names.
        iconGrid.sorting = UIGrid.Sorting.Alphabetic;
        iconGrid.Reposition();
        // After the grid moves the icons, anchored widgets inside each icon are told to recompute
        // their anchors.
        foreach (TeamPetIconController petIcon in petIconList)
        {
            UIWidget component = petIcon.GetComponent<UIWidget>();
            component.gameObject.BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);
        }
    }

    public void UpdateTitle()
    {
        // DeathMatch shows the team's total speed in place of a team number.
        if (mode == TeamArrangementPage.TeamPageMode.DeathMatch)
        {
            lb_teamID.text = teamData.GetTotalSpeed.ToString();
        }
        else
        {
            // Shows a one-based index: teamID 0 replaces "@num" with "1".
            lb_teamID.text = Localization.Get("teamIndex").Replace("@num", (teamID + 1).ToString());
        }
    }

    /// <summary>
    /// Coroutine that loads a team into the card. It fills the banners, then icons 0 to 4, then the
    /// layout and blockers, and yields one end-of-frame. middle turns icon effects on; first forces
    /// a full refresh.
    /// </summary>
    public IEnumerator importTeamInfo(int teamID, PlayerBattleTeam teamData, TeamArrangementPage.TeamPageMode mode, TeamateData teamate = null, bool middle = false, bool first = false)
    {
        // Compared before teamID is overwritten. The result decides whether icons refresh fully.
        bool teamChanged = (this.teamID != teamID);
        bool godChanged = false;
        isTeamSwaped = false;
        this.teamData = teamData;
        this.teamID = teamID;
        this.teamate = teamate;
        this.mode = mode;
        UpdateTitle();
        // PVP attack, PVP defence and DeathMatch icons are put into PvP display mode.
        bool team_auto_restrictions = mode == TeamArrangementPage.TeamPageMode.PVP_attack || mode == TeamArrangementPage.TeamPageMode.PVP_deff || mode == TeamArrangementPage.TeamPageMode.DeathMatch;
        GodSerializedData god2 = null;
        // god2 is overwritten on every pass, so after the loop it holds the god of the last
        // banner, or null if that banner had no god.
        for (int i = 0; i < godBannerList.Count; i++)
        {
            GodBannerController godBannerController = godBannerList[i];
            if (teamData.GodList != null && i < teamData.GodList.Count)
            {
                GodSerializedData godSerializedData = teamData.GodList[i];
                godBannerController.importGodData(godSerializedData, GodBannerController.DisplayMode.TeamArrange_ShowInfo, mode == TeamArrangementPage.TeamPageMode.PVP_Tower);
                god2 = godSerializedData;
                // While exploring, a banner whose god is out exploring cannot open its detail
                // view.
                godBannerController.blockShowDetail = (god2.IsExploreGod && mode == TeamArrangementPage.TeamPageMode.Explore && isExploring);
            }
            else
            {
                godBannerController.importGodData(null, GodBannerController.DisplayMode.TeamArrange_Add, mode == TeamArrangementPage.TeamPageMode.PVP_Tower);
                god2 = null;
                godBannerController.blockShowDetail = false;
            }
        }
        // When there is no god, godChanged is always true, so the icons refresh.
        if (god2 != null)
        {
            godChanged = !god2.pet_id.Equals(teamGod);
            teamGod = god2.pet_id;
        }
        else
        {
            godChanged = true;
            teamGod = string.Empty;
        }
        JSONNode guildBonus = JSONNode.Parse("{}");
        JSONNode gift = null;
        Dictionary<string, GuildBuildingItem> guildBuildings = new Dictionary<string, GuildBuildingItem>(ServerSettingManager.Instance.dict_GuildBuildingsInfo);
        foreach (KeyValuePair<string, GuildBuildingItem> item in guildBuildings)
        {
            switch (item.Key)
            {
            case "3":
            case "4":
            case "5":
                guildBonus[item.Key] = new JSONData(item.Value.Addition.Value);
                break;
            }
        }
        List<PetRestriction> pet_restrictions = new List<PetRestriction>();
        List<string > team_restrictions = new List<string>();
        // Only battle modes get restrictions, and only when a battle is current; otherwise the
        // empty lists stand.
        if (mode == TeamArrangementPage.TeamPageMode.BattleWithTeamate || mode == TeamArrangementPage.TeamPageMode.BattleWithoutTeamate)
        {
            BattleObject currentBattle = BattleManager.GetCurrentBattle();
            if (currentBattle != null)
            {
                pet_restrictions = currentBattle.getPetRestrictions();
                team_restrictions = currentBattle.getTeamRestriction();
            }
        }
        // Runs over slots 0 to 4, stopping early if fewer icons exist.
        for (int j = 0; j < 5; j++)
        {
            if (j >= petIconList.Count)
            {
                break;
            }
            TeamPetIconController teamPetIconController = petIconList[j];
            bool hasPet = false;
            // Slot 4 is the teammate slot. Outside BattleWithTeamate, it is cleared and hidden.
            if (j == 4)
            {
                bool withTeamate = mode == TeamArrangementPage.TeamPageMode.BattleWithTeamate;
                if (!withTeamate)
                {
                    PetSerializedData_v2 noPet = null;
                    teamPetIconController.setupIcon(noPet, null, null, null, true, pet_restrictions);
                }
                teamPetIconController.gameObject.SetActive(withTeamate);
                teamPetIconController.isFriend = true;
                if (withTeamate && teamate != null)
                {
                    teamPetIconController.disableEffect = !middle;
                    teamPetIconController.InPvPMode = team_auto_restrictions;
                    // Clamps the friend's max level to a range: the server pet level limit above
                    // and 10 below. For example, with a limit of 80, level 95 gives 80, level 3
                    // gives 10 and level 40 stays 40.
                    if (teamate.Level > ServerSettingManager.Instance.pet_level_limit)
                    {
                        teamate.LeaderPetData.SerialPetData.friendMaxLv = ServerSettingManager.Instance.pet_level_limit;
                    }
                    else if (teamate.Level < 10)
                    {
                        teamate.LeaderPetData.SerialPetData.friendMaxLv = 10;
                    }
                    else
                    {
                        teamate.LeaderPetData.SerialPetData.friendMaxLv = teamate.Level;
                    }
                    // The friend slot's refresh flag is !teamChanged || godChanged || first, which
                    // is not the flag that slots 0 to 3 use below.
                    teamPetIconController.setupIcon(teamate.LeaderPetData, god2, null, null, !teamChanged || godChanged || first, pet_restrictions);
                    hasPet = true;
                }
            }
            else
            {
                PetSerializedData_v2 petSerializedData = null;
                // A slot beyond the team's pet list count stays empty.
                if (j < teamData.PetList.Count)
                {
                    petSerializedData = teamData.PetList[j];
                }
                if (petSerializedData != null && KizunaManager.Opened && KizunaManager.Has(petSerializedData.pet_id))
                {
                    gift = KizunaManager.PetToJson(petSerializedData);
                }
                else
                {
                    gift = null;
                }
                teamPetIconController.isFriend = false;
                teamPetIconController.disableEffect = !middle;
                teamPetIconController.InPvPMode = team_auto_restrictions;
                teamPetIconController.setupIcon(petSerializedData, god2, guildBonus, gift, teamChanged || godChanged || first, pet_restrictions);
                // Subspace boss key and bonus markers are hidden by default. The call below
                // re-runs setupIcon with the current battle only for subspace battles with a
                // teammate.
                if (teamPetIconController.subSpacebossKey != null && teamPetIconController.subSpaceBonus != null)
                {
                    teamPetIconController.subSpacebossKey.gameObject.SetActive(false);
                    teamPetIconController.subSpaceBonus.gameObject.SetActive(false);
                }
                if (petSerializedData != null && BattleManager.GetCurrentBattle() != null && mode == TeamArrangementPage.TeamPageMode.BattleWithTeamate && 
                    (BattleManager.GetCurrentBattle().IsSubspaceBoss || BattleManager.GetCurrentBattle().IsSubspaceStage && teamPetIconController.subSpaceBonus != null))
                {
                    teamPetIconController.setupIcon(petSerializedData, god2, guildBonus, gift, teamChanged || godChanged || first, pet_restrictions, BattleManager.GetCurrentBattle());
                }
                hasPet = (petSerializedData != null);
            }
            TeamDragDropItem component = teamPetIconController.GetComponent<TeamDragDropItem>();
            // Dragging is allowed only on own slots 0 to 3 that hold a pet, and never during an
            // exploration.
            component.enabled = (j < 4 && hasPet && (mode != TeamArrangementPage.TeamPageMode.Explore || (mode == TeamArrangementPage.TeamPageMode.Explore && !isExploring)));
            // While exploring, pets that are out exploring cannot open their detail view.
            teamPetIconController.blockShowDetail = (mode == TeamArrangementPage.TeamPageMode.Explore && isExploring && teamPetIconController.PetData != null && (teamPetIconController.PetData.IsExplorePet));
            if (!hasPet)
            {
                teamPetIconController.setupIcon(null, null, null, null, true);
            }
        }
        // Layout runs after the icons are filled; UpdateIcons re-applies the visibility that mode
        // allows.
        UpdateIcons(mode);
        petTeamBlocker = null;
        if (MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.TeamPetEdit))
        {
            petTeamBlocker = MainGameController.RunningGame.dict_blockSysGuide[GameSystemBlocker.BlockedSystemType.TeamPetEdit];
        }
        godTeamBlocker = null;
        // If god editing is blocked by the system guide, every banner is switched to the locked
        // display. This overrides the gods imported above and makes godBannerClicked refuse
        // clicks.
        if (MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.TeamGodEdit))
        {
            godTeamBlocker = MainGameController.RunningGame.dict_blockSysGuide[GameSystemBlocker.BlockedSystemType.TeamGodEdit];
            foreach (GodBannerController godBannerController2 in godBannerList)
            {
                godBannerController2.importGodData(null, GodBannerController.DisplayMode.TeamArrange_Locked, mode == TeamArrangementPage.TeamPageMode.PVP_Tower);
                godBannerController2.blockShowDetail = false;
            }
        }
        applyTeamRestriction();
        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Sums stats over every icon that has pet data, the teammate slot included. Each value is
    /// floored before it is added, so an ATK of 120.7 adds 120. ATK goes into the bucket named by
    /// the pet's first property ID (1 to 5); other IDs add no ATK but still add HP, RHP, speed and
    /// ability. BattlePower also includes the first banner's god ability.
    /// </summary>
    public TeamCombatPower calculateTeamCombat()
    {
        // First() requires at least one god banner and throws on an empty list.
        GodBannerController godBannerController = godBannerList.First();
        GodSerializedData god = (!(godBannerController.GodData == null)) ? godBannerController.GodData.SerialGodData : null;
        bool isPvp = Config.teamEditorPvp && (mode == TeamArrangementPage.TeamPageMode.PVP_attack || mode == TeamArrangementPage.TeamPageMode.PVP_deff);
        int property1 = 0;
        int property2 = 0;
        int property3 = 0;
        int property4 = 0;
        int property5 = 0;
        int hp = 0;
        int rhp = 0;
        int speed = 0;
        int battlePower = 0;
        if (god != null)
        {
            battlePower += god.ability;
        }
        foreach (TeamPetIconController petIcon in petIconList)
        {
            if (petIcon != null && petIcon.PetData != null)
            {
                switch (petIcon.PetData.PropertyList[0].ID)
                {
                case 1:
                    property1 += Mathf.FloorToInt(petIcon.finalATK);
                    break;
                case 2:
                    property2 += Mathf.FloorToInt(petIcon.finalATK);
                    break;
                case 3:
                    property3 += Mathf.FloorToInt(petIcon.finalATK);
                    break;
                case 4:
                    property4 += Mathf.FloorToInt(petIcon.finalATK);
                    break;
                case 5:
                    property5 += Mathf.FloorToInt(petIcon.finalATK);
                    break;
                }
                hp += Mathf.FloorToInt(petIcon.finalMHP);
                rhp += Mathf.FloorToInt(petIcon.finalRHP);
                speed += Mathf.FloorToInt(petIcon.finalSpeed);
                battlePower += Mathf.FloorToInt((float)petIcon.PetData.ability);
            }
        }
        return new TeamCombatPower
        {
            Property1 = property1,
            Property2 = property2,
            Property3 = property3,
            Property4 = property4,
            Property5 = property5,
            HP = hp,
            RHP = rhp,
            Speed = speed,
            BattlePower = battlePower
        };
    }

    public void TeamPlateVisible(bool value)
    {
        m_TeamPlate.gameObject.SetActive(value);
    }

    /// <summary>
    /// Handles a click on a pet icon. It is refused with a blocked sound while exploring. Otherwise
    /// it opens the pet selection page in one-pet mode for the coop page, or in team mode, and
    /// sends the result back through confirmPetSelection.
    /// </summary>
    protected void iconClicked(PetSerializedData_v2 sender)
    {
        PlayerData playerInfo = MainGameController.RunningGame.playerInfo;
        if (isExploring)
        {
            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
            return;
        }
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        // A null sender is an empty slot: selectIdx keeps its previous value.
        if (sender != null)
        {
            for (selectIdx = 0; selectIdx < petIconList.Count; selectIdx++)
            {
                if (petIconList[selectIdx].PetData != null && petIconList[selectIdx].PetData.SerialId == sender.SerialId)
                {
                    break;
                }
            }
        }
        selectPet = string.Empty;
        // On the coop page, clicks are ignored once ready, on a slot that is not the player's own,
        // or on an empty slot.
        if (inCoopPage && (coopIsReady || !coopIsMyPet[selectIdx] || sender == null))
        {
            return;
        }
        bool isHomepageSwitch = mode != TeamArrangementPage.TeamPageMode.TeamEditor;
        GameObject summonListPrefab = MainSceneController.Instance.GetSummonList(isHomepageSwitch);
        CharacterBackpackPage component = summonListPrefab.GetComponent<CharacterBackpackPage>();
        // The page is pushed before it is configured; the fields set below are read from the
        // pushed instance.
        MainGameController.RunningGame.pageManager.PushNewNavPageLayer(component, null, true);
        component.teaminfo = this;
        if (BattleManager.GetCurrentBattle() != null && mode == TeamArrangementPage.TeamPageMode.BattleWithTeamate && 
            (BattleManager.GetCurrentBattle().IsSubspaceBoss || BattleManager.GetCurrentBattle().IsSubspaceStage))
        {
            component.battleObject = BattleManager.GetCurrentBattle();
        }
        component.StartupUIMode = NavBar.Instance.UIMode;
        if (inCoopPage)
        {
            component.setupOnePetMode(true);
        }
        else
        {
            bool isPvp = mode == TeamArrangementPage.TeamPageMode.PVP_attack || mode == TeamArrangementPage.TeamPageMode.PVP_deff;
            bool isDeathMatch = mode == TeamArrangementPage.TeamPageMode.DeathMatch;
            List<PetSerializedData_v2> petList = (teamData == null) ? null : teamData.PetList;
            // PVP Tower edits the tower manager's team, not this card's teamData.
            if (mode == TeamArrangementPage.TeamPageMode.PVP_Tower)
            {
                petList = PVPTowerManager.instance.playerTeam.PetList;
            }
            component.setupTeamMode(petList, teamID, isPvp, mode == TeamArrangementPage.TeamPageMode.Explore, mode == TeamArrangementPage.TeamPageMode.PVP_Tower, isDeathMatch);
        }
        // The callback is attached last; confirming on the page calls back into this card.
        component.confirmSelection = confirmPetSelection;
    }

    /// <summary>
    /// Handles a click on a god banner. It is refused while exploring or on a locked banner.
    /// Otherwise it opens the god list in one-shot selection mode, with the banner's god
    /// preselected, and sends the result back through confirmGodSelection.
    /// </summary>
    protected void godBannerClicked(GodBannerController sender)
    {
        PlayerData playerInfo = MainGameController.RunningGame.playerInfo;
        if (isExploring)
        {
            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
        }
        else if (sender.displayMode == GodBannerController.DisplayMode.TeamArrange_Locked)
        {
            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
        }
        else
        {
            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
            if (sender.GodData != null)
            {
                Utility.Trace("Team:" + teamID + " Pet:[" + sender.GodData.pet_id + ". " + sender.GodData.Name + "] try to edit god");
            }
            else
            {
                Utility.Trace("Team:" + teamID + " Pet:[" + "***** Null *****" + "] try to edit god");
            }
            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
            bool isHomepageSwitch = mode != TeamArrangementPage.TeamPageMode.TeamEditor;
            GameObject godList = MainSceneController.Instance.GetGodList(isHomepageSwitch);
            GodsPackPage component = godList.GetComponent<GodsPackPage>();
            component.Mode = CharacterBackpackPage.CharacterBackpackMode.GodOneShootSelection;
            component.isExploreTeamSelect = (mode == TeamArrangementPage.TeamPageMode.Explore);
            component.isPVPTowerTeamSelect = (mode == TeamArrangementPage.TeamPageMode.PVP_Tower);
            component.isDeathMatchMode = (mode == TeamArrangementPage.TeamPageMode.DeathMatch);
            // preSelectedGod is static and set on the type, not on this page instance.
            GodsPackPage.preSelectedGod = ((sender.GodData == null) ? null : sender.GodData.SerialGodData);
            component.teamId = teamID;
            component.inCoopPage = inCoopPage;
            MainGameController.RunningGame.pageManager.PushNewNavPageLayer(component, null, true);
            component.confirmSelection = confirmGodSelection;
        }
    }

    /// <summary>
    /// Swaps pets a and b in teamData.PetList, plays a 0.2 second cross-move, then puts the icons
    /// back in their old places and re-runs setup on each with the swapped data, so the icons show
    /// the new order. Nothing happens if either index is beyond the icon list or the pet list.
    /// </summary>
    private IEnumerator swapIcon(int a, int b)
    {
        if (Mathf.Max(a, b) < petIconList.Count && Mathf.Max(a, b) < teamData.PetList.Count)
        {
            SoundManger.PlaySound(SoundManger.SoundEffectType.page_change);
            PlayerData playerData = MainGameController.RunningGame.playerInfo;
            // In every mode this is the same list object as teamData.PetList, so the swap below
            // changes the team data itself.
            List<PetSerializedData_v2> list_pets = teamData.PetList;
            if (mode == TeamArrangementPage.TeamPageMode.Explore)
            {
                list_pets = teamData.PetList;
            }
            PetSerializedData_v2 swappedPet = list_pets[a];
            list_pets[a] = list_pets[b];
            list_pets[b] = swappedPet;
            JSONNode guildBonus = JSONNode.Parse("{}");
            JSONNode gift = null;
            JSONNode gift2 = null;
            Dictionary<string, GuildBuildingItem> guildBuildings = new Dictionary<string, GuildBuildingItem>(ServerSettingManager.Instance.dict_GuildBuildingsInfo);
            foreach (KeyValuePair<string, GuildBuildingItem> item in guildBuildings)
            {
                switch (item.Key)
                {
                case "3":
                case "4":
                case "5":
                    guildBonus[item.Key] = new JSONData(item.Value.Addition.Value);
                    break;
                }
            }
            // Gifts are read after the swap, so each gift follows its pet to the new index.
            if (teamData.PetList[a] != null && KizunaManager.Opened && KizunaManager.Has(teamData.PetList[a].pet_id))
            {
                gift = KizunaManager.PetToJson(teamData.PetList[a]);
            }
            else
            {
                gift = null;
            }
            if (teamData.PetList[b] != null && KizunaManager.Opened && KizunaManager.Has(teamData.PetList[b].pet_id))
            {
                gift2 = KizunaManager.PetToJson(teamData.PetList[b]);
            }
            else
            {
                gift2 = null;
            }
            isTeamSwaped = true;
            // Listeners are told about the swap before the animation.
            if (onTeamSwaped != null)
            {
                onTeamSwaped(teamID);
            }
            Vector3 tmp_posA = petIconList[a].transform.localPosition;
            Vector3 tmp_posB = petIconList[b].transform.localPosition;
            CommonMethod.moveTo(petIconList[a].gameObject, petIconList[b].transform.localPosition, 0.2f, 0f, UITweener.Style.Once);
            CommonMethod.moveTo(petIconList[b].gameObject, petIconList[a].transform.localPosition, 0.2f, 0f, UITweener.Style.Once);
            // Waits slightly longer than the 0.2 second tween so the move finishes before
            // positions are reset.
            yield return new WaitForSeconds(0.25f);
            // Positions go back to the originals. The visible swap comes from the re-setup below,
            // not from moving objects.
            petIconList[a].transform.localPosition = tmp_posA;
            petIconList[b].transform.localPosition = tmp_posB;
            List<PetRestriction> list_petRest = new List<PetRestriction>();
            if (mode == TeamArrangementPage.TeamPageMode.BattleWithTeamate || mode == TeamArrangementPage.TeamPageMode.BattleWithoutTeamate)
            {
                BattleObject currentBattle = BattleManager.GetCurrentBattle();
                if (currentBattle != null)
                {
                    list_petRest = currentBattle.getPetRestrictions();
                }
            }
            // With a known god, the god's data is passed to both icons; otherwise no god is used
            // and the current battle is passed instead.
            if (playerData.GodPetList.ContainsKey(teamGod))
            {
                petIconList[a].setupIcon(teamData.PetList[a], playerData.GodPetList[teamGod], guildBonus, gift, true, list_petRest);
                petIconList[b].setupIcon(teamData.PetList[b], playerData.GodPetList[teamGod], guildBonus, gift2, true, list_petRest);
            }
            else
            {
                petIconList[a].setupIcon(teamData.PetList[a], null, guildBonus, gift, true, list_petRest, BattleManager.GetCurrentBattle());
                petIconList[b].setupIcon(teamData.PetList[b], null, guildBonus, gift2, true, list_petRest, BattleManager.GetCurrentBattle());
            }
            applyTeamRestriction();
            if (onTeamUpdated != null)
            {
                onTeamUpdated(calculateTeamCombat());
            }
        }
    }

    /// <summary>
    /// Applies a pet selection to the icons by index: entry i fills icon i and icons past the list
    /// end are cleared. Callers must pass a list, because it is read for its Count in the trace
    /// line. Nothing is applied while the card is inactive in the hierarchy.
    /// </summary>
    protected void confirmPetSelection(List<CharacterBaseInfo_v2> selectedPetDatalist = null)
    {
        Utility.Trace("Team Updated: [ID:" + teamID + " teamCount:" + selectedPetDatalist.Count + ", teamate:" + ((teamate != null) ? ("[" + teamate.LeaderPetData.pet_id + ". " + teamate.LeaderPetData.Name) : "null") + "]");
        List<PetRestriction> list_petRest = new List<PetRestriction>();
        if (mode == TeamArrangementPage.TeamPageMode.BattleWithTeamate || mode == TeamArrangementPage.TeamPageMode.BattleWithoutTeamate)
        {
            BattleObject currentBattle = BattleManager.GetCurrentBattle();
            if (currentBattle != null)
            {
                list_petRest = currentBattle.getPetRestrictions();
            }
        }
        if (base.gameObject.activeInHierarchy)
        {
            for (int i = 0; i < petIconList.Count; i++)
            {
                TeamPetIconController teamPetIconController = petIconList[i];
                TeamDragDropItem component = teamPetIconController.GetComponent<TeamDragDropItem>();
                bool hasSelection = i < selectedPetDatalist.Count;
                if (hasSelection)
                {
                    CharacterBaseInfo_v2 selectedPet = selectedPetDatalist[i];
                    // An entry with no serial data leaves that icon as it was, but its drag flag
                    // below is still set from hasSelection.
                    if (selectedPet.SerialPetData != null)
                    {
                        JSONNode guildBonus = JSONNode.Parse("{}");
                        JSONNode gift = null;
                        Dictionary<string, GuildBuildingItem> guildBuildings = new Dictionary<string, GuildBuildingItem>(ServerSettingManager.Instance.dict_GuildBuildingsInfo);
                        foreach (KeyValuePair<string, GuildBuildingItem> item in guildBuildings)
                        {
                            switch (item.Key)
                            {
                            case "3":
                            case "4":
                            case "5":
                                guildBonus[item.Key] = new JSONData(item.Value.Addition.Value);
                                break;
                            }
                        }
                        if (selectedPet.SerialPetData != null && KizunaManager.Opened && KizunaManager.Has(selectedPet.SerialPetData.pet_id))
                        {
                            gift = KizunaManager.PetToJson(selectedPet.SerialPetData);
                        }
                        else
                        {
                            gift = null;
                        }
                        // When the team god is known, icons are set up without a forced refresh;
                        // without one, the refresh is forced.
                        if (MainGameController.RunningGame.playerInfo.GodPetList.ContainsKey(teamGod))
                        {
                            teamPetIconController.setupIcon(selectedPet.SerialPetData, MainGameController.RunningGame.playerInfo.GodPetList[teamGod], guildBonus, gift, false, list_petRest);
                        }
                        else
                        {
                            teamPetIconController.setupIcon(selectedPet.SerialPetData, null, guildBonus, gift, true, list_petRest);
                        }
                        teamPetIconController.blockShowDetail = (mode == TeamArrangementPage.TeamPageMode.Explore && isExploring && teamPetIconController.PetData != null && (teamPetIconController.PetData.IsExplorePet));
                    }
                }
                else
                {
                    teamPetIconController.setupIcon(null, null, null, null, true);
                    teamPetIconController.blockShowDetail = false;
                }
                if (component != null)
                {
                    component.enabled = (hasSelection && (mode != TeamArrangementPage.TeamPageMode.Explore || (mode == TeamArrangementPage.TeamPageMode.Explore && !isExploring)));
                }
            }
            // Slot 4 is rebuilt from the teammate afterwards, overwriting whatever the loop put
            // there.
            if (petIconList.Count >= 5)
            {
                if (teamate != null)
                {
                    if (MainGameController.RunningGame.playerInfo.GodPetList.ContainsKey(teamGod))
                    {
                        petIconList[4].setupIcon(teamate.LeaderPetData, MainGameController.RunningGame.playerInfo.GodPetList[teamGod], null, null, false, list_petRest);
                    }
                    else
                    {
                        petIconList[4].setupIcon(teamate.LeaderPetData, null, null, null, true, list_petRest);
                    }
                }
                else
                {
                    petIconList[4].setupIcon(null, null, null, null, true);
                }
            }
            // Restrictions and totals are refreshed only after all icons hold their new pets.
            applyTeamRestriction();
            if (onTeamUpdated != null)
            {
                onTeamUpdated(calculateTeamCombat());
            }
        }
    }

    /// <summary>
    /// God selection waiting for updateGodBanner; null once applied or when nothing is pending.
    /// </summary>
    private List<CharacterBaseInfo_v2> _bufferedSelectedUpdateList;
    /// <summary>
    /// Stores the selection, then writes it into the team that fits the mode. A null selection does
    /// nothing. Explore and DeathMatch refresh the banners now or on the next OnEnable. PVP Tower
    /// returns without refreshing, leaving the buffer set.
    /// </summary>
    protected void confirmGodSelection(List<CharacterBaseInfo_v2> selectedGodDatalist = null)
    {
        _bufferedSelectedUpdateList = selectedGodDatalist;
        if (_bufferedSelectedUpdateList != null)
        {
            PlayerData playerInfo = MainGameController.RunningGame.playerInfo;
            if (mode == TeamArrangementPage.TeamPageMode.Explore)
            {
                ExploreTeamArrangementPage.instance.exploreTeam.GodList = new List<GodSerializedData>();
                using (List<CharacterBaseInfo_v2>.Enumerator enumerator = selectedGodDatalist.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        CharacterBaseInfo_v2 current = enumerator.Current;
                        // The list is recreated on every pass, so only the last selected god stays
                        // in the explore team, and teamGod ends as that god's id or empty.
                        ExploreTeamArrangementPage.instance.exploreTeam.GodList = new List<GodSerializedData>();
                        teamGod = string.Empty;
                        if (current != null && current.SerialGodData != null)
                        {
                            ExploreTeamArrangementPage.instance.exploreTeam.GodList.Add(current.SerialGodData);
                            teamGod = current.SerialGodData.pet_id;
                        }
                    }
                }
                if (this.gameObject.activeInHierarchy)
                    updateGodBanner();
                else
                    _requireUpdateGod = true;
                return;
            }
            else if (mode == TeamArrangementPage.TeamPageMode.PVP_Tower)
            {
                using (List<CharacterBaseInfo_v2>.Enumerator enumerator = selectedGodDatalist.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        CharacterBaseInfo_v2 current = enumerator.Current;
                        // Like Explore: each pass resets the tower team's list, so only the last
                        // entry counts.
                        PVPTowerManager.instance.playerTeam.GodList = new List<GodSerializedData>();
                        teamGod = string.Empty;
                        if (current != null && current.SerialGodData != null)
                        {
                            PVPTowerManager.instance.playerTeam.GodList.Add(current.SerialGodData);
                            teamGod = current.SerialGodData.pet_id;
                        }
                    }
                }
                return;
            }
            else if (mode == TeamArrangementPage.TeamPageMode.DeathMatch)
            {
                // Unlike the branches above, the list is reset once, so every non-null god is
                // kept; teamGod still ends as the last entry's id.
                teamData.GodList = new List<GodSerializedData>();
                using (List<CharacterBaseInfo_v2>.Enumerator enumerator = selectedGodDatalist.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        CharacterBaseInfo_v2 current = enumerator.Current;
                        teamGod = string.Empty;
                        if (current != null && current.SerialGodData != null)
                        {
                            teamData.GodList.Add(current.SerialGodData);
                            teamGod = current.SerialGodData.pet_id;
                        }
                    }
                }
                if (this.gameObject.activeInHierarchy)
                    updateGodBanner();
                else
                    _requireUpdateGod = true;
            }
            // DeathMatch falls through to here as well. If the first refresh already ran, the
            // buffer is null and the second call does nothing.
            if (teamID >= 0 && teamID < playerInfo.battleTeams.Count)
            {
                if (this.gameObject.activeInHierarchy)
                    updateGodBanner();
                else
                    _requireUpdateGod = true;
                // Finishes the god tutorial step when a god is added during that step, then shows
                // the guide text and the finger hint.
                if (TutorialManager.CurrentTutorial.CurrentTutorialStep() == TutorialStepID.GodPetAddTeam)
                {
                    Utility.showLoadingIndicator(false, 0.5f);
                    TutorialManager.CurrentTutorial.SetTutorialStep(TutorialStepID.GodPetAddTeam, true.ToString(), delegate(bool success)
                    {
                        Utility.hideHalfLoadingIndicator();
                        GuideDialog.ShowGuideText(Localization.Get("guide_msg_PetGodEdit.1"), GuideDialogPosition.Bottom, delegate
                        {
                            GuideDialog.DismissGuideText();
                            MainSceneController.CheckTutorialFingerBottomBar();
                        });
                    });
                }
            }
            // selectGod records only the first entry of the selection.
            if (selectedGodDatalist != null && selectedGodDatalist.Count > 0 && selectedGodDatalist.First<CharacterBaseInfo_v2>() != null)
            {
                selectGod = selectedGodDatalist.First<CharacterBaseInfo_v2>().pet_id;
            }
            else
            {
                selectGod = string.Empty;
            }
        }
    }

    /// <summary>
    /// Applies the buffered god selection. It clears the team's god list and resets every banner to
    /// the add state, then puts selected god i on banner i. Entries that are null are skipped and
    /// leave their banner empty. The selection must not be longer than the banner list. The buffer
    /// is then cleared, so repeated calls do nothing.
    /// </summary>
    private void updateGodBanner()
    {
        if (_bufferedSelectedUpdateList != null)
        {
            Utility.showLoadingIndicator(false, 0.5f);
            // battleTeams is indexed with teamID in every mode, even Explore, so teamID must be a
            // valid index here.
            PlayerBattleTeam playerBattleTeam = MainGameController.RunningGame.playerInfo.battleTeams[teamID];
            if (mode == TeamArrangementPage.TeamPageMode.Explore)
            {
                playerBattleTeam = ExploreTeamArrangementPage.instance.exploreTeam;
            }
            playerBattleTeam.GodList.Clear();
            foreach (GodBannerController item in godBannerList)
            {
                item.importGodData(null, GodBannerController.DisplayMode.TeamArrange_Add, mode == TeamArrangementPage.TeamPageMode.PVP_Tower);
                item.blockShowDetail = false;
            }
            for (int i = 0; i < _bufferedSelectedUpdateList.Count; i++)
            {
                CharacterBaseInfo_v2 selectedGod = _bufferedSelectedUpdateList[i];
                GodBannerController godBannerController = godBannerList[i];
                if (selectedGod != null && selectedGod.SerialGodData != null)
                {
                    playerBattleTeam.GodList.Add(selectedGod.SerialGodData);
                    godBannerController.importGodData(selectedGod.SerialGodData, GodBannerController.DisplayMode.TeamArrange_ShowInfo, mode == TeamArrangementPage.TeamPageMode.PVP_Tower);
                    godBannerController.blockShowDetail = (mode == TeamArrangementPage.TeamPageMode.Explore && isExploring);
                }
            }
            if (onTeamUpdated != null)
            {
                onTeamUpdated(calculateTeamCombat());
            }
            _bufferedSelectedUpdateList = null;
            Utility.hideHalfLoadingIndicator();
        }
    }

    /// <summary>
    /// Runs the swap as a coroutine on this component, so the card must be active for the animation
    /// to run.
    /// </summary>
    protected void iconSwaped(int a, int b)
    {
        StartCoroutine(swapIcon(a, b));
    }

    /// <summary>
    /// In battle modes, slot i marks a required pet when the battle's team restriction lists a pet
    /// id at index i that the team lacks, and clears the mark when the team holds it. For example,
    /// restrictions ["A","B"] with B in the team show A on icon 0 and clear icon 1. Other modes
    /// clear every mark.
    /// </summary>
    private void applyTeamRestriction()
    {
        List<string> list_pets = new List<string>();
        if (mode == TeamArrangementPage.TeamPageMode.BattleWithTeamate || mode == TeamArrangementPage.TeamPageMode.BattleWithoutTeamate)
        {
            BattleObject currentBattle = BattleManager.GetCurrentBattle();
            if (currentBattle != null)
            {
                list_pets = currentBattle.getTeamRestriction();
            }
            // Builds the set of pet ids present anywhere in the team, so a required pet counts as
            // present whatever slot it is in.
            List<string> exist_petIDs = teamData.PetList.Select((PetSerializedData_v2 x) => x.pet_id).ToList<string>();
            // With no restrictions in a battle mode, marks are left as they are, not cleared.
            if (list_pets.Count > 0)
            {
                for (int i = 0; i < list_pets.Count; i++)
                {
                    TeamPetIconController teamPetIconController = petIconList[i];
                    if (exist_petIDs.Contains(list_pets[i]))
                    {
                        teamPetIconController.removeForceUsePet();
                    }
                    else
                    {
                        teamPetIconController.showForceUsePet(list_pets[i]);
                    }
                }
            }
        }
        else
        {
            petIconList.ForEach(delegate(TeamPetIconController x)
            {
                x.removeForceUsePet();
            });
        }
    }
}
