/*
 * Drives one puzzle-board block under NGUI: it holds the block's type code, its board cell and its
 * selection, enable and trigger flags, and it animates its own sprite. moveTo and its X/Y variants
 * store a start point, an end point, a start time and a duration, and Update interpolates between
 * them each frame until the drop ends, then fires OnDropDown once. touchDown and touchUp scale the
 * block up and back, through the PopUp and PopDown coroutines when animatePopUp is set. Awake must
 * cache the sprite before Start, SetSpriteAsBlock or RefreshContents use it, and StackReset clears
 * the per-use state so the object can take a new type and cell.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;


public class Block : MonoBehaviour
{
	public int pool = -1;
	
	// Attributes
	
	public int _type;
	/// <summary>
	/// Column and row; SetPosition writes these together with _posInBoard, posGrid and posHex, so
	/// the four always describe the same cell.
	/// </summary>
	public int x, y;
	public BlockCoordinate.Grid posGrid;
	public BlockCoordinate.Hex posHex;
	public Vector2 _posInBoard;
	
	public bool onBoard;
	
	public bool _dieAfterAnim;
	public Color _particleColor;
	public bool CanDestroy = true;
	public bool CanSelect = true;
	public bool IsEnabled = true;
	public bool isSeleced;
	public bool isStacked;
	public bool IsPaused;
	public delegate float DropDownSpeedDelegate(Block b);
	public delegate void OnDropDownFinished();
	/// <summary>
	/// Called once by Update when a drop finishes, then cleared; StackReset also clears it.
	/// </summary>
	public OnDropDownFinished OnDropDown;
	
	private bool _isHihglightedForUserGuide;
	private bool _canEdit = true;
	
	private UITweener _highlightAnimationTweener;
	
	protected UISprite _editingIndicator;
	
	public bool isTriggerred;
	public BlockItemGroup _specialBlockGroup;

	/// <summary>
	/// Size of a board cell; every block on the board is sized to it (SetSize(86, 86)).
	/// </summary>
	public const int Width = 86;
	public const int Height = 86;

	/// <summary>
	/// The object that takes this block's events (the board).
	/// </summary>
	public GameObject EventOwner;

	/// <summary>
	/// How the block last started moving into its cell.
	/// </summary>
	public BlockState State;

	/// <summary>
	/// Set while something holds the block in its cell, so it is not dropped.
	/// </summary>
	public bool DownHold;
	private Vector2 _scale;
	protected int[,] _lineFlipArray = new int[,]{
		{ 1,  1, -1, -1, -1},
		{ 1,  1,  1, -1, -1},
		{ 1,  1,  1, -1, -1},
		{ 1,  1,  1,  1,  1},
		{-1, -1,  1,  1,  1},
		{-1, -1, -1,  1,  1},
		{-1, -1,  1,  1,  1},
	};
	
	// Methods

	public static string GetBlockName(BlockType type)
	{
		// Only the five colour types have a name; every other type gives an empty string.
		switch (type) {
		case BlockType.COLOR_RED:    return Localization.Get("pet_fire");
		case BlockType.COLOR_BLUE:   return Localization.Get("pet_water");
		case BlockType.COLOR_GREEN:  return Localization.Get("pet_wind");
		case BlockType.COLOR_YELLOW: return Localization.Get("pet_storm");
		case BlockType.COLOR_DARK:   return Localization.Get("pet_dark");
		default: return string.Empty;
		}
	}
	
	/// <summary>
	/// Codes 1-4 and 51-54 share the four element names, and 5 and 7 give different names here; any
	/// code not listed gives an empty string.
	/// </summary>
	public static string GetRuneNameA(int id)
	{
		switch (id) {
		case 1: case 51: return Localization.Get("rune_fire");
		case 2: case 52: return Localization.Get("rune_water");
		case 3: case 53: return Localization.Get("rune_wind");
		case 4: case 54: return Localization.Get("rune_storm");
		case 55: return Localization.Get("rune_one");
		case 5:  return Localization.Get("rune_all_basic");
		case 7:  return Localization.Get("rune_all");
		
		case 9:  return Localization.Get("rune_heal");
		case 10: return Localization.Get("rune_heal_m");
		case 11: return Localization.Get("rune_heal_l");
		case 12: return Localization.Get("rune_line");
		case 13: return Localization.Get("rune_line_m");
		case 14: return Localization.Get("rune_line_l");
		case 15: return Localization.Get("rune_magic");
		case 16: return Localization.Get("rune_magic_m");
		case 17: return Localization.Get("rune_magic_l");
		case 21: return Localization.Get("rune_bomb");
		case 32: return Localization.Get("rune_bomb_m");
		case 22: return Localization.Get("rune_bomb_l");
		
		case 37: return Localization.Get("rune_water_except");
		case 38: return Localization.Get("rune_fire_except");
		case 39: return Localization.Get("rune_wind_except");
		case 40: return Localization.Get("rune_storm_except");
		case 41: return Localization.Get("rune_lv1_except");
		default: return string.Empty;
		}
	}
	
	/// <summary>
	/// Like GetRuneNameA but with no entries for 5, 7 or 37-41, and with an entry for 34.
	/// </summary>
	public static string GetRuneNameB(int id)
	{
		switch (id) {
		case 1: case 51: return Localization.Get("rune_fire");
		case 2: case 52: return Localization.Get("rune_water");
		case 3: case 53: return Localization.Get("rune_wind");
		case 4: case 54: return Localization.Get("rune_storm");
		case 55: return Localization.Get("rune_one");
		
		case 9:  return Localization.Get("rune_heal");
		case 10: return Localization.Get("rune_heal_m");
		case 11: return Localization.Get("rune_heal_l");
		case 12: return Localization.Get("rune_line");
		case 13: return Localization.Get("rune_line_m");
		case 14: return Localization.Get("rune_line_l");
		case 15: return Localization.Get("rune_magic");
		case 16: return Localization.Get("rune_magic_m");
		case 17: return Localization.Get("rune_magic_l");
		case 21: return Localization.Get("rune_bomb");
		case 32: return Localization.Get("rune_bomb_m");
		case 22: return Localization.Get("rune_bomb_l");
		case 34: return Localization.Get("rune_death");
		default: return string.Empty;
		}
	}
	
	/// <summary>
	/// Covers only the element codes, 5 and 7 (both "rune_all") and the four element "except"
	/// codes; any other value keeps the empty string.
	/// </summary>
	public static string GetRuneName(int r)
	{
		string name = string.Empty;
		switch (r) {
		case 1: case 51: name = Localization.Get("rune_fire");  break;
		case 2: case 52: name = Localization.Get("rune_water"); break;
		case 3: case 53: name = Localization.Get("rune_wind");  break;
		case 4: case 54: name = Localization.Get("rune_storm"); break;
		case 5:
		case 7: name = Localization.Get("rune_all");   break;
		
		case 37: name = Localization.Get("rune_water_except");   break;
		case 38: name = Localization.Get("rune_fire_except");    break;
		case 39: name = Localization.Get("rune_wind_except");    break;
		case 40: name = Localization.Get("rune_storm_except");   break;
		}
		return name;
	}
	
	public bool IsHihglightedForUserGuide
	{
		get { return _isHihglightedForUserGuide; }
	}
	
	/// <summary>
	/// The setter writes to _editingIndicator, which Start creates, so it needs Start to have run
	/// first. On is 120x108 and off is 103x92.
	/// </summary>
	public bool CanEdit
	{
		get { return _canEdit; }
		set {
			_canEdit = value;
			
			if (_canEdit) {
				_editingIndicator.spriteName = "block_exchange_on";
				_editingIndicator.width = 120;
				_editingIndicator.height = 108;
			} else {
				_editingIndicator.spriteName = "block_exchange_off";
				_editingIndicator.width = 103;
				_editingIndicator.height = 92;
			}
		}
	}
	
	public UISprite EditingIndicator
	{
		get { return _editingIndicator; }
	}
	
	/// <summary>
	/// Gives a type letter and the grid cell, for example a red block at grid (3,2) gives "R(3,2)";
	/// types not in the switch give no letter, as in "(3,2)".
	/// </summary>
	public override string ToString ()
	{
		string s = string.Empty;
		switch ((BlockType)_type) {
		case BlockType.COLOR_RED:    s = "R"; break;
		case BlockType.COLOR_BLUE:   s = "B"; break;
		case BlockType.COLOR_GREEN:  s = "G"; break;
		case BlockType.COLOR_YELLOW: s = "Y"; break;
		case BlockType.MATCHED_1LINE:
		case BlockType.MATCHED_2LINES:
		case BlockType.MATCHED_3LINES:
			s = "L";
			break;
		case BlockType.MATCHED_BOMB1:
		case BlockType.MATCHED_BOMB2:
		case BlockType.MATCHED_BOMB3:
			s = "O";
			break;
		case BlockType.MATCHED_HEAL1:
		case BlockType.MATCHED_HEAL2:
		case BlockType.MATCHED_HEAL3:
			s = "H";
			break;
		case BlockType.MATCHED_THUNDER1:
		case BlockType.MATCHED_THUNDER2:
		case BlockType.MATCHED_THUNDER3:
			s = "T";
			break;
		}
		
		return string.Format("{0}({1},{2})", s, posGrid.x, posGrid.y);
	}
	
	/// <summary>
	/// Row-major index with seven cells per row: grid (3,2) gives 2*7+3 = 17.
	/// </summary>
	public int PosValue() {
		return posGrid.y * 7 + posGrid.x;
	}
	
	/// <summary>
	/// Caches the sprite and copies its current sprite name, so RefreshContents and the touch
	/// handlers restore this name until SetSpriteAsBlock changes it.
	/// </summary>
	void Awake()
	{
		_sprite = GetComponent<UISprite>();
		spriteName = _sprite.spriteName;
	}
	
	/// <summary>
	/// The glow copies the block's sprite, and the editing indicator prefab is placed as a child at
	/// the block's origin with unit scale.
	/// </summary>
	protected void Start()
	{
		if (grow != null) {
			grow.spriteName = spriteName;
		}
		GameObject editing_indicator = (GameObject)Instantiate(Resources.Load("Prefabs/PuzzleGame/Blocks/BlockEditingIndicator") as GameObject);
		editing_indicator.transform.parent = gameObject.transform;
		editing_indicator.transform.localScale = UnityEngine.Vector3.one;
		editing_indicator.transform.localPosition = UnityEngine.Vector3.zero;
		_editingIndicator = editing_indicator.GetComponent<UISprite>();
	}
	
	/// <summary>
	/// The block takes type t and the sprite of that type; a special block (line, bomb, heal,
	/// thunder, levels 1-3) is named as the board names it. The sprite shows at RefreshContents.
	/// </summary>
	public void SetSpriteAsBlock(BlockType t)
	{
		_type = (int)t;
		int n = (int)t;
		// Codes 211-249 are the special blocks. The tens digit selects the group and prefix, and
		// the ones digit is the level: 223 gives group 2 and "bomb_3", and 211 gives "scratch_1".
		// Any other type leaves spriteName unchanged.
		if (n > 210 && n < 250)
		{
			_specialBlockGroup = (BlockItemGroup)(n / 10 % 10);
			spriteName = new string[] { "scratch_", "bomb_", "heal_", "bolt_" }[n / 10 % 10 - 1] + (n % 10);
		}
	}

	/// <summary>
	/// Shows the block's current sprite on its sprite and glow.
	/// </summary>
	public void RefreshContents()
	{
		_sprite.spriteName = spriteName;
		if (grow != null) {
			grow.spriteName = spriteName;
		}
	}

	/// <summary>
	/// The coordinate maps are indexed [row, column], which is why y comes first.
	/// </summary>
	public void SetPosition(int x, int y)
	{
		_posInBoard = new Vector2(x, y);
		this.x = x;
		this.y = y;
		posGrid = BlockCoordinate.GridMap[y, x];
		posHex = BlockCoordinate.HexMap[y, x];
	}

	public bool isAnimation()
	{
		return _isAnimation;
	}

	/// <summary>
	/// Coroutines need an active object, so an inactive block, or one with animatePopUp off, scales
	/// straight to popScale and saves its old scale in _scale so touchUp can restore it.
	/// </summary>
	public void touchDown()
	{
		(GetComponent<UISprite>()).spriteName = spriteName;
		if(animatePopUp && gameObject.activeInHierarchy) {
			if (coPopUp != null) {
				StopCoroutine(coPopUp);
			}
			SoundManger.PlaySound(SoundManger.SoundEffectType.battle_connet_new_rune);

			// A block held by a LockHide lock plays the sound but does not pop up.
			if (blockLock != null && blockLock is LockHide) {
			} else {
				coPopUp = StartCoroutine(PopUp());
			}
		} else {
			_scale = transform.localScale;
			transform.localScale = new Vector2(popScale, popScale);
		}
		isSeleced = true;
	}
	
	public void touchUp()
	{	
		_sprite.spriteName = spriteName;
		if(animatePopUp && gameObject.activeInHierarchy) {
			if (coPopUp != null) {
				StopCoroutine(coPopUp);
			}
			// Any PopUp still running is stopped first so the two coroutines do not both write the
			// scale.
			coPopUp = StartCoroutine(PopDown());
		} else {
			// A zero _scale means touchDown never saved one, so the current scale is kept as it
			// is.
			if (_scale.x==0) {
				_scale = transform.localScale;
			}
			transform.localScale = new Vector2(_scale.x, _scale.y);
		}
		isSeleced = false;
	}
	
	/// <summary>
	/// Set by moveTo and StartDrop, and cleared when the Update drop or the TweenPosition finishes.
	/// </summary>
	public bool _isAnimation = false;

	public UISprite _sprite;
	public float dropStart;
	[Range(0, 1)]
	public float dropPcent = 0;
	public bool resetPosFin;
	public bool _isTriggerring;
	
	void Update() {
		// On the frame after a drop ends, this undoes the 0.1 lift added at its end, so the block
		// comes to rest exactly at _moveTo.
		if (resetPosFin)
		{
			transform.localPosition -= new Vector3(0, .1f,0);
			resetPosFin = false;
		}
		// Pausing does not move dropStart, so on resume the progress is worked out again from the
		// time elapsed since the drop began.
		if (IsPaused || dropFin) {
			return;
		}
		
		// Progress is the elapsed time over dropDur, clamped to 0-1; with dropDur 0.4, after 0.1 s
		// it is 0.25.
		dropPcent = Mathf.Clamp01((Time.time - dropStart) / dropDur);
		dropFin = dropPcent.CompareTo(1f) >= 0;
		transform.localPosition = Vector3.Lerp(this._moveFrom, this._moveTo, dropPcent);
		
		// A block on its first drop fades in over the first fifth of the move, since the alpha is
		// dropPcent*5.
		if (firstDrop) {
			_sprite.alpha = Mathf.Clamp01(dropPcent * 5);
		}
		
		checkLine1Flip();
		
		// The block snaps to the exact target, so rounding in the lerp leaves no gap.
		if (dropFin) {
			transform.localPosition = _moveTo;
			_isAnimation = false;
			firstDrop=false;
			resetPosFin = true;
			transform.localPosition += new Vector3(0f,0.1f,0f);
			if (OnDropDown != null) {
				OnDropDown();
				OnDropDown = null;
			}
		}
	}
	
	public void checkLine1Flip()
	{
	}
	
	IEnumerator flipSpriteAnimation(bool isFlip)
	{
		CommonMethod.scaleTo(gameObject, new Vector3(1.2f, 1.2f, 1f), 0.5f, 0.1f, UITweener.Style.Once, UITweener.Method.EaseIn);
		yield return new WaitForSeconds(0.15f);
		_sprite.flip = isFlip ? UIBasicSprite.Flip.Horizontally : UIBasicSprite.Flip.Nothing;
		CommonMethod.scaleTo(gameObject, new Vector3(1f, 1f, 1f), 0.5f, 0.0f, UITweener.Style.Once, UITweener.Method.EaseOut);
		yield return new WaitForSeconds(0.15f);
		canCheckBlockFlip = true;
	}
	
	/// <summary>
	/// Marks the block as moving until the TweenPosition that carries it into its cell finishes.
	/// </summary>
	public void StartDrop()
	{
		_isAnimation = true;
		// EventDelegate.Set replaces any earlier onFinished handlers, so only this one runs when
		// the tween ends. The object needs a TweenPosition component.
		EventDelegate.Set(GetComponent<TweenPosition>().onFinished, new EventDelegate(() => {
			_isAnimation = false;
			firstDrop = false;
		}));
	}

	public void moveToX(float x, float dropMulti = 1f)
	{
		moveTo(new Vector2(x, transform.localPosition.y), dropMulti);
	}
	
	public void moveToY(float y, float dropMulti = 1f)
	{
		moveTo(new Vector2(transform.localPosition.x, y), dropMulti);
	}
	
	/// <summary>
	/// The z coordinate is fixed at 10 whatever the target.
	/// </summary>
	public void moveTo(Vector2 vec, float dropMulti)
	{
		_moveFrom = transform.localPosition;
		_moveTo = new Vector3(vec.x, vec.y,10f);
		_isAnimation=true;
		float time = 0.4f;
		dropStart = Time.time;
		// Only the vertical distance sets the time: 0.4 s for every 5 steps of 89 units, divided
		// by dropMulti. A 445-unit fall at dropMulti 1 takes 445/89/5*0.4 = 0.4 s, and dropMulti 2
		// halves it. A purely horizontal move gets a duration of zero.
		dropDur = Mathf.Abs(vec.y - transform.localPosition.y) / 89f / 5f * time / dropMulti;
		dropPcent = 0;
		dropFin = false;
	}
	
	public Vector3 _moveFrom = new Vector3(0,0,10f);
	public Vector3 _moveTo = new Vector3(0,0,10f);
	public string spriteName ="";//图片名字
	public bool firstDrop = true;
	public float dropDur = 0.25f;
	public bool dropFin = true;
	public float popScale = 1.1f;
	public bool animatePopUp = true;
	public float growValue = 0.5f;
	/// <summary>
	/// A block that is triggering or triggered always gets the white enabled look, but IsEnabled
	/// still takes the value passed in.
	/// </summary>
	public void setEnabled(bool enabled, bool withFade = false)
	{
		if (enabled || _isTriggerring || isTriggerred) {
			if (withFade) {
				if (coFade!=null) {
					StopCoroutine(coFade);
				}
				// The fade starts from the fixed disabled colour, not from the sprite's current
				// colour, and any earlier fade is stopped so two fades never run at once.
				coFade = StartCoroutine(FadeTo(colorDisable, Color.white));
			}
			else {
				_sprite.color = Color.white;
			}
			// Spine skeletons under the block are tinted too; when disabled they use a lighter
			// grey (0.5) than the sprite (0.3).
			SkeletonAnimation sa = this.gameObject.GetComponentInChildren<SkeletonAnimation>();
			if (sa != null) {
				sa.skeleton.SetColor(Color.white);
			}
		} else {
			if (withFade) {
				if (coFade!=null) {
					StopCoroutine(coFade);
				}
				coFade = StartCoroutine(FadeTo(Color.white, colorDisable));
			}
			else {
				_sprite.color = new Color(0.3f, 0.3f, 0.3f, 1f);
			}
			SkeletonAnimation sa = this.gameObject.GetComponentInChildren<SkeletonAnimation>();
			if (sa != null) {
				sa.skeleton.SetColor(new Color(0.5f, 0.5f, 0.5f, 1f));
			}
		}
		IsEnabled = enabled;
	}

	/// <summary>
	/// Target of the disabling fade and start of the enabling fade. The instant path writes the
	/// same grey as a literal, so changing this field changes only the fades.
	/// </summary>
	public Color colorDisable = new Color(0.3f, 0.3f, 0.3f, 1f);
	public Coroutine coPopUp;
	private bool canCheckBlockFlip = true;
	
	/// <summary>
	/// Starts from whatever colour the sprite has now and waits for the two-colour fade to finish.
	/// </summary>
	IEnumerator FadeTo(Color to)
	{
		Color from = _sprite.color;
		yield return StartCoroutine(FadeTo(from, to));
	}
	
	IEnumerator FadeTo(Color from, Color to)
	{
		// Runs for 0.2 s and updates once per frame; the last step has lerp clamped to 1, so the
		// sprite ends exactly on the target colour.
		const float DUR = 0.2f;
		float start = Time.time;
		float lerp = 0;
		WaitForEndOfFrame w = new WaitForEndOfFrame();
		while(lerp.CompareTo(1f) < 0){
			lerp = Mathf.Clamp01((Time.time - start)/DUR);
			_sprite.color = Color.Lerp(from, to, lerp);
			yield return w;
		}
	}
	

	public bool isBaseBlock() {
		return isRed() || isBlue() || isGreen() || isYellow();
	}
	
	public bool isRed() {
		return _type == (int)BlockType.COLOR_RED;
	}
	
	public bool isBlue() {
		return _type == (int)BlockType.COLOR_BLUE;
	}
	
	public bool isGreen() {
		return _type == (int)BlockType.COLOR_GREEN;
	}
	
	public bool isYellow() {
		return _type == (int)BlockType.COLOR_YELLOW;
	}
	
	public bool isSpecialBlock() {
		return isLine() || isBomb() || isThunder() || isHeal();
	}
	
	public bool isLine() {
		return isLine1() || isLine2() || isLine3();
	}
	
	public bool isLine1() {
		return _type == (int)BlockType.MATCHED_1LINE;
	}
	
	public bool isLine2() {
		return _type == (int)BlockType.MATCHED_2LINES;
	}
	
	public bool isLine3() {
		return _type == (int)BlockType.MATCHED_3LINES;
	}
	
	public bool isBomb() {
		return isBomb1() || isBomb2() || isBomb3();
	}
	
	public bool isBomb1() {
		return _type == (int)BlockType.MATCHED_BOMB1;
	}
	
	public bool isBomb2() {
		return _type == (int)BlockType.MATCHED_BOMB2;
	}
	
	public bool isBomb3() {
		return _type == (int)BlockType.MATCHED_BOMB3;
	}
	
	public bool isThunder() {
		return isThunder1() || isThunder2() || isThunder3();
	}
	
	public bool isThunder1() {
		return _type == (int)BlockType.MATCHED_THUNDER1;
	}
	
	public bool isThunder2() {
		return _type == (int)BlockType.MATCHED_THUNDER2;
	}
	
	public bool isThunder3() {
		return _type == (int)BlockType.MATCHED_THUNDER3;
	}
	
	public bool isHeal() {
		return isHeal1() || isHeal2() || isHeal3();
	}

	public bool isHeal1() {
		return _type == (int)BlockType.MATCHED_HEAL1;
	}
	
	public bool isHeal2() {
		return _type == (int)BlockType.MATCHED_HEAL2;
	}
	
	public bool isHeal3() {
		return _type == (int)BlockType.MATCHED_HEAL3;
	}
	
	public bool isDeath() {
		return _type == (int)BlockType.ENEMY_DEATH;
	}
	
	public bool isIce() {
		return _type == (int)BlockType.ENEMY_ICE;
	}

	/// <summary>
	/// Every type code above the enemy marker counts as an enemy block.
	/// </summary>
	public bool isEnemyBlock() {
		if (_type > (int)BlockType.ENEMY_BLOCK_MARKER) {
			return true;
		}
		return false;
	}
	
	public static readonly BlockType[] Lv1SpecialBlocks = new BlockType[]{BlockType.MATCHED_BOMB1,
																	BlockType.MATCHED_THUNDER1,
																	BlockType.MATCHED_1LINE};
	public static readonly BlockType[] Lv2SpecialBlocks = new BlockType[]{BlockType.MATCHED_2LINES,
																	BlockType.MATCHED_THUNDER2};
	
	
	/// <summary>
	/// Reads the level from the numeric code of a special block, for example 212 gives 2 and 243
	/// gives 3; codes not listed and non-special blocks give 0.
	/// </summary>
	public int SpecialBlockLevel() {
		if (this.isSpecialBlock()) {
			if (_type == 201 || _type == 211 || _type ==  221 || _type ==  241 || _type ==  231) {
				return 1;
			} else if (_type == 212 ||  _type ==  242 || _type ==  232) {
				return 2;
			} else if (_type == 213 || _type == 223 || _type == 243 || _type == 233) {
				return 3;
			} else {
				return 0;
			}
		} else {
			return 0;
		}
	}

	/// <summary>
	/// Waits for the end of the frame, then grows from unit scale to popScale+0.05 in 0.1 s while
	/// the glow fades in to growValue, then settles to popScale in 0.05 s. With popScale 1.1 the
	/// scale runs 1 → 1.15 → 1.1.
	/// </summary>
	public IEnumerator PopUp()
	{
		
		yield return new WaitForEndOfFrame();
		float s = Time.time;
		float dur = 0.1f;
		float l = 0;
		Vector3 from = Vector3.one;
		Vector3 to = Vector3.one * (popScale+0.05f);
		Vector3 to2 = Vector3.one * popScale;
		if (grow!=null) {
			grow.gameObject.SetActive(true);
		}
		while (l.CompareTo(1.0f) < 0)
		{
			l = Mathf.Clamp01((Time.time - s) / dur);
			transform.localScale = Vector3.Lerp(from, to, l);
			if (grow!=null) {
				grow.alpha = Mathf.Lerp(0, growValue, l);
			}
			yield return new WaitForEndOfFrame();
		}
		
		s = Time.time;
		dur = 0.05f;
		l = 0;
		
		while (l.CompareTo(1.0f) < 0)
		{
			l = Mathf.Clamp01((Time.time - s) / dur);
			transform.localScale = Vector3.Lerp(to,to2,l);
			yield return new WaitForEndOfFrame();
		}
		
	}
	
	public IEnumerator PopDown()
	{
		yield return new WaitForEndOfFrame();
		Vector3 from = Vector3.one * popScale;
		Vector3 to = Vector3.one;
		float dur = 0.1f;
		float l = 0;
		float s = Time.time + dur * Mathf.Clamp01(Mathf.InverseLerp(from.z, to.z, transform.localScale.z));
		while (l.CompareTo(1.0f) < 0)
		{
			l = Mathf.Clamp01((Time.time - s) / dur);
			transform.localScale = Vector3.Lerp(from, to, l);
			if (grow!=null) {
				grow.alpha = Mathf.Lerp(growValue,0, l);
			}
			yield return new WaitForEndOfFrame();
		}
		// Ends at exactly unit scale and hides the glow, whatever the last frame's lerp reached.
		transform.localScale = to;
		if (grow != null) {
			grow.gameObject.SetActive(false);
		}
		
	}
	
	/// <summary>
	/// Stopping the coroutines first keeps a running pop or fade from writing scale or colour after
	/// the reset.
	/// </summary>
	public void StackReset()
	{
		StopAllCoroutines();
		onBoard = false;
		isSeleced = false;
		_dieAfterAnim = false;
		isSeleced = false;
		isStacked = false;
		CanDestroy = true;
		CanSelect = true;
		IsEnabled = true;
		IsPaused=false;
		OnDropDown = null;
		isTriggerred=false;
		_isTriggerring = false;
		_isAnimation = false;
		firstDrop = true;
		// With dropFin false and firstDrop true, Update resumes the drop interpolation toward
		// _moveTo on the next frame and fades the block in again.
		dropFin = false;
		resetPosFin = false;
		coPopUp = null;
        transform.localScale = UnityEngine.Vector3.one;
		BoomReady(false);
		if (grow != null) {
			grow.gameObject.SetActive(false);
		}
		if (_sprite != null) {
			_sprite.color = Color.white;
		}
		if (EditingIndicator != null) {
			EditingIndicator.gameObject.SetActive(false);
		}
		// The lock reference is dropped so the next use starts with no lock.
		blockLock = null;
	}
	
	/// <summary>
	/// The glow and flash texture are sized with the sprite so their outlines match it.
	/// </summary>
	internal void SetSize(int w, int h)
	{
		_sprite.width = w;
		_sprite.height = h;
		if (grow != null) {
			grow.width = w;
			grow.height = h;
		}

		if (flash != null) {
			flashTex.width = w;
			flashTex.height = h;
		}
	}

	/// <summary>
	/// Turns the flash texture on before asking BlockFlash to play, so the effect has something to
	/// show on.
	/// </summary>
	public void Flash()
	{
		if (flashTex != null) {
			flashTex.gameObject.SetActive(true);
			flash.Flash();
		}
	}

	public UISprite grow;
	private GameObject _growForHighlight;
	public UITexture flashTex;
	public BlockFlash flash;
	public Coroutine coFade;
	
	/// <summary>
	/// Does nothing when no boomReady object is assigned; otherwise it shows or hides that object
	/// and plays or stops the particle systems that GetComponentsInChildren finds under it.
	/// </summary>
	public void BoomReady(bool ready) {
		if (boomReady != null) {
			boomReady.SetActive(ready);
			foreach (ParticleSystem p in boomReady.GetComponentsInChildren<ParticleSystem>()) {
				if (ready) {
					p.Play();
				} else {
					p.Stop();
				}
			}
		}
	}
	
	public GameObject boomReady;
	
	public BlockLock blockLock;
	
	/// <summary>
	/// Alpha is forced to 1 in both cases, so a block faded by a first drop or a fade shows fully
	/// while highlighted.
	/// </summary>
	public void SetHighlightForUserGuide(bool flag)
	{
		_isHihglightedForUserGuide = flag;
		
		Color c_ = GetComponent<UISprite>().color;
		c_.a = 1.0f;
		GetComponent<UISprite>().color = c_;
		
		if (flag)
		{
			// Needs grow to be set: the glow is cloned as a child and its alpha ping-pongs to 0
			// over 0.5 s until the flag is cleared.
			_growForHighlight = (GameObject)Instantiate((grow as UISprite).gameObject);
			_growForHighlight.transform.parent = gameObject.transform;
			_growForHighlight.transform.localScale = UnityEngine.Vector3.one;
			_growForHighlight.transform.localPosition = UnityEngine.Vector3.zero;
			_growForHighlight.SetActive(true);
			_highlightAnimationTweener = TweenAlpha.Begin(_growForHighlight, 0.5f, 0);
			_highlightAnimationTweener.style = UITweener.Style.PingPong;
			_highlightAnimationTweener.method = UITweener.Method.EaseIn;
		}
		else
		{
			_highlightAnimationTweener = null;
			// Turning the highlight off destroys the clone made when it was turned on.
			Destroy(_growForHighlight);
		}
	}

	/// <summary>
	/// ContextMenu lets the effect be started from the component's Inspector menu in the Unity
	/// editor.
	/// </summary>
	[ContextMenu("BoomReady")]
	public void PlayBoomReady()
	{
		BoomReady(true);
	}

	private UILabel lb_order;
	public void setupLabel(string text, Color textColor)
	{
		// The label is created on the first call and reused after that; later calls change only
		// its colour and text.
		if (lb_order == null) {
			lb_order = NGUITools.AddWidget<UILabel>(gameObject);
			lb_order.fontSize = 40;
			lb_order.applyGradient = false;
			lb_order.effectStyle = UILabel.Effect.Outline;
		}
		lb_order.color = textColor;
		lb_order.text = text;
	}
	
}
