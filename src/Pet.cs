/*
 * Drives one battle unit, a pet or a god, in the match battle: its stats, buffs, skill cooldown,
 * Spine animations and on-screen movement. Spine events from its skeleton, and synthetic events
 * built in code, all pass through Event and End. These slide the unit toward targets and back,
 * flip the isAttacking, IsSkillPlaying and IsHitAnimating flags, and raise Finish and WillDie for
 * the battle core. Update runs every frame to pulse a tint while a negative buff is shown, start
 * the fall after a tackle rise, fade out dead units and schedule final clean-up. Stats are
 * computed on demand from Ability, GodAbility and buffs. Buffs live in buffPassive and
 * buffActives, and every change is followed by CheckBuffStatus and rebuildBuffIcons.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Beebyte.Obfuscator;
using GameEngine_Battle;
using GameEngine_Pet;
using GameEngine_Pet.Skill;
using static Kizuna;

public partial class Pet : MonoBehaviour {
	#region Typedefs
	/// <summary>
	/// Signature of Finish. Event raises it with the Spine event that just fired, and End raises it
	/// with a synthetic EntryEnd event built in code.
	/// </summary>
	public delegate void OnFinished(Pet sender, Spine.Event e);
	/// <summary>
	/// Asked before a hit or tackle returns the unit to Idle; returning false leaves the current
	/// pose in place.
	/// </summary>
	public delegate bool OnPetShouldResumeIdlePlay(Pet sender);
	public delegate void OnSkillCDChangedDelegate(Pet sender);
	/// <summary>
	/// Raised from two places: callWillPlay one second after DiePlay, and Update when the death
	/// fade reaches full transparency.
	/// </summary>
	public delegate void WillDieDelegate(Pet sender);
	#endregion

	#region Properties
	/// <summary>
	/// Battle system. Many methods check it for null and then skip battle-side work, such as HP bar
	/// text, sounds and death handling.
	/// </summary>
	public CoreGameSystem core;
	/// <summary>
	/// When set, DiePlay asks the core for the explosion effect. ImJesus clears it on revive.
	/// </summary>
	public bool deadWithBoooom = false;
	/// <summary>
	/// Live hp, hpMax, atk and rhp of the unit. The PetData and GodData setters rebuild it, and
	/// GetAbility layers TransAbility buffs over it.
	/// </summary>
	public BattleAbility Ability;
	/// <summary>
	/// Extra stats added in GetMaxHP, GetRHP and GetAttack whenever the core has a god pet for the
	/// relevant side.
	/// </summary>
	public BattleAbility GodAbility;
	public PetAbility DataAbility;
	public PetAbility BaseAbility;
	public PetAbility GuildAbility;
	public PetAbility BubbyAbility;
	/// <summary>
	/// Whole-number HP for display, written by setHP as the floor of the stored HP.
	/// </summary>
	public int hpDisplay;

	public BattleSkill runtimeSkill;

	public SecretInt AttackCD = 1;

	/// <summary>
	/// Reset to zero when the unit is revived in ImJesus.
	/// </summary>
	public SecretFloat KeepingDamage = 0;
	public bool skipRoundCD = false;

	public int showingBuff = 0;

	public bool showEffectAfterMoveIn = false;

	public int petEntryMove = 0;
	public int petEntryRound = 0;

	public List<float> baseExtra = new List<float>();
	public List<float> buffExtra = new List<float>();

	public List<Pet> skill150Targets;

	/// <summary>
	/// Shuffled index orders for this unit's own side and the enemy side, refilled by RenewTargets.
	/// </summary>
	public List<int> mySide = new List<int>();
	public List<int> enSide = new List<int>();

	public BattleSkillWriter.Skill skillWriter;
	public GameObject soundObject;
	public PlaySFX soundManager;

	/// <summary>
	/// Set through the PetData and GodData properties, whose setters rebuild Ability. IsGod is true
	/// exactly when _godData is non-null.
	/// </summary>
	private PetSerializedData_v2 _petData;
	private GodSerializedData _godData;

	public GameObject HPBarObject;
	public UISprite hpBarProperty;
	public BlockType displayRune;

	public UIWidget buffIconWidget;
	public UIGrid BuffIconConainer;

	public GameObject damageDisplay;

	/// <summary>
	/// Targets of the current attack. Event and SkillEffectPlay take its first key as the primary
	/// target when placing the unit or an effect.
	/// </summary>
	public Dictionary<Pet, DamageContainer> AttackOnTarget = new Dictionary<Pet, DamageContainer>();

	public GameObject _SuperAttackEffectPrefab = null;
	public GameObject _superAttackReadyPrefab = null;
	public GameObject _superAttackBlinkPrefab = null;
	public string _superSkillSpriteName = string.Empty;
	public string _superSkillName = string.Empty;
	public string _superSkillDescription = string.Empty;
	public GameObject _hitEffectPrefab = null;

	public int listIndex;
	public int attackRune;
	public bool PerpareAttack = false;
	public bool AOE = false;
	/// <summary>
	/// Set true in Event when an attack or skill-cast end is handled, and set false again when a
	/// SkillCast animation ends in End.
	/// </summary>
	public bool AttackFinished = false; //normal pet will be true
	public HP_Animation_bar _hpBarGuage;
	public UILabel _turnLabel;
	public UILabel _skillTurnLabel;
	public SecretFloat DestroyedRune = 0;

	public OnFinished Finish;
	public OnPetShouldResumeIdlePlay ShouldResumeIdlePlay;
	public WillDieDelegate WillDie;
	public OnSkillCDChangedDelegate OnPetSkillCDChanged;
	public Action<Pet> onSkillEnd;
	public CurrentRoundAttack CurrentNormalAttack;
	public CurrentRoundAttack CurrentSkillAttack;
	public int _tag = 0;

	public bool hadReflect = false;
	public float charger = 0;
	#endregion

	public bool IsPlayer;
	public bool IsEnemy;

	public bool isAttacking;
	public bool IsHitAnimating;
	public bool isDyingAnimating;
	public bool IsSkillPlaying;

	/// <summary>
	/// While true, Update does nothing, so tints, fades, tackle landings and death checks are
	/// frozen.
	/// </summary>
	public bool IsPaused = false;

	/// <summary>
	/// Set once by ImDead. It stops the death sequence from running twice and stops Update from
	/// scheduling DieDieDie again.
	/// </summary>
	public bool IsDeadFinish = false;

	public bool IsHidden;

	public bool effectPlayed;

	public TargetMarker targetMarker = null;

	private PetAnimationCallBack _petAnimationCallBack = null;
	private EventDelegate _moveEndEventDelegate = null;

	private GameObject _superAttackReadyObj = null;

	/// <summary>
	/// Set when a Move event slides the unit out, so the matching AttackEnd or SkillCastEnd tweens
	/// it back to _standbyPosition.
	/// </summary>
	public bool _didMoved = false; // for come back stand by

	/// <summary>
	/// False while an animation that must not be cut off is playing (attack, transform, die).
	/// EntryPlay, TransformPlay and a non-forced DiePlay return early while it is false. Event,
	/// IdlePlay, AttackedPlay and TacklePlay set it back to true.
	/// </summary>
	private bool overridePlaying = true;

	/// <summary>
	/// The single active position tween. moveTo cancels it, and drops its end callback, before
	/// starting another.
	/// </summary>
	private UITweener _tweener;
	public Vector3 _standbyPosition;

	public PetIconController_v2 battleIcon;
	public SkeletonAnimation SkeletonAnim;
	private SkeletonAnimation _skillEffectSkeleltonAnim;
	private GameObject _skillEffectObj=null;
	private Dictionary<PetSkillStatusEffectType_v2, GameObject> _statusEffectGameObjects = new Dictionary<PetSkillStatusEffectType_v2, GameObject>();
	/// <summary>
	/// Separate Spine tracks let hit, attack and cast animations play over the looping Idle on
	/// track 0. End compares trackIndex with these numbers to tell which action finished.
	/// </summary>
	internal int _criticalAttackedAnimationTrackIndex = 6;
	internal int _attackedAnimationTrackIndex = 7;
	internal int _attackAnimationTrackIndex = 8;
	internal int _skillCastAnimatinTrackIndex = 9;

	/// <summary>
	/// Current skeleton tint. _netgativeBuffColor is the tint that the pulse in Update is heading
	/// toward.
	/// </summary>
	private Color _skeletonColor = new Color(0, 0, 0);
	private Color _netgativeBuffColor = new Color (128, 128, 128);
	/// <summary>
	/// Death fade progress from 0 to 1. A value of -1 means no fade is running; ImDead, End,
	/// DiePlay and ImJesus move it between these states.
	/// </summary>
	private float _tintToAlpha = -1f;
	private bool _hasNetgativeBuff;
	/// <summary>
	/// Set by TransformPlay and cleared by the TransformEnd event. While set, IdlePlay will not
	/// replace the animation.
	/// </summary>
	private bool _isTransforming;
	public bool _isTackling = false;
	/// <summary>
	/// Set when the death fade finishes in Update.
	/// </summary>
	public bool iAmHollowMan;

	/// <summary>
	/// Peak position of a tackle rise. Vector3.zero means none is pending; Update watches for
	/// arrival here and then starts the fall.
	/// </summary>
	private Vector3 _tackleToPos = Vector3.zero;
	/// <summary>
	/// Wait before the fall starts. TacklePlay sets it to 0.3 s, or 1 s for event Int 4.
	/// </summary>
	private float _fallDownPlayDelay = 0.3f;

	/// <summary>
	/// The running fall or reposition coroutine, kept so TacklePlay can stop it when a new hit
	/// arrives.
	/// </summary>
	private IEnumerator _coroutine;

	private BattleObject _currentBattle;

	/// <summary>
	/// Boss stun coroutine, kept so a new stun replaces the old one instead of overlapping it.
	/// </summary>
	private IEnumerator _stunCorountine = null;

	public SkillInfo_v2 skillUsing = null;

	public List<DelayedSkill> delaySkill = new List<DelayedSkill>();

	/// <summary>
	/// While non-empty, Update holds back its death fallback. AttackStopped clears it.
	/// </summary>
	public List<Pet> whoAttackMe = new List<Pet>();

    public bool isSkillHit = false;
	/// <summary>
	/// Number of revives so far, incremented in ImJesus.
	/// </summary>
	public SecretInt rebornTime = 0;
	/// <summary>
	/// True while a revive is pending after AttackStopped. It suppresses the death fade and the
	/// death fallback in Update, and the Die-end fade in End.
	/// </summary>
	public bool wtfJesus = false;
	public float rebornHeal = 0;
	public bool skipCutScene = false;
	public List<Kizuna.Battle> kizuna = new List<Kizuna.Battle>();
	public bool kizunaOpen = false;

	public bool IsPreviewMode = false;

	#region Buff Icons
	/// <summary>
	/// Current status flags rebuilt by CheckBuffStatus. negativeImmune holds immunities, which are
	/// masked out of negative.
	/// </summary>
	public StatusBoolean negative = new StatusBoolean();
	public StatusBoolean negativeImmune = new StatusBoolean();
	public List<Status_Buff> buffPermanent = new List<Status_Buff>();
	public List<Status_Buff> buffPassive = new List<Status_Buff>();
	/// <summary>
	/// Buffs that are added visibly and can expire. RemoveEndedBuffs prunes ended StatusLimit
	/// entries from this list only.
	/// </summary>
	public List<Status_Buff> buffActives = new List<Status_Buff>();
	public List<string> buffIcons = new List<string>();
	#endregion

	/// <summary>
	/// Caches for HasAnimation and HasAnimationEvent, including negative answers. Event names are
	/// stored lower-cased.
	/// </summary>
	private Dictionary<string, bool> existSpine = new Dictionary<string, bool>();
	private Dictionary<string, bool> existEvent = new Dictionary<string, bool>();
	/// <summary>
	/// Every GameObject stored here is destroyed together with the pet in OnDestroy.
	/// </summary>
	private Dictionary<int, GameObject> testDic = new Dictionary<int, GameObject>();

	/// <summary>
	/// Maps a target colour code to its localized text: 1–5 name one colour, and 10–14 the same
	/// colours excluded. Any other code gives an empty string.
	/// </summary>
	public static string GetRuneName(int i){
		switch(i){
		case 1: return Localization.Get("pet_target_fire");
		case 2: return Localization.Get("pet_target_water");
		case 3: return Localization.Get("pet_target_wind");
		case 4: return Localization.Get("pet_target_storm");
		case 5: return Localization.Get("pet_target_dark");
		case 10: return Localization.Get("pet_target_fire_exclude");
		case 11: return Localization.Get("pet_target_water_exclude");
		case 12: return Localization.Get("pet_target_wind_exclude");
		case 13: return Localization.Get("pet_target_storm_exclude");
		case 14: return Localization.Get("pet_target_dark_exclude");
		}
		return string.Empty;
	}

	/// <summary>
	/// Maps a clan code to its localized text; codes outside 0–10 give an empty string.
	/// </summary>
	public static string GetClanName(int i){
		switch(i){
		case 1: return Localization.Get("pet_human");
		case 2: return Localization.Get("pet_nature");
		case 3: return Localization.Get("pet_sprite");
		case 4: return Localization.Get("pet_machine");
		case 0: return Localization.Get("pet_any");
		case 6: return Localization.Get("pet_all");
		case 5: return Localization.Get("pet_unknown");
		case 7: return Localization.Get("pet_human_exclude");
		case 8: return Localization.Get("pet_nature_exclude");
		case 9: return Localization.Get("pet_sprite_exclude");
		case 10: return Localization.Get("pet_machine_exclude");
		}
		return string.Empty;
	}

	/// <summary>
	/// c is a unit's clan id and t a clan target code. Codes 0 and 6 match any clan, 1–4 match that
	/// clan only, and 7–10 match any clan except t-6. Code 5, 99 and unlisted codes match nothing.
	/// Example: IsTargetClan(2, 8) is false and IsTargetClan(3, 8) is true.
	/// </summary>
	public static bool IsTargetClan(int c, int t){
		switch(t){
		case 0: return true;
		case 1: return c == 1;
		case 2: return c == 2;
		case 3: return c == 3;
		case 4: return c == 4;
		case 5: return false;
		case 6: return true;
		case 7: return c != 1;
		case 8: return c != 2;
		case 9: return c != 3;
		case 10: return c != 4;
		case 99: return false;
		}
		return false;
	}

	/// <summary>
	/// Codes 0, 6, 8 and 9 match any colour, 1–5 match one colour, and 10–14 match anything but
	/// that colour. Code 7, 99 and unlisted codes match nothing.
	/// </summary>
	public static bool IsTargetProperty(BlockType p, int t){
		switch(t){
		case 0: return true;
		case 1: return p == BlockType.COLOR_RED;
		case 2: return p == BlockType.COLOR_BLUE;
		case 3: return p == BlockType.COLOR_GREEN;
		case 4: return p == BlockType.COLOR_YELLOW;
		case 5: return p == BlockType.COLOR_DARK;
		case 6: return true;
		case 8: return true;
		case 9: return true;
		case 10: return p != BlockType.COLOR_RED;
		case 11: return p != BlockType.COLOR_BLUE;
		case 12: return p != BlockType.COLOR_GREEN;
		case 13: return p != BlockType.COLOR_YELLOW;
		case 14: return p != BlockType.COLOR_DARK;
		case 99: return false;
		}
		return false;
	}

	#region Pet Skill
	/// <summary>
	/// Ready only when a runtime skill exists, actually has a skill, and its cooldown has reached
	/// zero or below.
	/// </summary>
	public bool IsSkillReady(){
		return runtimeSkill != null && runtimeSkill.HasSkill && (GetSkillCD() <= 0);
	}

	public int GetSkillMaxCD(bool checkStatus = true){
		return runtimeSkill.GetSkillMaxCD(checkStatus);
	}

	public int GetSkillCD(){
		return runtimeSkill.GetSkillCD();
	}

	public void SetSkillCD(int cd){
		runtimeSkill.SetSkillCD(cd);
	}

	/// <summary>
	/// The default of -1 counts down one turn. couldOver is passed on to BattleSkill, and the turn
	/// label shows the new value.
	/// </summary>
	public int IncSkillCD(int inc = -1, bool couldOver = false){
		int cd = runtimeSkill.IncSkillCD(inc, couldOver);
		if(this._skillTurnLabel != null){
			this._skillTurnLabel.text = cd.ToString();
		}
		return cd;
	}

	/// <summary>
	/// Under Gravity the cooldown restarts one turn longer, since couldOver lets it pass the normal
	/// maximum.
	/// </summary>
	public void RestoreSkillCD(){
		runtimeSkill.RestoreSkillCD();
		if(negative.Gravity){
			this.IncSkillCD(1, true);
		}
	}
	#endregion

	/// <summary>
	/// Both lists are cleared and refilled with prepare indices from the core's shuffle using the
	/// target random key. Only BuffTargeting buffs flagged withNormal may then rearrange the enemy
	/// order.
	/// </summary>
	public void RenewTargets(int prepare = 8){
		mySide.Clear();
		enSide.Clear();
		mySide.AddRange(core.ShuffleIndex(prepare, RandomTable.RT_KEY_TARGET));
		enSide.AddRange(core.ShuffleIndex(prepare, RandomTable.RT_KEY_TARGET));
		foreach(var bt in this.GetAllBuffs<BuffTargeting>()){
			if(bt.withNormal){
				bt.WhenRenewTargets(enSide);
			}
		}
	}

	/// <summary>
	/// initialize must run first so Spine callbacks are hooked. The sound object is named after the
	/// pet or god id, or "sound" when neither is set, and sits under the sound manager's SFX child.
	/// </summary>
	private void Start () {
		initialize();
		string petId = "sound";
		if(this.PetData != null){
			petId = this.PetData.pet_id;
		} else if(this.GodData != null){
			petId = this.GodData.pet_id;
		}
		this.soundObject = new GameObject(petId);
		this.soundObject.transform.parent = SoundManger.Instance.transform.Find("SFX");
		this.soundObject.transform.Reset();
		this.soundManager = this.soundObject.AddComponent<PlaySFX>();
	}

	/// <summary>
	/// The sound object is not a child of this pet, so it has to be destroyed explicitly.
	/// </summary>
	private void OnDestroy(){
		if(this.soundObject != null){
			Destroy(this.soundObject);
		}
		foreach(var pair in testDic){
			Destroy(pair.Value);
		}
		testDic.Clear();
	}

	/// <summary>
	/// Falls back to the shared SkillCast prefab for the enemy skill blink effect.
	/// </summary>
	private void Awake(){
		if (this._superAttackBlinkPrefab == null)
			this._superAttackBlinkPrefab = Resources.Load("Prefabs/Other/SkillCast") as GameObject;
	}

	/// <summary>
	/// Runs only with a core, while not paused and with a skeleton. Steps: negative-buff tint
	/// pulse, tackle landing check, death fade, then the death fallback.
	/// </summary>
	void Update(){
		if(this.core == null) {
			return;
		}
		if(this.IsPaused) {
			return;
		}
		if(this.SkeletonAnim == null) {
			return;
		}
		//negative status
		if (this._hasNetgativeBuff) {
			// Moves the tint two units per frame toward its target. At red ≥ 128 the target
			// becomes 0, and at ≤ 1 it becomes 128, so the colour swings between those bounds;
			// Math.Max keeps every channel at 1 or more.
			float step = this._netgativeBuffColor.r - this._skeletonColor.r > 0 ? 2 : -2;
			this._skeletonColor = new Color(Math.Max(1, this._skeletonColor.r + step), Math.Max(1, this._skeletonColor.g + step), Math.Max(1, this._skeletonColor.b + step));
			SkeletonAnim.skeleton.SetColor(_skeletonColor);
			if ((int)this._skeletonColor.r >= 128) {
				this._netgativeBuffColor = new Color(0, 0, 0);
			} else if ((int)this._skeletonColor.r <= 1) {
				this._netgativeBuffColor = new Color(128, 128, 128);
			}
		}
		//tackle
		if (Vector3.SqrMagnitude(this._tackleToPos - Vector3.zero) > 0.0001 
			&& Vector3.SqrMagnitude(this._tackleToPos - gameObject.transform.localPosition) < 0.001
		) {
			// Arrival means a peak is pending (non-zero) and the unit is within 0.001 squared
			// distance of it. Clearing _tackleToPos right after makes the fall start only once.
			this._coroutine = this.fallingDownPlay(this._fallDownPlayDelay);
			StartCoroutine(this._coroutine);
			this._tackleToPos = Vector3.zero;
		} else {
			// Any frame without an arrival clears _isTackling.
			this._isTackling = false;
		}
		//dying
		if(this.IsDead() && !this.wtfJesus && this._tintToAlpha >= 0f) {
			if (this._tintToAlpha < 1f) {
				this._tintToAlpha = Mathf.Clamp01(this._tintToAlpha + Time.deltaTime * Config.petDieFadeout);
				float alpha = 1f - this._tintToAlpha;
				this._skeletonColor = new Color(1f, 1f, 1f, alpha);
				this.SkeletonAnim.skeleton.SetColor(_skeletonColor);
				if(this.buffIconWidget != null) {
					this.buffIconWidget.alpha = alpha;
				}
				if (this._tintToAlpha >= 1f && !isPlayedDie) {
					isPlayedDie = true;
					if(WillDie != null){
						WillDie(this);
					}
				}
			} else {
				// The frame after the fade completes, it resets to -1 so this block stops running,
				// then sends the DieEnd event.
				this._tintToAlpha = -1f;
				this.iAmHollowMan = true;
				this.OnDieFadeOutFinish();
			}
		}

		// Fallback for a dead unit that is not tackling and that nobody is hitting. It forces the
		// Die animation if it is not already dying, and schedules DieDieDie once: 2 s later, or 8
		// s for a boss. Units without PetData are not scheduled.
		if (this._isTackling) {

		} else {
			if (this.whoAttackMe.Count > 0) {

			} else if (IsDead() && !wtfJesus && !IsDeadFinish) {
				if (!this.isDyingAnimating) {
					this.DiePlay(true);
				}
				if(!base.IsInvoking("DieDieDie") && PetData != null){
					this.Invoke("DieDieDie", (!PetData.IsBoss ? 2f : 8.0f));
				}
			}
		}
	}

	#region attack termination
	/// <summary>
	/// Called when the attack on this unit is over. A dead enemy outside PVP may be revived by its
	/// first BuffReborn whose ShouldReborn is true. The revive counts only if its heal is above
	/// zero, and the core then starts its revive coroutine.
	/// </summary>
	public void AttackStopped() {
		this.IsHitAnimating = false;
		if (IsDead()) {
			this.wtfJesus = false;
			this.rebornHeal = 0;
			if (this.IsEnemy && !this.core.IsPVP) {
				foreach (var buff in this.GetAllBuffs<BuffReborn>()) {
					if (buff.ShouldReborn()) {
						rebornHeal = buff.GetHeal();
						wtfJesus = rebornHeal > 0;
						core.StartCoroutine(core.AttackEndRevive());
						break;
					}
				}
			}
			// A pending revive takes the critical-die path, which holds the unit without fading.
			// Otherwise the death sequence runs unless it already has.
			if (wtfJesus) {
				this.criticalDiePlay();
			} else if (!IsDeadFinish) {
				ImDead();
			}
		} else if (ShouldResumeIdlePlay != null && ShouldResumeIdlePlay(this)) {
			IdlePlay();
		}
		this.isSkillHit = false;
		this.whoAttackMe.Clear();

	}

	/// <summary>
	/// Runs its body once per death, guarded by IsDeadFinish. HP is forced to 0 before the core is
	/// told, so core.PetDead always sees a zero-HP unit.
	/// </summary>
	public void ImDead() {
		if (!IsDeadFinish) {
			IsDeadFinish = true;
			this.Ability.SetHP(0);

			// A non-boss killed by a skill skips the Die animation and starts fading at once.
			if (isSkillHit && !PetData.IsBoss) {
				isDyingAnimating = true;
				if (this._tintToAlpha == -1) {
					this._tintToAlpha = 0;
				}
				if(IsEnemy){
					this.HPBarObject.SetActive(false);
				}
			} else {
				DiePlay(false);
			}

			// An enemy's parent object is destroyed 2 s later, or 5.5 s for a boss, and the core's
			// selected target is cleared.
			if (IsEnemy) {
				targetMarker.Off();
				Destroy(base.transform.parent.gameObject, !PetData.IsBoss ? 2.0f : 5.5f);

				if (this.core != null) {
					this.core.SelectedTargets(null);
				}
			}

			if(this.core != null) {
				this.core.PetDead(this);
			}
		}
	}

	/// <summary>
	/// Revives the unit. heal is a fraction of max HP clamped to 0–1: with a max HP of 1000 and
	/// heal 0.3, an enemy returns with 300 HP. Only enemies get their HP and HP bar reset here.
	/// </summary>
	public void ImJesus(float heal = 1f){
		if (IsEnemy) {
			float hp = this.GetMaxHP() * Mathf.Clamp01(heal);
			setHP(hp);
			try{
				core.HealDisplayEffect(this, hp);
			}catch{
			}
			HPBarObject.SetActive (true);
		}

		ImNotHollowMan();

		IdlePlay();
		// Player units lose null and negative buffs from both lists. The index only advances when
		// an entry is kept, so removals do not skip the next entry.
		if (IsPlayer) {
			int i = 0;
			while (i < this.buffActives.Count) {
				var buff = buffActives[i];
				if (buff == null || buff.isNegative) {
					this.buffActives.RemoveAt (i);
				} else {
					i++;
				}
			}
			i = 0;
			while (i < buffPassive.Count) {
				var buff = buffPassive [i];
				if (buff == null || buff.isNegative) {
					buffPassive.RemoveAt (i);
				} else {
					i++;
				}
			}
		}
		rebuildBuffIcons();
		negative.Reset();
		negativeImmune.Reset();
		// Clears death-related state so the revived unit starts clean, counts the revive, and
		// slides back to its standby spot.
		KeepingDamage.Value = 0;
		deadWithBoooom = false;
		wtfJesus = false;
		++rebornTime;
		rebornHeal = 0;
		moveTo(_standbyPosition, null, 0.15f);
	}

	/// <summary>
	/// Cancels any death fade and restores full opacity to the skeleton and buff icons.
	/// </summary>
	public void ImNotHollowMan(){
		this._tintToAlpha = -1f;
		this._skeletonColor = Color.white;
		SkeletonAnim.skeleton.SetColor(_skeletonColor);
		if(this.buffIconWidget != null) {
			buffIconWidget.alpha = 1f;
		}
	}

	/// <summary>
	/// Called by name through Invoke in Update, so the method name must match that string.
	/// </summary>
	[SkipRename]
	private void DieDieDie() {
		this.OnDieFadeOutFinish();
		if (this.IsEnemy) {
			Destroy(this.transform.parent.gameObject, 3);
		}
	}
	#endregion

	/// <summary>
	/// A PlaySound event is played straight from here only when there is a core with
	/// m_PlaySndPVPMode set, after trimming line breaks. Any other event, including PlaySound
	/// without that mode, goes to Event.
	/// </summary>
	private void initialize(){
		if (this.SkeletonAnim) {
			Utility.ResetSpineShader(this.SkeletonAnim.gameObject, "Spine/Skeleton");
			this.SkeletonAnim.state.Event += (Spine.AnimationState state, int trackIndex, Spine.Event e) => {
				if (e.Data.Name == "PlaySound" && this.core != null && this.core.m_PlaySndPVPMode) {
					if (!string.IsNullOrEmpty(e.String)) {
						string str = e.String.Trim('\r', '\n');
						this.soundManager.SFX("/sfx/" + str);
					}
				} else {
					this.Event(state, trackIndex, e);
				}
			};
			// End receives every track completion from this skeleton.
			this.SkeletonAnim.state.End += this.End;
		}
		// Cached so Event can tell PVP battles apart when deciding whether to show the enemy HP
		// bar.
		this._currentBattle = BattleManager.GetCurrentBattle();
	}

	/// <summary>
	/// Central handler for Spine events and for the synthetic events built in code.
	/// </summary>
	private void Event (Spine.AnimationState state, int trackIndex, Spine.Event e) {
		string eventName = e.Data.Name;
		// Events are dropped while the game state is GAME_WORKING.
		if (this.core != null && this.core._gameState == GameState.GAME_WORKING) {
			return;
		}

		// Any event that gets this far frees the unit for new animations.
		this.overridePlaying = true;
		if (eventName == "TransformEnd") {
			this._isTransforming = false;
		}
		if(eventName == "AttackedEnd" || eventName == "CriticalAttackedEnd") {
			if (!this._isTackling) {
				this.IsHitAnimating = false;
			}
		}

		// A Move event, after the battle entry has finished, slides the unit toward its action
		// spot. The default spot is x = -120 for the player side, 120 for enemies and 130 for
		// bosses, at y 260 and z -800.
		if (eventName == "Move" && this.core != null && this.core.alreadyEntry) {
			this._didMoved = true;

			float x = -120;
			if (this.IsEnemy) {				
				x = PetData.IsBoss ? 130 : -x;
			}
			Vector3 toPos = new Vector3(x, 260, -800);
			// Places the unit beside a target, half the sum of both sprite widths away, on the
			// player side for player units. Widths 200 and 100 give an offset of 150, so a player
			// unit stops at target.x − 150, on the target's standby y and 50 nearer in z.
			var CenterHigherThanTarget = (Func<Pet, Vector3>)((Pet target) => {
				float offsetX = (target.gameObject.GetComponent<UISprite>().width + base.gameObject.GetComponent<UISprite>().width) * 0.5f;
				if (IsPlayer) {
					offsetX = -offsetX;
				}
				return new Vector3(target.transform.localPosition.x + offsetX, target._standbyPosition.y, target._standbyPosition.z - 50);
			});

			// During a skill cast, the unit moves beside the first target only if the first affect
			// characteristic of its first active skill has ID 1. Any missing list entry is caught
			// and treated as no.
			if (this.IsSkillPlaying && (trackIndex == this._skillCastAnimatinTrackIndex)) {
				var skill = Extensions.First(this.PetData.ActiveSkills, null);
				if (skill != null) {
					bool affectFirstTarget = false;
					Pet first = null;
					try {
						affectFirstTarget = (skill.Properties [0].Affects [0].AffectCharacteristics [0].ID == 1);
						first = this.AttackOnTarget.FirstKey();
					} catch {
						affectFirstTarget = false;
						first = null;
					}
					if (affectFirstTarget && first != null) {
						toPos = CenterHigherThanTarget(first);
					}
				}

			} else if (trackIndex == this._attackAnimationTrackIndex) {
				// A normal attack by a boss or an AOE attack goes to screen centre; otherwise the
				// unit goes beside its first target.
				if (PetData.IsBoss || this.AOE) {
					toPos = new Vector3(0, 260, _standbyPosition.z - 1000);
				} else if (this.AttackOnTarget.Count > 0) {
					toPos = CenterHigherThanTarget (this.AttackOnTarget.FirstKey());
				}
			}
			
			// pauseAnimation freezes the skeleton during the slide; moveTo resumes it when the
			// tween finishes.
			this.moveTo(toPos, null, Config.Data.petMoveTime, true);
			return;
		}else if (eventName == "AttackedEnd" && this._isTackling) {
			// A hit-end event during a tackle is swallowed, since the fall in fallingDownPlay
			// handles recovery.
			return;
		}else if(eventName == "AttackEnd" || eventName == "SkillCastEnd") {

			// Finish is raised before the action flags are cleared, so listeners still see the
			// unit as attacking.
			if (Finish != null) {
				Finish(this, e);
			}

			this.isAttacking = false;
			this.IsSkillPlaying = false;

			if (this.core != null) {
				this.core.godCutScene = false;
			}

			// A unit that moved out is tweened back and only then set to idle and marked
			// AttackFinished. An enemy's HP bar is shown again outside PVP.
			if (this._didMoved) {
				this._didMoved = false;
				this.moveTo(_standbyPosition,new EventDelegate(()=>{
					this.IdlePlay();
					this.AttackFinished = true;
					if(IsEnemy){
						if(_currentBattle == null || !_currentBattle.IsPVPBattle){
							this.HPBarObject.SetActive(true);
						}
					}
				}),Config.Data.petMoveTime);
			} else {

				// A unit that stayed in place finishes at once, except gods.
				this.AttackFinished = !IsGod;
				if (IsEnemy && HPBarObject != null) {
					if(_currentBattle == null || !_currentBattle.IsPVPBattle){
						HPBarObject.SetActive(true);
						IdlePlay();
					}
				}
			}
			return;
		} else if (eventName == "SkipAniAttack") {
			// SkipAniAttack ends the action without any return slide and raises Finish.
			this.isAttacking = false;
			this.IsSkillPlaying = false;
			if (this.core != null) {
				this.core.godCutScene = false;
			}
			if (Finish != null) {
				Finish(this, e);
			}
			return;
		} else if (eventName == "zoom") {
			if (this.core != null && this.core.petZoom != null) {
				// The zoom factor is 1 / e.Float clamped to 0.333–1. A Float of 2 gives 0.5, and a
				// Float of 5 gives 0.2, which is raised to 0.333.
				float value = Mathf.Clamp(1f / e.Float, 0.333f, 1f);
				this.core.petZoom.ZoomTo(this, value);
			}
		}

		// Every event not returned from above reaches Finish, including TransformEnd, AttackedEnd,
		// zoom and DieEnd.
		if (Finish != null) {
			Finish(this, e);
		}

		// EffectShowEnd hides the last skill effect created by SkillEffectPlay.
		if (eventName == "EffectShowEnd") {
			if (this._skillEffectObj != null) {
				this._skillEffectObj.SetActive(false);
			}
		} else if (eventName=="PlaySound" && this.core != null && this.core.m_PlaySndPVPMode) {
			// PlaySound events reaching Event come from effects and cut scenes. A god's are muted
			// when its cut scene is skipped.
			if (this.IsGod && this.skipCutScene) {
				//do nothing
			} else if (!string.IsNullOrEmpty(e.String)) {
				this.soundManager.SFX("/sfx/" + e.String);
			}
		}
	}

	/// <summary>
	/// Called when a track entry ends. An Entry animation end becomes a synthetic EntryEnd passed
	/// to Finish.
	/// </summary>
	public void End (Spine.AnimationState state, int trackIndex) {
		Spine.TrackEntry entry = state.GetCurrent(trackIndex);
		string animationName = entry.Animation.Name;

		if (animationName == "Entry") {
			if (this.Finish != null) {
				Spine.EventData eventData = new Spine.EventData("EntryEnd");
				Spine.Event e = new Spine.Event(eventData);
				Finish(this, e);
			}

		}
		// A hit animation replaced by something other than Attacked returns to Idle, if the
		// listener allows it.
		if (trackIndex == this._attackedAnimationTrackIndex && !animationName.Equals("Attacked")) {
			if (this.ShouldResumeIdlePlay != null && this.ShouldResumeIdlePlay(this)) {
				this.IdlePlay();
			}
		}

		// The end of SkillCast clears AttackFinished. God pets also release unused assets here.
		if (trackIndex == this._skillCastAnimatinTrackIndex && animationName.Equals("SkillCast")) {
			this.AttackFinished = false;
			if (this.PetData != null && PetData.IsGodPet) {
				Resources.UnloadUnusedAssets();
			}
		}

		// The end of Die starts the death fade unless a revive is pending.
		if (animationName.Equals("Die") && !this.wtfJesus) {
			this.isDyingAnimating = false;
			if (this._tintToAlpha == -1) {
				this._tintToAlpha = 0f;
			}
		}
	}

	#region Mark: Ability
	/// <summary>
	/// With no TransAbility buffs, it returns the passed ability itself, so a caller that changes
	/// it changes the unit's stats. Otherwise the buffs are sorted by TransAbility.Comparer and
	/// applied in order to a fresh copy.
	/// </summary>
	public BattleAbility GetAbility(bool withBuff = true, BattleAbility ability = null) {
		//try fetch internal ability
		if (ability == null) {
			ability = Ability;
		}
		//modify by bufs
		if (withBuff) {
			List<TransAbility> all_tran_ability = new List<TransAbility>();
			all_tran_ability.AddRange(this.GetAllBuffs<TransAbility>());
			if (all_tran_ability.Count > 0) {
				all_tran_ability.Sort(new TransAbility.Comparer());
				BattleAbility new_ability = new BattleAbility();
				BattleAbility.CopyTo(ability, new_ability);
				foreach (var one_tran in all_tran_ability) {
					one_tran.Calc(new_ability);
				}
				return new_ability;
			}
		}
		//not modify anything
		return ability;
	}

	/// <summary>
	/// Enemies add GodAbility when the enemy god exists. Every other case, including an enemy with
	/// no enemy god, adds it when the core's _godPet exists.
	/// </summary>
	public float GetMaxHP(bool withBuff = true) {
		float maxHp = GetAbility(withBuff).hpMax;
		if (this.core != null) {
			if (this.IsEnemy && this.core._enemyGodPet != null) {
				maxHp += GetAbility(withBuff, this.GodAbility).hpMax;
			} else if (this.core._godPet != null) {
				maxHp += GetAbility(withBuff, this.GodAbility).hpMax;
			}
		}
		float result = maxHp;
		// Each BuffAbility is given the same pre-buff total, so bonuses add up rather than
		// compound.
		if (withBuff) {
			foreach (var one_buff in this.GetAllBuffs<BuffAbility>()) {
				result += one_buff.GetHp(maxHp);
			}
		}
		return result;
	}

	public float GetHP(){
		return Ability.hp;
	}

	/// <summary>
	/// Built like GetMaxHP, using recovery values.
	/// </summary>
	public float GetRHP(bool withBuff = true){
		float rhp = GetAbility(withBuff).rhp;
		if (this.core != null) {
			if (this.IsEnemy && this.core._enemyGodPet != null) {
				rhp += GetAbility(withBuff, this.GodAbility).rhp;
			} else if (this.core._godPet != null) {
				rhp += GetAbility(withBuff, this.GodAbility).rhp;
			}
		}
		float result = rhp;
		if (withBuff) {
			var list = this.GetAllBuffs<BuffAbility>();
			foreach (var one_buff in list) {
				result += one_buff.GetRecovery(rhp);
			}
			// ForceRecovery runs after all additive bonuses, so it can override their sum.
			foreach (var one_buff in list) {
				one_buff.ForceRecovery(ref result);
			}
		}
		// A negative total from buffs becomes 0.
		return Mathf.Max(0, result);
	}

	/// <summary>
	/// For enemies, the battle's extra attack percent multiplies their own attack before the god's
	/// is added. Attack 100 with 0.2 gives 120, and a god attack of 50 then makes 170, before
	/// buffs.
	/// </summary>
	public float GetAttack(bool withBuff = true, BlockType targetType = BlockType.ANY_COLOR){
		float atk = GetAbility(withBuff).atk;
		if (this.core != null) {
			if (this.IsEnemy && this.core._currentBattle.Meta.enemyExtraAttackDataList.Count > 0) {
				atk *= 1 + this.core._currentBattle.Meta.GetEnemyExtrAattackPercent(this.core);
			}
			if (this.IsEnemy && this.core._enemyGodPet != null) {
				atk += GetAbility(withBuff, this.GodAbility).atk;
			} else if (this.core._godPet != null) {
				atk += GetAbility(withBuff, this.GodAbility).atk;
			}
		}
		float result = atk;
		// Additive bonuses all use the pre-buff attack for the given target colour. ForceAttack
		// runs afterwards and can override the sum.
		if (withBuff) {
			List<BuffAbility> all_ability_buff = this.GetAllBuffs<BuffAbility>();
			foreach (var one_buff in all_ability_buff) {
				result += one_buff.GetAttack(atk, targetType);
			}
			foreach (var one_buff in all_ability_buff) {
				one_buff.ForceAttack(ref result, targetType);
			}
		}
		return result;
	}
	#endregion

	#region life circle
	public bool IsAlive(){
		return this.Ability.IsAlive();
	}

	public bool IsDead(){
		return this.Ability.IsDead();
	}

	public bool InBattle(){
		return !IsHidden && IsAlive();
	}

	/// <summary>
	/// Keeps the stored HP, the HP bar and the whole-number display in step.
	/// </summary>
	public void setHP(float hp) {
		this.Ability.SetHP(hp);
		this.SetHpBar(this.Ability.hpPercent);
		hpDisplay = Mathf.FloorToInt(hp);
	}

	/// <summary>
	/// The heal is floored before it is added, so 12.7 adds 12 and -3.2 subtracts 4. HP never drops
	/// below 0, and goes above max HP only with couldOver.
	/// </summary>
	public void HealHP(float heal, bool couldOver = false){
		float hp = 0;
		if(couldOver){
			hp = Mathf.Max(this.GetHP() + Mathf.FloorToInt(heal), 0);
		} else {
			// Clamped against the buffed max HP.
			hp = Mathf.Clamp(this.GetHP() + Mathf.FloorToInt(heal), 0, this.GetMaxHP());
		}
		setHP(hp);
	}
	#endregion

	/// <summary>
	/// Shows the HP bar object whenever a gauge exists, so calling it brings back a hidden enemy HP
	/// bar.
	/// </summary>
	public void SetHpBar(float fill) {
		if (this._hpBarGuage != null) {
			if(this.HPBarObject != null){
				this.HPBarObject.SetActive(true);
			}
			fill = Mathf.Clamp01(fill);
			this._hpBarGuage.setProgress(fill);
		}
	}

    //plays the entry animation from the Spine if it exists for the pet
    public void EntryPlay() {
        // Bosses and pets with entry animations get the entry coroutine unless an uninterruptible
        // animation is playing. Others go straight to Idle.
        if (this.PetData.IsBoss || PetData.withEntry) {
            if (!this.overridePlaying) {
                return;
            }
            StartCoroutine(BossEntryPlay());
        } else {
            this.IdlePlay();
        }
    }

	public bool HasEntryAnimation() {
		return this.HasAnimation("Entry");
	}

	public bool HasDieAnimation() {
		return this.HasAnimation("Die");
	}

	/// <summary>
	/// Looks up the skeleton's animations once per name and caches the answer, including false.
	/// Without a skeleton it returns false and caches nothing.
	/// </summary>
	public bool HasAnimation(string key) {
		if (this.SkeletonAnim != null) {
			if (existSpine.ContainsKey(key)) {
				return existSpine[key];
			}
			// gather first time.
			foreach (var anim in this.SkeletonAnim.state.Data.SkeletonData.Animations) {
				if (anim.name.Equals(key)) {
					bool ret = true;
					existSpine[key] = ret;
					return ret;
				}
			}
			existSpine[key] = false;
		}
		return false;
	}

	/// <summary>
	/// Names are compared in lower case, so event lookups ignore case.
	/// </summary>
	public bool HasAnimationEvent(string key) {
		if (this.SkeletonAnim != null) {
			key = key.ToLower();
			if (existEvent.ContainsKey(key)) {
				return existEvent[key];
			}
			// gather first time.
			foreach (var anim in SkeletonAnim.state.Data.SkeletonData.Events) {
				if (anim.name.ToLower().Equals(key)) {
					bool ret = true;
					existEvent[key] = ret;
					return ret;
				}
			}
			existEvent[key] = false;
		}
		return false;
	}

	/// <summary>
	/// Hides the HP panel and buff icons, plays Entry if the skeleton has it, tells the core the
	/// boss entry is finished, then goes Idle and fades the HP bar and icons back in over 0.5 s.
	/// Does nothing without a skeleton.
	/// </summary>
	public IEnumerator BossEntryPlay()
    {
        if (this.SkeletonAnim != null) {
            UIPanel hpPanel = this.HPBarObject.GetComponent<UIPanel>();
            hpPanel.alpha = 0;
            this.buffIconWidget.alpha = 0f;

            // The skeleton is hidden until the end of the frame so the first Entry pose is not
            // shown before the animation starts.
            if (this.HasEntryAnimation()) {
                this.SkeletonAnim.gameObject.SetActive(false);
                // After a new wave starts, the entry waits an extra second.
                if (this.core != null && this.core.Mode.justNextWave) {
                    yield return new WaitForSeconds(1f);
                }

                Spine.TrackEntry track = null;
                try {
                    track = this.SkeletonAnim.state.SetAnimation(1, "Entry", false);
                } catch (ArgumentException argExpetion) {
                    Utility.Trace(string.Concat("---------------ArgumentException------------------\n", argExpetion.ToString()));
                    Utility.Trace(string.Concat(new string[]
                    {
                        "Pet ID:",
                        this.PetData.pet_id,
                        ". ",
                        this.PetData.Name,
                        "| Animation [Entry]"
                    }));
                    // A missing Entry animation ends the coroutine here, with the HP bar and icons
                    // still hidden and the core not notified.
                    yield break;
                }
                // Draws the boss above other units (order 202) during its entry, and restores the
                // order once Entry has run to its end.
                Utility.ResetRenderOrder(this.SkeletonAnim.gameObject, 202, true);

                // Only counting entry animation end
                track.End += delegate (Spine.AnimationState spine, int index) {
                    GameObject gameSystem = GameObject.Find("GameSystem");
                    if (gameSystem != null) {
                        // Only an Entry that played to its end notifies the core; an interrupted
                        // entry does not.
                        if (track.Time.CompareTo(track.EndTime) >= 0) {
                            CoreGameSystem core = gameSystem.GetComponent<CoreGameSystem>();
                            if (core != null) {
                                core.BossEntryFinished();
                            }
                        }
                    }
                };

                yield return new WaitForEndOfFrame();
                this.SkeletonAnim.gameObject.SetActive(true);
                yield return new WaitForSeconds(1);
                while (track.Time.CompareTo(track.EndTime) < 0) {
                    yield return new WaitForEndOfFrame();
                }
                Utility.ResetRenderOrder(this.SkeletonAnim.gameObject, 0, true);
            } else {
                // Without an Entry animation the core is notified after one frame.
                yield return new WaitForEndOfFrame();
                GameObject gameSystem = GameObject.Find("GameSystem");
                CoreGameSystem gamecore = gameSystem.GetComponent<CoreGameSystem>();
                if (gamecore != null) {
                    gamecore.BossEntryFinished();
                }
                yield return new WaitForEndOfFrame();
            }
            // Shows the bar at alpha 0 first, so the later tweens can fade it in.
            this.IdlePlay();
            this.HPBarObject.SetActive(true);
            yield return new WaitForSeconds(0.3f);
			TweenAlpha.Begin(this.HPBarObject, 0.5f, 1f);
			TweenAlpha.Begin(this.buffIconWidget.gameObject, 0.5f, 1f);
            yield break;
        }
    }

    /// <summary>
    /// Does nothing for a dead unit in battle, during a transform, or without a skeleton. Otherwise
    /// replaces track 0 with a looping Idle.
    /// </summary>
    public void IdlePlay(){
		if (this.core != null && this.IsDead()){
			return;
		}
		if (this._isTransforming) {
			return;
		}

		if(this.SkeletonAnim == null) {
			return;
		}

		Spine.AnimationState state = this.SkeletonAnim.state;
		Spine.TrackEntry entry = state.GetCurrent(0);
		state.SetAnimation(0, "Idle", true);

		overridePlaying = true;
	}

	/// <summary>
	/// Plays Walking once on track 0 and queues a looping Idle after it.
	/// </summary>
	public void WalkingPlay(bool isEntry = false){
		Spine.AnimationState state = this.SkeletonAnim.state;
		Spine.TrackEntry entry = state.GetCurrent(0);
		state.ClearTrack(0);
		Spine.TrackEntry one = state.SetAnimation(0, "Walking", false);
		state.AddAnimation(0, "Idle", true, 0);
		overridePlaying = true;

		if (isEntry) {
			// An entry walk starts partway into the clip. With a 1.5 s move-in and 0.5 s idle,
			// runTime = 3 − 1.5 − 0.5 = 1 s.
			float runTime = 3f - Config.battlePetMoveInTime - Config.battlePetMoveInIdle;
			one.Time = one.LastTime = runTime;
		}
	}

	/// <summary>
	/// The time scale is reset first because a paused move may have left it at 0. An enemy's HP bar
	/// is hidden while it attacks.
	/// </summary>
	public void AttackPlay(){
		this.isAttacking = true;
		overridePlaying = false;
		this.SkeletonAnim.state.TimeScale = 1f;
		this.SkeletonAnim.state.SetAnimation(this._attackAnimationTrackIndex, "Attack", false);
		overridePlaying = false;
		this.isAttacking = true;
		if (this.IsEnemy) {
			this.HPBarObject.SetActive(false);
		}
	}

	/// <summary>
	/// Sends a synthetic end event through Event with a null state, as if the animation had run.
	/// Event must therefore not use state for these names.
	/// </summary>
	public void SkipAttackPlay (bool isSkill) {
		Spine.EventData eventData = new Spine.EventData (isSkill ? "SkillCastEnd" : "AttackEnd");
		Spine.Event e = new Spine.Event (eventData);
		this.Event (null, 0, e);
	}

	/// <summary>
	/// Sends SkipAniHit through Event the same way; it reaches Finish.
	/// </summary>
	public void SkipAttackHit () {
		Spine.EventData eventData = new Spine.EventData ("SkipAniHit");
		Spine.Event e = new Spine.Event (eventData);
		this.Event (null, 0, e);
	}

	/// <summary>
	/// hitEvent.Int 0 spawns a critical or colour-based impact prefab far in front (z − 5000). Int
	/// 1 spawns the named skill effect at z − 50. Effects are mirrored on the player side. A
	/// critical hit starts no hit animation here; a hit while tackling re-runs TacklePlay.
	/// </summary>
	public void AttackedPlay(Spine.Event hitEvent = null, BlockType type = BlockType.COLOR_DARK, bool isCritical = false) {
		if (hitEvent != null) {
			GameObject hitObj = null;
			// A colour with no impact prefab listed spawns nothing.
			if (hitEvent.Int == 0) {
				Vector3 pos = new Vector3 (gameObject.transform.localPosition.x, gameObject.transform.localPosition.y, gameObject.transform.localPosition.z - 5000);
				GameObject hitPrefab = null;
				if(isCritical) {
					hitPrefab = Resources.Load("Prefabs/Effects/CriticalHitEffect") as GameObject;
				} else {
					string path = string.Empty;
					switch(type) {
					case BlockType.COLOR_RED:{ path = "Prefabs/Effects/Impact_Fire"; break; }
					case BlockType.COLOR_BLUE:{ path = "Prefabs/Effects/Impact_Water"; break; }
					case BlockType.COLOR_GREEN:{ path = "Prefabs/Effects/Impact_Grass"; break; }
					case BlockType.COLOR_YELLOW:{ path = "Prefabs/Effects/Impact_Electric"; break; }
					case BlockType.COLOR_DARK:{ path = "Prefabs/Effects/Impact_Dark"; break; }
					}
					if (!string.IsNullOrEmpty(path)) {
						hitPrefab = Resources.Load(path) as GameObject;
					}
				}
				if(hitPrefab != null) {
					hitObj = this.getOrInstantiate(hitPrefab);
					hitObj.transform.parent = gameObject.transform.parent;
					hitObj.transform.localPosition = pos;
					if (IsEnemy) {
						hitObj.transform.localScale = Vector3.one;
					} else {
						hitObj.transform.localScale = new Vector3(-1, 1, 1);
					}
					SkeletonAnimation anim = hitObj.GetComponentInChildren<SkeletonAnimation>();
					if (anim) {	//set eventTrigger
	                	anim.state.SetAnimation(2, "Play", false);
					}
				}
			} else if (hitEvent.Int == 1) {
					// The named asset is loaded through the skill effect loader, and its Spine
					// shader is reset.
					Vector3 pos = new Vector3 (gameObject.transform.localPosition.x, gameObject.transform.localPosition.y, gameObject.transform.localPosition.z - 50);

					if (hitObj == null) {
						GameObject prefab = AssetsManager.LoadLSkillEffectAssetWithName(hitEvent.String);
						if (prefab != null) {
							hitObj = this.getOrInstantiate(prefab);
							Utility.ResetSpineShader(hitObj, "Spine/Skeleton");
						}
					}

					if (hitObj != null) {
						hitObj.transform.parent = gameObject.transform.parent;
						hitObj.transform.localPosition = pos;
						if (IsEnemy) {
							hitObj.transform.localScale = Vector3.one;
						} else {
							hitObj.transform.localScale = new Vector3(-1, 1, 1);
						}
						SkeletonAnimation anim = hitObj.GetComponentInChildren<SkeletonAnimation>();
						if (anim) {	//set eventTrigger
							anim.state.SetAnimation (2, "Play", false);
						}
					}
			}
		}

		// Every path marks the unit as hit-animating and free to be interrupted.
		if(isCritical || this._isTackling) {
			if(isCritical) {
				
			} else if(this._isTackling) {
				this.TacklePlay(null);
			}
		} else if (this.SkeletonAnim != null) {
			this.SkeletonAnim.state.SetAnimation(this._attackedAnimationTrackIndex, "Attacked", false);
		}
		overridePlaying = true;
		this.IsHitAnimating = true;
	}

    /// <summary>
    /// Non-bosses are pushed up and back, and Update starts the fall on arrival. Without an event
    /// the push is 2 up and 0 back. A near hit (Int 2) on an enemy at (100, 0) aims for (130, 75).
    /// Bosses are never moved; only Int 4 stuns them.
    /// </summary>
    public void TacklePlay(Spine.Event tackleEvent = null){
        overridePlaying = true;
        if (!PetData.IsBoss) {        
	        if(this._coroutine != null) {
	            this.StopCoroutine(this._coroutine);
	            this._coroutine = null;
	        }

	        if (this._tweener) {
	            this._tweener.enabled = false;
	        }

            // Any fall or reposition still running is cancelled first, so an earlier landing
            // cannot pull the unit down mid-rise.
            this._isTackling = true;
            float upy = 2f;
            float dx = 0f;
            float common_time = 0.3f;
            this._fallDownPlayDelay = common_time;
            if (tackleEvent != null) {

                switch (tackleEvent.Int) {
                case 0: //far
                    upy = 45f;
                    dx = 20f;
                    break;
                case 1: //middle
                    upy = 60f;
                    dx = 25f;
                    break;
                case 2: //near
                    upy = 75f;
                    dx = 30f;
                    break;
                case 3: //horizontal
                    upy = 25f;
                    dx = 60f;
                    break;
                case 4:
                    upy = 600f;
                    dx = 20f;
                    common_time = 0.3f;
                    this._fallDownPlayDelay = 1f;
                    break;
                }
            }

            // Player units are knocked the other way, so dx is mirrored.
            if (!IsEnemy) {
                dx = - 1f * dx;
            }
			this._tackleToPos = new Vector3 (gameObject.transform.localPosition.x + dx, gameObject.transform.localPosition.y + upy,
				gameObject.transform.localPosition.z);

			this.RiseTo(this._tackleToPos, new EventDelegate(() => { }));
        } else {
	        // A new stun restarts the freeze instead of stacking with the old one.
	        if (this._stunCorountine != null) {
			    this.StopCoroutine(this._stunCorountine);
	        }

            switch (tackleEvent.Int) {
            case 4:
			    this._stunCorountine = impactedStunPlay(0.3f);
			    this.StartCoroutine(_stunCorountine);
                break;
            }
        }
    }
    #region Options
    /// <summary>
    /// Freezes the skeleton at 1% speed for one second after the delay, then restores normal speed.
    /// </summary>
    IEnumerator impactedStunPlay(float afterDelay = 0.01f) {
        yield return new WaitForSeconds(afterDelay);
        this.SkeletonAnim.timeScale = 0.01f;
        yield return new WaitForSeconds(1f);
        this.SkeletonAnim.timeScale = 1f;
    	yield break;
    }

    #endregion
	/// <summary>
	/// A positive delay waits first. The unit then idles and slides back, and all action flags are
	/// cleared on arrival.
	/// </summary>
	public IEnumerator resetPostionAfterDelay(float delay) {
		if (delay.CompareTo(0f) > 0f) {
			yield return new WaitForSeconds(delay);
		}
		this.IdlePlay();
		this.moveTo(_standbyPosition, new EventDelegate(()=>{
			this.IsHitAnimating = false;
			this.isAttacking = false;
			this.IsSkillPlaying = false;
			this.isDyingAnimating = false;
			this._isTackling = false;
		}), Config.Data.petMoveTime);
	}
    /// <summary>
    /// Drops the unit back to standby height, keeping its current x. On landing it repositions
    /// fully if the listener allows it; otherwise it only clears the tackle and hit flags.
    /// </summary>
    IEnumerator fallingDownPlay(float delay = 0.3f) {
        yield return new WaitForSeconds(delay);

        if (this._coroutine != null) {
            this.StopCoroutine(this._coroutine);
            this._coroutine = null;
        }

        //calc delay time
        Vector3 fromPos = gameObject.transform.localPosition;
        float disY = this._standbyPosition.y - fromPos.y;
        float minRiseTime = 0.15f;
        float riseTime = Mathf.Min(minRiseTime, Mathf.Abs(disY) / 90f * (minRiseTime));

        // Only y is restored here; x and z return in resetPostionAfterDelay.
        this.FallTo(new Vector3(fromPos.x, this._standbyPosition.y, fromPos.z), new EventDelegate(() => {
            //moveEnd able to resume idle play
            if(this.ShouldResumeIdlePlay != null && this.ShouldResumeIdlePlay(this)) {
                this._coroutine = this.resetPostionAfterDelay(0f);
                this.StartCoroutine(this._coroutine);
            } else {
                this._isTackling = false;
                this.IsHitAnimating = false;
            }
        }));
    }

	public void resetPostion() {
		this.moveTo(_standbyPosition, new EventDelegate(()=>{
			this.IsHitAnimating = false;
			this.isAttacking = false;
			this.IsSkillPlaying = false;
			this.isDyingAnimating = false;
			this._isTackling = false;
		}), Config.Data.petMoveTime);
	}

	/// <summary>
	/// Makes the death fade in Update raise WillDie only once.
	/// </summary>
	private bool isPlayedDie = false;

	/// <summary>
	/// Ignored while another uninterruptible animation is playing. IdlePlay stays blocked until
	/// TransformEnd.
	/// </summary>
	public void TransformPlay () {
		if (!this.overridePlaying) {
			return;
		}
		this._isTransforming = true;
		overridePlaying = false;
		this.SkeletonAnim.state.SetAnimation (0, "Transform", false);
	}

	/// <summary>
	/// forceAnimation bypasses the overridePlaying guard; Update uses it. Sets overridePlaying to
	/// false at the end, so later non-forced calls are ignored.
	/// </summary>
	public void DiePlay (bool forceAnimation = false) {
		if (!forceAnimation && !this.overridePlaying) {
			return;
		}
	
		this.IsHitAnimating = false;	//must set after all attack done

		this.isDyingAnimating = true;
		if (this.SkeletonAnim != null && this.SkeletonAnim.state != null) {
		    this.SkeletonAnim.state.TimeScale = 1f;
		}
		if (this.IsEnemy && this.HPBarObject != null) {
			HPBarObject.SetActive (false);
		}
		//remove negative status
		this._hasNetgativeBuff = false;
		this._skeletonColor = new Color(1, 1, 1);
		if (this.SkeletonAnim != null && this.SkeletonAnim.state != null) {
			this.SkeletonAnim.skeleton.SetColor(_skeletonColor);
		}
		// With no Die animation, or a Die without a Die or DieEnd event, the fade starts at once
		// instead of waiting for End.
		bool needFixHolowman = false;
		if (this.HasDieAnimation()) {
		    if (this.SkeletonAnim != null && this.SkeletonAnim.state != null) {
			    this.SkeletonAnim.state.SetAnimation (0, "Die", false);
		    }
			needFixHolowman = !(this.HasAnimationEvent("Die") || this.HasAnimationEvent("DieEnd"));
		} else {
			needFixHolowman = true;
		}
		//if do not has any pet die animation of has not 'DieEnd' Event, start fade out instantly
		if (needFixHolowman && this._tintToAlpha == -1f) {
			this._tintToAlpha = 0f;
		}
		// The boss death voice path uses the pet id twice: id 12 gives "/pets/Pet12/voice_die_12".
		if (this.PetData != null && this.PetData.IsBoss) {
			if (this.soundManager != null && this.core != null && this.core.m_PlaySndPVPMode) {
				this.soundManager.Voice(string.Format("/pets/Pet{0}/voice_die_{0}", this.PetData.pet_id));
			}
		}
		// WillDie is raised one second later.
		StartCoroutine(this.callWillPlay());
		if (this.deadWithBoooom && this.core != null) {
			this.core.Effect_Blew(this.transform, .3f);
		}
		// Blocks idle and other interruptible animations from replacing Die.
		overridePlaying = false;
	}

	/// <summary>
	/// Used when a revive is pending. It marks the unit as dying but cancels any fade, so the body
	/// stays visible until ImJesus.
	/// </summary>
	public void criticalDiePlay(bool force=false) {
		overridePlaying = false;
		isDyingAnimating = true;
		IsHitAnimating = false;	//must set after all attack done
		if (IsEnemy) {
			HPBarObject.SetActive (false);
		}
		this._tintToAlpha = -1f;
	}

	/// <summary>
	/// Waits one second, then raises WillDie if anyone listens.
	/// </summary>
	public IEnumerator callWillPlay() {
		yield return new WaitForSeconds(1);
		if(WillDie != null){
			WillDie(this);
		}
	}

	/// <summary>
	/// Sends a synthetic DieEnd through Event, so it reaches Finish like a real Spine event.
	/// </summary>
	private void OnDieFadeOutFinish() {
		Spine.EventData eventData = new Spine.EventData("DieEnd");
		Spine.Event e = new Spine.Event(eventData);
		this.Event(this.SkeletonAnim.state, 0, e);
	}

    /// <summary>
    /// Creates a new instance on every call. A Spine effect sends its sound events to this unit's
    /// sound manager, with the same guard as initialize, and all other events to Event. The
    /// instance is destroyed when its Spine state raises Complete.
    /// </summary>
    private GameObject getOrInstantiate (GameObject prefab) {
		GameObject go = Instantiate(prefab) as GameObject;
		SkeletonAnimation anim = go.GetComponentInChildren<SkeletonAnimation>();

		if (anim) {
			anim.state.Event += delegate (Spine.AnimationState state, int trackIndex, Spine.Event e) {
				if (e.Data.Name == "PlaySound") {
					if (!string.IsNullOrEmpty(e.String) && this.core != null && this.core.m_PlaySndPVPMode) {
						this.soundManager.SFX("/sfx/" + e.String);
					}
				} else {
					this.Event(state, trackIndex, e);
				}
			};

			// Captures go, so each instance destroys itself.
			anim.state.Complete += delegate(Spine.AnimationState state, int trackIndex, int loopCount) {
				Destroy (go);
			};
		}
		go.SetActive (true);

		return go;
	}

	/// <summary>
	/// Creates the ready marker once and places it at 40% of the sprite width and 30% of its
	/// height. flag then shows it with a looping Play animation, or hides it.
	/// </summary>
	public void superAttackReadyPlay (bool flag) {
		if (this._superAttackReadyPrefab == null) {
			return;
		}
		// Unity's null check also treats a destroyed marker as missing, so it is created again.
		if (!this._superAttackReadyObj) {
			this._superAttackReadyObj = getOrInstantiate(_superAttackReadyPrefab);
			this._superAttackReadyObj.transform.parent = this.gameObject.transform;
			this._superAttackReadyObj.transform.localScale = Vector3.one;
			_superAttackReadyObj.transform.localPosition = new Vector3(
				this.gameObject.GetComponent<UISprite>().localSize.x * .4f, 
				this.gameObject.GetComponent<UISprite>().localSize.y * .3f, -10);
		}

		if (flag) {
			this._superAttackReadyObj.SetActive (true);

			SkeletonAnimation anim = this._superAttackReadyObj.GetComponentInChildren<SkeletonAnimation>();
			if (anim) {
				anim.state.SetAnimation(2, "Play", true);
			}
		} else {
			this._superAttackReadyObj.SetActive (false);
		}
	}

	private void playSkillState() {
		this.isAttacking = true;
		this.IsSkillPlaying = true;
	}

	public void SkipSkillCastPlay() {
		this.playSkillState();
		this.SkipAttackHit();
	}

	public void SkipSkillPlay() {
		this.playSkillState();
		this.SkipAttackPlay(true);
	}

	/// <summary>
	/// Always sets the skill state. Without a core nothing else happens.
	/// </summary>
	public void SkillCastPlay(CutScene cutScene, GameObject panelObj, EventDelegate.Callback callBack) {
		this.playSkillState();
		if (this.core != null) {
			// Pets and gods have separate skip settings, and co-op battles and the guide never
			// skip.
			bool couldSkipCutScene = (!this.IsGod && this.core.Mode.skipPetSkillAni) || 
				(this.IsGod && this.core.Mode.skipGodSkillAni);
			if (this.core.IsCoopBattle) {
				couldSkipCutScene = false;
			}
			if (this.core.isGuide) {
				couldSkipCutScene = false;
			}
			// In PVP, or when skipping, the callback runs first and the cast animation plays
			// directly; the god's mesh is then left hidden.
			if (this.core.IsPVPBattle || couldSkipCutScene) {
				if (callBack != null) {
					callBack();
				}
				this.SkillCastAnimationPlay(couldSkipCutScene);
			} else if(this.IsEnemy) {
				StartCoroutine(skillCastBlinkEffect());
			} else {
				this.SkillCastCutScene(cutScene, callBack);
			}
		}
	}

    /// <summary>
    /// The blink effect's sound follows the SFX volume setting, and the enemy HP bar is hidden once
    /// the cast starts.
    /// </summary>
    IEnumerator skillCastBlinkEffect () {
        GameObject blinkEffect = this.getOrInstantiate(_superAttackBlinkPrefab);
        blinkEffect.transform.parent = base.gameObject.transform;
        blinkEffect.transform.localPosition = Vector3.zero;
        blinkEffect.transform.localScale = Vector3.one;
        Utility.ResetRenderOrder(blinkEffect, 1, true);
		AudioSource sfxSource = blinkEffect.GetComponentInChildren<AudioSource>();
		if (sfxSource != null) {
			sfxSource.volume = Config.CurrentSetting[ConfigKey.kLocalSettingSFX].AsFloat;
		}
        yield return new WaitForSeconds (1);
		this.SkillCastAnimationPlay();
		if (this.IsEnemy) {
			this.HPBarObject.SetActive (false);
		}
		yield break;
    }

    /// <summary>
    /// Passes Event so events fired during the cut scene are handled by this unit.
    /// </summary>
    private void SkillCastCutScene(CutScene cut, EventDelegate.Callback callBack) {
        cut.Play(this.PetData, new Spine.AnimationState.EventDelegate(Event), (state, trackIndex) => {
			if (callBack != null) {
				callBack();
			}
			this.SkillCastAnimationPlay();
		});
    }

    /// <summary>
    /// A god's cast registers it with the core as the casting god and shows the skip button outside
    /// co-op and PVP.
    /// </summary>
    public void SkillCastAnimationPlay(bool willSkip = false) {
        this.IsSkillPlaying = true;
		this.effectPlayed = false;
        if (this.GodData != null && this.core != null) {
            this.core.godSkill = this;
            this.core.godAttack = true;
            this.core.godCutScene = true;
	        this.core.ui.btnSkipAni.gameObject.SetActive(!this.core.IsCoopBattle && !this.core.IsPVPBattle);
        }
        if (this.IsGod) {
			this.SkeletonAnim.GetComponent<MeshRenderer>().enabled = false;
        }
		this.SkeletonAnim.state.SetAnimation (this._skillCastAnimatinTrackIndex, "SkillCast", false);
        // A god's mesh is hidden when SkillCast starts and shown again 0.1 s later by OnMesh,
        // unless the cast is being skipped.
        if (this.IsGod && !willSkip) {
            Invoke("OnMesh", 0.1f);
        }
    }

    /// <summary>
    /// Called by name through Invoke, so the method name must match that string.
    /// </summary>
    [SkipRename]
    public void OnMesh () {
	    this.SkeletonAnim.GetComponent<MeshRenderer>().enabled = true;
    }

    /// <summary>
    /// Spawns a skill effect asset, chooses its parent, mirrors it for enemies, and places it in
    /// front (z − 999, render order 50). A failed load is logged and nothing is shown.
    /// </summary>
    public void SkillEffectPlay (String prefabName, GameObject panelObj, bool showOnSender = false) {
		GameObject prefab = null;
        try{
		    prefab = AssetsManager.LoadLSkillEffectAssetWithName (prefabName);

		    if (prefab != null) {
			    this._skillEffectObj = this.getOrInstantiate(prefab);
			    Utility.ResetSpineShader(this._skillEffectObj, "Spine/Skeleton");
			    // Effects shown on the sender follow the unit.
			    if(showOnSender){
				    this._skillEffectObj.transform.parent = base.gameObject.transform;
			    }else{
				    _skillEffectObj.transform.parent = panelObj.transform;

				    // Otherwise the parent follows the first affect characteristic of the skill:
				    // ID 5 uses this unit, ID 1 uses the first target (or this unit when there is
				    // none), and any other ID uses the panel.
				    SkillInfo_v2 skill = runtimeSkill.skill;
				    if (skill != null) {
					    if(skill.Properties.Count > 0 && skill.Properties[0].Affects.Count > 0 && skill.Properties[0].Affects [0].AffectCharacteristics.Count > 0){
						    if (skill.Properties[0].Affects [0].AffectCharacteristics [0].ID == 5) {
							    _skillEffectObj.transform.parent = base.gameObject.transform;
						    } else if (skill.Properties[0].Affects [0].AffectCharacteristics [0].ID == 1) {
							    if(this.AttackOnTarget.Count > 0){
								    _skillEffectObj.transform.parent = this.AttackOnTarget.FirstKey().gameObject.transform;
							    }else{
								    _skillEffectObj.transform.parent = base.gameObject.transform;
							    }
						    } else {
							    _skillEffectObj.transform.parent = panelObj.transform;
						    }

						    if(PetData != null)
						    {
							    // For these listed pet ids the effect is always attached to the
							    // unit itself.
							    if(PetData.pet_id == "1071" || PetData.pet_id == "1072" ||  PetData.pet_id == "1073")
							    {
								    _skillEffectObj.transform.parent = base.gameObject.transform;
							    }
						    }
					    }
				    }
			    }
			    NGUITools.SetChildLayer(_skillEffectObj.transform, LayerMask.NameToLayer("Pets"));
			    // Enemy effects are mirrored on x to face the other way.
			    this._skillEffectObj.transform.localScale = new Vector3 (!IsEnemy ? 1 : -1, 1, 1);
			    this._skillEffectObj.transform.localPosition = new Vector3(0, 0, -999);

			    SkeletonAnimation anim = this._skillEffectObj.GetComponentInChildren<SkeletonAnimation>();
			    if (anim) {
				    //set eventTrigger
				    anim.state.SetAnimation(2, "Play", false);
			    }
			    Utility.ResetRenderOrder (this._skillEffectObj, 50);
			    Utility.ResetPariticlesShader (this._skillEffectObj);
		    }
        } catch (System.ArgumentException e) {
		    Utility.Log("[" + e + "] Cannot find prefab: " + prefabName);
        }
    }

    //Buff Icons
	public bool HaveCasterAndAffect(Pet caster, int affectId) {
		// True when a StatusLimit with this affectId was cast by the same owned pet (matching
		// SerialId) or by any god.
		return this.GetAllBuffs<StatusLimit>().Any((b) => {
			return b.affectId == affectId && (
				(b.buffCaster != null && b.buffCaster._petData != null && caster._petData != null && caster._petData.SerialId == b.buffCaster._petData.SerialId) 
				|| (b.buffCaster != null && b.buffCaster.IsGod));
		});
	}

	/// <summary>
	/// Returns on the first match, checking passive buffs before active ones. Unlike GetAllBuffs,
	/// it does not look inside ConditionActivateBuff.
	/// </summary>
	public bool AnyBuff<T>(bool withPassive = true, bool withActive = true, bool effectingOnly = true, Func<T, bool> func = null, bool ignoreSilent = false, bool ignoreWillRemove = false, bool ignoreLimited = false) where T : Status_Buff {
		if (withPassive) {
			foreach (var buff in this.buffPassive) {
				if (buff is T && !IsIgnoredBuff(buff, ignoreSilent, false, ignoreWillRemove, ignoreLimited)) {
					if (!effectingOnly || buff.isEffect) {
						if (func == null || func(buff as T)) {
							return true;
						}
					}
				}
			}
		}
		if (withActive) {
			foreach (var buff in this.buffActives) {
				if (buff is T && !IsIgnoredBuff(buff, ignoreSilent, false, ignoreWillRemove, ignoreLimited)) {
					if (!effectingOnly || buff.isEffect) {
						if (func == null || func(buff as T)) {
							return true;
						}
					}
				}
			}
		}
		return false;
	}
	
	/// <summary>
	/// Also expands any active ConditionActivateBuff into its inner buffs of type T. Null entries
	/// are skipped, and a new list is returned each call. ignoreBuff takes buffs whether or not they
	/// are in effect; the other ignore flags leave buffs out (see IsIgnoredBuff).
	/// </summary>
	public List<T> GetAllBuffs<T>(bool withPassive = true, bool withActive = true, bool effectingOnly = true, bool ignoreBuff = false, bool ignoreFaintingBuff = false) where T : Status_Buff {
		List<T> result = new List<T>();
		if (withPassive) {
			foreach (Status_Buff buff in this.buffPassive) {
				if (buff != null && !IsIgnoredBuff(buff, false, ignoreFaintingBuff, false, false)) {
					if (!effectingOnly || ignoreBuff || buff.isEffect) {
						if (buff is T) {
							result.Add(buff as T);
						}
						// An active ConditionActivateBuff contributes both itself (if it is a T)
						// and its inner buffs of type T.
						if (buff is ConditionActivateBuff) {
							var cond = buff as ConditionActivateBuff;
							if (cond.isActive) {
								result.AddRange(cond.GetBuff().Select(x => x as T).Where(x => x != null));
							}
						}
					}
				}
			}
		}
		if (withActive) {
			foreach (Status_Buff buff in this.buffActives) {
				if (buff != null && !IsIgnoredBuff(buff, false, ignoreFaintingBuff, false, false)) {
					if (!effectingOnly || ignoreBuff || buff.isEffect) {
						if (buff is T) {
							result.Add(buff as T);
						}
						if (buff is ConditionActivateBuff) {
							var cond = buff as ConditionActivateBuff;
							if (cond.isActive) {
								result.AddRange(cond.GetBuff().Select(x => x as T).Where(x => x != null));
							}
						}
					}
				}
			}
		}
		return result.ToList();
	}

	/// <summary>
	/// The buffs the ignore flags leave out: silence, faint (sleep), buffs already ended and waiting
	/// for removal, and limited-use passives.
	/// </summary>
	private static bool IsIgnoredBuff(Status_Buff buff, bool ignoreSilent, bool ignoreFaintingBuff, bool ignoreWillRemove, bool ignoreLimited) {
		return (ignoreSilent && buff is BuffNegative.Silence) || (ignoreFaintingBuff && buff is BuffNegative.Sleep)
			|| (ignoreWillRemove && buff.isEnd) || (ignoreLimited && buff.isLimitedPassive);
	}

	/// <summary>
	/// Lazy iterator: nothing happens until it is enumerated. Matching control buffs are only
	/// marked isEnd; RemoveEndedBuffs takes them out later. Icons and flags are rebuilt only after
	/// the caller enumerates to the end.
	/// </summary>
	public IEnumerable<BuffNegative> RemoveControlBuffs() {
		BuffNegative buff = null;
		int remCnt = 0;
		int i = 0;
		while (i < this.buffActives.Count) {
			buff = this.buffActives[i] as BuffNegative;
			// Only active buffs are checked; passive control buffs are kept.
			if (buff != null && BuffNegative.IsControlBuff(buff)) {
				buff.isEnd = true;
				++remCnt;
				yield return buff;
			}
			++i;
		}
		// Rebuilding only when something was marked avoids needless icon churn.
		if (remCnt > 0) {
			this.rebuildBuffIcons();
			this.CheckBuffStatus();
		}
		yield break;
	}

	/// <summary>
	/// Lazy like RemoveControlBuffs. Negative active buffs are marked ended, and the element is
	/// recomputed if a property-changing buff was among them.
	/// </summary>
	public IEnumerable<Status_Buff> RemoveNegativeBuffs() {
		Status_Buff buff = null;
		int remCnt = 0;
		bool propertyChanged = false;
		int i = 0;
		while (i < this.buffActives.Count) {
			buff = this.buffActives[i] as Status_Buff;
			if (buff.isNegative) {
				buff.isEnd = true;
				++remCnt;
				propertyChanged |= buff is StatusPetProperty;
				yield return buff;
			}
			++i;
		}
		// GetProperty also refreshes the element icon when the element changed.
		if (propertyChanged) {
			this.GetProperty();
		}
		if (remCnt > 0) {
			this.rebuildBuffIcons();
			this.CheckBuffStatus();
		}
		yield break;
	}

	/// <summary>
	/// Removes ended StatusLimit buffs from the active list only, and returns how many were
	/// removed.
	/// </summary>
	public int RemoveEndedBuffs() {
		bool needCalcProperty = false;
		int remCnt = 0;
		int i = 0;
		while (i < this.buffActives.Count) {
			if (this.buffActives[i] is StatusLimit) {
				StatusLimit limit = this.buffActives[i] as StatusLimit;
				// A buff counts as ended when its remaining count is 0 or less or it is marked
				// isEnd. BeforeRemove runs while it is still in the list.
				if (limit.GetRemain() <= 0 || limit.isEnd) {
					needCalcProperty |= limit is StatusPetProperty;
					limit.BeforeRemove();
					this.buffActives.RemoveAt(i);
					++remCnt;
				} else {
					++i;
				}
			} else {
				++i;
			}
		}
		if (needCalcProperty) {
			this.GetProperty();
		}
		if (remCnt > 0) {
			this.rebuildBuffIcons();
			this.CheckBuffStatus();
		}
		return remCnt;
	}

	public void ShowBuff(Status_Buff buff, string desc = "") {
	}

	/// <summary>
	/// Staggers buff text by index cnt: cnt 2 waits 0.7 s and rises 44 units. showingBuff drops by
	/// one, never below 0, only when the text was created.
	/// </summary>
	public IEnumerator ShowBuff(Status_Buff buff, string desc, int cnt) {
		if (this.core != null) {
			yield return new WaitForSeconds(.35f * cnt);
			var negative = this.core.displayBuffText (desc, this, 0);
			if (negative != null) {
				negative.moveExtra = new Vector3 (0, 22 * cnt, 0);
				negative.scaleExtra = .65f;
				this.rebuildBuffIcons();
				yield return new WaitForSeconds(.5f);
				this.showingBuff--;
				if (this.showingBuff < 0) {
					this.showingBuff = 0;
				}
			}
		}
		yield break;
	}
	
	public void ShowBuffIcon(string iconId) {
		if (!string.IsNullOrEmpty(iconId)) {
			this.rebuildBuffIcons();
		}
	}
	
	/// <summary>
	/// Adds a buff unless it is blocked. A blocked buff is marked not in effect, shown as "immune",
	/// and is not stored.
	/// </summary>
	public void AddBuff(Status_Buff buff, bool showBuff = true, bool couldCancel = true) {
		buff.pet = this;
		bool couldCancelThisBuff = false;
		// Positive buffs are blocked by NoBuff, and negative ones by NoDebuff.
		if (couldCancel) {
			couldCancelThisBuff |= buff.isPositive && this.AnyBuff<BuffNegative.NoBuff>();
			couldCancelThisBuff |= buff.isNegative && this.AnyBuff<BuffPositive.NoDebuff>();
		}
		if (!couldCancelThisBuff) {
			// Only plain passives go to the passive list; limited passives and those put into
			// positive join the active list.
			if (buff.isPassive && !buff.putIntoPositive && !buff.isLimitedPassive) {
				this.AddBuffPassive(buff);
			} else {
				this.AddBuffActives(buff, showBuff);
			}
			buff.JustAdd = true;
			// Every current buff, the new one included, is told about the new buff.
			this.GetAllBuffs<Status_Buff>().ForEach(b => {
				b.WhenAcceptBuff(buff);
			});
		} else {
			buff.isEffect = false;
			if (this.core != null) {
				this.core.displayBuffText(Localization.Get("immune"), this);
			}
		}
	}
	
	/// <summary>
	/// Removes the buff from both lists and redraws icons. Status flags stay as they were until the
	/// next CheckBuffStatus.
	/// </summary>
	public void RemoveBuff(Status_Buff buff) {
		this.buffActives.Remove(buff);
		this.buffPassive.Remove(buff);
		this.rebuildBuffIcons();
	}
	
	public void AddBuffPassive(Status_Buff buff) {
		this.buffPassive.Add(buff);
		buff.WhenAddBuff(buff);
		this.CheckBuffStatus();
	}
	
	public void AddBuffActives(Status_Buff buff, bool showBuff) {
		this.buffActives.Add(buff);
		buff.WhenAddBuff(buff);
		this.CheckBuffStatus();
	}
	
	/// <summary>
	/// Rebuilds the negative and negativeImmune flags from buffs in effect, then clears every
	/// negative flag that has a matching immunity.
	/// </summary>
	public void CheckBuffStatus() {
		bool trueFlag = true;
		this.negative.Reset();
		this.negativeImmune.Reset();
		foreach (BuffNegative neg in this.GetAllBuffs<BuffNegative>()) {
			if (neg is BuffNegative.Silence) {
				this.negative.Silenced |= trueFlag;
			} else if (neg is BuffNegative.Corruption) {
				this.negative.Corruption |= trueFlag;
			} else if (neg is BuffNegative.Sleep) {
				this.negative.Sleep |= trueFlag;
			} else if (neg is BuffNegative.Darkness) {
				this.negative.Darkening |= trueFlag;
			} else if (neg is BuffNegative.Paralysis) {
				this.negative.Paralysis |= trueFlag;
			} else if (neg is BuffNegative.Taunt) {
				this.negative.Taunt |= trueFlag;
			} else if (neg is BuffNegative.Gravity) {
				this.negative.Gravity |= trueFlag;
			} else if (neg is BuffNegative.Restrict) {
				this.negative.Restrict |= trueFlag;
			} else if (neg is BuffNegative.Restrict2) {
				this.negative.Restrict2 |= trueFlag;
			} else if (neg is BuffNegative.IceSeal) {
				this.negative.IceSeal |= trueFlag;
			}
		}
		foreach (BuffPositive pos in this.GetAllBuffs<BuffPositive>()) {
			if (pos is BuffPositive.Silence) {
				this.negativeImmune.Silenced |= trueFlag;
			} else if (pos is BuffPositive.Poison) {
				this.negativeImmune.Poisoned |= trueFlag;
			} else if (pos is BuffPositive.Corruption) {
				this.negativeImmune.Corruption |= trueFlag;
			} else if (pos is BuffPositive.Burn) {
				this.negativeImmune.Burning |= trueFlag;
			} else if (pos is BuffPositive.Sleep) {
				this.negativeImmune.Sleep |= trueFlag;
			} else if (pos is BuffPositive.Darkness) {
				this.negativeImmune.Darkening |= trueFlag;
			} else if (pos is BuffPositive.Paralysis) {
				this.negativeImmune.Paralysis |= trueFlag;
			} else if (pos is BuffPositive.Taunt) {
				this.negativeImmune.Taunt |= trueFlag;
			} else if (pos is BuffPositive.Gravity) {
				this.negativeImmune.Gravity |= trueFlag;
			} else if (pos is BuffPositive.Death) {
				this.negativeImmune.Death |= trueFlag;
			} else if (pos is BuffPositive.Restrict) {
				this.negativeImmune.Restrict |= trueFlag;
			} else if (pos is BuffPositive.IceSeal) {
				this.negativeImmune.IceSeal |= trueFlag;
			}
		}
		// Immunity wins: a Sleep debuff together with a Sleep immunity leaves negative.Sleep
		// false.
		this.negative.Silenced &= !this.negativeImmune.Silenced;
		this.negative.Poisoned &= !this.negativeImmune.Poisoned; // poison immune
		this.negative.Corruption &= !this.negativeImmune.Corruption;
		this.negative.Burning &= !this.negativeImmune.Burning;
		this.negative.Sleep &= !this.negativeImmune.Sleep;
		this.negative.Darkening &= !this.negativeImmune.Darkening;
		this.negative.Paralysis &= !this.negativeImmune.Paralysis;
		this.negative.Taunt &= !this.negativeImmune.Taunt;
		this.negative.Gravity &= !this.negativeImmune.Gravity;
		this.negative.Death &= !this.negativeImmune.Death;
		this.negative.Restrict &= !this.negativeImmune.Restrict;
		this.negative.IceSeal &= !this.negativeImmune.IceSeal;
	}
	
	/// <summary>
	/// Draws one 30×30 icon per distinct icon id among active buffs marked showOnDetail. Child
	/// objects of the grid are reused, added or destroyed to match the count.
	/// </summary>
	public void rebuildBuffIcons () {
		if (BuffIconConainer == null) {
			return;
		}
		var grid = this.BuffIconConainer;
		
		Transform parent = grid.transform;
		
		var iconId = string.Empty;
		this.buffIcons.Clear();
		// Passive buffs are left out of the icon row.
		foreach (var buff in this.GetAllBuffs<Status_Buff>(false)) {
			iconId = buff.GetIcon();
			if (!string.IsNullOrEmpty(iconId) && buff.showOnDetail) {
				this.buffIcons.AddUnqiue(iconId);
			}
		}
		// DestroyImmediate removes the child at once, so childCount shrinks and the loop ends.
		while (parent.childCount > this.buffIcons.Count) {
			Transform item = parent.GetChild(0);
			item.gameObject.SetActive(false);
			item.transform.parent = null;
			var sprite = item.FindHiddenComponent<UITexture>();
			DestroyImmediate(item.gameObject);
		}
		// New icon objects take the Pets layer so they render with the unit.
		while (parent.childCount < this.buffIcons.Count) {
			GameObject item = new GameObject("Buff Icon");
			item.transform.SetParent(parent);
			item.transform.Reset();
			NGUITools.SetChildLayer(item.transform, LayerMask.NameToLayer("Pets"));
		}
		// Textures are reassigned on every rebuild, in the order the icons were collected.
		for (int i = 0; i < this.buffIcons.Count; ++i) {
			var item = parent.GetChild(i);
			var texture = NGUITools.AddMissingComponent<UITexture>(item.gameObject);
			texture.width = 30;
			texture.height = 30;
			texture.mainTexture = AssetsManager.CreateBuffIconTexture(this.buffIcons[i]);
		}
		this.BuffIconConainer.Reposition();
	}

	/// <summary>
	/// Keeps at most one looping effect object per status effect type; a second request for the
	/// same type does nothing.
	/// </summary>
	private void loadAndPlayBuffObject(string name, PetSkillStatusEffectType_v2 effectType) {
		if (this._statusEffectGameObjects.ContainsKey(effectType)) {
			return;
		}
		GameObject statusEffectPrefab = null;
		if (statusEffectPrefab == null) {
			statusEffectPrefab = AssetsManager.LoadLBuffEffectAssetWithName(name);
		}
		if (statusEffectPrefab != null) {
			GameObject effectObj = this.getOrInstantiate(statusEffectPrefab) as GameObject;
			effectObj.transform.parent = gameObject.transform;
			effectObj.transform.localPosition = new Vector3(0f, 0f, -10f);
			effectObj.transform.localScale = Vector3.one;
			Utility.ResetRenderOrder(effectObj, 0, true);
			Utility.ResetSpineShader (effectObj, "Spine/Skeleton");
			Utility.ResetPariticlesShader(effectObj);
			if (effectObj) {
				NGUITools.SetChildLayer(effectObj.transform, LayerMask.NameToLayer("Pets"));
				SkeletonAnimation anim = effectObj.GetComponentInChildren<SkeletonAnimation>();
				if (anim) {
					anim.state.SetAnimation(2, "Play", true);
				}
				AudioSource sfxSource = effectObj.GetComponentInChildren<AudioSource>();
				if (sfxSource != null) {
					sfxSource.volume = Config.CurrentSetting[ConfigKey.kLocalSettingSFX].AsFloat;
				}
				this._statusEffectGameObjects[effectType] = effectObj;
			}
			return;
		}
	}

	/// <summary>
	/// Sets the side flags. An enemy non-god with a passive skill that shows an icon gets a skull
	/// under the HP bar's Has Passive anchor. Only when that anchor exists is the unit's x scale
	/// also flipped.
	/// </summary>
	public void setIsEnemy(bool flag) {
		IsPlayer = !flag;
		IsEnemy = flag;
		if (flag && !this.IsGod) {
			bool hasPassive = false;
			foreach (var skill in this.PetData.SolidSkill) {
				hasPassive |= skill.ShowPassiveIcon();
			}
			// Flipping the unit's scale also flips its children, including the skull.
			if (hasPassive) {
				Transform pos = this.HPBarObject.transform.Find("Has Passive");
				if (pos) {
					Vector3 oldScale = this.gameObject.transform.localScale;
					this.gameObject.transform.localScale = new Vector3(-oldScale.x, oldScale.y, oldScale.z);
					GameObject passiveIcon = new GameObject("Passive Skull");
					passiveIcon.transform.parent = pos;
					passiveIcon.transform.Reset();
					UISprite sprite = passiveIcon.AddComponent<UISprite>();
					sprite.atlas = KeepAtlas.FindAtlas ("battle_layout_atlas");
					sprite.spriteName = "StatusIcon";
					sprite.width = 32;
					sprite.height = 32;
					sprite.depth = 5;
				}
			}
		}
	}

	/// <summary>
	/// Lists the block colours that feed this unit's attack. Extra colours from buffs are appended
	/// and may repeat ones already listed.
	/// </summary>
	public List<BlockType> AcceptedBlocks() {
		List<BlockType> accepts = new List<BlockType>();
		BlockType property = this.GetProperty();
		// A dark unit accepts the four other colours, but not dark itself.
		if (property == BlockType.COLOR_DARK) {
			accepts.Add(BlockType.COLOR_RED);
			accepts.Add(BlockType.COLOR_BLUE);
			accepts.Add(BlockType.COLOR_GREEN);
			accepts.Add(BlockType.COLOR_YELLOW);
		} else {
			accepts.Add(property);
		}
		// Each BuffExtraAccept adds its colours.
		foreach (var ba in this.GetAllBuffs<BuffExtraAccept>()) {
			accepts.AddRange(ba.accept);
		}
		return accepts;
	}

	private void RiseTo (Vector3 toPos, EventDelegate endEvent = null) {
		this.moveTo(toPos, endEvent, Config.Data.petRiseTime);
	}
		
	private void FallTo (Vector3 toPos, EventDelegate endEvent = null) {
		this.moveTo(toPos , endEvent, Config.Data.petFallTime);
	}

	/// <summary>
	/// Only one move runs at a time: a new move cancels the old tween and its end callback, and
	/// restores the animation speed.
	/// </summary>
	private void moveTo(Vector3 toPos, EventDelegate endEvent=null, float duration = 0.15f, bool pauseAnimation = false) {
		// In quick PVP mode nothing moves, and endEvent is never called.
		if(this.core != null && this.core.m_IsQuickPVPMode) {
			return;
		}
		// A superseded move's end callback is removed so it cannot fire on the new tween.
		if (_tweener) {
			this._tweener.RemoveOnFinished(this._moveEndEventDelegate);
			this._tweener.enabled = false;
			this._tweener = null;
			this._moveEndEventDelegate = null;
			this.SkeletonAnim.state.TimeScale = 1f;
		}
		// Speed is restored by the tween's finish callback.
		if(pauseAnimation) {
			this.SkeletonAnim.state.TimeScale = 0f;
		}
		this._tweener = TweenPosition.Begin(this.gameObject, duration, toPos);
		this._tweener.style = UITweener.Style.Once;
		this._tweener.AddOnFinished ( () => {
			this.SkeletonAnim.state.TimeScale = 1f;
		});
		if (endEvent != null) {
			this._moveEndEventDelegate = endEvent;
			this._tweener.AddOnFinished(endEvent);
		}
	}

	/// <summary>
	/// Walks the whole hierarchy and gives every object with a SpriteRenderer an Animator using the
	/// fade-out controller.
	/// </summary>
	private void fadeOutObject (GameObject obj) {
		SpriteRenderer spriteRenderer = obj.GetComponent<SpriteRenderer>();
		if (spriteRenderer) {
			Animator anim = obj.GetComponent<Animator>();
			if (anim == null) {
				anim = obj.AddComponent<Animator>();
			}
			anim.runtimeAnimatorController = (RuntimeAnimatorController)Resources.Load("Animation/Pets/PetFadeOut");
		}
		for (int i = 0; i < obj.transform.childCount; ++i) {
			Transform child = obj.transform.GetChild(i);
			fadeOutObject( child.gameObject);
		}
	}

	/// <summary>
	/// Gods never qualify. A pet qualifies only if its skill has at least one property, every
	/// property has affects, and no affect type id is in the listed set.
	/// </summary>
	public bool CouldSkillByBot() {
		if (this.GodData != null) {
			return false;
		}
		if (this.PetData == null || this.PetData.ActiveSkills == null) {
			return false;
		}
		SkillInfo_v2 skill = this.runtimeSkill.skill;
		if (skill != null && skill.Properties != null) {
			var notExceptIds = new List<string>();
			notExceptIds.Add("30");
			notExceptIds.Add("31");
			notExceptIds.Add("2010");
			notExceptIds.Add("2012");
			// Starts true and is ANDed with each check. A skill with a single affect of type "30"
			// returns false.
			bool matchRule3 = true;
			matchRule3 &= skill.Properties.Count > 0;
			foreach (SkillProperty_v2 prop in skill.Properties) {
				matchRule3 &= (prop.Affects != null && prop.Affects.Count > 0);
				if (matchRule3) {
					foreach (EffectProperty_v2 aff in prop.Affects) {
						string type_id = aff.Type.ID;
						matchRule3 &= !notExceptIds.Contains(type_id);
					}
				}
			}
			return matchRule3;
		}
		return false;
	}
}
