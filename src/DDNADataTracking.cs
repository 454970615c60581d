/*
 * Forwards player activity to DeltaDNA analytics. A lazily created singleton subscribes to the
 * observable streams on UserActivityStream. For each notification it builds a GameEvent with named
 * parameters and records it through DDNA.Instance. Every subscription goes into one
 * CompositeDisposable, which Setup clears before subscribing again, so repeated Setup calls leave
 * a single set of handlers rather than stacking duplicates. Some handlers also read AccountInfo
 * for the account id or retention day, and reward lists are either serialized into JSON array
 * strings or recorded as repeated events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DeltaDNA;
using UniRx;
using Newtonsoft.Json;

public class DDNADataTracking {
	/// <summary>
	/// Created on the first read of Instance and reused by every later read.
	/// </summary>
	private static DDNADataTracking _instance;

	public static DDNADataTracking Instance {
		get {
			if (_instance == null)
				_instance = new DDNADataTracking ();
			return _instance;
		}
	}
	/// <summary>
	/// Owns every subscription Setup creates; clearing or disposing it stops all forwarding to
	/// DDNA.
	/// </summary>
	public CompositeDisposable disposables = new CompositeDisposable();

	/// <summary>
	/// Turns a companion key into the numeric suffix of the room_view parameter names; for example
	/// "2003" gives the prefix "monsterStats3". Companions whose key is not listed add no
	/// parameters.
	/// </summary>
	private Dictionary<string,string> bossIdToEventIdMap = new Dictionary<string, string>(){
		{ "2001", "1" },
		{ "2002", "2" },
		{ "2003", "3" },
		{ "2004", "4" },
		{ "2005", "5" },
		{ "2006", "6" },
		{ "2007", "7" },
		{ "2008", "8" }
	};  


	public void Setup(){
		var ua = UserActivityStream.Instance;

		// Clear disposes the subscriptions from any earlier Setup call, so events are not recorded
		// twice when Setup runs again.
		disposables.Clear ();

		// Tutorial
		ua.OnTutorialStart.Subscribe (v => {
			var eParam = new GameEvent("tutorialStart");
			DDNA.Instance.RecordEvent(eParam);
		} ).AddTo(disposables);

		ua.OnTutorialComplete.Subscribe (v =>{
			var eParam = new GameEvent("tutorialEnd");
			DDNA.Instance.RecordEvent(eParam);
		}).AddTo(disposables);

		ua.OnTutorialStepUpdate.Subscribe (step => {
			// The listed steps are deliberately silent; every other step sends a tutorialStep
			// event carrying the step's enum name as a string.
			switch(step){
			case TutorialStepID.PetSummon2:
			case TutorialStepID.TeamEdit:			
			case TutorialStepID.CompanionUnlocked:
			case TutorialStepID.CompanionAnimationCriteriaView:
			case TutorialStepID.CompanionGiftSent:
			case TutorialStepID.PetStarUping:
			case TutorialStepID.PetStarUpDone:
				break;
			default:
				var eParam = new GameEvent("tutorialStep");
				eParam.AddParam("tutorial_step",step.ToString());
				DDNA.Instance.RecordEvent(eParam);
				break;
			}

		}).AddTo(disposables);


		ua.OnLoadingProgress.Subscribe (tp => {
			var userId = AccountInfo.Instance.AccountId;
			var session = APIRequester.session;
			var retentionDay = AccountInfo.Instance.GetRetentionDay ();
			// Without an account id the loadingTime event is dropped entirely, even though session
			// and retention day have already been read.
			if (!string.IsNullOrEmpty (userId)) {
				var eParam = new GameEvent ("loadingTime")
					.AddParam ("loading_percent", tp.Item2)
					.AddParam ("retention_day", retentionDay)
					.AddParam ("session_id", session)
					.AddParam ("loading_target", tp.Item1)
					.AddParam ("user_id", userId); 
				DDNA.Instance.RecordEvent (eParam);
			}
		}).AddTo(disposables);

		// The start and finish events both carry fileVersion and fileCount; only the finish event
		// adds timeSeconds from the third tuple item.
		ua.OnAssetDownloadStart.Subscribe (tp => {
			var eParam = new GameEvent("downloadAssetStart")
				.AddParam ("fileVersion", tp.Item1)
				.AddParam ("fileCount", tp.Item2);
			DDNA.Instance.RecordEvent(eParam);
		}).AddTo(disposables);

		ua.OnAssetDownloadFinish.Subscribe (tp => {
			var eParam = new GameEvent("downloadAssetFinish")
				.AddParam ("fileVersion", tp.Item1)
				.AddParam ("fileCount", tp.Item2)
				.AddParam ("timeSeconds", tp.Item3);
			DDNA.Instance.RecordEvent(eParam);
		}).AddTo(disposables);

		ua.OnFirstPurchasePopupClose.Subscribe (action => {
			var eParam = new GameEvent("first_purchase_offer");
			eParam.AddParam ("action", action);
			DDNA.Instance.RecordEvent(eParam);
		}).AddTo(disposables);

		ua.OnSummonedPetPageView.Subscribe (num=>{
			var eParam = new GameEvent("characters_general");
			eParam.AddParam ("charactersOwned",num);
			DDNA.Instance.RecordEvent(eParam);
		} ).AddTo( disposables );

		UserActivityStream.Instance.OnPetDetailView.Subscribe( pet => {
			var eParam = new GameEvent("characters_stats");
			eParam.AddParam("characterName",pet.Item1);
			eParam.AddParam("characterID",pet.Item2);
			eParam.AddParam("level_v2",pet.Item3);
			eParam.AddParam("promotionLevel",pet.Item4);
			eParam.AddParam("rarityLevel",pet.Item5);
			DDNA.Instance.RecordEvent(eParam);
		}).AddTo( disposables );

		ua.OnFinishPurchase.Subscribe (tp => {
			var eParam = new GameEvent("shop_status");
			eParam.AddParam("vipLevel",tp.Item1);
			eParam.AddParam("productName",tp.Item2);
			eParam.AddParam("productID",tp.Item3);
			eParam.AddParam("price",tp.Item4);
			eParam.AddParam("status",tp.Item5);
			// The sixth item is the reward list; when it is null, neither virtualCurrencies_v2 nor
			// items_v2 is added and the purchase is still recorded.
			if(tp.Item6 != null){
				// Only Gold and Gem rewards become currency entries, each a JSON object of name
				// and amount. The array is sent as one serialized string and omitted when no
				// currency was granted.
				var virtualCurrencies = tp.Item6.Where(reward=>reward.RewardType == RewardType.Gold || reward.RewardType == RewardType.Gem).Select(reward=>{ 
					var obj = new Newtonsoft.Json.Linq.JObject(new Newtonsoft.Json.Linq.JProperty("virtualCurrencyName",reward.RewardType.ToString()),
						new Newtonsoft.Json.Linq.JProperty("virtualCurrencyAmount",reward.Value));
					return obj;
				}).ToArray();
				if (virtualCurrencies.Length > 0)
					eParam.AddParam ("virtualCurrencies_v2", JsonConvert.SerializeObject (virtualCurrencies));
				// items_v2 lists every reward, Gold and Gem included, so currency rewards appear
				// in both arrays.
				var items = tp.Item6.Select(reward=>{ 
					var obj = new Newtonsoft.Json.Linq.JObject(new Newtonsoft.Json.Linq.JProperty("itemID_v2",reward.AssetId),
						new Newtonsoft.Json.Linq.JProperty("itemType",reward.RewardType.ToString()),
						new Newtonsoft.Json.Linq.JProperty("itemAmount",reward.Value));
					return obj;
				}).ToArray();
				if(items.Length > 0)
					eParam.AddParam("items_v2",JsonConvert.SerializeObject(items));
			}

			DDNA.Instance.RecordEvent(eParam);
		} ).AddTo( disposables );

		ua.OnFriendPageView.Subscribe( tp => {
			var eParam = new GameEvent("friends_view");
			eParam.AddParam("friendsCount",tp.Item1);			
			eParam.AddParam("apRedeemed",tp.Item2);
			eParam.AddParam("apSent",tp.Item3);
			DDNA.Instance.RecordEvent(eParam);
		}).AddTo( disposables );

		ua.OnChapterMapView.Subscribe( chapter => {
			var eParam = new GameEvent("story_general");	
			eParam.AddParam("chapter",chapter.Item1);			
			eParam.AddParam("difficulty",chapter.Item2);
			eParam.AddParam("starsObtained",chapter.Item3);
			// The stage is sent as its string form, unlike the other fields of this event.
			eParam.AddParam("stage",chapter.Item4.ToString());
			eParam.AddParam("retention_day",AccountInfo.Instance.GetRetentionDay());
			DDNA.Instance.RecordEvent(eParam);
		} ).AddTo( disposables );

		ua.OnBattleResult.Subscribe (battleResult => {
			GameEvent eParam;	
			// Chapter ids "997" and "998" produce a portal_view event with only quest id and name.
			// Every other chapter produces quest_details with team, revive, AP, failure and star
			// data. Both branches then share the result, gold and item parameters below.
			if(battleResult.chapterId == "997" ||battleResult.chapterId=="998" ){												
				eParam =new GameEvent("portal_view");		
				eParam.AddParam("questID",battleResult.stageId);			
				eParam.AddParam("questName",battleResult.stageName);			
			} else {
				eParam = new GameEvent ("quest_details");

				var petIds = JsonConvert.SerializeObject (battleResult.petIds);
				// The team is spread over five fixed slots in list order; absent slots are sent as
				// empty strings, so three pets leave girl_4 and girl_5 empty. Ids past the fifth
				// are not sent.
				eParam.AddParam ("girl_1", battleResult.petIds.Count > 0 ? battleResult.petIds [0] : string.Empty);
				eParam.AddParam ("girl_2", battleResult.petIds.Count > 1 ? battleResult.petIds [1] : string.Empty);
				eParam.AddParam ("girl_3", battleResult.petIds.Count > 2 ? battleResult.petIds [2] : string.Empty);
				eParam.AddParam ("girl_4", battleResult.petIds.Count > 3 ? battleResult.petIds [3] : string.Empty);
				eParam.AddParam ("girl_5", battleResult.petIds.Count > 4 ? battleResult.petIds [4] : string.Empty);
				eParam.AddParam ("reviveTimes", battleResult.reviveTimes);
				eParam.AddParam ("reviveGems", battleResult.reviveGems);
				eParam.AddParam ("apConsumed", battleResult.apConsume);
				eParam.AddParam ("consecutiveFailedAttempts", battleResult.failAttempts);		
				eParam.AddParam ("starsObtained_v2", battleResult.stars);		
			}

			// The result is sent as the literal "Win" or "Fail".
			if(battleResult.isWin)
				eParam.AddParam("result", "Win");			
			else
				eParam.AddParam ("result", "Fail");		

			eParam.AddParam ("currency_name", RewardType.Gold.ToString());		
			eParam.AddParam ("currency_amount", battleResult.goldObtain);		
			eParam.AddParam("retention_day",AccountInfo.Instance.GetRetentionDay());			
			// When items exist, the same eParam object is reused: each item's parameters are added
			// and the event is recorded inside the loop, once per item. A PetFragment reward
			// writes petFragment instead of itemAmount. With no items the event is recorded once.
			if (battleResult.items.Count > 0) {
				foreach (var r in battleResult.items) {
					eParam.AddParam ("itemID_v2", r.AssetId);			
					eParam.AddParam ("itemType", r.RewardType.ToString());			
					if(r.RewardType == RewardType.PetFragment)
						eParam.AddParam ("petFragment", r.Value);			
					else
						eParam.AddParam ("itemAmount", r.Value);	
					DDNA.Instance.RecordEvent(eParam);
				}
			} else {
				DDNA.Instance.RecordEvent (eParam);
			}
		}).AddTo (disposables);

		ua.OnRoomView.Subscribe (tp => {
			var eParam = new GameEvent("room_view");
			eParam.AddParam("retention_day",AccountInfo.Instance.GetRetentionDay());			
			eParam.AddParam("monstersOwned",tp.Item1);			
			var companionRecord = tp.Item2;
			// Each mapped companion adds four parameters under its prefix. For example, key "2001"
			// gives monsterStats1_id = "2001", monsterStats1_name from the value's id, and loyalty
			// level and gift points from its level and skillPoint values.
			foreach (var kvp in companionRecord) {
				if(bossIdToEventIdMap.ContainsKey(kvp.Key)){
					var eventId = "monsterStats" + bossIdToEventIdMap[kvp.Key];
					eParam.AddParam(eventId+"_id",kvp.Key);			
					eParam.AddParam(eventId+"_name",kvp.Value.id);			
					eParam.AddParam(eventId+"_loyaltyLevel",kvp.Value.level.Value);			
					eParam.AddParam(eventId+"_giftPoints",kvp.Value.skillPoint.Value);					
				}
			}
			DDNA.Instance.RecordEvent(eParam);
		}).AddTo(disposables);

		ua.OnExploreView.Subscribe (tp => {
			var eParam = new GameEvent("explore_details");
			eParam.AddParam("questsAvailable",tp.Item1);
			eParam.AddParam("questsInProgress",tp.Item2);
			DDNA.Instance.RecordEvent(eParam);		
		}).AddTo(disposables);

		ua.OnExploreCliamReward.Subscribe (tp => {
			// One explore_complete event is built per claimed reward, each repeating the team,
			// success rate, result and gold amount; an empty reward list records nothing.
			tp.Item4.ForEach(reward => {
				var eParam = new GameEvent ("explore_complete");
				eParam.AddParam ("itemID_v2", reward.AssetId);
				eParam.AddParam ("itemType", reward.RewardType.ToString ());
				eParam.AddParam ("itemAmount", reward.Value);
				// The counter advances only on non-null members, so slot names stay consecutive:
				// members [a, null, b] give girl1 = a and girl2 = b.
				var i = 1;
				foreach (var memberId in tp.Item1) {
					if (memberId != null) {
						eParam.AddParam ("girl" + i, memberId);
						i++;
					}
				}
				eParam.AddParam ("successRate", tp.Item2);
				eParam.AddParam ("result_v2", tp.Item3);
				eParam.AddParam ("currency_name", RewardType.Gold.ToString ());		
				eParam.AddParam ("currency_amount", tp.Item5);		
				DDNA.Instance.RecordEvent (eParam);
			});

		}).AddTo(disposables);
		// ArenaView	
		ua.OnArenaTeamUpdate.Subscribe (tp => {
			var eParam = new GameEvent ("arena_stats");
			// Both parties are sent as JSON-serialized strings of the first two tuple items rather
			// than as separate parameters.
			var petIds = JsonConvert.SerializeObject (tp.Item1);
			eParam.AddParam ("attackParty", petIds);			
			var defPetIds = JsonConvert.SerializeObject (tp.Item2);
			eParam.AddParam ("defenceParty", defPetIds);
			eParam.AddParam ("arenaPoints", tp.Item3);
			eParam.AddParam ("arenaExchangePoints", tp.Item4);
			eParam.AddParam ("arenaRanking", tp.Item5);
			DDNA.Instance.RecordEvent (eParam);
		}).AddTo (disposables);

		ua.OnArenaPurchase.Subscribe (tp => {
			var eParam = new GameEvent ("arena_shop");
			eParam.AddParam ("arenaExchangePoints", tp.Item1);
			eParam.AddParam ("exchangePointsSpent", tp.Item2);
			var items = tp.Item3.Select(reward=>{ 
				var obj = new Newtonsoft.Json.Linq.JObject(
					new Newtonsoft.Json.Linq.JProperty("itemID_v2",reward.AssetId),
					new Newtonsoft.Json.Linq.JProperty("itemType",reward.RewardType.ToString()),
					new Newtonsoft.Json.Linq.JProperty("itemAmount",reward.Value)
				);
				return obj;
			}).ToArray();
			// Unlike shop_status, items_v2 is added even when the purchase lists no rewards,
			// serializing as an empty JSON array.
			eParam.AddParam ("items_v2", JsonConvert.SerializeObject (items));
			DDNA.Instance.RecordEvent (eParam);
		}).AddTo (disposables);

		ua.OnPlayerWalletUpdate.Subscribe (tp => {
			var eParam = new GameEvent ("player_wallet");
			eParam.AddParam ("gemsBalance", tp.Item1);
			eParam.AddParam ("coinsBalance", tp.Item2);
			// The retention day comes from AccountInfo at the moment the wallet update arrives.
			eParam.AddParam("retention_day",AccountInfo.Instance.GetRetentionDay());
			eParam.AddParam ("last_chapter", tp.Item4);
			eParam.AddParam ("last_chapter_difficulty", tp.Item5);
			eParam.AddParam ("last_level", tp.Item6);
			DDNA.Instance.RecordEvent (eParam);
		}).AddTo (disposables);

		// This stream carries a single value, which is sent as eventId.
		ua.OnSubspaceView.Subscribe (tp => {
			var eParam = new GameEvent ("subspace_view");
			eParam.AddParam ("eventId", tp);
			DDNA.Instance.RecordEvent (eParam);
		}).AddTo (disposables);

		ua.OnSubspaceMapView.Subscribe( tp =>{
			var eParam = new GameEvent ("subspace_map_view");
			eParam.AddParam ("eventId", tp.Item1);
			eParam.AddParam ("difficulty", tp.Item2);
			eParam.AddParam ("stage", tp.Item3);
			DDNA.Instance.RecordEvent (eParam);
		}).AddTo (disposables);

		ua.OnSubspaceUnlockBoss.Subscribe( tp =>{
			var eParam = new GameEvent ("subspace_unlock_boss");
			eParam.AddParam ("eventId", tp.Item1);
			eParam.AddParam ("difficulty", tp.Item2);
			DDNA.Instance.RecordEvent (eParam);
		}).AddTo (disposables);

		ua.OnSubspaceNextGachaPool.Subscribe( tp =>{
			var eParam = new GameEvent ("subspace_next_gacha_pool");
			eParam.AddParam ("eventId", tp.Item1);
			eParam.AddParam ("step", tp.Item2);
			eParam.AddParam ("drawAll", tp.Item3);
			DDNA.Instance.RecordEvent (eParam);
		}).AddTo (disposables);

	}
}
