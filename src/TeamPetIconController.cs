/*
 * Drives one pet slot on the team arrangement page: the portrait, skill icon, element, level,
 * stars, quality border and the HP, ATK and recovery labels. setupIcon is the entry point. It
 * resets and redraws when the pet's SerialId changes, refreshes stats for the same pet, or parks
 * the data for OnEnable when the component is not active and enabled. updateIcon builds the shown
 * stats in a fixed order: guild percentages, buddy effects, companion bonus, restriction debuffs,
 * god stats, PvP multipliers and, with effects on, the subspace bonus. Update reloads a missing
 * portrait each frame, and OnDestroy releases the portrait assets unless unloadIfRemove is off.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GameEngine_Battle;
using GameEngine_Pet;
using SimpleJSON;

public class TeamPetIconController : MonoBehaviour
{
	/// <summary>
	/// Raised by iconClicked with the current petData, which is null for an empty slot.
	/// </summary>
	public delegate void IconClickedDelegate(GameEngine_Pet.PetSerializedData_v2 petData);

	public TeamPetIconController.IconClickedDelegate onIconClicked;

	public bool hasData;

	/// <summary>
	/// Pet currently shown, or null for an empty slot; its SerialId decides whether updateIcon must
	/// reload the portrait and skill icon.
	/// </summary>
	protected GameEngine_Pet.PetSerializedData_v2 petData;

	/// <summary>
	/// Written by setupIcon after updateIcon runs, so during that update it still holds the
	/// previous god, which lets updateIcon show a difference when a god is removed.
	/// </summary>
	public GameEngine_Pet.GodSerializedData godData;

	public string godID = string.Empty;

	public UIWidget widget;

	public UIWidget iconClipper;

	public List<UISprite> starList;

	public UILabel lb_level;

	public UI2DSprite pet2DSprite;

	public UI2DSprite skillIcon;

	public UISprite propertySprite;

	public UILabel lb_ATK;

	public UILabel lb_HP;

	public UILabel lb_RHP;

	public UIGrid starGrid;

	public UISprite dragTargetLayer;

	public UISprite _bound;

	public UISprite boundPot;

	public UISprite iconAdd;

	public TeamPropertyIcon propertyIcon1;

	public UITexture pet2DTexture;

	public UISprite petMask;

	public UITexture skillIconTexture;

	/// <summary>
	/// When false, OnDestroy leaves the portrait sprite, texture and team icon cache entry
	/// untouched.
	/// </summary>
	public bool unloadIfRemove = true;

	public UIGrid petRestrictionGroup;

	public PetRestrictionLabel petRestrictionLabel;

	public UISprite disallowIcon;

	/// <summary>
	/// Label color restored by clearRestrictions; debuffTextColor replaces it while a
	/// stat-modifying restriction applies.
	/// </summary>
	private Color oriLableColor = new Color(1f, 0.999f, 0.86f);

	private Color debuffTextColor = new Color(0.85f, 0.09f, 0.09f);

	private Color buffTextColor = new Color(0.09f, 0.85f, 0.09f);

	public UITexture petRequired;

	public PVPTowerActionBar pvpTowerActionBar;

	public bool disableEffect;

	public bool isTutorial;

	public bool isFriend;

	public bool InPvPMode;

	/// <summary>
	/// Set by setupMode; it selects the PVP tower action bar and the horizontal offset of the god
	/// difference indicator.
	/// </summary>
	public TeamArrangementPage.TeamPageMode pageMode;

	public GameObject prefabAddByGod;

	/// <summary>
	/// Bound heights picked by ResizeBound: the first for normal use, the second when forTutor is
	/// true.
	/// </summary>
	public static readonly int BOUND_HEIGHT_ORI = 370;

	public static readonly int BOUND_HEIGHT_FOR_TUTORIAL = 352;

	/// <summary>
	/// Final values written at the end of updateIcon, before flooring, so they keep fractions from
	/// percentage bonuses.
	/// </summary>
	public float finalATK;

	public float finalMHP;

	public float finalRHP;

	public float finalSpeed;

	public bool blockShowDetail;

	public UILabel subSpaceBonus;

	public AssetIconModule subSpacebossKey;

	/// <summary>
	/// Deferred update state: setupIcon sets it when the same pet arrives while the component is
	/// not active and enabled, OnEnable replays it, and updateIcon clears it.
	/// </summary>
	private bool _updatePetBanner;

	private GameEngine_Pet.PetSerializedData_v2 _updateIconData;

	public GameEngine_Pet.PetSerializedData_v2 PetData
	{
		get
		{
			return this.petData;
		}
	}

	/// <summary>
	/// Checks pageMode against four modes; updateIcon and updateSkill read the separate InPvPMode
	/// flag, not this method.
	/// </summary>
	public bool IsPVPMode()
	{
		return this.pageMode == TeamArrangementPage.TeamPageMode.PVP_attack || this.pageMode == TeamArrangementPage.TeamPageMode.PVP_deff || this.pageMode == TeamArrangementPage.TeamPageMode.PVP_Tower || this.pageMode == TeamArrangementPage.TeamPageMode.DeathMatch;
	}

	/// <summary>
	/// Destroys the sprite's texture before the sprite that wraps it, clears the UITexture
	/// reference, then releases the cached team icon by pet_id and drops petData.
	/// </summary>
	private void OnDestroy()
	{
		if (!this.unloadIfRemove)
		{
			return;
		}
		if (this.pet2DSprite != null && this.pet2DSprite.sprite2D != null)
		{
			if (this.pet2DSprite.sprite2D.texture != null)
			{
				UnityEngine.Object.Destroy(this.pet2DSprite.sprite2D.texture);
			}
			UnityEngine.Object.Destroy(this.pet2DSprite.sprite2D);
			this.pet2DSprite.sprite2D = null;
		}
		if (this.pet2DTexture != null && this.pet2DTexture.mainTexture != null)
		{
			this.pet2DTexture.mainTexture = null;
		}
		if (this.petData != null)
		{
			AssetsManager.UnloadTeamIcon(this.petData.pet_id);
			this.petData = null;
		}
	}

	/// <summary>
	/// Returns the slot to a blank state. Clearing petData makes the next updateIcon treat any pet
	/// as new and reload its portrait and skill icon.
	/// </summary>
	public void Reset()
	{
		this.pet2DTexture.gameObject.SetActive(false);
		this.skillIconTexture.mainTexture = null;
		this.propertySprite.enabled = false;
		// One star slot more than the server star limit is shown; with a limit of 5, slots 0 to 5
		// stay active and the rest are hidden.
		int starSlotCount = ServerSettingManager.Instance.pet_star_limit + 1;
		for (int i = 0; i < this.starList.Count; i++)
		{
			UISprite uISprite = this.starList[i];
			uISprite.gameObject.SetActive(i < starSlotCount);
			uISprite.spriteName = "Star_Off";
		}
		if (this.propertyIcon1 != null)
		{
			this.propertyIcon1.gameObject.SetActive(false);
		}
		this.dragTargetLayer.gameObject.SetActive(false);
		this.petData = null;
		this.clearRestrictions();
		this.removeForceUsePet();
	}

	/// <summary>
	/// Removes disallow and restriction markers before restrictions are applied again, so repeated
	/// updates do not stack labels.
	/// </summary>
	private void clearRestrictions()
	{
		if (this.disallowIcon != null)
		{
			this.disallowIcon.enabled = false;
		}
		// One chained assignment resets all three stat labels to the original color.
		this.lb_RHP.color = (this.lb_HP.color = (this.lb_ATK.color = this.oriLableColor));
		if (this.petRestrictionGroup)
		{
			List<Transform> childList = this.petRestrictionGroup.GetChildList();
			foreach (Transform transform in childList)
			{
				// DestroyImmediate removes the old labels at once instead of at the end of the
				// frame, so labels added later in the same updateIcon call are the only children
				// left.
				UnityEngine.Object.DestroyImmediate(transform.gameObject);
			}
		}
	}

	/// <summary>
	/// Undoes showForceUsePet by restoring the portrait tint and hiding and clearing the
	/// required-pet icon.
	/// </summary>
	public void removeForceUsePet()
	{
		this.pet2DTexture.color = Color.white;
		if (this.petRequired != null)
		{
			this.petRequired.mainTexture = null;
			this.petRequired.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Shows the icon of the pet the slot requires and grays the current portrait to mark it.
	/// </summary>
	public void showForceUsePet(string petId)
	{
		if (this.petRequired != null)
		{
			this.petRequired.gameObject.SetActive(true);
			Texture2D t = AssetsManager.CreatePetIconSpriteWithPetId(petId, 1, true);
			this.petRequired.mainTexture = t;
		}
		this.pet2DTexture.color = Color.gray;
	}

	private void Start()
	{
	}

	/// <summary>
	/// While a pet is assigned but its portrait texture is missing, loadIcon is retried every
	/// frame.
	/// </summary>
	private void Update()
	{
		if (this.petData != null && this.pet2DTexture.mainTexture == null)
		{
			this.loadIcon();
		}
	}

	/// <summary>
	/// Replays a deferred setup with the stored godData. Guild, buddy, restriction and subspace
	/// data are passed as null, so those bonuses are left out of the replayed stats.
	/// </summary>
	private void OnEnable()
	{
		if (this._updatePetBanner && this._updateIconData != null)
		{
			this.updateIcon(this._updateIconData, this.godData, null, null, true, null, null);
		}
	}

	public void setupIcon(GameEngine_Pet.PetSerializedData_v2 data, GameEngine_Pet.GodSerializedData god = null, JSONNode guild = null, JSONNode buddy = null, bool withEffect = true, List<PetRestriction> petRestrictions = null, BattleObject subSpace = null)
	{
		// Shows the portrait area for a pet and the add marker for an empty slot. This runs before
		// the early returns, so tutorial and inactive slots still switch visibility.
		this.iconClipper.gameObject.SetActive(data != null);
		if (this.iconAdd != null)
		{
			this.iconAdd.gameObject.SetActive(data == null);
		}
		// In tutorial mode, or when the slot is inactive in the hierarchy, nothing else is stored,
		// so petData and godData keep their old values.
		if (this.isTutorial)
		{
			return;
		}
		if (!base.gameObject.activeInHierarchy)
		{
			return;
		}
		if (data != null)
		{
			// A different pet, or no previous pet, gets a full Reset first; Reset nulls petData,
			// so updateIcon then reloads the portrait and skill.
			if (this.petData == null || this.petData.SerialId != data.SerialId)
			{
				this.Reset();
				this.updateIcon(data, god, guild, buddy, withEffect, petRestrictions, subSpace);
			}
			else if (base.isActiveAndEnabled)
			{
				this.updateIcon(data, god, guild, buddy, withEffect, petRestrictions, subSpace);
			}
			else
			{
				// The same pet on a disabled component is kept for OnEnable instead of being drawn
				// now.
				this._updatePetBanner = true;
				this._updateIconData = data;
			}
		}
		else
		{
			// An empty slot gets the plain iron border and no quality marker.
			this._bound.spriteName = "UI_Team_CharacterBorder_Iron";
			this.boundPot.gameObject.SetActive(false);
		}
		this.petData = data;
		this.godData = god;
		this.godID = ((god == null) ? string.Empty : god.pet_id);
	}

	/// <summary>
	/// Hides the tower action bar, then shows it only in PVP_Tower mode with a pet. The bar is
	/// created once from Resources below the icon at y -195 and then reused, and it is set to the
	/// pet's current and maximum action points.
	/// </summary>
	public void PVPTowerActionBar()
	{
		if (this.pvpTowerActionBar != null)
		{
			this.pvpTowerActionBar.gameObject.SetActive(false);
		}
		if (this.pageMode == TeamArrangementPage.TeamPageMode.PVP_Tower && this.petData != null)
		{
			if (this.pvpTowerActionBar == null)
			{
				GameObject original = Resources.Load("Prefabs/PVPTower/PVPTowerActionBar") as GameObject;
				GameObject gameObject = UnityEngine.Object.Instantiate(original, base.transform);
				this.pvpTowerActionBar = gameObject.GetComponent<PVPTowerActionBar>();
				this.pvpTowerActionBar.transform.localPosition = new Vector3(0f, -195f, 0f);
			}
			else
			{
				this.pvpTowerActionBar.gameObject.SetActive(true);
			}
			this.pvpTowerActionBar.Setup(PVPTowerManager.instance.GetTargetPetActionPoint(this.petData.SerialId), PVPTowerManager.instance.petMaxActionPoint);
		}
	}

	public void updateIcon(GameEngine_Pet.PetSerializedData_v2 data, GameEngine_Pet.GodSerializedData god = null, JSONNode guild = null, JSONNode buddy = null, bool withEffect = true, List<PetRestriction> petRestrictions = null, BattleObject subSpace = null)
	{
		// The portrait and skill icon are reloaded only when the pet changes; level, stars, border
		// and stats are redrawn on every call.
		if (this.petData == null || data.SerialId != this.petData.SerialId)
		{
			this.petData = data;
			this.loadIcon();
			this.updateSkill();
		}
		this.PVPTowerActionBar();
		// Uses the first property's ID, or 1 when the list is empty, so a pet without properties
		// shows the fire icon.
		this.propertySprite.spriteName = this.selectPetPropertySpriteName((data.PropertyList.Count <= 0) ? 1 : data.PropertyList[0].ID);
		this.propertySprite.enabled = true;
		this.lb_level.text = "Lv." + data.currentLv.ToString();
		int starSlotCount = ServerSettingManager.Instance.pet_star_limit + 1;
		int id = data.starData.ID;
		for (int i = 0; i < this.starList.Count; i++)
		{
			if (i >= starSlotCount)
			{
				break;
			}
			UISprite uISprite = this.starList[i];
			// Star i lights when i is no greater than the star data ID; an ID of 2 lights stars 0,
			// 1 and 2.
			uISprite.spriteName = ((i <= id) ? "Star" : "Star_Off");
		}
		this.starGrid.Reposition();
		// The quality marker is turned on here and hidden again only for quality 0. Quality IDs
		// outside 0 to 13 keep the border and marker from before.
		this.boundPot.gameObject.SetActive(true);
		int qualityId = data.QualityData.Id;
		switch (qualityId)
		{
		case 0:
			this._bound.spriteName = "UI_Team_CharacterBorder_Iron";
			this.boundPot.gameObject.SetActive(false);
			break;
		case 1:
			this._bound.spriteName = "UI_Team_CharacterBorder_Cooper";
			this.boundPot.spriteName = "UI_Team_Cooper0";
			break;
		case 2:
			this._bound.spriteName = "UI_Team_CharacterBorder_Cooper";
			this.boundPot.spriteName = "UI_Team_Cooper1";
			break;
		case 3:
			this._bound.spriteName = "UI_Team_CharacterBorder_Silver";
			this.boundPot.spriteName = "UI_Team_Silver0";
			break;
		case 4:
			this._bound.spriteName = "UI_Team_CharacterBorder_Silver";
			this.boundPot.spriteName = "UI_Team_Silver1";
			break;
		case 5:
			this._bound.spriteName = "UI_Team_CharacterBorder_Silver";
			this.boundPot.spriteName = "UI_Team_Silver2";
			break;
		case 6:
			this._bound.spriteName = "UI_Team_CharacterBorder_Gold";
			this.boundPot.spriteName = "UI_Team_Gold0";
			break;
		case 7:
			this._bound.spriteName = "UI_Team_CharacterBorder_Gold";
			this.boundPot.spriteName = "UI_Team_Gold1";
			break;
		case 8:
			this._bound.spriteName = "UI_Team_CharacterBorder_Gold";
			this.boundPot.spriteName = "UI_Team_Gold2";
			break;
		case 9:
			this._bound.spriteName = "UI_Team_CharacterBorder_Gold";
			this.boundPot.spriteName = "UI_Team_Gold3";
			break;
		case 10:
			this._bound.spriteName = "UI_Team_CharacterBorder_Pink";
			this.boundPot.spriteName = "UI_Team_Gold0";
			break;
		case 11:
			this._bound.spriteName = "UI_Team_CharacterBorder_Pink";
			this.boundPot.spriteName = "UI_Team_Gold1";
			break;
		case 12:
			this._bound.spriteName = "UI_Team_CharacterBorder_Pink";
			this.boundPot.spriteName = "UI_Team_Gold2";
			break;
		case 13:
			this._bound.spriteName = "UI_Team_CharacterBorder_Pink";
			this.boundPot.spriteName = "UI_Team_Gold3";
			break;
		}
		// Base stats are truncated to whole numbers before any bonus is added.
		float hp = (float)((int)data.CurrentHP);
		float atk = (float)((int)data.Attack);
		float rhp = (float)((int)data.RecoveryHP);
		this.finalSpeed = 0f;
		if (guild != null)
		{
			// Guild keys "3", "4" and "5" are percentage bonuses to HP, recovery and ATK, applied
			// to the running total; HP 1000 with "3" at 10 gives 1100. Other keys are ignored.
			foreach (string key in guild.Keys)
			{
				if (key != null)
				{
					if (key == "3")
					{
						hp += hp * guild[key].AsFloat / 100f;
						continue;
					}
					if (key == "4")
					{
						rhp += rhp * guild[key].AsFloat / 100f;
						continue;
					}
					if (key == "5")
					{
						atk += atk * guild[key].AsFloat / 100f;
						continue;
					}
				}
			}
		}
		List<Kizuna.Battle> list = new List<Kizuna.Battle>();
		if (buddy != null)
		{
			list.AddRange(KizunaManager.GetActive(buddy.AsArray));
		}
		// Buddy effects are computed from the pet's raw stats, not the running totals, and added
		// flat. Affect3Wei adds to all three stats.
		foreach (Kizuna.Battle battle in list)
		{
			if (battle.affect is KizunaAffect.AffectATK)
			{
				atk += KizunaAffect.AffectATK.GetAffect((int)data.Attack, battle.value, false);
			}
			else if (battle.affect is KizunaAffect.AffectHP)
			{
				hp += KizunaAffect.AffectHP.GetAffect((int)data.CurrentHP, battle.value, false);
			}
			else if (battle.affect is KizunaAffect.AffectRHP)
			{
				rhp += KizunaAffect.AffectRHP.GetAffect((int)data.RecoveryHP, battle.value, false);
			}
			else if (battle.affect is KizunaAffect.Affect3Wei)
			{
				hp += KizunaAffect.Affect3Wei.GetAffect((int)data.CurrentHP, battle.value, false);
				atk += KizunaAffect.Affect3Wei.GetAffect((int)data.Attack, battle.value, false);
				rhp += KizunaAffect.Affect3Wei.GetAffect((int)data.RecoveryHP, battle.value, false);
			}
		}
		// Maps each user companion key to its skill levels, resolves all companion skill effects,
		// then adds this pet's flat companion bonus to the three stats.
		CompanionManager instance = CompanionManager.Instance;
		Dictionary<string, UserCompanionRecord> userCompanions = CompanionManager.Instance.UserCompanions;
		Func<KeyValuePair<string, UserCompanionRecord>, string> keySelector = (KeyValuePair<string, UserCompanionRecord> x) => x.Key;
		Func<KeyValuePair<string, UserCompanionRecord>, Dictionary<string, int>> elementSelector = (KeyValuePair<string, UserCompanionRecord> x) => x.Value.skillLevels.Value;
		Dictionary<string, BattleAbility> allSkillEffect = instance.GetAllSkillEffect(System.Linq.Enumerable.ToDictionary(userCompanions, keySelector, elementSelector));
		BattleAbility companionBonus = CompanionManager.Instance.GetCompanionBonus(data, allSkillEffect);
		atk += companionBonus.atk;
		hp += companionBonus.hpMax;
		rhp += companionBonus.rhp;
		// Markers are cleared even when no restriction list is given, so a pet that is no longer
		// restricted loses its old labels.
		this.clearRestrictions();
		if (petRestrictions != null && this.petData != null)
		{
			foreach (PetRestriction petRestriction in petRestrictions)
			{
				if (PetRestrictionHelper.isAffectPet(petRestriction, this.petData))
				{
					PetRestrictionType restrictionType = PetRestrictionHelper.getRestrictionType(petRestriction);
					// Disable types only show the disallow icon. CD-modify types only add a label.
					// Stat-modify types add a label, scale all three stats by 1 - param/100 (param
					// 20 gives ×0.8) and color the labels red. Several stat restrictions compound,
					// and any other type is ignored.
					switch (restrictionType)
					{
					case PetRestrictionType.ColorDisable:
					case PetRestrictionType.ClanDisable:
						if (this.disallowIcon != null)
						{
							this.disallowIcon.enabled = true;
						}
						continue;
					default:
						switch (restrictionType)
						{
						case PetRestrictionType.ColorCDMOdify:
						case PetRestrictionType.ClanCDModify:
							break;
						default:
							if (restrictionType != PetRestrictionType.ColorStatModify)
							{
								if (restrictionType != PetRestrictionType.ClanStatModify)
								{
									continue;
								}
							}
							this.AddRestrictionLabel(petRestriction);
							hp *= 1f - petRestriction.param / 100f;
							atk *= 1f - petRestriction.param / 100f;
							rhp *= 1f - petRestriction.param / 100f;
							this.lb_RHP.color = (this.lb_HP.color = (this.lb_ATK.color = this.debuffTextColor));
							continue;
						}
						this.AddRestrictionLabel(petRestriction);
						continue;
					}
				}
			}
		}
		// God stats are included one by one according to Config flags and scaled by a level-based
		// percentage. They are added after the restriction debuffs, so those debuffs never reduce
		// the god's share.
		float godHp = 0f;
		float godAtk = 0f;
		float godRhp = 0f;
		if (god != null)
		{
			if (Config.godHPInTeam)
			{
				godHp += (float)((int)god.CurrentHP);
			}
			if (Config.godATKInTeam)
			{
				godAtk += (float)((int)god.Attack);
			}
			if (Config.godRecoverInTeam)
			{
				godRhp += (float)((int)god.RecoveryHP);
			}
			float godPercent = Config.godInTeamPercent((int)god.currentLv);
			godHp *= godPercent;
			godAtk *= godPercent;
			godRhp *= godPercent;
		}
		hp += godHp;
		atk += godAtk;
		rhp += godRhp;
		// PvP multipliers act on the combined pet and god totals.
		if (this.InPvPMode)
		{
			hp *= Config.pvpHpMultiple;
			atk *= Config.pvpAtkMultiple;
			rhp *= Config.pvpRhpMultiple;
		}
		if (withEffect)
		{
			int shownHp = 0;
			int shownAtk = 0;
			int shownRhp = 0;
			// The previous values are read back from the label text; text that is not a number
			// counts as 0, which also turns off the difference indicator below.
			if (!int.TryParse(this.lb_HP.text, out shownHp))
			{
				shownHp = 0;
			}
			if (!int.TryParse(this.lb_ATK.text, out shownAtk))
			{
				shownAtk = 0;
			}
			if (!int.TryParse(this.lb_RHP.text, out shownRhp))
			{
				shownRhp = 0;
			}
			// With a god set now, or a god set before and removed now, a floating difference
			// appears on each label whose previous value was above 0 and changed; a shown 1500
			// becoming 1650 plays +150.
			if (god != null)
			{
				if (this.prefabAddByGod == null)
				{
					this.prefabAddByGod = Resources.Load<GameObject>("Prefabs/Pages UI/TeamArrangement/TeamIconAddByGod");
				}
				if (this.prefabAddByGod != null)
				{
					if (shownHp > 0 && shownHp != Mathf.FloorToInt(hp))
					{
						this.ShowAddByGod(this.lb_HP.transform, Mathf.FloorToInt(hp) - shownHp);
					}
					if (shownAtk > 0 && shownAtk != Mathf.FloorToInt(atk))
					{
						this.ShowAddByGod(this.lb_ATK.transform, Mathf.FloorToInt(atk) - shownAtk);
					}
					if (shownRhp > 0 && shownRhp != Mathf.FloorToInt(rhp))
					{
						this.ShowAddByGod(this.lb_RHP.transform, Mathf.FloorToInt(rhp) - shownRhp);
					}
				}
			}
			else if (this.godData != null && god == null)
			{
				if (this.prefabAddByGod == null)
				{
					this.prefabAddByGod = Resources.Load<GameObject>("Prefabs/Pages UI/TeamArrangement/TeamIconAddByGod");
				}
				if (this.prefabAddByGod != null)
				{
					if (shownHp > 0 && shownHp != Mathf.FloorToInt(hp))
					{
						this.ShowAddByGod(this.lb_HP.transform, Mathf.FloorToInt(hp) - shownHp);
					}
					if (shownAtk > 0 && shownAtk != Mathf.FloorToInt(atk))
					{
						this.ShowAddByGod(this.lb_ATK.transform, Mathf.FloorToInt(atk) - shownAtk);
					}
					if (shownRhp > 0 && shownRhp != Mathf.FloorToInt(rhp))
					{
						this.ShowAddByGod(this.lb_RHP.transform, Mathf.FloorToInt(rhp) - shownRhp);
					}
				}
			}
			this.godID = ((god == null) ? string.Empty : god.pet_id);
			if (this.subSpacebossKey != null)
			{
				this.subSpacebossKey.gameObject.SetActive(false);
			}
			if (this.subSpaceBonus != null)
			{
				this.subSpaceBonus.gameObject.SetActive(false);
			}
			// The subspace bonus is a percentage of the raw base stats, added after the PvP
			// multipliers, and it applies only in this effects branch; labels turn green when it
			// is non-zero.
			if (subSpace != null && this.subSpaceBonus != null && (subSpace.IsSubspaceStage || subSpace.IsSubspaceBoss))
			{
				int petBonusValue = SubspaceManager.GetPetBonusValue(data.pet_id, 0, data.starId + 1);
				if (petBonusValue != 0)
				{
					hp += (float)((int)data.CurrentHP) * (float)petBonusValue / 100f;
					atk += (float)((int)data.Attack) * (float)petBonusValue / 100f;
					rhp += (float)((int)data.RecoveryHP) * (float)petBonusValue / 100f;
					this.lb_HP.color = (this.lb_ATK.color = (this.lb_RHP.color = Color.green));
				}
				// For a subspace boss, a second bonus value is shown as "+N%" beside the key asset
				// taken from the first entry of the single-draw cost.
				if (subSpace.IsSubspaceBoss)
				{
					int petBonusValue2 = SubspaceManager.GetPetBonusValue(data.pet_id, 1, data.starId + 1);
					if (petBonusValue2 != 0)
					{
						this.subSpaceBonus.text = "+" + petBonusValue2 + "%";
						this.subSpacebossKey.SetAsset(SubspaceManager.Instance.gachaSetting.drawOnceCost.First(null).RewardType, SubspaceManager.Instance.gachaSetting.drawOnceCost.First(null).AssetId);
						this.subSpacebossKey.GetComponentInChildren<ImageFromFile>().LoadTex();
						this.subSpacebossKey.gameObject.SetActive(true);
						this.subSpaceBonus.gameObject.SetActive(true);
					}
				}
			}
			// Each label counts from its previous value to the new floored value.
			this.lb_HP.NumberTo(shownHp, Mathf.FloorToInt(hp), 0.5f, null);
			this.lb_ATK.NumberTo(shownAtk, Mathf.FloorToInt(atk), 0.5f, null);
			this.lb_RHP.NumberTo(shownRhp, Mathf.FloorToInt(rhp), 0.5f, null);
		}
		else
		{
			this.lb_HP.text = Mathf.FloorToInt(hp).ToString();
			this.lb_ATK.text = Mathf.FloorToInt(atk).ToString();
			this.lb_RHP.text = Mathf.FloorToInt(rhp).ToString();
		}
		// Stored before flooring, so these can differ from the labels by a fraction.
		this.finalMHP = hp;
		this.finalATK = atk;
		this.finalRHP = rhp;
		this._updatePetBanner = false;
		this._updateIconData = null;
	}

	/// <summary>
	/// Does nothing without both a label template and a group. The new label stays hidden until
	/// PetRestrictionWorkaround has repositioned the grid at the end of the frame.
	/// </summary>
	private void AddRestrictionLabel(PetRestriction restriction)
	{
		if (this.petRestrictionLabel == null || this.petRestrictionGroup == null)
		{
			return;
		}
		PetRestrictionLabel petRestrictionLabel = UnityEngine.Object.Instantiate<PetRestrictionLabel>(this.petRestrictionLabel, this.petRestrictionGroup.transform);
		switch (PetRestrictionHelper.getRestrictionType(restriction))
		{
		case PetRestrictionType.ColorCDMOdify:
		case PetRestrictionType.ClanCDModify:
			petRestrictionLabel.setCDModify(restriction.param);
			break;
		case PetRestrictionType.ColorStatModify:
		case PetRestrictionType.ClanStatModify:
			petRestrictionLabel.setStatModify(restriction.param);
			break;
		}
		petRestrictionLabel.gameObject.SetActive(false);
		base.StartCoroutine(this.PetRestrictionWorkaround(petRestrictionLabel.gameObject));
	}

	private IEnumerator PetRestrictionWorkaround(GameObject ob)
	{
		yield return new WaitForEndOfFrame();
		this.petRestrictionGroup.Reposition();
		// The label may already be destroyed by clearRestrictions from a later update, so it is
		// shown only if it still exists.
		if (ob)
		{
			ob.SetActive(true);
		}
		yield break;
	}

	/// <summary>
	/// Clears earlier indicators under the label first, so only one difference shows at a time. The
	/// x offset is 26 in BattleWithTeamate mode, where setupMode uses the narrower 118 width, and
	/// 46 otherwise.
	/// </summary>
	public void ShowAddByGod(Transform trans, int v)
	{
		Utility.DestroyChildren(trans);
		GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.prefabAddByGod);
		gameObject.transform.parent = trans;
		gameObject.transform.Reset();
		TeamIconAddByGod component = gameObject.GetComponent<TeamIconAddByGod>();
		component.Play(v);
		if (this.pageMode == TeamArrangementPage.TeamPageMode.BattleWithTeamate)
		{
			component.label.transform.localPosition = new Vector3(26f, 1f, 0f);
		}
		else
		{
			component.label.transform.localPosition = new Vector3(46f, 1f, 0f);
		}
	}

	/// <summary>
	/// Requires petData to be set; the texture is chosen by pet_id and star ID.
	/// </summary>
	public void loadIcon()
	{
		this.pet2DTexture.mainTexture = AssetsManager.CreatePetTeamTextureWithPetId(this.petData.pet_id, this.petData.SerialPetData.starData.ID, true);
		this.pet2DTexture.gameObject.SetActive(true);
	}

	/// <summary>
	/// Pulses the stars one after another, each waiting for the previous one. With this curve a
	/// star keeps its scale for the first half of the time, grows quickly to the configured scale
	/// by about 0.63, holds there, and snaps back when the loop ends.
	/// </summary>
	public IEnumerator EffectStar()
	{
		yield return new WaitForEndOfFrame();
		AnimationCurve curve = new AnimationCurve(new Keyframe[]
		{
			new Keyframe(0.5f, 0f, 0f, 3.36f),
			new Keyframe(0.6269025f, 1f, 0f, 0f)
		});
		for (int i = 0; i < this.starList.Count; i++)
		{
			yield return base.StartCoroutine(this.EffectStar(this.starList[i], curve));
		}
		yield break;
	}

	public IEnumerator EffectStar(UISprite star, AnimationCurve curve)
	{
		Vector3 begin = Vector3.one;
		Vector3 end = Vector3.one * Config.teamEditorStarScale;
		float begin_time = Time.time;
		float end_time = begin_time + Config.teamEditorStarDura;
		WaitForEndOfFrame wait = new WaitForEndOfFrame();
		while (Time.time.CompareTo(end_time) < 0)
		{
			// Progress is the elapsed fraction of teamEditorStarDura, clamped to 0..1 and then
			// shaped by the curve.
			float progress = Mathf.Clamp01(Mathf.InverseLerp(begin_time, end_time, Time.time));
			progress = curve.Evaluate(progress);
			star.transform.localScale = Vector3.Lerp(begin, end, progress);
			yield return wait;
		}
		star.transform.localScale = begin;
		yield break;
	}

	/// <summary>
	/// Shows the first PvP skill when InPvPMode is set, otherwise the first active skill; with no
	/// such skill, or no pet, the icon is cleared.
	/// </summary>
	public void updateSkill()
	{
		bool flag = false;
		if (this.petData != null)
		{
			GameEngine_Pet.Skill.SkillInfo_v2 skillInfo_v = null;
			if (this.InPvPMode)
			{
				if (this.petData.PvpSkills != null && this.petData.PvpSkills.Count > 0)
				{
					skillInfo_v = this.petData.PvpSkills[0];
				}
			}
			else if (this.petData.ActiveSkills != null && this.petData.ActiveSkills.Count > 0)
			{
				skillInfo_v = this.petData.ActiveSkills[0];
			}
			if (skillInfo_v != null)
			{
				this.skillIconTexture.mainTexture = AssetsManager.CreateSkillIconTextureWithIconId(skillInfo_v.IconId);
				flag = true;
			}
		}
		if (!flag)
		{
			this.skillIconTexture.mainTexture = null;
		}
	}

	/// <summary>
	/// Property IDs 1 to 5 map to element icon names; any other ID returns an empty string.
	/// </summary>
	public string selectPetPropertySpriteName(int propertyID)
	{
		string text = string.Empty;
		switch (propertyID)
		{
		case 1:
			text = "PetDetail_FireIcon";
			break;
		case 2:
			text = "PetDetail_WaterIcon";
			break;
		case 3:
			text = "PetDetail_WoodIcon";
			break;
		case 4:
			text = "PetDetail_ThunderIcon";
			break;
		case 5:
			text = "PetDetail_DarkIcon";
			break;
		}
		return text;
	}

	/// <summary>
	/// The widget width (118 for BattleWithTeamate, 148 otherwise) and the quality marker position
	/// change together, and the collider is resized to match. The tower bar is then rechecked for
	/// the new mode.
	/// </summary>
	public void setupMode(TeamArrangementPage.TeamPageMode mode)
	{
		this.pageMode = mode;
		if (mode == TeamArrangementPage.TeamPageMode.BattleWithTeamate)
		{
			this.widget.width = 118;
			this.widget.ResizeCollider();
			this.boundPot.transform.localPosition = new Vector3(50f, -84f, 0f);
		}
		else
		{
			this.widget.width = 148;
			this.widget.ResizeCollider();
			this.boundPot.transform.localPosition = new Vector3(65f, -84f, 0f);
		}
		this.PVPTowerActionBar();
	}

	/// <summary>
	/// Clicks are ignored while a parent swap controller is dragging or the parent selection is
	/// moving or tweening. Exceptions from the handler are swallowed.
	/// </summary>
	public void iconClicked()
	{
		TeamSwapIconController componentInParent = base.GetComponentInParent<TeamSwapIconController>();
		if (componentInParent != null && componentInParent.onDragingItem != null)
		{
			return;
		}
		TeamSelectionController componentInParent2 = base.GetComponentInParent<TeamSelectionController>();
		if (componentInParent2 != null)
		{
			if (componentInParent2.isMove || componentInParent2.isSwapTween)
			{
				return;
			}
		}
		try
		{
			if (this.onIconClicked != null)
			{
				this.onIconClicked(this.petData);
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// A blocked detail view only plays a sound. Nothing opens when the icon already sits inside a
	/// detail page.
	/// </summary>
	public void onDetailClicked()
	{
		if (this.blockShowDetail)
		{
			SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
			return;
		}
		if (base.GetComponentInParent<PetDetailPage_v2>() == null)
		{
			GameObject petDetail = MainSceneController.Instance.GetPetDetail(true);
			PetDetailPage_v2 component = petDetail.GetComponent<PetDetailPage_v2>();
			component.changeMode(PetDetailPage_v2.DisplayMode.SummonedPet, this.InPvPMode);
			component.importData(this.PetData, true, true, 0f);
			// After an edit, the icon is set up again from the returned pet data alone, so god,
			// guild, buddy and restriction bonuses are not reapplied.
			component.onPetDetailClose = delegate(GameEngine_Pet.CharacterBaseInfo_v2 petDetailData, bool hadUpdate)
			{
				if (hadUpdate)
				{
					this.setupIcon(petDetailData.SerialPetData, null, null, null, true, null, null);
				}
			};
			MainGameController.RunningGame.pageManager.PushNewNavPageLayer(component, null, true);
		}
	}

	/// <summary>
	/// Dark 70% overlay while this icon is being dragged.
	/// </summary>
	public void setStartDrag(bool isDrag)
	{
		if (isDrag)
		{
			this.dragTargetLayer.gameObject.SetActive(true);
			this.dragTargetLayer.color = new Color(0f, 0f, 0f, 0.7f);
		}
		else
		{
			this.dragTargetLayer.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Red 50% overlay with a blocked sound while this icon is the drop target.
	/// </summary>
	public void setDragTarget(bool isTarget)
	{
		if (isTarget)
		{
			SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
			this.dragTargetLayer.gameObject.SetActive(true);
			this.dragTargetLayer.color = new Color(1f, 0f, 0f, 0.5f);
		}
		else
		{
			this.dragTargetLayer.gameObject.SetActive(false);
		}
	}

	public void ResizeBound(bool forTutor = false)
	{
		this._bound.GetComponent<UIWidget>().height = ((!forTutor) ? TeamPetIconController.BOUND_HEIGHT_ORI : TeamPetIconController.BOUND_HEIGHT_FOR_TUTORIAL);
	}
}
