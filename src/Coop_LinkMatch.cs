/*
 * Runs a cooperative battle in which up to four seats share one board over a socket connection, on
 * top of the single-player link-match system it extends. Each incoming socket event goes through
 * GetJson and then RestoreLost, which puts packages in id order, asks for any that are missing and
 * marks stale ones in droppedPackages before a handler changes the game state. Broadcasts that
 * must wait for a particular state are parked in signal fields and wait lists, and Update drains
 * them through UpdateMessage while also running the turn timer and a heartbeat. Outgoing actions
 * build a node with CreateBoardcastJson or CreateCoopJson and pass it to Coop_Boardcast. On
 * errors, kicks, a board mismatch or a disconnect, SwitchToCoopSingle gives every seat to the
 * local player and the battle goes on offline.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using SocketIO;
using SimpleJSON;

public class Coop_LinkMatch : GameSystem_LinkMatch
{
	[HideInInspector]
	public float sceneEntryTime;
	
	/// <summary>
	/// Replace broadcasts from other players, kept sorted by their "i" field and applied by
	/// UpdateMessage only while playing or swapping blocks.
	/// </summary>
	public List<JSONObject> waitReplace = new List<JSONObject>();
	/// <summary>
	/// Purify broadcasts from other players, kept sorted by "i" and applied under the same state
	/// rule as waitReplace.
	/// </summary>
	public List<JSONObject> waitPurify = new List<JSONObject>();
	public int signalPointer;
	public int signalLast;
	/// <summary>
	/// Holds only the newest broadcast of this kind by "i" (see IsNewer), and UpdateMessage
	/// consumes it once the state allows.
	/// </summary>
	public JSONObject signalSelectEnemy;
	public JSONObject signalTurnTimer;
	public JSONObject signalLinking;
	/// <summary>
	/// Payload of the last destroy_blocks event, parked by OnDestroyBlocks and applied once the
	/// server reports GAME_DESTROYING_BLOCK; DestoryBlocksAction sets it back to null.
	/// </summary>
	public JSONObject waitDestroy;
	public JSONObject waitSkill;
	/// <summary>
	/// Per-seat flags raised by clientDone broadcasts. The host waits for all four in
	/// Coop_PlayTurn_WaitMembersDoneProcess, and they are cleared again for the next turn.
	/// </summary>
	public bool[] waitDone = new bool[4];
	/// <summary>
	/// Set by a hostDone broadcast; WaitHostDoneAndNoticeImDone waits on it before a client reports
	/// clientDone.
	/// </summary>
	public bool waitHostDone;
	public UIWidget coopPetGourp;
	/// <summary>
	/// Serialized form of the last linking path that was sent, so Coop_Linking sends a path only
	/// when it changes; it is reset after each destroy so the next path is always sent.
	/// </summary>
	public string lastLink = string.Empty;
	public UIWidget[] coopPetsHolder = new UIWidget[4];
	
	public UILabel[] coopPetsName = new UILabel[4];
	protected Coroutine[] coopPetsMover = new Coroutine[4];
	/// <summary>
	/// coopPetsSeat[h] is the display slot that icon holder h currently sits in, and coopPetsPosX
	/// gives the x position of each of the four slots.
	/// </summary>
	protected int[] coopPetsSeat = new int[] { 0, 1, 2, 3 };
	protected float[] coopPetsPosX = new float[] { 10f, 166f, 254f, 342f };

	public UISprite[] coopLagIcon = new UISprite[4];
	public bool[] coopLagReady = new bool[4];

	/// <summary>
	/// User ids no longer in the session. Once the local id is in this list OnBoardcast ignores
	/// every broadcast, and Coop_Kick does not announce an id that is already listed.
	/// </summary>
	public List<string> coopKicked = new List<string>();
	public Dictionary<string, long> coopUnix = new Dictionary<string, long>();

	/// <summary>
	/// Time of the last heartbeat; Update sends a new one when three or more seconds have passed.
	/// </summary>
	public float lastAlive = 0;
	/// <summary>
	/// Next package id this client expects. RestoreLost sets it to the handled id plus one, and
	/// while it is zero HasLost reports no gap.
	/// </summary>
	public int coopPackId = 0;
	/// <summary>
	/// Non-null while a range request for missing packages is running, so only one runs at a time.
	/// </summary>
	public Coroutine coopRestoreLost;
	
	/// <summary>
	/// coopTimer counts down the current turn in seconds. coopHostTimer starts coopOverWait seconds
	/// later and, when it runs out, the host shows who has not joined.
	/// </summary>
	public float coopTimer;
	public float coopHostTimer;
	/// <summary>
	/// Turn timeouts left before the local player kicks themself; it is set from
	/// Config.kickSelfAfterNoAction and decremented in UpdateTimer.
	/// </summary>
	public int coopOverChance;
	public bool coopTimeOver;
	public UILabel coopTimeClock;
	public UISprite coopTimeInfinite;
	/// <summary>
	/// Set by ResponseFail when a server request fails and not excused; while set, the host skips
	/// the round-end log.
	/// </summary>
	public bool coopError;

	public CoopNotice coopNotice;
	/// <summary>
	/// Asks Update to show the turn notice once, the next time the state is GAME_PLAYING with no
	/// message box open.
	/// </summary>
	public bool needNotice;
	
	public UIWidget coopChat;

	/// <summary>
	/// Revival ask and answer broadcasts received before the game ended; UpdateMessage runs them
	/// once _gameEnd is set.
	/// </summary>
	public JSONObject signalAskReborn;
	public JSONObject signalAnsReborn;

	/// <summary>
	/// Enemy snapshot taken when a round starts, later sent as "oldwaves" in the round-end log.
	/// </summary>
	public SimpleJSON.JSONArray logLastRound;
	
	/// <summary>
	/// Maps socket event names to handlers. MapSocket registers each pair on the socket, and
	/// OnRestoreLost uses it to run a recovered package through its original handler.
	/// </summary>
	private Dictionary<string, Action<SocketIOEvent>> socketTable = new Dictionary<string, Action<SocketIOEvent>>();
	/// <summary>
	/// Events that RestoreLost found older than coopPackId; each handler removes its own event from
	/// this set and stops if it was present.
	/// </summary>
	private HashSet<JSONObject> droppedPackages = new HashSet<JSONObject>();

	/// <summary>
	/// Makes MapSocket register handlers only once; DestroySocketImmediate clears it.
	/// </summary>
	public bool mapSocket;
	private bool justSingle = false;
	/// <summary>
	/// Remaining-move count seen by the last AfterMoveEnd, used to tell a repeated call for the
	/// same move from a new one.
	/// </summary>
	private int lastMoveStep = -1;
	private Coroutine coLinking;
	private Coroutine coSelectEnemy;
	/// <summary>
	/// Non-null while SwitchSingle runs, which stops SwitchToCoopSingle from starting it twice.
	/// </summary>
	private Coroutine coSwitchSingle;
	
	public bool rejoinWaiting;
	public bool rejoinSuccess;
	
	#region Base Life Cycle
	
	/// <summary>
	/// In a coop battle, records the scene entry time, clears the battle chat channel and sets up
	/// host, membership and timer state after the base start has loaded the battle.
	/// </summary>
	protected override IEnumerator Start()
	{
		GameEngine_Battle.BattleObject battle = GameEngine_Battle.BattleManager.GetCurrentBattle();
		yield return StartCoroutine(base.Start());
		sceneEntryTime = Time.timeSinceLevelLoad;
		
		if(IsCoopBattle) {
			ChatSocket.Instance[ChatSocket.ChatType.Battle].Clear();
		}
		
        if (battle.IsCoopBattle)
        {
			hostId = battle.coopHostId;
			// isOwner and isHost are true only when the battle's host id is the local user's id.
			isOwner = isHost = hostId.Equals(me.UserID);
			
			shouldShareGameBoard = battle.IsCoopBattle;
			// The local user starts in INIT and moves to JOINED when the server reports the join.
			coopMembers[me.UserID] = BattleUserState.INIT;
			coopUnix[me.UserID] = 0;
			
			if (isHost) {
				// Only the host runs HostPrepare, so the host owns the first turn and marks bot
				// seats as joined.
				HostPrepare();
			}
			
			coopTimer = Config.coopTimeLimit;
			// Number of turn timeouts allowed before UpdateTimer kicks the local player.
			coopOverChance = Config.kickSelfAfterNoAction;
			
			if (coopTimeClock != null) {
				coopTimeClock.text = Mathf.CeilToInt(coopTimer).ToString();
			}
			
			coopNotice.gameObject.SetActive(true);
			
			// The chat widget is hidden when the coop mode has auto battle turned on.
			coopChat.gameObject.SetActive(!modeCoop.EnableAutoBattle);
        }
	}
	
	/// <summary>
	/// Seat 0 is the host's and is never a bot. Seats 1 to 3 copy the battle's bot flags, and each
	/// bot's member id is marked JOINED at once with a zero coopUnix entry, because no join event
	/// is expected for it.
	/// </summary>
	void HostPrepare() {
		GameEngine_Battle.BattleObject battle = GameEngine_Battle.BattleManager.GetCurrentBattle();
		coopNextPly = 0;
		coopNextUid = me.UserID;
		coopIsMyTurn = true;
		coopIsBot[0] = false;
		for (int i = 1; i < 4; i++) {
			coopIsBot[i] = battle.coopBot[i];
			if (coopIsBot[i]) {
				string who = battle.coopMembers[i];
				coopMembers[who] = BattleUserState.JOINED;
				coopUnix[who] = 0;
			}
		}
	}
	
	/// <summary>
	/// In a coop battle, builds _myTeam from the battle's coop god and coop pets so that
	/// base.loadBattleData works on the shared four-seat team rather than the local saved team.
	/// </summary>
	protected override void loadBattleData()
	{
		if (IsCoopBattle) {
			GameEngine_Battle.BattleObject battle = GameEngine_Battle.BattleManager.GetCurrentBattle();
			hostId = battle.coopHostId;
			isOwner = isHost = hostId.Equals(me.UserID);

			_myTeam = new PlayerBattleTeam();
			if (battle.coopGod != null) {
				_myTeam.GodList.Add(battle.coopGod);
			}
			foreach (var pet_data in battle.coopPets) {
				_myTeam.PetList.Add(pet_data);
			}
		}
		base.loadBattleData();
	}

	/// <summary>
	/// In a coop battle, builds the four seat pets and their icons, applies god, guild, kizuna and
	/// restriction bonuses, waits for the pets to be alive, then totals team HP and writes the
	/// player section of gameLog. Other battles use the base version.
	/// </summary>
	protected override IEnumerator createPlayerPets()
	{
		GameEngine_Battle.BattleObject battle = GameEngine_Battle.BattleManager.GetCurrentBattle();
		if (IsCoopBattle)
		{
			modeCoop.SetupPetsPosition(4);
			if (_PetHoldPlayers == null)
			{
				// The player-side holder is created only once and parented under the pet panel
				// with an identity local transform.
				_PetHoldPlayers = new GameObject("Player Side", new Type[] { typeof(UIWidget) });
				_PetHoldPlayers.layer = 27;
				_PetHoldPlayers.transform.SetParent(_PetHoldPanel.transform);
				_PetHoldPlayers.transform.localPosition = Vector3.zero;
				_PetHoldPlayers.transform.localRotation = Quaternion.identity;
				_PetHoldPlayers.transform.localScale = Vector3.one;
			}
			// The normal pet grid is hidden; the coop icon group stays hidden until PetGridMoveIn
			// shows it.
			_playerPetsGrid.gameObject.SetActive(false);
			coopPetGourp.gameObject.SetActive(false);

			Shader shader = Shader.Find("Unlit/Transparent Colored Additive");
			
			// Serial of seat 0's pet, used as the owned-pet entry for any empty seat.
			string ownerTag = battle.coopPets[0].SerialId;
			var ownerData = SimpleJSON.JSON.Parse("{}");
			var allPets = SimpleJSON.JSON.Parse("{}");
			var allGod = SimpleJSON.JSON.Parse("{}");
			
			List<GameEngine_Battle.PetRestriction> restrictions = new List<GameEngine_Battle.PetRestriction>();
			if(battle != null)
			{
				restrictions = battle.getPetRestrictions();
			}
			float addGodHp = 0;
			float addGodAtk = 0;
			float addGodRhp = 0;
			// Each god stat is included only when its Config flag allows it. The raw values go
			// into allGod for the log and are then scaled by the level percent; for example, hpMax
			// 1000 with p 0.2 logs 1000 and gives each pet 200 extra HP.
			if (_godPet != null && this.Mode.HasGodAbiliy) {
				BattleAbility ab = _godPet.Ability;
				if (Config.godHPInTeam) 
				{
					addGodHp += ab.hpMax;
				}
				if (Config.godATKInTeam) 
				{
					addGodAtk += ab.atk;
				}
				if (Config.godRecoverInTeam) 
				{
					addGodRhp += ab.rhp;
				}
				
				float p = Config.godInTeamPercent((int)_godPet.GodData.currentLv);
				allGod["id"] = new SimpleJSON.JSONData(_godPet.GodData.pet_id);
				allGod["lv"] = new SimpleJSON.JSONData((int)_godPet.GodData.currentLv);
				allGod["pc"] = new SimpleJSON.JSONData(p);
				allGod["hp"] = new SimpleJSON.JSONData(addGodHp);
				allGod["rhp"]     = new SimpleJSON.JSONData(addGodRhp);
				allGod["atk"]     = new SimpleJSON.JSONData(addGodAtk);
				
				addGodHp  = addGodHp  * p;
				addGodAtk = addGodAtk * p;
				addGodRhp = addGodRhp * p;
			}
			
			
			// An empty seat takes seat 0's queue owner and an icon of seat 0's pet, but no pet
			// object. A filled seat owned by the local user adds its serial to coopOwnedPet.
			for (int idx = 0; idx < 4; idx++) {
				GameEngine_Pet.PetSerializedData_v2 petData = battle.coopPets[idx];
				if (petData == null) {
					coopQueue[idx] = coopQueue[0];
					coopOwnedPet.Add(ownerTag);
					CreateCoopIcon(shader, battle.coopPets[0], idx);
					continue;
				}
				string who = coopQueue[idx];
				if (who == me.UserID) {
					coopOwnedPet.Add(petData.SerialId);
				}
				// The for variable is shared by every iteration, so the callback captures this
				// copy; otherwise a callback run later would see the final loop value.
				int index = idx;
				createPetPanelObject(petData, true, (PetPanel value) => {
					PetPanel petCurrent = value;
					petCurrent.transform.parent = _PetHoldPlayers.transform;
					
					Vector3 pos = this.Mode.GetPlayerPosition(index);
					petCurrent.setStandByPostion(pos);
					
					Pet currentPetObject = petCurrent._petObject.GetComponent<Pet>();
					
					currentPetObject.core = this;
					currentPetObject.petEntryRound = (int)this.Mode.roundTotal;
					currentPetObject.petEntryMove  = (int)this.Mode.moveTotal;
					currentPetObject.transform.localScale = petScale;
					currentPetObject.listIndex = index;
					currentPetObject._tag = index;
					currentPetObject.setIsEnemy(false);
					_playerPets.Add(currentPetObject);
					
					// Snapshot of the base stats taken before guild, kizuna and restriction
					// changes are applied.
					currentPetObject.DataAbility = new PetAbility() {
						hp = currentPetObject.Ability.hpMax,
						atk = currentPetObject.Ability.atk,
						rhp = currentPetObject.Ability.rhp,
					};
					
					currentPetObject.GuildAbility = new PetAbility();
					// Guild entries hold a percentage of the pet's base stat for each key the
					// switch recognises; other keys are ignored. For example, a value of 10 on
					// hpMax 2000 adds 200 HP. The result is added to Ability and also recorded in
					// GuildAbility.
					if (battle.coopGuild.ContainsKey(who) && battle.coopGuild[who] != null) {
						SimpleJSON.JSONNode guildData = battle.coopGuild[who];
						float guildHP = 0;
						float guildAtk = 0;
						float guildRhp = 0;
						foreach (string key in guildData.Keys) {
							switch (key) {
								case "\x33" :
									guildHP += currentPetObject.Ability.hpMax * guildData[key].AsFloat / 100f;
									break;
								case "\x34" :
									guildRhp += currentPetObject.Ability.rhp * guildData[key].AsFloat / 100f;
									break;
								case "\x35":
									guildAtk += currentPetObject.Ability.atk * guildData[key].AsFloat / 100f;
									break;
								default :
									break;
							}
						}
						
						currentPetObject.Ability.hpMax += guildHP;
						currentPetObject.Ability.atk += guildAtk;
						currentPetObject.Ability.rhp += guildRhp;
						currentPetObject.GuildAbility.hp  += guildHP;
						currentPetObject.GuildAbility.atk += guildAtk;
						currentPetObject.GuildAbility.rhp += guildRhp;
					}
					
					currentPetObject.BubbyAbility = new PetAbility();
					// Active kizuna bonds for this pet's serial are loaded, and each bond that has
					// an affect applies its value to the pet.
					if (battle.coopKizuna.ContainsKey(petData.SerialId) && battle.coopKizuna[petData.SerialId] != null) {
						currentPetObject.kizunaOpen = true;
						currentPetObject.kizuna.Clear();
						currentPetObject.kizuna.AddRange(KizunaManager.GetActive(battle.coopKizuna[petData.SerialId] as SimpleJSON.JSONArray));
						foreach (Kizuna.Battle activeKizuna in currentPetObject.kizuna)
						{
							if (activeKizuna != null && activeKizuna.affect != null)
							{
								activeKizuna.affect.AffectTo(currentPetObject, activeKizuna.value);
							}
						}
					}
					if (currentPetObject.PetData != null)
					{
						// Each restriction that matches the pet either scales every stat by 1 -
						// param/100 (param 30 gives ×0.7) or adds param to the skill cooldown.
						foreach(GameEngine_Battle.PetRestriction restriction in restrictions)
						{
							if(GameEngine_Battle.PetRestrictionHelper.isAffectPet(restriction, currentPetObject.PetData))
							{
								switch(GameEngine_Battle.PetRestrictionHelper.getRestrictionType(restriction))
								{
									case GameEngine_Battle.PetRestrictionType.ColorStatModify:
									case GameEngine_Battle.PetRestrictionType.ClanStatModify:
										currentPetObject.Ability.multiply(1-(restriction.param/100f));
										break;
									case GameEngine_Battle.PetRestrictionType.ColorCDMOdify:
									case GameEngine_Battle.PetRestrictionType.ClanCDModify:
										currentPetObject.runtimeSkill.AddExtraCD(restriction.param);
										break;
								}
							}
						}
					}
					// Adds the scaled god share computed above to the pet's GodAbility, with hp
					// and hpMax given the same value.
					BattleAbility Ability_0 = currentPetObject.GodAbility;
					BattleAbility Ability_1 = currentPetObject.GodAbility;
					Ability_0.hp = Ability_1.hpMax = Ability_1.hpMax + addGodHp;
					currentPetObject.GodAbility.atk += addGodAtk;
					currentPetObject.GodAbility.rhp += addGodRhp;
					// The collider matches the sprite size so that the long-press trigger covers
					// the whole pet.
					BoxCollider _callObjectCollider = petCurrent._petObject.AddComponent<BoxCollider>();
					_callObjectCollider.size = new Vector3(currentPetObject.GetComponent<UISprite>().width, currentPetObject.GetComponent<UISprite>().height, 0);
					
					var _callObjectTrigger = petCurrent._petObject.AddComponent<JalleVel.NGUI_Editor.Interaction.SymeniaEventTrigger>();
					EventDelegate onLongPressedEvent = new EventDelegate(this, "onPetLongpressed");
					onLongPressedEvent.parameters[0] = new EventDelegate.Parameter(currentPetObject);
					_callObjectTrigger.onLongPress.Add(onLongPressedEvent);
					
					currentPetObject.battleIcon = CreateCoopIcon(shader, petData, index);
				});
			}
			
			// Names longer than five characters are cut to five and given "..."; "Warrior" becomes
			// "Warri...".
			Func<string, string> Rename = name => name.Length <= 5 ? name : name.Remove(5) + "...";
			// Seat labels follow the key order of coopNames. Two members alternate A,B,A,B and
			// three wrap A,B,C,A; any other count leaves the labels unchanged.
			List<string> uids = new List<string>(_currentBattle.coopNames.Keys);
			if (uids.Count == 2) {
				coopPetsName[0].text = Rename(_currentBattle.coopNames[uids[0]]);
				coopPetsName[1].text = Rename(_currentBattle.coopNames[uids[1]]);
				coopPetsName[2].text = Rename(_currentBattle.coopNames[uids[0]]);
				coopPetsName[3].text = Rename(_currentBattle.coopNames[uids[1]]);
			} else if (uids.Count == 3) {
				coopPetsName[0].text = Rename(_currentBattle.coopNames[uids[0]]);
				coopPetsName[1].text = Rename(_currentBattle.coopNames[uids[1]]);
				coopPetsName[2].text = Rename(_currentBattle.coopNames[uids[2]]);
				coopPetsName[3].text = Rename(_currentBattle.coopNames[uids[0]]);
			} else if (uids.Count == 4) {
				coopPetsName[0].text = Rename(_currentBattle.coopNames[uids[0]]);
				coopPetsName[1].text = Rename(_currentBattle.coopNames[uids[1]]);
				coopPetsName[2].text = Rename(_currentBattle.coopNames[uids[2]]);
				coopPetsName[3].text = Rename(_currentBattle.coopNames[uids[3]]);
			}
			
			foreach (Pet p in GetPlayerTeam(true)) {
				p.RestoreSkillCD();
			}
			
			// Waits up to 30 frames for every player pet to report alive, then logs each pet's
			// state if the limit was reached and goes on anyway.
			int retry = 30;
			while (!_playerPets.All(p => p.IsAlive()) && retry > 0) {
				retry--;
				yield return new WaitForEndOfFrame();
			}
			if (retry <= 0) {
				string dbg = string.Empty;
				foreach (var p in _playerPets) {
					dbg += "pet: " + p.PetData.SerialId + "->alive: " + p.IsAlive() + "\n";
				}
				Debug.LogErrorFormat("CreatePlayer pet error : \n{0}", dbg);
			}
			// Passive skills are applied before the HP totals, so the max HP read below already
			// includes them.
			CheckPassiveSkills(true);
			float petTotalHP = 0;
			// Each pet's stats go into allPets keyed by serial (skill 0 when it has none), its HP
			// is set to its max, and that max is added to the team total shown on the HP bar.
			foreach (var pet in GetPlayerTeam(true)) {
				BattleAbility info = pet.Ability;
				
				var petData = SimpleJSON.JSON.Parse("{}");
				petData["hp"] = new SimpleJSON.JSONData(info.hp);
				petData["rhp"] = new SimpleJSON.JSONData(info.rhp);
				petData["atk"] = new SimpleJSON.JSONData(info.atk);
				if (pet.runtimeSkill.HasSkill) {
					petData["skill"] = new SimpleJSON.JSONData(pet.runtimeSkill.skill.SkillID);
				} else {
					petData["skill"] = new SimpleJSON.JSONData(0);
				}
				allPets[pet.PetData.SerialId] = petData;
				
				float hp = pet.GetMaxHP(true);
				pet.setHP(hp);
				petTotalHP += hp;
			}
			
			Mode.SetPlayerHP(Mathf.FloorToInt(petTotalHP), true);
			
			ownerData["player_hp"] = new SimpleJSON.JSONData(Mode.GetPlayerHPMax(true));
			ownerData["player_pet"] = allPets;
			ownerData["player_god"] = allGod;
			
			gameLog["player"] = ownerData;
			var box = this.currentMode.ui.playerHpBar;
			if (box != null) {
				box.Set(Mathf.FloorToInt(petTotalHP), Mathf.FloorToInt(petTotalHP));
			}
			// When pets are set to move in, the holder starts 400 units to the left.
			if (Config.battlePetMoveIn) {
				_PetHoldPlayers.transform.localPosition = new Vector3(-400, 0, 0);
			}
			// Ends here so the base pet creation does not also run for a coop battle.
			yield break;
		}
		
		yield return StartCoroutine(base.createPlayerPets());
	}
	
	/// <summary>
	/// Creates seat index's icon under its holder at 85×85, wires click and long press, and anchors
	/// the seat's name label to the icon, from its left to its right edge and from 1 below to 19
	/// above its top edge.
	/// </summary>
	PetIconController_v2 CreateCoopIcon(Shader shader, GameEngine_Pet.PetSerializedData_v2 petData, int index) {
		var icon = Instantiate(_petIconPrefab);
		icon.name = petData.pet_id;
		icon.transform.parent = coopPetsHolder[index].transform;
		icon.transform.localPosition = Vector3.zero;
		icon.transform.localScale = Vector3.one;
		icon.GetComponent<UIWidget>().width = 85;
		icon.GetComponent<BoxCollider>().size = new Vector3(85, 85, 0);

		var fly = icon.GetComponent<PetIconController_v2>();
		fly._iconClicked = new PetIconController_v2.IconClickedDelegate(onPetIconClicked);
		fly.longPressed  = new PetIconController_v2.LongPressDelegate(onPetIconLongpressed);
		fly.setupIcon(petData, PetIconController_v2.Mode.BattleIcon);

		NGUITools.AddMissingComponent<SkillReadyLightControl>(coopPetGourp.gameObject).Add(fly._petSkillReadyMask);
		
		fly.Tag = index;
		fly.SetAttackChargeValue(0);
		fly.rarity.gameObject.SetActive(false);
		
		// Empty seats reuse seat 0's pet, so a serial can get a second icon. The first icon stays
		// registered in _petIconControllers, and any later one hides its skill-ready mask and
		// cooldown group.
		if (_petIconControllers.ContainsKey(petData.SerialId)) {
			fly._petSkillReadyMask.gameObject.SetActive(false);
			fly.skillCdGroup.SetActive(false);
		} else {
			_petIconControllers[petData.SerialId] = fly;
		}

		var name = coopPetsName[index];
		name.leftAnchor.target   = name.rightAnchor.target  = name.bottomAnchor.target = name.topAnchor.target = icon.transform;
		name.leftAnchor.Set(0, 0);
		name.rightAnchor.Set(1, 0);
		name.bottomAnchor.Set(1, -1);
		name.topAnchor.Set(1, 19);
		name.updateAnchors = UIRect.AnchorUpdate.OnUpdate;
		
		if (shader != null) {
			fly._petSkillReadyMask.shader = shader;
		}
		fly._petSkillReadyMask.GetComponent<UITweener>().enabled = false;
		return fly;
	}
	
	protected override void OnbattleDataFinishedLoading()
	{
		base.OnbattleDataFinishedLoading();
		// Clears the lag indicators once battle data has loaded.
		HideLag();
	}
	
	/// <summary>
	/// For coop or guild boss battles with a socket, the host (or any guild boss client) sends the
	/// last wave's per-pet damage and heal with the enemy snapshot. waitRoundEndPassToServer stays
	/// true until the round-end response arrives, unless nothing was sent.
	/// </summary>
	protected override void sendRoundEndLogData ()
	{
		if(_isCoopMode || IsGuildBoss)
		{
			// Nothing is logged after switching to single play.
			if (switchToSingle) 
			{
				return;
			}
			waitRoundEndPassToServer = hasSocket && !switchToSingle;
			if (hasSocket) {
				if (isHost || IsGuildBoss) {
					if (!coopError && logLastRound != null) {
						// Mode.wave is 1-based: for wave 2, i is 1 and wave_id is sent as 1.
						int roundId = (int)Mode.wave;
						
						int i = roundId - 1;
						long total = 0;
						
						SimpleJSON.JSONNode allDamage = _damageLogProtectionData[i];
						SimpleJSON.JSONNode waves = SimpleJSON.JSON.Parse("[]");
						// Each pet's wave damage and heal are copied into the report, added to its
						// running totals and then reset to zero, so the next wave starts from
						// nothing.
						for (int j = 0; j < allDamage.Count; j++) {
							SimpleJSON.JSONNode pet = allDamage[j];
							
							SimpleJSON.JSONNode data = SimpleJSON.JSON.Parse("{}");
							int damage = pet["damage"].AsInt;
							int heal = pet["heal"].AsInt;
							total += damage;
							
							data.Add("pet_id", new SimpleJSON.JSONData(pet["pet_id"].Value));
							data.Add("damage", new SimpleJSON.JSONData(damage));
							data.Add("heal", new SimpleJSON.JSONData(heal));
							waves.Add(data);
							
							pet["totalDamage"] = new SimpleJSON.JSONData(damage + pet["totalDamage"].AsInt);
							pet["totalHeal"] = new SimpleJSON.JSONData(heal + pet["totalHeal"].AsInt);
							pet["damage"] = new SimpleJSON.JSONData(0);
							pet["heal"] = new SimpleJSON.JSONData(0);
						}
						
						SimpleJSON.JSONNode roundEnd = SimpleJSON.JSON.Parse("{}");
						roundEnd.Add("battle_log_id", GameEngine_Battle.BattleManager.GetCurrentBattle().Meta.BattleLogId);
						roundEnd.Add("oldwaves", logLastRound);
						roundEnd.Add("wave", waves);
						roundEnd.Add("wave_id", new SimpleJSON.JSONData(roundId - 1));
						roundEnd["round_id"] = (Mode.round - 1).ToString();
						GlobalSocket.Instance.Emit("battle_round_end", roundEnd);
						
						CheckGuildMission();
						
					} else {
						// Nothing was sent (a coop error or no snapshot), so there is no response
						// to wait for.
						waitRoundEndPassToServer = false;
					}
					
				}
			}
		}
	}
	
	/// <summary>
	/// After the base round start, coop and guild boss battles replace logLastRound with each
	/// enemy's level, HP, attack, recovery, cooldown and boss flag, all as strings.
	/// </summary>
	protected override void StepPlayRound() {
		base.StepPlayRound();
		if (IsCoopBattle || IsGuildBoss) {
			logLastRound = new SimpleJSON.JSONArray();
			foreach(Pet pet in _enemyPets){
				if(null != pet){
					BattleAbility ai = pet.GetAbility();
					var petData = SimpleJSON.JSON.Parse("{}");
					petData["pet_id"] = pet.PetData.pet_id;
					petData["level"] = ((int)pet.PetData.currentLv).ToString();
					petData["full_hp"] = ((int)ai.hpMax).ToString();
					petData["current_hp"] = ((int)ai.hp).ToString();
					petData["current_atk"] = ((int)ai.atk).ToString();
					petData["current_rhp"] = ((int)ai.rhp).ToString();
					petData["cd"] = pet.GetSkillCD().ToString();
					petData["isboss"] = pet.PetData.IsBoss.ToString();
					logLastRound.Add(petData);
				}
			}
		}
	}
	#endregion
	
	#region Coop Function Logic
	
	/// <summary>
	/// Moves the turn to the next seat. In single play the local user owns every turn. The host
	/// advances coopNextPly modulo the queue size (3 becomes 0 with four seats) and runs bot turns
	/// itself. Clients do not advance; they use the coopNextUid the server sent, and only once the
	/// server round is ahead of the local one.
	/// </summary>
	public override void Coop_NextMember() {
		if (switchToSingle) {
			coopNextPly++;
			coopNextPly %= coopQueue.Count;
			coopNextUid = me.UserID;
			coopIsMyTurn = true;
			coopIsBotTurn = false;
			Coop_ResetTimer();
			ReorderPetsIcon();
			needNotice |= _gameState == GameState.GAME_PLAYING;
		} else if (isHost) {
			coopNextPly++;
			coopNextPly %= coopQueue.Count;
			coopNextUid = coopQueue[coopNextPly];
			coopIsMyTurn = coopNextUid.Equals(me.UserID);
			coopIsBotTurn = coopIsBot[coopNextPly];
			if (coopIsBotTurn) {
				coopIsMyTurn = true;
			}
			Coop_ResetTimer();
			
			ReorderPetsIcon();
			
			needNotice |= _gameState == GameState.GAME_PLAYING;
		} else {
			if (coopRound > (int)Mode.round) {
				coopIsMyTurn = coopNextUid.Equals(me.UserID);
				coopIsBotTurn = false;
				coopTimer = Config.coopTimeLimit;
			} else {
				coopIsMyTurn = false;
				coopIsBotTurn = false;
			}
		}
	}
	
	/// <summary>
	/// On the local player's turn it shows "my turn" and highlights blocks for 2.5 s. Otherwise it
	/// counts seats from the current one up to the local seat; with the turn at seat 1 and the
	/// local player at seat 3, index is 2. If no seat matches, index ends at the queue count.
	/// </summary>
	void ShowNotice() {
		if(coopNotice != null) {
			if (IsSocketDisconnected || switchToSingle) {
				coopNotice.Hide();
			} else {
				if (coopIsMyTurn && !coopIsBotTurn) {
					coopNotice.ShowMyTurn();
					StartCoroutine(displayAvailableBlocks(2.5f));
				} else {
					int index = 0;
					for (int i = 0; i < coopQueue.Count; i++) {
						bool isMyIndex = coopQueue[(coopNextPly + i) % coopQueue.Count].Equals(me.UserID);
						if (isMyIndex) break;
						index++;
					}
					coopNotice.ShowMemberTurn(index);
				}
			}
		}
	}
	
	/// <summary>
	/// The host timer gets coopOverWait extra seconds beyond the turn limit, so the waiting-members
	/// alert appears only after a turn overruns.
	/// </summary>
	public override void Coop_ResetTimer() {
		base.Coop_ResetTimer();
		coopTimer = Config.coopTimeLimit;
		coopHostTimer = coopTimer + Config.coopOverWait;
	}
	
	/// <summary>
	/// In coop the index is clamped into the seat table, so 5 maps to the last entry and -1 to the
	/// first.
	/// </summary>
	protected override int GetPetsSeat(int idx) {
		if (IsCoopBattle && coopPetsSeat != null && coopPetsSeat.Length > 0) {
			idx = Mathf.Clamp(idx, 0, coopPetsSeat.Length - 1);
			return coopPetsSeat[idx];
		}
		return base.GetPetsSeat(idx);
	}

	void initSocket()
	{	
	}

	/// <summary>
	/// Registers every socketTable handler on the global socket, but only while mapSocket is false.
	/// </summary>
	public void MapSocket()
	{
		if (!mapSocket) {
			SocketIOComponent socket = GlobalSocket.Socket;
			foreach (KeyValuePair<string, Action<SocketIOEvent>> pair in socketTable)
			{
				socket.On(pair.Key, pair.Value, true);
			}
		}
		mapSocket = true;
	}
	
	#region SocketIO Delegate
	
	public void Register() {
	}
	
	public override void JoinBattle()
	{
		
	}

	/// <summary>
	/// Each event wrapper follows the same pattern: GetJson returns null on failure or in single
	/// play, and only a usable payload starts the ordered coroutine.
	/// </summary>
	public void OnNewPlayerJoined(SocketIOEvent e) {
		JSONObject json = GetJson(e);
		if (json != null) {
			StartCoroutine(OnNewPlayerJoined(json));
		}
	}
	
	/// <summary>
	/// Once ordering is resolved and the event was not dropped, a known member moving from INIT to
	/// JOINED is counted once; repeated joins change nothing.
	/// </summary>
	public virtual IEnumerator OnNewPlayerJoined(JSONObject json) {
		yield return StartCoroutine(RestoreLost(json));
		if (droppedPackages.Remove(json)) yield break;
		
		string userId = json.GetString("user_id");
		if (coopMembers.ContainsKey(userId)) {
			if (coopMembers[userId] == BattleUserState.INIT) {
				coopMembers[userId] = BattleUserState.JOINED;
				coopEnter++;
				if (!coopUnix.ContainsKey(userId)) {
					coopUnix[userId] = 0;
				}
				CheckAllEntered();
			}
		}
	}

	public void OnPlayerReady(SocketIOEvent e) {
		JSONObject json = GetJson(e);
		if (json != null) {
			StartCoroutine(OnPlayerReady(json));
		}
	}
	
	/// <summary>
	/// Applies the server's state for each listed member already in coopMembers, ignores unknown
	/// ids, then checks whether everyone has entered.
	/// </summary>
	IEnumerator OnPlayerReady(JSONObject json) {
		yield return StartCoroutine(RestoreLost(json));
		if (droppedPackages.Remove(json)) yield break;
		
		if (json["battle_user_list"] != null) {
			string[] members = new string[4];
			foreach (JSONObject item in json["battle_user_list"].list) {
				string uid = item["userId"].str;
				BattleUserState state = (BattleUserState)(int)item["state"].f;
				if (coopMembers.ContainsKey(uid)) {
					coopMembers[uid] = state;
				}
			}
			CheckAllEntered();
		}
	}
	
	public void OnGameState(SocketIOEvent e) {
		JSONObject json = GetJson(e);
		if (json != null) {
			StartCoroutine(OnGameState(json, true));
		}
	}

	
	/// <summary>
	/// Reads the target state first, then waits for package order unless shouldRestore is false. It
	/// acts only when the state changes or a revival is pending; most branches prepare local state
	/// before changeGameState at the end.
	/// </summary>
	public override IEnumerator OnGameState(JSONObject json, bool shouldRestore = true) {
		GameState toState = _gameState;
		if (json["gameState"] != null) {
			int i = (int)json["gameState"].f;
			toState = (GameState)i;
		}
		
		if (shouldRestore) {
			yield return StartCoroutine(RestoreLost(json));
			if (droppedPackages.Remove(json)) yield break;
		}
		
		if (toState != _gameState || coopShouldReborn) {
			bool isNowWorking = true;
			switch (toState) {
				case GameState.GAME_WORK:
					// Entering GAME_WORK closes skill and detail popups, but if the local state is
					// already GAME_WORKING the state is left as it is.
					if (_gameState != GameState.GAME_WORKING) {
						if (_skillAlert != null) {
							_skillAlert.OnClick_Cancel();
						}
						if (_petBattleDetailPopup != null) {
							Destroy(_petBattleDetailPopup.gameObject);
							_petBattleDetailPopup = null;
						}
					} else {
						isNowWorking = false;
					}
					break;
				case GameState.GAME_READY:
					// The player list sets each seat's bot flag and label, and its first entry is
					// taken as the host.
					if (json["data"] != null && json["data"]["player_list"] != null) {
						var playerList = json["data"]["player_list"];
						for (int i = 0; i < playerList.Count; i++) {
							var player = playerList[i];
							string userId = player["user_id"].str;
							coopIsBot[i] = player["is_bot"].b;
							coopPetsName[i].text = _currentBattle.coopNames[userId];
							if (i == 0) {
								hostId = userId;
								isHost = userId.Equals(me.UserID);
							}
						}
					}
					break;
				case GameState.GAME_PLAYING :
					// During a revival wait the event is parked in rebornIOEvent instead.
					// RestoreLost holds every later event until it is cleared, so nothing
					// overtakes the revival.
					if (coopWaitEaster) {
						coopWaitEaster = false;
						coopShouldReborn = true;
						rebornIOEvent = json;
						isNowWorking = false;
						break;
					} else {
						rebornIOEvent = null;
					}
					if (json["data"] != null && json["data"].Count > 0) {
						JSONObject data = json["data"];
						if (data["seatIndex"] != null) {
							coopNextPly = (int)data["seatIndex"].f;
						}
						if (data["user_id"] != null) {
							coopNextUid = data["user_id"].str;
						}
						OnSelectEnemy(data);
					}
					if (json["package_id"] != null) {
						_arcR.RenewMapping((int)json["package_id"].f);
					}
					coopIsBotTurn = coopIsBot[coopNextPly];
					// Bot seats are played by the host, so the host treats a bot turn as its own;
					// only a human's own turn allows choosing targets, unless in single play.
					coopIsMyTurn = coopNextUid.Equals(me.UserID) || (isHost && coopIsBotTurn);
					canSelectTarget = (coopIsMyTurn && !coopIsBotTurn) || switchToSingle;
					BotStopThink();
					coopIsNoMove = false;
					destroyWaiting = false;
					attackWaiting = false;
					_stackBlock.Clear();
					HideLag();
					displayAvailableBlocks();
					
					if (_skillAlert != null) {
						_skillAlert.OnClick_Cancel();
					}
					if (_petBattleDetailPopup != null) {
						Destroy(_petBattleDetailPopup.gameObject);
						_petBattleDetailPopup = null;
					}
					isAutoCalculating = false;
					
					coopWaitSkill = false;
					Coop_ResetTimer();
					// With no moves taken this round the turn starts at once; otherwise it starts
					// after the move countdown animation, except when coming back from a revival,
					// where it starts immediately.
					if (Mode.moveRound <= 0) {
						checkPlayerPetsSkillReady();
						needNotice = true;
						AfterMoveEnd();
						coopWaitSkill = false;
					} else {
						Action fn = () => {
							checkPlayerPetsSkillReady();
							AfterMoveEnd();
							displayAvailableBlocks();
							coopWaitSkill = false;
						};
						if (_gameState == GameState.GAME_EASTER) {
							fn();
							needNotice = true;
						} else {
							showMoveCountDownAnimation(new EventDelegate.Callback(() => {
								fn();
							}));
						}
					}
					break;
				case GameState.GAME_ATTACKING :
					GoAttack();
					break;
				case GameState.GAME_DESTROYING_BLOCK :
					// Waits until the local state is back at GAME_PLAYING, cancelling any skill
					// alert each frame, then plays the parked destroy after 0.1 s.
					while (_gameState != GameState.GAME_PLAYING) {
						if (_skillAlert != null) {
							_skillAlert.OnClick_Cancel();
						}
						yield return new WaitForEndOfFrame();
					}
					if (waitDestroy != null) {
						yield return new WaitForSeconds(0.1f);
						DestoryBlocksAction(waitDestroy);
						DestoryBlocksAction();
					}
					break;
				case GameState.GAME_SKILL_PLAYING :
					if (json["data"] != null && json["data"].Count > 0) {
						JSONObject data = json["data"];
						// The seat arrives as a string, and isGodSkill "1" picks the god cast
						// path. Any bot thinking and auto battle are stopped so they do not act
						// during the cast.
						int seat = int.Parse(data["seatIndex"].str);
						bool isGodSkill = data["isGodSkill"].str.Equals("1");
						if (isGodSkill) {
							OnGodCast(data);
						} else {
							OnSkillCast(data);
						}
						if (coopBotThink != null) {
							StopCoroutine(coopBotThink);
						}
						AutoBattleHandBreak();
						PopAll(false);
					}
					break;
			}
			// A client still in GAME_ENTRY is moved to GAME_WORK whatever state the server sent.
			if (_gameState == GameState.GAME_ENTRY) {
				toState = GameState.GAME_WORK;
			}
			if (isNowWorking && toState != _gameState) {
				changeGameState(toState);
			}
		}
	}

	public void OnJoinBattleResponse(SocketIOEvent e) {
		JSONObject json = GetJson(e);
		if (json != null) {
			StartCoroutine(OnJoinBattleResponse(json));
		}
	}
	
	/// <summary>
	/// Only the server's confirmation for the local user id sets isJoined, which turns on the
	/// heartbeat in Update.
	/// </summary>
	public IEnumerator OnJoinBattleResponse(JSONObject json) {
		yield return StartCoroutine(RestoreLost(json));
		if (droppedPackages.Remove(json)) yield break;
		if (json["user_id"] != null && json["user_id"].str.Equals(me.UserID)) {
			isJoined = true;
		}
	}

	public void OnBattleRoundEndResponse(SocketIOEvent e) {
		Utility.hideHalfLoadingIndicator();
		JSONObject json = GetJson(e);
		if (json != null) {
			StartCoroutine(OnBattleRoundEndResponse(json));
		}
	}
	
	public IEnumerator OnBattleRoundEndResponse(JSONObject json) {
		yield return StartCoroutine(RestoreLost(json));
		if (droppedPackages.Remove(json)) yield break;
		// Clears the wait that sendRoundEndLogData started.
		waitRoundEndPassToServer = false;
	}

	public void OnBattleEndResponse(SocketIOEvent e) {
		Utility.hideHalfLoadingIndicator();
		JSONObject json = GetJson(e);
		if (json != null) {
			StartCoroutine(OnBattleEndResponse(json));
		}
	}
	
	public IEnumerator OnBattleEndResponse(JSONObject json) {
		yield return StartCoroutine(RestoreLost(json));
		if (droppedPackages.Remove(json)) yield break;
		waitBattleEndPassToServer = false;
	}
	
	public void OnPlayerQuited(SocketIOEvent e) {
		JSONObject json = GetJson(e);
		if (json != null) {
			StartCoroutine(OnPlayerQuited(json));
		}
	}
	
	/// <summary>
	/// The session continues only while both the local user and the host remain; if either quits,
	/// the battle switches to single play.
	/// </summary>
	public IEnumerator OnPlayerQuited(JSONObject json) {
		yield return StartCoroutine(RestoreLost(json));
		if (droppedPackages.Remove(json)) yield break;
		
		string userId = json["user_id"] == null ? string.Empty : json["user_id"].str;
		if (userId.Equals(me.UserID) || userId.Equals(hostId)) {
			SwitchToCoopSingle(false);
		}
	}
	#endregion
	
	bool isSucceedResponse(SimpleJSON.JSONNode responseNode){
		return responseNode["success"].AsBool;
	}
	bool isSucceedResponse(JSONObject responseObject) {
		return responseObject["success"].b;
	}
	#endregion
	
	#region Base State
	/// <summary>
	/// Heartbeats go out every three seconds while connected and joined, even before the battle has
	/// finished initialising. After the base update, a coop battle shows pending notices, switches
	/// to single play if the global socket was recreated, runs the timer and drains queued
	/// broadcasts.
	/// </summary>
	public override void Update() {
		if (_gameEnd) {
			return;
		}
		if (hasSocket && !switchToSingle && isJoined) {
			if ((Time.time - lastAlive).CompareTo(3) >= 0) {
				Coop_Alive();
				lastAlive = Time.time;
			}
		}
		if (isInitBattle) {
			return;
		}
		base.Update();
		DamageFromSocket();
		
		if (!IsCoopBattle) {
			return;
		}
		if (needNotice && _gameState == GameState.GAME_PLAYING && showMsgBox == null) {
			needNotice = false;
			ShowNotice();
		}
		if (!switchToSingle && showMsgBox == null && !_gameEnd && socketInit && socketCreate != GlobalSocket.socketCreate) {
			SwitchToCoopSingle(false);
		}
		// The timer runs once joined and initialised, and also offline, so single play still
		// counts turns.
		if (alreadyInitBattle && isJoined || (IsSocketDisconnected || switchToSingle)) {
			UpdateTimer();
		}
		if (hasSocket) {
			if (IsSocketDisconnected)  {
				Disconnect();
				return;
			}
			if (!switchToSingle) {
				UpdateMessage();
			}
		}
	}
	
	/// <summary>
	/// Counts down only in states where the player can act, and stops while coopNoMove is set. When
	/// counting is off, or in single play with infinite time configured, the infinite icon replaces
	/// the clock.
	/// </summary>
	private void UpdateTimer() {
		if (_gameEnd) {
			return;
		}
		
		if (coopIsNoMove) {
			return;
		}
		if (_gameState == GameState.GAME_PLAYING || _gameState == GameState.GAME_SELECTING_SKILL || _gameState == GameState.GAME_SWAP_BLOCK || _gameState == GameState.GAME_SELECT_BLOCK) {
			if (!Config.coopTimeCouting || (switchToSingle && Config.Data.coopInfinteWhenSingle)) {
				coopTimeInfinite.gameObject.SetActive(true);
				coopTimeClock.gameObject.SetActive(false);
			} else if (Config.coopTimeCouting && showMsgBox == null) {
				int old = Mathf.CeilToInt(coopTimer);
				coopTimer -= Time.deltaTime;
				int now = Mathf.CeilToInt(coopTimer);
				// Only the side running the turn (the turn owner, the host on a bot turn, or a
				// kicked or single player) broadcasts each new whole second and handles expiry.
				if (coopIsMyTurn || (isHost && coopIsBotTurn) || isKickedMe || switchToSingle) {
					int shownSecond = 0;
					int.TryParse(coopTimeClock.text, out shownSecond);
					if (shownSecond != now) {
						Coop_Timer(now);
					}
					// Once the host's extra time runs out, an alert lists every member that is not
					// JOINED.
					if ((isHost || switchToSingle) && coopHostTimer <= 0) {
						string names = string.Empty;
						foreach (string key in coopMembers.Keys) {
							if (coopMembers[key] != BattleUserState.JOINED) {
								names += _currentBattle.coopNames[key] + "\n";
							}
						}
						showMsgBox = Utility.ShowAlertNoButton(Localization.Get("coop_waitingMember"), names);
					} else {
						coopHostTimer -= Time.deltaTime;
					}
					// On expiry, a bot turn makes the host drop the selection; a block swap ends
					// with zero swaps left; otherwise the player loses one chance and, at zero,
					// kicks themself. With three chances and no reset in between, the third
					// timeout kicks.
					if (now <= 0) {
						if (coopIsBotTurn) {
							if (isHost) {
								CoopTimeOver();
							}
						} else if (_gameState == GameState.GAME_SWAP_BLOCK) {
							swapCount = 0;
							Coop_SkillSwap(0);
							isSwapBlock = false;
							Coop_SkillFinish();
						} else {
							if (_skillAlert != null) {
								_skillAlert.OnClick_Cancel();
							}
							CloseDetailPopup();
							coopIsNoMove = true;
							if (--coopOverChance <= 0) {
								coopTimeOver = true;
								coopKicked.Add(me.UserID);
								KickMe(true, false);
							} else {
								CoopTimeOver();
							}
						}
					}
				}
				if (now < 0) {
					now = 0;
				}
				coopTimeClock.text = now.ToString();
				// Icons reorder when the count reaches two seconds below the limit; with a
				// 30-second limit that happens at 28.
				if (old != now && now == Config.coopTimeLimit - 2) {
					ReorderPetsIcon();
				}
			}
		}
	}
	
	private void UpdateMessage() {
		if (_gameEnd) {
			// Revival signals wait until the game has ended, because the ask and answer handlers
			// act only then.
			if (signalAskReborn != null) {
				OnAskReborn(signalAskReborn);
				signalAskReborn = null;
			}
			if (signalAnsReborn != null) {
				OnAnsReborn(signalAnsReborn);
				signalAnsReborn = null;
			}
		}
		if (signalTurnTimer != null) {
			OnTurnTimer(signalTurnTimer);
			signalTurnTimer = null;
		}
		if (signalLinking != null) {
			// A linking path that arrives outside play or skill selection stays queued for a later
			// frame.
			if (_gameState == GameState.GAME_PLAYING ||
				_gameState == GameState.GAME_SELECTING_SKILL) {
				OnLinking(signalLinking);
				signalLinking = null;
			}
		}
		
		if (_gameState == GameState.GAME_PLAYING && signalSelectEnemy != null) {
			OnSelectEnemy(signalSelectEnemy);
			signalSelectEnemy = null;
		}
		
		if (_gameState == GameState.GAME_PLAYING || _gameState == GameState.GAME_SWAP_BLOCK) {
			// Replace events are applied in "i" order. OnReplaceBlock may add to the list again,
			// so each pass handles only the items queued when it began.
			int pendingReplace = waitReplace.Count;
			while (pendingReplace-- > 0 && waitReplace.Count > 0) {
				JSONObject item = waitReplace[0];
				OnReplaceBlock(item);
				waitReplace.RemoveAt(0);
			}
			int pendingPurify = waitPurify.Count;
			while (pendingPurify-- > 0 && waitPurify.Count > 0) {
				JSONObject item = waitPurify[0];
				// Removed before handling because OnPurifyBlock may add the item back and re-sort
				// the list, which would move a different item to index 0.
				waitPurify.RemoveAt(0);
				OnPurifyBlock(item);
			}
		}
	}
	

	void OnApplicationPause(bool pause) {
	}

	/// <summary>
	/// Quitting in the middle of a coop battle announces a kick for the local player, with no
	/// timeout message.
	/// </summary>
	void OnApplicationQuit() {
		if (_gameEnd) {
			return;
		}
		if (IsCoopBattle) {
			KickMe(false, false);
		}
	}

	#endregion
	
	/// <summary>
	/// In GAME_PLAYING it drops the partial link, destroys the selected blocks and restarts the
	/// clock. In single play it also resets the host timer and allows moves again.
	/// </summary>
	void CoopTimeOver() {
		if (_gameState == GameState.GAME_PLAYING) {
			PopAll(false);
			DestroySelectedBlocks();
			displayAvailableBlocks();
			coopTimer = Config.coopTimeLimit;
			if (switchToSingle) {
				Coop_ResetTimer();
				coopIsNoMove = false;
			}
		}
	}

	/// <summary>
	/// Announces the local user's kick, naming the first other member as takeover, then closes and
	/// destroys the global socket. After a timeout with kickSelfSwitchSingle it ends the game
	/// through a message box; otherwise, unless kicked at game end, it continues in single play.
	/// </summary>
	void KickMe(bool timeout = true, bool kickInGameEnd = false) {
		if (switchToSingle) {
			return;
		}
		if (!SceneLoading.isShowLoading) {
			PopAll(false);
		}

		string takeOver = string.Empty;
		foreach(string key in coopMembers.Keys) {
			if (!key.Equals(me.UserID)) {
				takeOver = key;
				break;
			}
		}
		Coop_Kick(me.UserID, takeOver);
		isKickedMe = true;

		SocketIOComponent sio = GlobalSocket.Socket;
		
		sio.Close();
		Destroy(sio.gameObject);
		
		if (alreadyEntry && timeout && Config.Data.kickSelfSwitchSingle) {
			showMsgBox = Utility.ShowAlertMessageBox(string.Empty, Localization.Get("coop_timeup"), string.Empty, () => {
				StartCoroutine(GameOver(SocketReason.MissControl, false, false));
			}, NGUIText.Alignment.Center);
			showMsgBox.TouchBlocker(true);
		} else if (!kickInGameEnd) {
			SwitchToCoopSingle(false);
		}
	}
	
	#region SocketIn
	
	private IEnumerator AskMissingMessage(int from) {
		yield return null;
		bool extremly = true;
		int i = 0;
		while (from < i) {
			while (extremly) {
				yield return null;
			}
			
			string item = string.Empty;
			string data = string.Empty;
			
			OnBoardcast(new SocketIO.SocketIOEvent(item, new JSONObject(data)));
		}
	}
	
	/// <summary>
	/// A successful event yields its "response" payload. For get_loss_package_response the payload
	/// is its "package", a missing payload becomes an empty object, and a nested "test" object is
	/// unwrapped. Failures start ResponseFail, and null is returned in single play.
	/// </summary>
	JSONObject GetJson(SocketIOEvent e) {
		if (switchToSingle) {
			return null;
		}
		Debug.LogFormat("[Socket IN] Name:{0} Data:{1}", e.name, e.data);
		var resultObj = e.data["success"];
		if(resultObj != null && resultObj.b){
			var responseObj = e.data["response"];
			if (responseObj != null && e.name.Equals("get_loss_package_response")) {
				responseObj = responseObj["package"];
			}
			if (responseObj == null) {
				responseObj = new JSONObject();
			}
			if (responseObj["test"] != null) {
				responseObj = responseObj["test"];
			}
			return responseObj;
		}else{
			StartCoroutine(ResponseFail(e));
			return null;
		}
	}

	/// <summary>
	/// Waits until every package up to the failed one has been applied, then excuses the failure if
	/// the server's game_state matches a destroy in progress or the current local state. Any
	/// failure left unexcused switches a coop battle to single play.
	/// </summary>
	IEnumerator ResponseFail(SocketIOEvent e) {
		coopError = true;
		var responseNode = e.data["response"];
		if (responseNode != null) {
			if (responseNode["package_id"] != null) {
				var hw = new WaitForSeconds(0.1f);
				int packageId = (int)responseNode["package_id"].f;
				while (coopPackId < packageId) {
					yield return hw;
				}
				yield return hw;
			} 
			var gameStateNode = responseNode["game_state"];
			if (gameStateNode != null) {
				if ((int)gameStateNode.f == (int)GameState.GAME_DESTROYING_BLOCK) {
					if (_gameState == GameState.GAME_DESTROYING_BLOCK || waitDestroy != null) {
						coopError = false;
					}
				} else if ((int)gameStateNode.f == (int)_gameState) {
					destroyWaiting = false;
					waitDestroy = null;
					coopError = false;
				}
			}
		}
		if (coopError && !switchToSingle && IsCoopBattle) {
			SwitchToCoopSingle(false);
		}
	}

	/// <summary>
	/// Reports whether packages before packageId are still missing. Expecting 5 and receiving 7
	/// means 5 and 6 are missing. With checkSignal, receiving 5 while expecting 5 also counts, so
	/// that package itself is requested. Before the first package (coopPackId 0) it never reports a
	/// gap.
	/// </summary>
	bool HasLost(int packageId, bool checkSignal) {
		if (coopPackId <= 0) {
			return false;
		}
		if (checkSignal) {
			return coopPackId <= packageId;
		} else {
			return coopPackId < packageId;
		}
	}
	
	/// <summary>
	/// Holds the handler until all earlier packages have been applied, starting one range request
	/// when there is a gap and stopping if the battle switches to single play. It then waits out
	/// any parked revival and moves the expected id past this one; alive checks neither drop nor
	/// advance.
	/// </summary>
	IEnumerator RestoreLost(JSONObject jo, bool checkSignal = false) {
		if (!switchToSingle && jo != null && jo["package_id"] != null) {
			int packageId = (int)jo["package_id"].f;
			Debug.LogFormat("Want:{0} Receive:{1}", coopPackId, packageId);
			// An older package id means this event was already applied, so it is marked for the
			// caller to drop.
			if (packageId < coopPackId) {
				if (!checkSignal) {
					droppedPackages.Add(jo);
				}
				yield break;
			}
			GuildCheckPackageLost(packageId, coopPackId);
			while (HasLost(packageId, checkSignal)) {
				if (switchToSingle) {
					yield break;
				}
				if (coopRestoreLost == null) {
					coopRestoreLost = StartCoroutine(RestoreLost(coopPackId, packageId, checkSignal));
				}
				while (coopRestoreLost != null && HasLost(packageId, checkSignal)) {
					yield return null;
				}
			}
			while (rebornIOEvent != null) {
				yield return null;
			}
			if (!checkSignal){
				coopPackId = packageId + 1;
			}
		}
		yield return null;
	}
	
	/// <summary>
	/// Requests each package from "from" up to "to", including "to" only when withFinal is set,
	/// 0.05 s apart; from 5 to 7 without the final it asks for 5 and 6. The request stays active
	/// until the expected id reaches "to".
	/// </summary>
	IEnumerator RestoreLost(int from, int to, bool withFinal) {
		var hw = new WaitForSeconds(0.05f);
		for (int i = from; i <= to; i++) {
			if (i == to && !withFinal) 
			{
				break;
			}
			Debug.LogFormat("Ask Package:{0}", i);
			var node = SimpleJSON.JSON.Parse("{}");
			node["package_id"] = new SimpleJSON.JSONData(i);
			GlobalSocket.Instance.Emit("get_loss_package", node);
			yield return hw;
		}
		while (coopPackId < to) {
			yield return null;
		}
		coopRestoreLost = null;
	}
	
	/// <summary>
	/// A recovered package names its original event in "response", and the matching handler gets
	/// this same event, whose GetJson unwraps "package".
	/// </summary>
	void OnRestoreLost(SocketIOEvent e) {
		JSONObject data = GetJson(e);
		if (data != null && data["response"] != null) {
			string key = data["response"].str;
			if (socketTable.ContainsKey(key)) {
				socketTable[key].Invoke(e);
			}
		}
	}

	public void OnDestroyBlocks(SocketIOEvent e) {
		JSONObject json = GetJson(e);
		if (json != null) {
			StartCoroutine(OnDestroyBlocks(json));
		}
	}

	/// <summary>
	/// After ordering, it closes skill and detail popups, leaves skill selection and parks the
	/// payload; the board changes only when OnGameState reports GAME_DESTROYING_BLOCK.
	/// </summary>
	IEnumerator OnDestroyBlocks(JSONObject json) {
		yield return StartCoroutine(RestoreLost(json));
		if (droppedPackages.Remove(json)) yield break;
		
		if (_skillAlert != null) {
			_skillAlert.OnClick_Cancel();
		}
		if (_petBattleDetailPopup != null) {
			Destroy(_petBattleDetailPopup.gameObject);
			_petBattleDetailPopup = null;
		}
		if (_gameState == GameState.GAME_SELECTING_SKILL) {
			changeGameState(GameState.GAME_PLAYING);
		}
		waitDestroy = json;
	}
	
	public void OnActiveSkill(SocketIOEvent e) {
		waitSkill = GetJson(e);
	}

	
	/// <summary>
	/// Broadcasts carry a "key" and a sender "u". They are ignored without a connection or a key,
	/// or once the local user is kicked. Chat is delivered even in single play, where only the
	/// local user's own broadcasts get further.
	/// </summary>
	public void OnBoardcast(SocketIOEvent e) {
		if (!_socket.IsConnected) {
			return;
		}
		
		var resultObj = e.data;
		if(resultObj == null){
			return;
		}
		
		GameEngine_Battle.BattleObject battle = GameEngine_Battle.BattleManager.GetCurrentBattle();
		string key = resultObj.GetString("key");
		string who = resultObj.GetString("u");
		if (string.IsNullOrEmpty(key)) {
			return;
		}

		if (coopKicked.Contains(me.UserID)) {
			return;
		}
		if (key.Equals("chat")) {
			ChatSocket.Instance.Recevice(resultObj, ChatSocket.ChatType.Battle);
		}
		
		if (switchToSingle && !who.Equals(me.UserID)) {
			return;
		}
		
		if (key.Equals("askEaster")) {
			// After the game ends, revival packets are handled at once; before that, only the
			// newest is kept for UpdateMessage.
			if (_gameEnd) {
				OnAskReborn(resultObj);
			} else if (signalAskReborn == null || IsNewer(resultObj, signalAskReborn)) {
				signalAskReborn = resultObj;
			}
		} else if (key.Equals("ansEaster")) {
			if (_gameEnd) {
				OnAnsReborn(resultObj);
			} else if (signalAnsReborn == null || IsNewer(resultObj, signalAnsReborn)) {
				signalAnsReborn = resultObj;
			}
		}
		if (key.Equals("alive")) {
			return;
		} else if (key.Equals("kick")) {
			OnKick(resultObj);
		}
		
		// If the local user is the target, play continues alone, and during the loading screen the
		// local user also becomes host and starts the battle.
		if (key.Equals("alreadyTick")) {
			string target = resultObj.GetString("who");
			if (target.Equals(me.UserID)) {
				SwitchToCoopSingle(SceneLoading.isShowLoading);
				if (SceneLoading.isShowLoading) {
					HostPrepare();
					StartCoroutine(StartBattle(0));
				}
			}
			return;
		} else if (key.Equals("LogSent")) {
			signalLogSent = resultObj;
		} else if (key.Equals("EndSent")) {
			signalEndSent = resultObj;
		}
		// The log and end acknowledgements above are kept even after the game has ended; nothing
		// below is processed once it has.
		if (_gameEnd) {
			return;
		}
		
		if (key.Equals("randTable")) {
			// The host's random table arrives as base64; both the decoded bytes and the encoded
			// text are kept, and random and block draws are pre-generated from it so every client
			// draws the same sequence.
			string base64 = resultObj.GetString("r");
			byte[] byteArray = System.Convert.FromBase64String(base64);
			_arcR.source = System.Text.Encoding.ASCII.GetString(byteArray);
			_arcR.base64 = base64;
			_arcR.RenewTable(byteArray);
			_arcR.PreRandom();
			blockBalancer.PreDraw(8192, 1024);
			coopReceiveRandom = true;
		} else if (key.Equals("hostDone")) {
			waitHostDone = true;
		} else if (key.Equals("clientDone")) {
			// Every seat owned by the sender is marked done, so a member holding two seats marks
			// both.
			for (int var = 0; var < coopQueue.Count; var++) {
				if (coopQueue[var] == who) {
					waitDone[var] = true;
				}
			}
		} else if (!who.Equals(me.UserID)) {
			if (key.Equals("selectEnemy")) {
				if (signalSelectEnemy == null || IsNewer(resultObj, signalSelectEnemy)) {
					signalSelectEnemy = resultObj;
				}
			} else if (key.Equals("playturn")) {
				FindBattleConfig(resultObj);
			} else if (key.Equals("turntimer")) {
				if (signalTurnTimer == null || IsNewer(resultObj, signalTurnTimer)) {
					signalTurnTimer = resultObj;
				}
			} else if (key.Equals("linking")) {
				ProcessTrapTouchOver(resultObj);
				if (signalLinking == null || IsNewer(resultObj, signalLinking)) {
					signalLinking = resultObj;
				}
			} else if (key.Equals("skillswap")) {
				OnSkillSwap(resultObj);
			} else if (key.Equals("replace")) {
				waitReplace.Add(resultObj);
				SortSignals(waitReplace);
			} else if (key.Equals("purify")) {
				waitPurify.Add(resultObj);
				SortSignals(waitPurify);
			}
		}

		// A client counts as fully entered once it has the random table.
		if (!(isHost || coopAllEntered)) {
			coopAllEntered = coopReceiveRandom;
		}
	}
	
	/// <summary>
	/// "rand" holds base64 text of a JSON object mapping strings to ints; empty text becomes an
	/// empty map.
	/// </summary>
	void FindRandUpdate(JSONObject json) {
		if (json.HasField("rand")) {
			string map = System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(json.GetString("rand")));
			if (string.IsNullOrEmpty(map)) {
				map = "{}";
			}
			_arcR.map = LitJson.JsonMapper.ToObject<Dictionary<string, int>>(map);
		}
	}
	
	/// <summary>
	/// A value starting with "Y" turns skipping on; a missing field leaves the current setting.
	/// </summary>
	void FindBattleConfig(JSONObject json) {
		if (json.HasField("petSkillAni")) {
			modeCoop.skipPetSkillAni = json.GetString("petSkillAni").StartsWith("Y");
		}
		if (json.HasField("godSkillAni")) {
			modeCoop.skipGodSkillAni = json.GetString("godSkillAni").StartsWith("Y");
		}
	}

	/// <summary>
	/// Ties count as newer, so a later packet with the same "i" replaces the stored one; a missing
	/// "i" counts as 0.
	/// </summary>
	bool IsNewer(JSONObject x , JSONObject y) {
		return x.GetInt("i", 0).CompareTo(y.GetInt("i", 0)) >= 0;
	}

	void SortSignals(List<JSONObject> list) {
		// Ascending by "i". List.Sort is not stable, so packets with equal "i" may change order.
		list.Sort((JSONObject x, JSONObject y) => {
			return x.GetInt("i", 0).CompareTo(y.GetInt("i", 0));
		});
	}
	
	/// <summary>
	/// Base payload carrying the battle ids, the cipher value and the sender. The key defaults to
	/// "alive" and callers overwrite it.
	/// </summary>
	SimpleJSON.JSONNode CreateBoardcastJson(bool withRand = false) {
		GameEngine_Battle.BattleObject battle = GameEngine_Battle.BattleManager.GetCurrentBattle();
		long unix = GameTime.Instance.ServerUnixForCountDown;
		var node = SimpleJSON.JSON.Parse("{}");
		node.Add("battle_log_id", battle.Meta.BattleLogId);
		node.Add("battle_coop_id", battle.Meta.BattleCoopId);
		
		node.Add("key", "alive");
		node.Add("s", coopCipher.Value);
		node.Add("u", me.UserID);
		return node;
	}
	
	protected void Coop_Boardcast(string socket, SimpleJSON.JSONNode json, bool serverCache = false) {
	}
	
	/// <summary>
	/// Reports the expected package id to the room and also sends an alive broadcast.
	/// </summary>
	protected override void Coop_Alive() {
		if (hasSocket && isJoined) {
			CoopRoomSocket.Instance.Alive(coopPackId);
			
			var node = CreateBoardcastJson();
			Coop_Boardcast("test_socket", node);
		}
	}
	
	/// <summary>
	/// The host shares its table as the base64 text it was built from, so clients can rebuild the
	/// same table.
	/// </summary>
	protected override void Coop_RandomTable() {
		SimpleJSON.JSONNode node = CreateBoardcastJson();
		
		node["key"] = "randTable";
		node["r"] = _arcR.base64;
		Coop_Boardcast("test_socket", node, true);
	}
	
	protected override void Coop_InitReady() {
		var node = CreateBoardcastJson();
		Coop_Boardcast("user_init_ready", node, true);
	}
	
	/// <summary>
	/// Wave and round are sent zero-based and the turn as the current move round; wave 3, round 5
	/// gives wave_id 2 and round_id 4.
	/// </summary>
	private SimpleJSON.JSONNode CreateCoopJson() {
		var node = CreateBoardcastJson();
		node["wave_id"] = ((int)Mode.wave - 1).ToString();
		node["round_id"] = ((int)Mode.round - 1).ToString();
		node["turn_id"] = Mode.moveRound.ToString();
		return node;
	}
	
	protected override void Coop_ReplaceBlock(int x, int y, int type, bool effect, float delay) {
		if(shouldShareGameBoard){
			SimpleJSON.JSONNode node = CreateBoardcastJson();
			node["key"] = "replace";
			// The position is x and y joined, so (3,4) becomes "34". Receivers read one character
			// each, so this form covers coordinates 0 to 9.
			node["p"] = string.Concat(x.ToString(), y.ToString());
			node["t"] = type.ToString();
			node["e"] = effect.ToString();
			node["d"] = delay.ToString("F2");
			Coop_Boardcast("test_socket", node, true);
		}
	}

	protected override void Coop_PurifyBlock(int x, int y, int b1, int b2) {
		if(shouldShareGameBoard){
			SimpleJSON.JSONNode node = CreateBoardcastJson();
			node["key"] = "purify";
			node["p"] = string.Concat(x.ToString(), y.ToString());
			node["r1"] = b1.ToString();
			node["r2"] = b2.ToString();
			Coop_Boardcast("test_socket", node, true);
		}
	}
	
	/// <summary>
	/// Each block is sent as x, y and type joined; a block at (2,5) of type 13 becomes "2513".
	/// "attack" is 1 when at most one move remains, and the current targets go with it.
	/// </summary>
	protected override void Coop_DestroyBlocks(List<Block> dBlocks) {
		
		SimpleJSON.JSONArray dBlockArray = new SimpleJSON.JSONArray();
		
		for (int i = 0; i < dBlocks.Count; i++) {
			Block block = dBlocks[i];
			int x = (int)block._posInBoard.x, y = (int)block._posInBoard.y;
			string blockSerial = string.Concat(x.ToString(), y.ToString(), block._type.ToString());
			dBlockArray.Add(blockSerial);
		}
		
		SimpleJSON.JSONNode node = CreateCoopJson();
		node["battle_user_id"] = coopNextUid;
		node["block_list"] = dBlockArray;
		node["attack"] = new SimpleJSON.JSONData(MoveGetRemain() > 1 ? 0 : 1);
		
		AddTargetedEnemy(node);
		
		StartCoroutine(Coop_DestroyBlocks(node));
		// Cleared so the next path is sent even if it matches the last one.
		lastLink = string.Empty;

		// Acting resets the timeout chances, but only when kickSelfIfContinue is on and the turn
		// was not already marked as a timeout.
		if (Config.kickSelfIfContinue && !coopIsNoMove) {
			coopOverChance = Config.kickSelfAfterNoAction;
		}
		coopIsNoMove = false;
		canSelectTarget = false;
	}

	/// <summary>
	/// The destroy is sent 0.3 s later, from a coroutine.
	/// </summary>
	IEnumerator Coop_DestroyBlocks(SimpleJSON.JSONNode node) {
		yield return new WaitForSeconds(0.3f);
		Coop_Boardcast("destroy_blocks", node, true);
	}

	
	protected override void Coop_DestroyFinish() {
		SimpleJSON.JSONNode node = CreateCoopJson();
		Coop_Boardcast("destroy_finished", node, true);
	}
	
	protected override void Coop_AttackFinish() {
		SimpleJSON.JSONNode node = CreateCoopJson();
		// Unlike other coop messages, turn_id here is one less than the move round.
		node["turn_id"] = (Mode.moveRound - 1).ToString();
		node["to_next_wave"] = isAllEnemyDead(false) ? "1" : "0";
		Coop_Boardcast("attack_finished", node, true);
	}
	
	/// <summary>
	/// Not sent while a block swap still has swaps left; it goes out when the count reaches zero or
	/// the swap is ended.
	/// </summary>
	protected override void Coop_SkillFinish() {
		if (_gameState == GameState.GAME_SWAP_BLOCK && swapCount > 0) {
			return;
		}
		SimpleJSON.JSONNode node = CreateCoopJson();
		node["to_next_wave"] = isAllEnemyDead(false) ? "1" : "0";
		Coop_Boardcast("skill_finish", node, true);
	}
	
	protected override void Coop_ChangeWaveFinish() {
		SimpleJSON.JSONNode node = CreateCoopJson();
		Coop_Boardcast("change_wave_finished", node, true);
	}
	
	protected override void Coop_Revive(bool yes) {
		SimpleJSON.JSONNode node = CreateCoopJson();
		node["did_revive"] = yes ? "1" : "0";
		node["to_next_wave"] = isAllEnemyDead(true) ? "1" : "0";
		Coop_Boardcast("revive_game", node, true);
	}
	
	public void OnRevive(SocketIOEvent e) {
		JSONObject json = GetJson(e);
		if (json != null) {
			StartCoroutine(OnRevive(json));
		}
	}

	/// <summary>
	/// After ordering, it ends the revival wait and sets whether to revive from did_revive being
	/// "1".
	/// </summary>
	IEnumerator OnRevive(JSONObject json) {
		yield return StartCoroutine(RestoreLost(json));
		if (droppedPackages.Remove(json)) yield break;
		coopWaitEaster = false;
		coopShouldReborn = json["did_revive"].str.Equals("1");
	}
	
	protected void Coop_AlreadyTick(string who) {
		SimpleJSON.JSONNode node = CreateBoardcastJson();
		node["key"] = "alreadyTick";
		node["who"] = who;
		Coop_Boardcast("test_socket", node);
	}

	protected override void Coop_HostDone() {
		SimpleJSON.JSONNode node = CreateBoardcastJson();
		node["key"] = "hostDone";
		Coop_Boardcast("test_socket", node, true);
	}
	
	protected override void Coop_RoundLogSent() {
		SimpleJSON.JSONNode node = CreateBoardcastJson();
		node["key"] = "LogSent";
		Coop_Boardcast("test_socket", node, true);
	}

	protected override void Coop_BattleEndSent() {
		SimpleJSON.JSONNode node = CreateBoardcastJson();
		node["key"] = "EndSent";
		Coop_Boardcast("test_socket", node, true);
	}
	
	protected override void Coop_ClientDone() {
		SimpleJSON.JSONNode node = CreateBoardcastJson();
		node["key"] = "clientDone";
		Coop_Boardcast("test_socket", node, true);
	}

	protected override void Coop_PlayTurn() {
		if (isHost && shouldShareGameBoard && !_gameEnd) {
			SimpleJSON.JSONNode node = CreateBoardcastJson(true);
			node["key"] = "playturn";
			node["petSkillAni"] = modeCoop.skipPetSkillAni ? "Y" : string.Empty;
			node["godSkillAni"] = modeCoop.skipGodSkillAni ? "Y" : string.Empty;
			Coop_Boardcast("test_socket", node, true);
		}
	}
	
	/// <summary>
	/// Only the side running the turn shares its path, and only when coopShowLinking is on. The
	/// path is a list of "xy" cells compared as text against lastLink, so an unchanged path is not
	/// sent again.
	/// </summary>
	protected override void Coop_Linking(List<Block> list) {
		if (shouldShareGameBoard && Config.coopShowLinking) {
			if (coopIsMyTurn || (isHost && coopIsBotTurn)) {
				SimpleJSON.JSONArray blockSerial = new SimpleJSON.JSONArray();
				foreach(Block block in list) {
					int x = (int)block._posInBoard.x, y = (int)block._posInBoard.y;
					string serial = string.Concat(x.ToString(), y.ToString());
					blockSerial.Add(serial);
				}
				string newSet = blockSerial.ToString();
				if (!lastLink.Equals(newSet)) {
					SimpleJSON.JSONNode node = CreateBoardcastJson();
					node["key"] = "linking";
					node["lnk"] = blockSerial;
					Coop_Boardcast("test_socket", node);
					lastLink = newSet;
				}
			}
		}
		coLinking = null;
	}
	
	/// <summary>
	/// Restarting the 0.5 s coroutine means only the last target change in a burst is sent.
	/// </summary>
	protected override void Coop_SelectEnemy() {
		if (coSelectEnemy != null) {
			StopCoroutine(coSelectEnemy);
		}
		coSelectEnemy = StartCoroutine(Coop_SelectEnemy(0.5f));
	}

	IEnumerator Coop_SelectEnemy(float delay) {
		yield return new WaitForSeconds(delay);
		var node = CreateBoardcastJson();
		AddTargetedEnemy(node);
		Coop_Boardcast("change_target", node, true);
	}

	/// <summary>
	/// Targets are sent as their listIndex, which OnSelectEnemy turns back into positions in
	/// _enemyPets.
	/// </summary>
	void AddTargetedEnemy(SimpleJSON.JSONNode node) {
		SimpleJSON.JSONArray targetIndexes = new SimpleJSON.JSONArray();
		foreach (Pet p in targetedPets) {
			targetIndexes.Add(new SimpleJSON.JSONData(p.listIndex));
		}
		node["tars"] = targetIndexes;
	}
	
	/// <summary>
	/// Marks the local player as waiting for a skill; a cast, a cancel or a destroy clears the
	/// wait.
	/// </summary>
	protected override void Coop_SkillNotice(int seat, bool isGod) {
		var node = CreateCoopJson();
		node["seat_index"] = seat.ToString();
		node["god_skill"] = isGod ? "1" : "0";
		
		AddTargetedEnemy(node);
		
		Coop_Boardcast("active_skill", node, true);
		Debug.LogFormat("[Socket OUT] Coop_SkillNotice:{0}", node);
		coopWaitSkill = true;
	}
	
	protected override void Coop_SkillCancel(string who) {
		var node = CreateBoardcastJson();
		node["key"] = "skillcancel";
		node["dont"] = who;
		Coop_Boardcast("test_socket", node, true);
	}
	
	protected override void Coop_SkillCast(string pet) {
		var node = CreateBoardcastJson(true);
		node["key"] = "skillcast";
		node["pet"] = pet;
		AddTargetedEnemy(node);
		node["own"] = string.Empty;
		Coop_Boardcast("test_socket", node, true);
	}
	
	protected override void Coop_SkillSwap(int remain) {
		var node = CreateBoardcastJson();
		node["key"] = "skillswap";
		node["num"] = remain.ToString();
		Coop_Boardcast("test_socket", node, true);
	}
	
	protected override void Coop_GodNotice(bool firstSkill) {
		var node = CreateBoardcastJson();
		node["key"] = "godnotice";
		node["main"] = firstSkill.ToString();
		Coop_Boardcast("test_socket", node, true);
		coopWaitSkill = true;
	}
	
	protected override void Coop_GodCast(bool firstSkill) {
		var node = CreateBoardcastJson(true);
		node["key"] = "godcast";
		AddTargetedEnemy(node);
		node["main"] = firstSkill.ToString();
		Coop_Boardcast("test_socket", node, true);
	}
	
	/// <summary>
	/// Only the turn owner broadcasts the clock.
	/// </summary>
	protected override void Coop_Timer(int remain) {
		if (coopIsMyTurn) {
			var node = CreateBoardcastJson();
			node["key"] = "turntimer";
			node["sec"] = remain.ToString();
			Coop_Boardcast("test_socket", node, true);
		}
	}
	
	protected override void Coop_Kick(string who, string takeover) {
		if (!coopKicked.Contains(who)) {
			var node = CreateBoardcastJson();
			node["key"] = "kick";
			node["who"] = who;
			node["take"] = takeover;
			Coop_Boardcast("test_socket", node, true);
		}
	}
	#region OnBoardcast
	
	/// <summary>
	/// Outside a swap, a purify that arrives before the battle starts or while blocks refill is
	/// queued again in sorted order. The first two characters of "p" give x and y, and a malformed
	/// packet is ignored.
	/// </summary>
	void OnPurifyBlock(JSONObject json) {
		if (_gameState != GameState.GAME_SWAP_BLOCK) {
			if (!isBattleStarted || refillingBlocks) {
				waitPurify.Add(json);
				SortSignals(waitPurify);
				return;
			}
		}
		
		string pack = string.Empty;
		bool isGold = false;
		float delay = 0;
		
		try {
			json.GetField(ref pack, "p");
			int x = int.Parse(pack.Substring(0, 1)), y = int.Parse(pack.Substring(1, 1));
			
			Block block = _tiles[x, y];
			
			int r1 = int.Parse(json.GetField("r1").str);
			int r2 = int.Parse(json.GetField("r2").str);
			
			purifyBlock(block, false, r1, r2);
		} catch {
		}
	}
	
	/// <summary>
	/// Queued again under the same rule as purify but without re-sorting. Types up to 200 are
	/// rebuilt as color blocks, larger ones as special blocks; 3 gives a color block and 205 a
	/// special one.
	/// </summary>
	void OnReplaceBlock(JSONObject json) {
		if (_gameState != GameState.GAME_SWAP_BLOCK) {
			if (!isBattleStarted || refillingBlocks) {
				waitReplace.Add(json);
				return;
			}
		}
		
		string pack = string.Empty;
		int type = 0;
		bool isGold = false;
		float delay = 0;
		
		try {
			json.GetField(ref pack, "p");
			type = int.Parse(json.GetField("t").str);
			isGold = bool.Parse(json.GetField("e").str);
			delay = float.Parse(json.GetField("d").str);
			
			int x = int.Parse(pack.Substring(0, 1)), y = int.Parse(pack.Substring(1, 1));
			
			Block block = _tiles[x, y];
			if (type <= 200) {
				replaceWithBlock(pushNewColorBlock(type, false), block, isGold, delay, false);
			} else {
				replaceWithBlock(pushNewSpecialBlockObjectForType((BlockType)type, BlockItemGroup.SBG_UNKNOWN, false), block, isGold, delay, false);
			}
		} catch {
		}
	}
	
	/// <summary>
	/// Rebuilds the selection from block_list, where "2513" means x 2, y 5, type 13. It stops at
	/// the first cell that is empty or of a different type and switches to single play because the
	/// boards no longer match. It then clears any skill wait, applies the targets, returns to
	/// GAME_PLAYING and destroys the selection.
	/// </summary>
	void DestoryBlocksAction(JSONObject json)
	{
		if (isBattleStarted) {
			bool needSync = false;
			if (json["block_list"] != null) {
				var blockList = json["block_list"].list;
				if (blockList != null && blockList.Count > 0) {
					isTriggerCombo = false;
					_stackBlock.Clear();
					foreach (var item in blockList) {
						try {
							int x = int.Parse(item.str.Substring(0, 1));
							int y = int.Parse(item.str.Substring(1, 1));
							int t = int.Parse(item.str.Substring(2));
							if (_tiles[x, y] == null || 
								_tiles[x, y]._type != t) {
								needSync = true;
							}
							if (needSync) 
							{
								break;
							}
							_stackBlock.Add(_tiles[x, y]);
						} catch {
						}
					}
					CheckBlocks();
				}
			}
			if (needSync) {
				SwitchToCoopSingle(false);
			}
			Utility.hideHalfLoadingIndicator();
			if (coopWaitSkill) {
				if (_skillAlert != null) {
					_skillAlert.OnClick_Cancel();
				}
				coopWaitSkill = false;
			}
			
			OnSelectEnemy(json);
			changeGameState(GameState.GAME_PLAYING);
			DestroySelectedBlocks();
			groupDots.Reset();
			groupConnects.Reset();
			
			waitDestroy = null;
		}

	}
	
	/// <summary>
	/// Hole appendages on each linked cell are touched as soon as the path arrives, before the path
	/// itself is drawn.
	/// </summary>
	void ProcessTrapTouchOver(JSONObject json) {
		var blockList = json["lnk"].list;
		if (blockList != null && blockList.Count > 0) {
			foreach (var item in blockList) {
				try {
					int x = int.Parse(item.str.Substring(0, 1));
					int y = int.Parse(item.str.Substring(1, 1));
					if (blocks.appendage.AnyHoldAppend()) {
						foreach (var hole in blocks.appendage.ForEach<HoleAppend>(x, y)) {
							hole.TouchOver(this);
						}
					}
				} catch {
				}
			}
		}
	}
	
	/// <summary>
	/// Redraws another player's current path from "lnk", playing a connect sound when it grows and
	/// a roll-back sound when it shrinks. Outside play or skill selection it only clears the
	/// drawing.
	/// </summary>
	void OnLinking(JSONObject json) {
		if (isBattleStarted) {
			if (_gameState == GameState.GAME_PLAYING || _gameState == GameState.GAME_SELECTING_SKILL) {
				int previousCount = _stackBlock.Count;
				var blockList = json["lnk"].list;
				isTriggerCombo = false;
				_stackBlock.Clear();
				if (blockList != null && blockList.Count > 0) {
					foreach (var item in blockList) {
						try {
							int x = int.Parse(item.str.Substring(0, 1));
							int y = int.Parse(item.str.Substring(1, 1));
							_stackBlock.Add(_tiles[x, y]);
						} catch {
						}
					}
					CheckBlocks();
				}
				if (_stackBlock.Count > previousCount) {
					SoundManger.PlaySound(SoundManger.SoundEffectType.battle_connet_new_rune);
				}
				if (_stackBlock.Count < previousCount) {
					SoundManger.PlaySound(SoundManger.SoundEffectType.battle_roll_back_rune);
				}
				groupDots.Show(_stackBlock);
				groupConnects.Show(_stackBlock);
			} else {
				_stackBlock.Clear();
				groupConnects.Reset();
				groupDots.Reset();
			}
		}
	}

	public void OnChangeTarget(SocketIOEvent e) {
		JSONObject json = GetJson(e);
		if (json != null) {
			StartCoroutine(OnChangeTarget(json));
		}
	}
	
	IEnumerator OnChangeTarget(JSONObject json) {
		yield return StartCoroutine(RestoreLost(json));
		if (droppedPackages.Remove(json)) yield break;
		OnSelectEnemy(json);
	}
	
	public void OnBossBattleFinish(SocketIOEvent e) {
		StartCoroutine(GameOver(SocketReason.RoundOver, false, false));
	}
	
	/// <summary>
	/// Entries that are not numbers or lie outside the enemy list are skipped; the target selection
	/// is set even when nothing is left.
	/// </summary>
	void OnSelectEnemy(JSONObject json) {
		if (json["tars"] != null && json["tars"].IsArray) {
			List<Pet> result = new List<Pet>();
			foreach (JSONObject t in json["tars"].list) {
				int n = 0;
				if (int.TryParse(t.str, out n) && n >= 0 && n < _enemyPets.Count) {
					result.Add(_enemyPets[n]);
				}
			}
			SelectedTargets(result);
		}
	}
	
	/// <summary>
	/// The side running the turn decides a skill request and, if it cannot cast, sends a cancel
	/// back to the requester.
	/// </summary>
	void OnSkillNotice(JSONObject json) {
		if (isBattleStarted) {
			if (coopIsMyTurn || (isHost && coopIsBotTurn)) {
				string id = json.GetString("pet");
				Pet targetPet = _playerPets.Find(p => p.PetData.SerialId == id);
				if (!Coop_SkillDecide(targetPet)) {
					string who = json.GetString("u");
					Coop_SkillCancel(who);
				}
			}
		}
	}
	
	/// <summary>
	/// Allowed only in play or skill selection. It broadcasts the cast first, then casts locally
	/// and stops a host's bot from thinking.
	/// </summary>
	protected override bool Coop_SkillDecide(Pet pet) {
		Utility.hideHalfLoadingIndicator();
		if (pet != null) {
			if (_gameState == GameState.GAME_PLAYING ||
				_gameState == GameState.GAME_SELECTING_SKILL) {
				if (isHost) {
					BotStopThink();
				}
				Coop_SkillCast(pet.PetData.SerialId);
				coopWaitSkill = true;
				PopAll(false);
				PetSkillcast(pet);
				displayAvailableBlocks();
				if (_skillAlert != null) {
					_skillAlert.OnClick_Cancel();
				}
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Only the requester named in "dont" clears its waiting state.
	/// </summary>
	void OnSkillCancel(JSONObject json) {
		string who = json.GetString("dont");
		Utility.hideHalfLoadingIndicator();
		if (who == me.UserID) {
			if (_skillAlert != null) {
				_skillAlert.OnClick_Cancel();
			}
			coopWaitSkill = false;
		}
	}
	
	/// <summary>
	/// The pet in the given seat casts only if it exists and is not silenced, paralysed, asleep,
	/// restricted or ice-sealed; in every other case skill_finish is reported instead.
	/// </summary>
	void OnSkillCast(JSONObject json) {
		Utility.hideHalfLoadingIndicator();
		bool isOK = false;
		if (isBattleStarted) {
			coopWaitSkill = true;
			OnSelectEnemy(json);
			int seat = int.Parse(json["seatIndex"].str);
			Pet targetPet = _playerPets.Find(p => p.listIndex == seat);
			if (targetPet != null) {
				isOK = true;

				isOK &= !targetPet.negative.Silenced;
				isOK &= !targetPet.negative.Paralysis;
				isOK &= !targetPet.negative.Sleep;
				isOK &= !targetPet.negative.Restrict;
				isOK &= !targetPet.negative.IceSeal;
				if (isOK) {
					PopAll(false);
					PetSkillcast(targetPet);
					displayAvailableBlocks();
					if (_skillAlert != null) {
						_skillAlert.OnClick_Cancel();
					}
				}
			}
		}
		if (!isOK) {
			Coop_SkillFinish();
		}
	}
	
	void OnSkillSwap(JSONObject json) {
		int remain = json.GetInt("num", 0);
		OnSkillSwap(remain);
	}
	
	/// <summary>
	/// Updates the remaining swaps and the tip; at zero, swap mode ends for everyone.
	/// </summary>
	void OnSkillSwap(int remain) {
		if (isBattleStarted) {
			swapCount = remain;
			if (swapTips != null) {
				SwapTip tip = swapTips.GetComponent<SwapTip>();
				if (tip != null) {
					tip.LimitCount = remain;
				}
			}
			if (remain <= 0) {
				isSwapBlock = false;
				coopIsMySwap = false;
			}
		}
	}
	
	/// <summary>
	/// The side running the turn accepts a god skill request only in GAME_PLAYING; otherwise the
	/// requester gets a cancel.
	/// </summary>
	void OnGodNotice(JSONObject json) {
		if (isBattleStarted) {
			if (coopIsMyTurn || (isHost && coopIsBotTurn)) {
				if (_gameState == GameState.GAME_PLAYING) {
					if (isHost) {
						BotStopThink();
					}
					PopAll(false);
					bool isFirst = json.GetBool("main", true);
					Coop_GodCast(isFirst);
					godPetSkillPlay(_godPet);
					
					coopWaitSkill = true;
				} else {
					string who = json.GetString("u");
					Coop_SkillCancel(who);
				}
			}
		}
	}
	
	/// <summary>
	/// Plays the god skill only if the god has one, otherwise it reports skill_finish.
	/// </summary>
	void OnGodCast(JSONObject json) {
		Utility.hideHalfLoadingIndicator();
		bool isOK = false;
		if (isBattleStarted) {
			coopWaitSkill = true;
			OnSelectEnemy(json);
			if (_godPet != null) {
				isOK = true;
				isOK &= _godPet.runtimeSkill.HasSkill;
				if (isOK) {
					PopAll(false);
					godPetSkillPlay(_godPet);
				}
			}
		}
		if (!isOK) {
			Coop_SkillFinish();
		}
	}
	
	/// <summary>
	/// Takes the turn owner's seconds as the local clock, with the host keeping its extra wait. At
	/// zero it drops the selection and restarts the clock; at two seconds below the limit it
	/// reorders the icons.
	/// </summary>
	void OnTurnTimer(JSONObject json) {
		if (isBattleStarted) {
			int old = Mathf.CeilToInt(coopTimer);
			int now = json.GetInt("sec", 0);
			coopTimer = Convert.ToSingle(now);
			if (isHost) {
				coopHostTimer = coopTimer + Config.coopOverWait;
			}
			if (coopTimeClock != null) {
				coopTimeClock.text = now.ToString();
			}
			if (now <= 0) {
				coopTimer = 0;
				PopAll(false);
				coopTimer = Config.coopTimeLimit;
			} else if (old != now && now == Config.coopTimeLimit - 2) {
				ReorderPetsIcon();
			}
		}
	}
	
	/// <summary>
	/// Both "who" and "take" are required. Kicks after the game ends or for an already kicked id
	/// are ignored; a kick of the local user switches to single play, any other goes through
	/// TakeOver.
	/// </summary>
	void OnKick(JSONObject json) {
		string who = json.GetString("who");
		string take = json.GetString("take");
		if (string.IsNullOrEmpty(who) || string.IsNullOrEmpty(take)) {
			return;
		}
		if (_gameEnd) {
			return;
		}
		if (!coopKicked.Contains(who)) {
			isKickedMe = who.Equals(me.UserID);
			if (isKickedMe) {
				SwitchToCoopSingle(false);
			} else {
				TakeOver(who, take);
			}
		}
	}
	
	/// <summary>
	/// Gives every seat of "who" to "take", adding those pets to coopOwnedPet if "take" is the
	/// local user. "who" is marked kicked even if it holds no seat, and with no seat nothing else
	/// changes.
	/// </summary>
	protected override void TakeOver(string who, string take) {
		if (switchToSingle) {
			return;
		}
		var battle = GameEngine_Battle.BattleManager.GetCurrentBattle();
		bool isToMe = take == me.UserID;
		bool found = false;
		bool myTurnChange = false;
		coopKicked.Add(who);
		for (int i = 0; i < coopQueue.Count; i++) {
			if (coopQueue[i].Equals(who)) {
				found = true;
				coopQueue[i] = take;
				if (isToMe) {
					coopOwnedPet.Add(battle.coopPets[i].SerialId);
				}
			}
		}
		if (!found) {
			return;
		}
		// If the leaving member held the current turn, the turn passes to the taker.
		if (coopNextUid.Equals(who)) {
			coopIsMyTurn = take == me.UserID;
			coopNextUid = take;
			myTurnChange = true;
		}
		if (who == me.UserID) {
			KickMe(false, false);
		} else {
			bool hostChange = who == hostId;
			string nameWho = _currentBattle.coopNames[who];
			string nameTake = _currentBattle.coopNames[take];
			
			for (int i = 0; i < 4; i++) {
				if (coopPetsName[i].text.Equals(nameWho)) {
					coopPetsName[i].text = nameTake;
				}
			}
			
			// The old id's name now points at the taker's name, so later lookups by the old id
			// show who holds the seat.
			if (_currentBattle.coopNames.ContainsKey(who) && !take.Equals(who)) {
				_currentBattle.coopNames[who] = _currentBattle.coopNames[take];
				if (!SceneLoading.isShowLoading && !_gameEnd) {
					if (nameWho.Equals(me)) {
						SwitchToCoopSingle(false);
					} else if (!coopWaitEaster) {
						if (showMsgBox == null) {
							showMsgBox = Utility.ShowAlertMessageBox(string.Empty, Localization.Format("coop_battle_change", nameWho, nameTake), string.Empty, null, NGUIText.Alignment.Center);
						}
					}
				}
			}
			if (!hostId.Equals(me.UserID)) {
				// A client that takes over the host's seats becomes host.
				if (hostChange && take == me.UserID) {
					BecomeHost(me.UserID);
				}
				if (_gameState == GameState.GAME_PLAYING) {
					if (myTurnChange) {
						PopAll(false);
						displayAvailableBlocks();
					}
				}
			}
			if (hostChange) {
				hostId = take;
			}
			if (isHost && coopWaitEaster) {
				showMsgBox = Utility.ShowAlertMessageBox(string.Empty, Localization.Format("coop_battle_change", nameWho, nameTake), string.Empty, null, NGUIText.Alignment.Center);
			}
			coopMembers.Remove(who);
		}
	}
	
	/// <summary>
	/// Rewrites the sender of queued signals from one member to another.
	/// </summary>
	void ReplaceSomeoneSignal(List<JSONObject> list, string who, string take) {
		foreach (JSONObject json in list) {
			string serial = json.GetString("u");
			if (serial == who) {
				json.SetField("u", JSONObject.CreateStringObject(take));
			}
		}
	}
	/// <summary>
	/// The index moves on only when an item is kept, so adjacent matches are not skipped.
	/// </summary>
	void RemoveSomeoneSignal(List<JSONObject> list, string who) {
		int i = 0;
		while (i < list.Count) {
			string serial = list[i].GetString("u");
			if (serial == who) {
				list.RemoveAt(i);
			} else {
				i++;
			}
		}
	}
	#endregion
	#endregion
	
	#region Base Movement
	/// <summary>
	/// In coop, each seat holder slides in on its own coroutine, so the four icons animate
	/// together.
	/// </summary>
	protected override void PetGridMoveIn() {
		if (IsCoopBattle) {
			coopPetGourp.gameObject.SetActive(true);
			for (int i = 0; i < 4; i++) {
				coopPetsMover[i] = coopPetsHolder[i].StartCoroutine(movePetIconIn(coopPetsHolder[i], i));
			}
		} else {
			base.PetGridMoveIn();
		}
	}
	
	public UIWidget GetPetHolder(int seat) {
		if (seat >= 0 && seat < 4 && coopPetsHolder[seat] != null) {
			return coopPetsHolder[seat];
		}
		return null;
	}
	
	/// <summary>
	/// Moves the holders so that the current seat sits in slot 0 and the rest follow in turn order.
	/// With coopNextPly 2, holders 2, 3, 0 and 1 go to slots 0 to 3. A holder already moving is
	/// stopped before its new move starts.
	/// </summary>
	void ReorderPetsIcon() {
		for (int i = 0; i < 4; i++) {
			int ply = (coopNextPly + i) % 4;
			if (ply < 0 || ply >= 4) {
				ply = 0;
			}
			int from = coopPetsSeat[ply];
			int to = i;
			
			if (from != to) {
				UIWidget icon = coopPetsHolder[ply];
				if (coopPetsMover[ply] != null) {
					icon.StopCoroutine(coopPetsMover[ply]);
					coopPetsMover[ply] = null;
				}
				coopPetsMover[ply] = icon.StartCoroutine(movePetIcon(icon, from, to));
				coopPetsSeat[ply] = to;
			}
		}
	}
	
	/// <summary>
	/// Moves from slot 0 to 3 and from 1 to 0 fade out to the left and back in; any other move
	/// waits 0.3 s and then slides straight across.
	/// </summary>
	IEnumerator movePetIcon(UIWidget icon, int fromSeat, int toSeat) {
		if (icon != null && fromSeat != toSeat) {
			if ((fromSeat == 0 && toSeat == 3)
				|| (fromSeat == 1 && toSeat == 0)) {
				yield return icon.StartCoroutine(movePetIconOut(icon, fromSeat));
				yield return icon.StartCoroutine(movePetIconIn (icon, toSeat));
			} else {
				yield return new WaitForSeconds(0.3f);
				yield return icon.StartCoroutine(movePetIconOver(icon, fromSeat, toSeat));
			}
		}
	}
	
	/// <summary>
	/// Slides in over 0.3 s from 88 units right of the slot while fading in, then snaps to the
	/// exact slot.
	/// </summary>
	IEnumerator movePetIconIn(UIWidget icon, int seat) {
		float t0 = Time.time;
		float t1 = t0 + 0.3f;
		float d  = 0;
		var hw = new WaitForEndOfFrame();
		
		var pi = new Vector3(coopPetsPosX[seat], 0);
		var from = pi + new Vector3(88, 0);
		var to   = pi;
		icon.transform.localPosition = from;
		icon.alpha = 0;
		while (Time.time.CompareTo(t1) < 0) {
			d        = Mathf.Clamp01(Mathf.InverseLerp(t0, t1, Time.time));
			icon.transform.localPosition     = Vector3.Lerp(from, to, d);
			icon.alpha   = Mathf.Lerp(0, 1, d);
			yield return hw;
		}
		icon.transform.localPosition = to;
		icon.alpha = 1;
	}
	
	/// <summary>
	/// Slides 88 units left over 0.3 s while fading out.
	/// </summary>
	IEnumerator movePetIconOut(UIWidget icon, int seat) {
		float t0 = Time.time;
		float t1 = t0 + 0.3f;
		float d  = 0;
		var hw = new WaitForEndOfFrame();
		
		var pi = new Vector3(coopPetsPosX[seat], 0);
		var from = pi;
		var to   = pi + new Vector3(-88, 0);
		icon.transform.localPosition = from;
		icon.alpha = 1;
		while (Time.time.CompareTo(t1) < 0) {
			d        = Mathf.Clamp01(Mathf.InverseLerp(t0, t1, Time.time));
			icon.transform.localPosition     = Vector3.Lerp(from, to, d);
			icon.alpha   = Mathf.Lerp(1, 0, d);
			yield return hw;
		}
		icon.transform.localPosition = to;
		icon.alpha = 0;
	}
	
	IEnumerator movePetIconOver(UIWidget icon, int fromSeat, int toSeat) {
		float t0 = Time.time;
		float t1 = t0 + 0.3f;
		float d  = 0;
		var hw = new WaitForEndOfFrame();
		
		var from = new Vector3(coopPetsPosX[fromSeat], 0);
		var to   = new Vector3(coopPetsPosX[toSeat],   0);
		icon.transform.localPosition = from;
		while (Time.time.CompareTo(t1) < 0) {
			d = Mathf.Clamp01(Mathf.InverseLerp(t0, t1, Time.time));
			icon.transform.localPosition = Vector3.Lerp(from, to, d);
			yield return hw;
		}
		icon.transform.localPosition = to;
	}
	#endregion
	
	#region Coop Bot
	/// <summary>
	/// The host plays the bot's path cell by cell, waiting 0.05 to 0.12 s between cells and sharing
	/// each step, then destroys it.
	/// </summary>
	protected override void BotAutoBlocks(List<Block> blockList) {
		base.BotAutoBlocks(blockList);
		
		coopBotThink = StartCoroutine(BotSimBlockRoad(blockList));
	}

	IEnumerator BotSimBlockRoad(List<Block> blockList) {
		var hw = new WaitForEndOfFrame();
		var sim = new List<Block>();
		for (int i = 0; i < blockList.Count; i++) {
			sim.Add(blockList[i]);
			groupDots.Show(sim);
			groupConnects.Show(sim);
			Coop_Linking(sim);
			yield return new WaitForSeconds(0.05f + 0.07f * UnityEngine.Random.value);
		}
		yield return hw;
		DestroySelectedBlocks();
		PopAll(false);
		coopBotIsThinking = false;
	}

	/// <summary>
	/// Seats held by the local user or by a bot count as done. Other seats wait for clientDone, and
	/// hostDone is sent again every half second (the first time straight away) until they report or
	/// the battle goes single.
	/// </summary>
	protected override IEnumerator Coop_PlayTurn_WaitMembersDoneProcess() {
		var battle = _currentBattle;
		int count = battle.coopMembers.Count;
		float t = 0;
		
		bool check = false;
		while (!check && !switchToSingle) {
			check = true;
			for (int i = 0; i < 4; i++) {
				waitDone[i] |= battle.coopMembers[i] == me.UserID;
				waitDone[i] |= coopQueue[i] == me.UserID;
				waitDone[i] |= coopIsBot[i];
				check &= waitDone[i];
			}
			yield return null;
			if (!check) {
				if ((Time.time - t).CompareTo(0.5f) >= 0) {
					Coop_HostDone();
					t = Time.time;
				}
			}
		}
		
		Coop_PlayTurn_MembersDoneProcess();
	}
	
	/// <summary>
	/// Sends the turn settings, continues only if moves remain, and clears the done flags for the
	/// next turn.
	/// </summary>
	void Coop_PlayTurn_MembersDoneProcess() {
		Coop_PlayTurn();
		if (MoveGetRemain() > 0) {
			NextMove();
		}
		for(int i = 0; i < 4; i++) {
			waitDone[i] = false;
		}
	}
	
	/// <summary>
	/// Runs only outside coop battles; coop turns are started by the server's GAME_PLAYING.
	/// </summary>
	protected void NextMove() {
		if (!IsCoopBattle) {
			showMoveCountDownAnimation(new EventDelegate.Callback(() => {
				changeGameState(GameState.GAME_PLAYING);
				displayAvailableBlocks();
				checkPlayerPetsSkillReady();
			}));
		}
	}
	
	/// <summary>
	/// A second call for the same remaining-move count only runs combo-keep buffs' move-end; a new
	/// count runs the full base handling and reorders the icons.
	/// </summary>
	public override void AfterMoveEnd() {
		if (lastMoveStep == MoveGetRemain()) {
			List<GameEngine_Pet.Skill.BuffComboKeep> buffs = GetAllBuffs<GameEngine_Pet.Skill.BuffComboKeep>(true, false, true, true, true, true);
			foreach (var buff in buffs) {
				buff.WhenMoveEnd();
			}
		} else {
			lastMoveStep = MoveGetRemain();
			base.AfterMoveEnd();
			if (IsCoopBattle) {
				ReorderPetsIcon();
			}
		}
	}
	
	/// <summary>
	/// Applies all queued replaces first. The host, or a battle without a socket, then runs the
	/// members-done step itself; a client waits for hostDone and then reports clientDone.
	/// </summary>
	protected override IEnumerator WaitHostDoneAndNoticeImDone() {
		while (waitReplace.Count > 0) {
			JSONObject json = waitReplace[0];
			OnReplaceBlock(json);
			waitReplace.RemoveAt(0);
		}
		
		while (!waitHostDone && !switchToSingle) {
			if (!hasSocket || isHost) {
				waitHostDone = false;
				Coop_PlayTurn_MembersDoneProcess();
				yield break;
			}
			yield return null;
		}
		
		Coop_ClientDone();
		
		waitHostDone = false;
	}
	
	/// <summary>
	/// The host, or a single player, asks with the coop time limit and revives if chosen, or
	/// answers no when coop revival is off. Other clients show a loss notice until the host
	/// answers; if they become host or go single while waiting, they ask again in that role.
	/// </summary>
	protected override IEnumerator AskEaster(float limitTime = float.PositiveInfinity) {
		if (IsCoopBattle) {
			coopWaitEaster = true;
			if (isHost || switchToSingle) {
				if (Config.coopHasEaster) {
					if (IsCoopBattle && !switchToSingle) {
						limitTime = Config.coopAskRebornTime;
					}
					yield return StartCoroutine(base.AskEaster(limitTime));
					if (coopShouldReborn) {
						coopShouldReborn = false;
						coopWaitEaster = false;
						yield return StartCoroutine(currentMode.Easter());
					}
				} else {
					Coop_AnsEaster(me.UserID, false);
				}
			} else {
				showMsgBox = Utility.ShowAlertNoButton(Localization.Get("battle_lose"), Localization.Get("coop_battle_lose"));
				while (coopWaitEaster) {
					if (switchToSingle || isHost) {
						break;
					}
					yield return null;
				}
				if (!switchToSingle && !isHost) {
					if (coopShouldReborn) {
						Utility.CloseLastAlert();
						coopShouldReborn = false;
						yield return StartCoroutine(currentMode.Easter());
						yield break;
					}
					bool wait = true;
					showMsgBox = Utility.ShowAlertMessageBox(Localization.Get("battle_lose"), Localization.Get("coop_battle_giveup"), string.Empty, () =>
					{
						wait = false;
					}, NGUIText.Alignment.Center);
					showMsgBox.TouchBlocker(true);
					while (wait) {
						yield return null;
					}
				} else {
					while (showMsgBox != null) {
						yield return null;
					}
					yield return StartCoroutine(AskEaster(limitTime));
				}
			}
		} else {
			yield return StartCoroutine(base.AskEaster(limitTime));
		}
	}
	
	public void Coop_AskEaster(string who) {
		SimpleJSON.JSONNode node = CreateBoardcastJson();
		node["key"] = "askEaster";
		node["who"] = who;
		Coop_Boardcast("test_socket", node);
	}
	
	public void Coop_AnsEaster(string who, bool reborn) {
		SimpleJSON.JSONNode node = CreateBoardcastJson();
		node["key"] = "ansEaster";
		node["who"] = who;
		node["reborn"] = reborn.ToString();
		Coop_Boardcast("test_socket", node, true);
	}
	
	/// <summary>
	/// Acts only after the game has ended: the named member asks about revival with the sent
	/// seconds (by default the configured time), and everyone else sees the loss notice.
	/// </summary>
	public void OnAskReborn(JSONObject json) {
		if (_gameEnd) {
			string who = string.Empty;
			float sec = Config.coopAskRebornTime;
			json.GetField(ref who, "who");
			json.GetField(ref sec, "sec");
			if (me.UserID.Equals(who)) {
				StartCoroutine(base.AskEaster(sec));
			} else {
				showMsgBox = Utility.ShowAlertNoButton(Localization.Get("battle_lose"), Localization.Get("coop_battle_lose"));
			}
		}
	}
	
	/// <summary>
	/// Only the host's answer decides; "True" or "False" is read without regard to case and
	/// anything else means no. The wait ends after any answer.
	/// </summary>
	public void OnAnsReborn(JSONObject json) {
		if (_gameEnd) {
			string who = string.Empty;
			string reborn = string.Empty;
			json.GetField(ref who, "who");
			json.GetField(ref reborn, "reborn");

			if (who.Equals(hostId)) {
				if (!bool.TryParse(reborn.ToLower(), out coopShouldReborn)) {
					coopShouldReborn = false;
				}
			}
		}
		coopWaitEaster = false;
	}
	#endregion
	
	/// <summary>
	/// Alive packets only check for and request missing packages; they neither advance the expected
	/// id nor get dropped.
	/// </summary>
	void onAlive(SocketIOEvent e) {
		JSONObject json = GetJson(e);
		if (json != null) {
			StartCoroutine(RestoreLost(json, true));
		}
	}
	
	#region  Old Socket

	
	void OnEjectPlayer(SocketIOEvent e) {
		JSONObject json = GetJson(e);
		if (json != null) {
			StartCoroutine(OnEjectPlayer(json));
		}
	}
	
	/// <summary>
	/// With both ids known, an ejection of the local user switches to single play. Otherwise the
	/// host takes the seats and labels. Before entry, the admission list is updated; after entry, a
	/// roster with at most one distinct player switches to single play silently.
	/// </summary>
	IEnumerator OnEjectPlayer(JSONObject json) {
		yield return StartCoroutine(RestoreLost(json));
		if (droppedPackages.Remove(json)) yield break;
		
		if (json != null) {
			if (!_gameEnd || coopWaitEaster) {
				string host_id = json["host_id"].str;
				string ejected_user = json["ejected_user"].str;

				bool hasErr = false;
				hasErr |= string.IsNullOrEmpty(host_id) || !_currentBattle.coopNames.ContainsKey(host_id);
				hasErr |= string.IsNullOrEmpty(ejected_user) || !_currentBattle.coopNames.ContainsKey(ejected_user);
				
				if (!hasErr) {
					string nameFrom = _currentBattle.coopNames[ejected_user];
					string nameTo = _currentBattle.coopNames[host_id];
					if (ejected_user.Equals(me.UserID)) {
						SwitchToCoopSingle(false);
					} else {
						TakeOver(ejected_user, host_id);
						if (_gameState == GameState.GAME_PLAYING) {
							PopAll(false);
							Coop_ResetTimer();
						}
						displayAvailableBlocks();
						hostId = host_id;
						isHost = hostId.Equals(me.UserID);
						
						List<string> members = new List<string>();
						for (int i = 0; i < json["player_list"].Count; i++) {
							JSONObject playerNode = json["player_list"].list[i];
							members.AddUnqiue(playerNode["user_id"].str);
						}

						for (int i = 0; i < 4; i++) {
							if (_currentBattle.coopMembers[i].Equals(ejected_user)) {
								coopPetsName[i].text = nameTo;
								_currentBattle.coopMembers[i] = host_id;
							}
						}
						_currentBattle.coopNames[ejected_user] = _currentBattle.coopNames[host_id];
						
						if (!alreadyEntry) {
							for (int i = 0; i < 4; i++) {
								if (ui.AdmissionUI.pets[i].who.Equals(ejected_user)) {
									ui.AdmissionUI.pets[i].who = host_id;
									ui.AdmissionUI.pets[i].Set(nameTo);
								}
							}
							CheckAllEntered();
						} else if (members.Count <= 1) {
							SwitchToCoopSingle(true);
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Only a host quit is handled, going single or force-quitting as configured; the socket stays
	/// marked usable only when a non-host may take over.
	/// </summary>
	public virtual void Disconnect(bool me = true, bool hostQuit = false) {
		if (!_gameEnd) {
			if (hostQuit) {
				bool takeOver = !isHost && Config.ChangeHostIfDisconnected;
				if (Config.singlePlayIfDisconnected) {
					SwitchToCoopSingle(false);
				} else {
					ForceQuitGame(hostQuit, false);
				}
				hasSocket &= takeOver;
			}
		}
	}
	
	/// <summary>
	/// The new host is the first queued member who is neither the current host nor an id starting
	/// with "BOT".
	/// </summary>
	public void ChangeHostToNextPlayer() {
		if (showMsgBox != null) {
			return;
		}
		string hostUserId = me.UserID;
		GameEngine_Battle.BattleObject battle = GameEngine_Battle.BattleManager.GetCurrentBattle();
		bool needWait = coopNextUid == hostId;
		string nextHost = string.Empty;
		foreach(string id in coopQueue) {
			if (!id.Equals(hostId) && !id.StartsWith("BOT")) {
				nextHost = id;
				break;
			}
		}
		TakeOver(hostId, nextHost);
		hostId = nextHost;

		if (showMsgBox != null) {
			showMsgBox.TouchBlocker(true);
		}
	}
	#endregion
	
	#region  Socket Related
	
	/// <summary>
	/// Runs only once at a time and not after a self-kick for timeouts; a switch during a revival
	/// wait or after the game has ended shows no message.
	/// </summary>
	public override void SwitchToCoopSingle(bool slient = false) {
		if (coSwitchSingle == null && !coopTimeOver) {
			base.SwitchToCoopSingle(slient);
			if (coopWaitEaster || _gameEnd) {
				slient = true;
			}
			coSwitchSingle = StartCoroutine(SwitchSingle(slient));
		}
	}

	/// <summary>
	/// Closes and destroys the global socket right away so MapSocket can register again later; any
	/// exception is ignored.
	/// </summary>
	public void DestroySocketImmediate() {
		try {
			SocketIOComponent sio = GlobalSocket.Socket;
			sio.Close();
			DestroyImmediate(sio.gameObject);
			mapSocket = false;
			Utility.showLoadingIndicator(false);
		} catch {
		}
	}

	/// <summary>
	/// Overridable rejoin; here it sets rejoinSuccess to false and yields once.
	/// </summary>
	public virtual IEnumerator GuildReJoin() {
		yield return rejoinSuccess = false;
	}
	
	/// <summary>
	/// Unless a rejoin succeeded, every other member is marked kicked and renamed to the local
	/// player, and all four seats and pets are given to the local user, who becomes host in manual
	/// mode. Outside a revival wait the state moves to a playable one.
	/// </summary>
	protected virtual IEnumerator SwitchSingle(bool slient) {
		if (!rejoinSuccess) {
			if (IsCoopBattle && !switchToSingle) {
				GameEngine_Battle.BattleObject battle = GameEngine_Battle.BattleManager.GetCurrentBattle();
				string myId = me.UserID;
				string myName = me.PlayerName;
				switchToSingle = true;
				coopIsNoMove = false;
				List<string> others = new List<string>(battle.coopMembers);
				others.Remove(myId);
				coopKicked.AddRange(others);
				foreach (string uid in others) {
					_currentBattle.coopNames[uid] = myName;
				}
				foreach (UILabel label in coopPetsName) {
					label.text = myName;
				}
				foreach (GameEngine_Pet.PetSerializedData_v2 pet in battle.coopPets) {
					if (pet != null) {
						coopOwnedPet.Add(pet.SerialId);
					}
				}
				battle.coopMembers.Clear();
				battle.coopMembers.AddRepeat(myId, 4);
				coopQueue.Clear();
				coopQueue.AddRepeat(myId, 4);
				coopIsMyTurn = true;
				coopIsBotTurn = false;
				selectedBlockMode = BlockAvailableMode.DisplayAll;
				BecomeHost(myId);
				AutoBattleSwitch(GameSystem_LinkMatch.PlayMode.manualMode);
				if (coopNotice != null) {
					coopNotice.Hide();
				}
			}
			if (!coopWaitEaster) {
				if (_skillAlert != null) {
					_skillAlert.OnClick_Cancel();
				}
				if (_petBattleDetailPopup != null) {
					Destroy(_petBattleDetailPopup.gameObject);
					_petBattleDetailPopup = null;
				}
				if (_gameState == GameState.GAME_NONE || _gameState == GameState.GAME_ENTRY) {
					changeGameState(GameState.GAME_WORK);
				} else if (_gameState == GameState.GAME_READY) {
					changeGameState(GameState.GAME_WORK);
				} else if (_gameState == GameState.GAME_WORKING) {
					changeGameState(GameState.GAME_PLAYING);
				} else if (_gameState == GameState.GAME_SWAP_BLOCK) {
					EndSwapBlock();
					changeGameState(GameState.GAME_PLAYING);
				} else if (_gameState == GameState.GAME_ATTACK_FINISHED || _gameState == GameState.GAME_SKILL_PLAYING) {
					changeGameState(GameState.GAME_PLAYING);
				} else if (_gameState == GameState.GAME_DESTROYING_BLOCK && MoveGetRemain() > 0) {
					changeGameState(GameState.GAME_PLAYING);
				}
			}
			selectedBlockMode = BlockAvailableMode.DisplayAll;
			displayAvailableBlocks();
			if (!slient) {
				string message = GetDisconnectMessage();
				showMsgBox = Utility.ShowAlertMessageBox(string.Empty, message, Localization.Get("confirm"), null, NGUIText.Alignment.Center);
				showMsgBox.TouchBlocker(true);
			}
			yield return StartCoroutine(WaveDataNotSync());
		}
		coSwitchSingle = null;
	}
	
	/// <summary>
	/// Makes up to "retry" attempts: each waits for the socket, sends a reconnect request and waits
	/// up to 15 s for OnReJoinBattleResponse to clear rejoinWaiting. With retry 3, three silent
	/// attempts end with rejoinSuccess false.
	/// </summary>
	public IEnumerator SocketReJoin(int retry) {
		rejoinWaiting = false;
		rejoinSuccess = false;
		if (retry > 0) {
			yield return StartCoroutine(GlobalSocket.WaitSocket());
			if (GlobalSocket.Instance.isRegistered) {
				var node = SimpleJSON.JSON.Parse("{}");
				node.Add("pet_id", me.battleTeams[me.localSetting.NormalTeamID].PetList[0].pet_id);
				node.Add("battle_log_id", GameEngine_Battle.BattleManager.GetCurrentBattle().Meta.BattleLogId);
				node.Add("battle_coop_id", GameEngine_Battle.BattleManager.GetCurrentBattle().Meta.BattleCoopId);
				GlobalSocket.Instance.Emit("reconnect_boss_battle", node);

				rejoinWaiting = true;
				float timeout = Time.time + 15f;
				while (rejoinWaiting) {
					if (Time.time.CompareTo(timeout) < 0) {
						yield return null;
					} else {
						break;
					}
				}
				if (rejoinWaiting) {
					yield return StartCoroutine(SocketReJoin(retry - 1));
				}
			} else {
				rejoinSuccess = false;
			}
		}
	}
	
	/// <summary>
	/// Copies the server's HP into each wave's enemies and counts the waves with no enemy above 0
	/// HP, then rebuilds boss buffs, skipping bad entries.
	/// </summary>
	public void OnReJoinBattleResponse(SocketIOEvent e) {
		Utility.Log("[SocketIO] OnReJoinBattle received: " + e.name + " " + e.data);
		rejoinSuccess = false;
		JSONObject json = GetJson(e);
		if (json != null) {
			if (json["current_waves"] != null){
			SimpleJSON.JSONNode result = SimpleJSON.JSONNode.Parse(json.ToString());
			if(result["current_waves"] !=null){
				
				SimpleJSON.JSONArray waves = result["current_waves"].AsArray;
				
				int deadWave = 0;
				for(int i = 0 ; i < waves.Count ; i++){
					var wave = _waves[i];
					var js = waves[i];
					SimpleJSON.JSONArray pets = js["pets"].AsArray;
					bool allDie = false;
					for(int j = 0 ; j < pets.Count ; j++){
						wave.Enemies[j].FullHP.Value = (int)pets[j]["full_hp"].AsDouble;
						wave.Enemies[j].CurrentHP.Value = (int)pets[j]["current_hp"].AsDouble;
						allDie |= (int)wave.Enemies[j].CurrentHP > 0;
					}
					if(!allDie){
						deadWave++;
					}
				}

				if(result["boss_Buff_list"]!=null){
					CoopBossSocket.Instance.boosts.Clear();
					List<string> keys = new List<string>(result["boss_Buff_list"].Keys);
					foreach(string key in keys){
					try{
						var js = result["boss_Buff_list"][key];
						var boost = CoopBossSocket.RaidBoost.FromJson(js);

						CoopBossSocket.Instance.boosts.Add(boost);
					}catch{}
					}
				}
				// The rejoin fails if the server has fewer cleared waves than the waves already
				// passed, or if a current-wave enemy that is dead locally is alive on the server.
				// A server enemy with no local match sets the result from whether it is alive.
				bool needBack = false;
				needBack |= (deadWave < (int)Mode.wave - 1);
				if(!needBack && (int)Mode.wave > 0){
					var wave = _waves[(int)Mode.wave - 1];
					var enemyTeam = new List<Pet>(GetEnemyTeam());
					foreach (var pe in wave.Enemies)
					{
						bool hasPet = false;
						foreach (var item in enemyTeam)
						{
							if (item.PetData.SerialId == pe.SerialId)
							{
								hasPet = true;
								needBack |= item.IsDead() && (int)pe.CurrentHP > 0;
								item.setHP((int)pe.CurrentHP);
							}
						}
						if (!hasPet)
						{
							needBack = (int)pe.CurrentHP > 0;
						}
					}
				}
				rejoinSuccess = !needBack;
			}
			}
		}
		rejoinWaiting = false;
	}
	
	#endregion
	
	#region  Socket State Function
	/// <summary>
	/// Resumes the current state for a new host: it starts the battle if still entering, resends
	/// the round log if a wave change is pending, and restores the board, clock or swap for the
	/// turn owner.
	/// </summary>
	void TakeOverTurn() {
		switch (_gameState) {
			case GameState.GAME_NONE:
			case GameState.GAME_ENTRY:
				_gameState = GameState.GAME_ENTRY;
				if (!alreadyInitBattle) {
					StartCoroutine(StartBattle(0));
				}
				break;
			case GameState.GAME_WORK:
			case GameState.GAME_WORKING:
				if (coNextWave != null) {
					sendRoundEndLogData();
				}
				break;
			case GameState.GAME_PLAYING:
				if (coopIsMyTurn) {
					PopAll(false);
					displayAvailableBlocks();
					Coop_ResetTimer();
				}
				break;
			case GameState.GAME_SELECTING_SKILL:
			case GameState.GAME_PET_DETAIL:
			case GameState.GAME_PAUSED:
				if (coopIsMyTurn) {
					displayAvailableBlocks();
				}
				break;
			case GameState.GAME_SELECT_BLOCK:
			case GameState.GAME_SWAP_BLOCK:
				coopIsMySwap = true;
				OnSkillSwap(swapCount);
				Coop_ResetTimer();
				coopNotice.ShowMyTurn();
				displayAvailableBlocks();
				break;
			case GameState.GAME_END:
				break;
		}
	}
	
	/// <summary>
	/// Recomputes bot flags from the "BOT" prefix. If the turn was the old host's, the new host
	/// takes it, and in single play the local user always holds the turn. Outside loading, everyone
	/// counts as entered and the turn is resumed.
	/// </summary>
	void BecomeHost(string who) {
		bool nextIsHost = coopNextUid.Equals(hostId);
		bool isNextBot = false;
		coopIsBot = new bool[4];
		for (int i = 0; i < coopQueue.Count; i++) {
			coopIsBot[i] = coopQueue[i].StartsWith("BOT");
			if (coopIsBot[i]) {
				isNextBot |= coopNextUid.Equals(coopQueue[i]);
			}
		}
		hostId = who;
		isHost = switchToSingle || who.Equals(me.UserID);
		
		if (isHost) {
			if (nextIsHost) {
				coopNextUid = who;
			}
			coopIsBotTurn = isNextBot;
			coopIsMyTurn = nextIsHost || coopIsBotTurn || coopNextUid.Equals(me.UserID);
			if (switchToSingle) {
				coopIsBotTurn = false;
				coopIsMyTurn = true;
			} else {
				if (_gameState == GameState.GAME_ATTACK_FINISHED) {
					sendRoundEndLogData();
				}
			}
		}
		
		if (!SceneLoading.isShowLoading) {
			coopAllEntered = true;
			if (_gameState == GameState.GAME_PLAYING) {
				needNotice = true;
			}
			if (isBattleStarted || isHost) {
				TakeOverTurn();
			}
		}
	}
	
	/// <summary>
	/// Shows a lag icon for each other member in the roster who is not ready; the local seat and
	/// seats beyond the roster stay hidden.
	/// </summary>
	public void ShowLag() {
		GameEngine_Battle.BattleObject battle = GameEngine_Battle.BattleManager.GetCurrentBattle();
		for (int i = 0; i < 4; i++) {
			if (i >= battle.coopMembers.Count) {
				coopLagIcon[i].gameObject.SetActive(false);
			} else if (battle.coopMembers[i].Equals(me.UserID)) {
				coopLagIcon[i].gameObject.SetActive(false);
			} else {
				coopLagIcon[i].gameObject.SetActive(!coopLagReady[i]);
			}
		}
	}
	
	public void HideLag() {
		for (int i = 0; i < 4; i++) {
			coopLagReady[i] = false;
			coopLagIcon[i].gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Overridable hooks; in this class they do nothing.
	/// </summary>
	public virtual void CheckGuildMission() {
		return;
	}

	public virtual void DamageFromSocket() {
		return;
	}


	public virtual void GuildRaidPauseApp(bool pause) {
		return;
	}

	public virtual void GuildCheckPackageLost(int targetPackage , int recivePackage) {
		return;
	}
	
	/// <summary>
	/// A player with no chances left after entry gets the time-up message; everyone else gets the
	/// switch-to-single message.
	/// </summary>
	public virtual string GetDisconnectMessage()
	{
		string reason = string.Empty; 
		if (alreadyEntry && coopOverChance <= 0) {
			reason = Localization.Get("coop_timeup");
		} else {
			reason = Localization.Get("coop_tosingle");
		}
		return reason;
	}

	/// <summary>
	/// Overridable step after switching to single play; here it waits one frame.
	/// </summary>
	public virtual IEnumerator WaveDataNotSync()
	{
		yield return null;
	}

	#endregion

}
