using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;

// The battle scenes (Game_LinkMatch and the scenes that reuse it): the game system with the parts
// that the scene file holds, each wired to the one game system it belongs to.
public static partial class Scenes
{
	static partial void BattlePrefabs()
	{
		AssetBundle.prefabMade += BattlePetPrefab;
		// The game's settings asset (Resources/ConfigData) offers the battles' auto play (a battle may forbid it: allow_auto).
		Resources.Load<ConfigData>("ConfigData").autoEnable = true;
		// A pet's buff icons (a grid) and an enemy's HP bar: its gauge, colour, skill and attack turns.
		GameObject buffs = (GameObject)Resources.Load("Prefabs/Pets/BuffIconContainer");
		BattleLoaded<UIWidget>(buffs);
		BattleLoaded<UIGrid>(buffs);
		GameObject hp = (GameObject)Resources.Load("Prefabs/PuzzleGame/UI/NGUI Pro/PetHP");
		BattleLoaded<UIPanel>(hp);
		BattleChild<HP_Animation_bar>(hp.transform, "HP");
		BattleChild<UISprite>(hp.transform, "Property");
		BattleChild<UILabel>(BattleChild<UISprite>(hp.transform, "SkillTurnSprite").transform, "SkillTurn");
		BattleChild<UILabel>(hp.transform, "turnLabel");
		BattleChild<UIWidget>(hp.transform, "Has Passive");
		// A critical hit's effect: its skeleton's Play ends with CriticalAttackedEnd, which ends its
		// target's hit (a critical hit plays no Attacked on the target, whose AttackedEnd would).
		SkeletonAnimation critical = BattleChild<SkeletonAnimation>(((GameObject)Resources.Load("Prefabs/Effects/CriticalHitEffect")).transform, "SkeletonAnimation");
		critical.skeletonDataAsset.GetSkeletonData(true).Animations.Add(new Spine.Animation("Play", new List<Spine.Timeline> { new Spine.EventTimeline(new[] { 0.9f }, new[] { new Spine.Event(new Spine.EventData("CriticalAttackedEnd")) }) }, 1f));
		// The wave banner (its skeleton plays Intro, then Wave).
		BattleChild<SkeletonAnimation>(((GameObject)Resources.Load("Prefabs/Other/NextWaveBlock")).transform, "SkeletonAnimation");
		BattlePopups();
	}

	// The popups a battle and its result open: the rank up (the result page's and the menus'),
	// the helper's friend request, a pet's detail (in battle and in the guild raid's menu) and the
	// tutorial battle's tip.
	static void BattlePopups()
	{
		BattleLoaded<RankUp>((GameObject)Resources.Load("Prefabs/Other/MenuRankUp"));
		// The helper's friend request: the helper's leader on a pet icon (a sprite with its stars).
		BattleLoaded<UISprite>(BattleField<PetIconController_v2>(BattleLoaded<AddFDPopup>((GameObject)Resources.Load("Prefabs/PuzzleGame/Result/AddFDConfirmPopup")), "petIcon").gameObject);
		// A pet's detail: its game system is the one that opens it (it sets core; the raid's menu
		// has none), its pet the one it shows.
		foreach (string detail in new[] { "PetBattleDetailPopup", "PetBattleDetailMenuPopup" })
		{
			PetBattleDetailPopup popup = BattleLoaded<PetBattleDetailPopup>((GameObject)Resources.Load("Prefabs/PuzzleGame/UI/NGUI Pro/PetBattleDetail/" + detail));
			BattleEmpty(popup, "core");
			BattleEmpty(popup, "_pet");
		}
		// The tutorial's tip is a tips panel (TipsDialog, as Prefabs/PuzzleGame/UI/NGUI Pro/TipsPanel),
		// its confirm wired to close it.
		TipsDialog tips = BattleLoaded<TipsDialog>((GameObject)Resources.Load("Prefabs/PuzzleGame/UI/NGUI Pro/TipsPanel_Userguide"));
		BattleField<UIButton>(tips, "_confirmBtn").onClick.Add(new EventDelegate(() => UIButton.current.GetComponentInParent<TipsDialog>().onConfirmed()));
	}

	// A pet's (or god's) bundle holds its prefab: the body, whose skeleton plays the pet's
	// animations.
	static void BattlePetPrefab(string name, GameObject prefab)
	{
		if (!Regex.IsMatch(name, @"^pet(god)?\d+\.prefab$")) return;
		var body = new GameObject("PetBody");
		body.transform.SetParent(prefab.transform, false);
		var skeleton = new GameObject("SkeletonAnimation");
		skeleton.transform.SetParent(body.transform, false);
		skeleton.AddComponent<SkeletonAnimation>();
	}

	// A battle: the game system is found by name ("GameSystem").
	static void Battle()
	{
		new GameObject("drawAfter").transform.SetParent(UIRoot(), false);  // damage labels go under it
		var system = new GameObject("GameSystem");
		system.SetActive(false);  // wired before any part wakes, as a scene load does
		GameSystem_LinkMatch core = (GameSystem_LinkMatch)system.AddComponent(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Game_PVP" ? typeof(PVP_LinkMatch) : UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Game_GuildRaid" ? typeof(GuildRaidGameCore) : GameEngine_Battle.BattleManager.GetCurrentBattle().IsCoopBattle ? typeof(Coop_LinkMatch) : typeof(GameSystem_LinkMatch));  // the PvP and raid scenes hold their own, a co-op battle its co-op system
		BattleScene(core);
		// The board's blocks: a prefab for each of the four colours and for each special block,
		// a sprite with its Block.
		core._blocksPrefab = new[] { "Red", "Blue", "Green", "Yellow" }.Select(colour => BattleBlock((GameObject)Resources.Load("Prefabs/PuzzleGame/Blocks/" + colour))).ToArray();
		foreach (GameObject special in new[] { core._ColorSwitcher_BlockPrefab, core._1LineDestroy_BlockPrefab, core._2LineDestroy_BlockPrefab, core._3LineDestroy_BlockPrefab, core._Heal1_BlockPrefab, core._Bomb1_BlockPrefab, core._Thunder1_BlockPrefab })
			BattleBlock(special);
		// A death rune that an enemy's skill places: an enemy block whose skeleton plays its entry.
		GameObject death = (GameObject)Resources.Load("Prefabs/PuzzleGame/Blocks/Death");
		BattleLoaded<UISprite>(death);
		BattleEmpty(BattleLoaded<EnemyBlock>(death), "blockLock");
		if (death.GetComponentInChildren<SkeletonAnimation>(true) == null) BattleChild<SkeletonAnimation>(death.transform, "SkeletonAnimation");
		BattleLoaded<UISprite>((GameObject)Resources.Load("Prefabs/PuzzleGame/Blocks/BlockEditingIndicator"));  // each block's mark while a skill lets the player pick it
		BattleGodBall(core.godball);
		BattleLoaded<ConnectLines>(core.prefabConnect);  // the line between two linked blocks
		BattleLoaded<UISprite>(core.prefabWin); BattleLoaded<UISprite>(core.prefabLose);  // the win and lose banners, each a sprite
		// The team's icons under the board: each a sprite that takes touches, with its controller.
		BattleLoaded<UISprite>(core._petIconPrefab);
		BattleLoaded<BoxCollider>(core._petIconPrefab);
		PetIconController_v2 icon = BattleLoaded<PetIconController_v2>(core._petIconPrefab);
		BattleField<UILabel>(icon, "_skillCDLabel").text = "0";  // the skill's turns, counted down from the prefab's 0
		BattleLoaded<TweenAlpha>(icon._petSkillReadyMask.gameObject);  // the mask pulses when the skill is ready
		// A long press on an icon shows its pet's detail.
		BattleLoaded<JalleVel.NGUI_Editor.Interaction.SymeniaEventTrigger>(core._petIconPrefab).onLongPress.Add(new EventDelegate(() => UIEventTrigger.current.GetComponent<PetIconController_v2>().iconStartLongPressed()));
		// A damage number: its own label, rising and fading along the prefab's curves.
		FlyDamage damage = BattleLoaded<FlyDamage>(core.prefabDamageLabel);
		if (damage.label != null) Object.DestroyImmediate(damage.label.gameObject);
		damage.label = BattleLoaded<UILabel>(core.prefabDamageLabel);
		damage.curveMove = damage.curveFadeIn = damage.curveFadeOut = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
		// The result page the battle's end opens; its event point icon sits in a cell of the
		// currency grid (the cell is hidden when the battle gives no event points).
		ResultPage result = BattleLoaded<ResultPage>(core.prefabResultPage);
		result.addPVPScoreObj.SetActive(false); result._pvpRankObj.SetActive(false);  // a PvP result's score and rank, which it shows
		result.eventPointIcon.transform.SetParent(BattleChild<UIWidget>(result.currencyGrid.transform, "EventPoint").transform, false);
		// The loser's suggestions (summon, power up) sit in the suggestion block, which a win hides.
		result.btnSuggestSummon.transform.SetParent(result._suggestionObj.transform, false);
		result.btnSuggestPowerUp.transform.SetParent(result._suggestionObj.transform, false);
		// Each reward the answer gives is a reward icon: an item's sprite on its root, a pet's on its pet icon.
		BattleEmpty(result, "_itemIconPrefab");
		result._itemIconPrefab = (GameObject)Resources.Load("Prefabs/Common/RewardIconPrefab");
		BattleLoaded<UI2DSprite>(result._itemIconPrefab);
		RewardIconController rewardIcon = BattleLoaded<RewardIconController>(result._itemIconPrefab);
		if (rewardIcon.petIcon.GetComponent<UIWidget>() == null) rewardIcon.petIcon.gameObject.AddComponent<UISprite>();
		// A won tower floor's reward cards: each card's face holds its reward's icon and name; its
		// tweens end as the prefab wires them (a collected card is shuffled back, a card back in its
		// place ends its turn).
		CardReward card = result.cardController.cardPrefab;
		BattleEmpty(card, "rewardIcon");
		card.rewardIcon = BattleChild<RewardIconController>(card.frontSprite.transform, "RewardIcon");
		BattleLoaded<UI2DSprite>(card.rewardIcon.gameObject);
		card.rewardIcon.petIcon.gameObject.AddComponent<UISprite>();
		card.rewardNameLabel.transform.SetParent(card.frontSprite.transform, false);
		card.backSprite.gameObject.SetActive(false);  // a card shows its face first
		card.collectTween.onFinished.Add(new EventDelegate(() => UITweener.current.GetComponentInParent<CardReward>().ShuffleCard()));
		card.shuffleTween.onFinished.Add(new EventDelegate(() => UITweener.current.GetComponentInParent<CardReward>().AnimationFinish()));
		// The dots that run along a link: each a sprite.
		BattleLoaded<UISprite>(core.groupDots.flyPrefab);
		BattleLoaded<PathFlyDot>(core.groupDots.flyPrefab);
		system.SetActive(true);
	}

	// The god's skill ball: its skill branch (a skeleton that plays its entry, the skill's icon and
	// its loader, the fill bar) and the branch's tip (the skill's name, description and the runes
	// each colour still needs).
	static void BattleGodBall(StrategyBall ball)
	{
		PrimarySkillBranch branch = ball.primaryBranch;
		branch.SkeletonAni = BattleChild<SkeletonAnimation>(branch.transform, "SkeletonAnimation");
		UITexture icon = BattleChild<UITexture>(branch.transform, "Icon");
		branch.IconObj = icon.gameObject;
		branch.iconLoader = BattleLoaded<ImageFromFile>(branch.IconObj);
		branch.iconLoader.ui1 = icon;
		branch.bar = BattleChild<UISprite>(branch.transform, "bar");
		branch.ballTips = BattleChild<GodBallTips>(branch.transform, "GodBallTips");
		branch.ToolTipObj = branch.ballTips.gameObject;
		BattleLoaded<UIWidget>(branch.ToolTipObj);
		foreach (string label in new[] { "name", "description", "runeR", "runeB", "runeG", "runeY" })
			typeof(GodBallTips).GetField(label).SetValue(branch.ballTips, BattleChild<UILabel>(branch.ballTips.transform, label));
		branch.IconObj.SetActive(false);  // both show while the ball is pressed
		branch.ToolTipObj.SetActive(false);
	}

	// The parts of the battle scene, wired as the scene file wires them.
	static void BattleScene(CoreGameSystem core)
	{
		// The board flashes its blocks (a component the board carries).
		BattleLoaded<BlocksFlashing>(core.blocks.gameObject);
		// What the game sets while it plays (the message box and popups it shows, the gods it
		// places) starts empty; a normal battle has no chat (coop's).
		foreach (string played in new[] { "showMsgBox", "_skillAlert", "_petBattleDetailPopup", "_godPet", "_enemyGodPet", "godSkill", "chatMessager", "_PetHoldPlayers", "_PetHoldEnemys" })
			BattleEmpty(core, played);
		BattleEmpty(core.petZoom, "pet");
		PausePage pause = BattleLoaded<PausePage>(BattleField<GameObject>(core, "_pausePageObj"));
		// The pause page's three mission slots in its mission box: each a description and a crown.
		for (int i = 0; i < pause.missionGroup.Length; i++)
		{
			pause.missionGroup[i] = BattleChild<UIWidget>(pause.missionBox.transform, "Mission" + (i + 1));
			pause.missionDesc[i] = BattleChild<UILabel>(pause.missionGroup[i].transform, "missionDesc");
			pause.missionCrown[i] = BattleChild<UISprite>(pause.missionGroup[i].transform, "missionCrown");
		}
		// The top field: the battle's background, before which the waves come on.
		BattleLoaded<Field>(core._top_field.gameObject);
		new GameObject("BattleBackground").transform.SetParent(core._top_field.transform, false);
		BattleLoaded<Animator>(core._stageLabel.gameObject);  // the wave label plays its entry
		BattleLoaded<UISprite>(core.ui.btnChat);  // the co-op chat button, greyed and shut while a skill plays
		BattleLoaded<BoxCollider>(core.ui.btnChat);
		core.ui.cutScene.curve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);  // a skill's cut-in slides the pet across
		// The modes wait inactive until the battle picks its own. A block's destroy effect is a
		// skeleton that plays once; the battle hides the effect when it has played, for reuse.
		foreach (BattleMode mode in core.GetComponentsInChildren<BattleMode>(true))
		{
			mode.gameObject.SetActive(false);
			GameObject effect = mode.Prefabs != null ? mode.Prefabs.blockDestroy : null;
			if (effect != null && effect.GetComponentInChildren<SkeletonAnimation>(true) == null)
				BattleChild<SkeletonAnimation>(effect.transform, "SkeletonAnimation");
		}
		BattleWire(core.gameObject, core, core.blocks, core.ui);
	}

	// Every part of the scene that names one of the scene's wholes (a battle mode's game system,
	// the flashing's board) names that one; the blank copies the parts were given go.
	static void BattleWire(GameObject scene, params Component[] wholes)
	{
		var strays = new HashSet<GameObject>();
		foreach (Component part in scene.GetComponentsInChildren<Component>(true))
			for (System.Type t = part.GetType(); t != null && t.Assembly == typeof(CoreGameSystem).Assembly; t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!(f.GetValue(part) is Component other) || wholes.Contains(other)) continue;
					Component whole = wholes.FirstOrDefault(w => w.GetType().IsInstanceOfType(other) || other.GetType().IsInstanceOfType(w));
					if (whole == null) continue;
					strays.Add(other.gameObject);
					f.SetValue(part, f.FieldType.IsInstanceOfType(whole) ? whole : null);
				}
		foreach (GameObject stray in strays)
			Object.DestroyImmediate(stray);
	}

	static T BattleField<T>(Component part, string field)
	{
		return (T)part.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(part);
	}

	// A field that the scene leaves empty (the game fills it as it plays).
	static void BattleEmpty(Component part, string field)
	{
		FieldInfo f = part.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		object blank = f.GetValue(part);
		if (blank is Component c) Object.DestroyImmediate(c.gameObject);
		else if (blank is GameObject go) Object.DestroyImmediate(go);
		f.SetValue(part, null);
	}

	static GameObject BattleBlock(GameObject prefab)
	{
		BattleLoaded<UISprite>(prefab);
		BattleEmpty(BattleLoaded<Block>(prefab), "blockLock");  // a lock the board puts on it
		return prefab;
	}

	static T BattleChild<T>(Transform parent, string name) where T : Component
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent, false);
		return go.AddComponent<T>();
	}

	static T BattleLoaded<T>(GameObject go) where T : Component
	{
		return go.GetComponent<T>() ?? go.AddComponent<T>();
	}
}
