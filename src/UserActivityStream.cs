using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

/// <summary>
/// The player's activity as streams for the analytics (DDNADataTracking subscribes to them and
/// records events); the activities no stream carries are written to the log.
/// </summary>
public class UserActivityStream
{
	private static UserActivityStream _instance;
	public static UserActivityStream Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new UserActivityStream();
			}
			return _instance;
		}
	}

	public Subject<Unit> OnTutorialStart = new Subject<Unit>();
	public Subject<Unit> OnTutorialComplete = new Subject<Unit>();
	public Subject<TutorialStepID> OnTutorialStepUpdate = new Subject<TutorialStepID>();
	// Scene being loaded and the percent loaded.
	public Subject<Tuple<string, int>> OnLoadingProgress = new Subject<Tuple<string, int>>();
	// Asset version being downloaded.
	public Subject<int> OnDownloadStart = new Subject<int>();
	// Asset version and file count.
	public Subject<Tuple<int, int>> OnAssetDownloadStart = new Subject<Tuple<int, int>>();
	// Asset version, file count and seconds taken.
	public Subject<Tuple<int, int, float>> OnAssetDownloadFinish = new Subject<Tuple<int, int, float>>();
	// The button that closed the first purchase offer.
	public Subject<string> OnFirstPurchasePopupClose = new Subject<string>();
	// Number of pets owned.
	public Subject<int> OnSummonedPetPageView = new Subject<int>();
	// Pet name, id, level, quality and rarity.
	public Subject<Tuple<string, int, int, int, int>> OnPetDetailView = new Subject<Tuple<string, int, int, int, int>>();
	// Progression level, product name, product id, price, status and the rewards bought.
	public Subject<Tuple<int, string, string, float, string, List<RewardData>>> OnFinishPurchase = new Subject<Tuple<int, string, string, float, string, List<RewardData>>>();
	// Friends, AP that can be collected and AP that can be received.
	public Subject<Tuple<int, int, int>> OnFriendPageView = new Subject<Tuple<int, int, int>>();
	// Chapter, difficulty, stars and stages completed.
	public Subject<Tuple<int, string, int, int>> OnChapterMapView = new Subject<Tuple<int, string, int, int>>();
	public Subject<StageBattleResult> OnBattleResult = new Subject<StageBattleResult>();
	// Companions owned, and the companions by id.
	public Subject<Tuple<int, Dictionary<string, UserCompanionRecord>>> OnRoomView = new Subject<Tuple<int, Dictionary<string, UserCompanionRecord>>>();
	// Expedition quests available and in progress.
	public Subject<Tuple<int, int>> OnExploreView = new Subject<Tuple<int, int>>();
	// Members sent, success rate, result, rewards and gold of a finished expedition quest.
	public Subject<Tuple<List<string>, float, string, List<RewardData>, int>> OnExploreCliamReward = new Subject<Tuple<List<string>, float, string, List<RewardData>, int>>();
	// Attack and defence pet ids, arena points, exchange points and ranking.
	public Subject<Tuple<List<string>, List<string>, int, int, int>> OnArenaTeamUpdate = new Subject<Tuple<List<string>, List<string>, int, int, int>>();
	// Exchange points left, points spent and the rewards bought.
	public Subject<Tuple<int, int, List<RewardData>>> OnArenaPurchase = new Subject<Tuple<int, int, List<RewardData>>>();
	// Gems, coins, gold, last chapter, its difficulty and last stage.
	public Subject<Tuple<int, int, int, int, string, int>> OnPlayerWalletUpdate = new Subject<Tuple<int, int, int, int, string, int>>();
	// Subspace event id.
	public Subject<string> OnSubspaceView = new Subject<string>();
	// Event id, difficulty and stage.
	public Subject<Tuple<string, string, int>> OnSubspaceMapView = new Subject<Tuple<string, string, int>>();
	// Event id and difficulty.
	public Subject<Tuple<string, string>> OnSubspaceUnlockBoss = new Subject<Tuple<string, string>>();
	// Event id, step and whether the whole pool was drawn.
	public Subject<Tuple<string, int, bool>> OnSubspaceNextGachaPool = new Subject<Tuple<string, int, bool>>();
	// Gems obtained.
	public Subject<int> OnObtainGems = new Subject<int>();
	// Name of the page viewed.
	public Subject<string> OnViewPage = new Subject<string>();

	private static void Log(string activity, params object[] values)
	{
		Debug.Log("[Activity] " + activity + " " + string.Join(", ", Array.ConvertAll(values, v => v == null ? "null" : v.ToString())));
	}

	public void TutorialStart() { OnTutorialStart.OnNext(Unit.Default); }
	public void TutorialEnd() { OnTutorialComplete.OnNext(Unit.Default); }
	public void TutorialStepUpdate(TutorialStepID step) { OnTutorialStepUpdate.OnNext(step); }
	public void UpdateLoading(string target, int percent) { OnLoadingProgress.OnNext(Tuple.Create(target, percent)); }
	public void StartDownload(int version, int files) { OnAssetDownloadStart.OnNext(Tuple.Create(version, files)); }
	public void FinishDownload(int version, int files, float seconds) { OnAssetDownloadFinish.OnNext(Tuple.Create(version, files, seconds)); }
	public void CloseFirstPurchasePopup(string action) { OnFirstPurchasePopupClose.OnNext(action); }
	public void ViewSummonedPetPage(int petCount) { OnSummonedPetPageView.OnNext(petCount); }
	public void ViewPetDetail(string name, int petId, int level, int quality, int rarity) { OnPetDetailView.OnNext(Tuple.Create(name, petId, level, quality, rarity)); }
	public void ViewFriendPage(int friends, int apToCollect, int apToReceive) { OnFriendPageView.OnNext(Tuple.Create(friends, apToCollect, apToReceive)); }
	public void ViewChapterMap(int chapter, string difficulty, int stars, int stages) { OnChapterMapView.OnNext(Tuple.Create(chapter, difficulty, stars, stages)); }
	public void BattleResult(StageBattleResult result) { OnBattleResult.OnNext(result); }
	public void PlayRoomView(int count, Dictionary<string, UserCompanionRecord> companions) { OnRoomView.OnNext(Tuple.Create(count, companions)); }
	public void AreanaPurchase(int points, int spent, List<RewardData> rewards) { OnArenaPurchase.OnNext(Tuple.Create(points, spent, rewards)); }
	public void ViewSubspace(string eventId) { OnSubspaceView.OnNext(eventId); }
	public void ViewSubspaceMap(string eventId, string difficulty, int stage) { OnSubspaceMapView.OnNext(Tuple.Create(eventId, difficulty, stage)); }
	public void UnlockSubspaceBoss(string eventId, string difficulty) { OnSubspaceUnlockBoss.OnNext(Tuple.Create(eventId, difficulty)); }
	public void ViewPage(string page) { OnViewPage.OnNext(page); }

	public void AreanaUpdate(List<string> attack, List<string> defence, int points, int exchangePoints, int ranking)
	{
		OnArenaTeamUpdate.OnNext(Tuple.Create(attack, defence, points, exchangePoints, ranking));
	}

	public void PlayerLoginWallet(int gems, int coins, int gold, int chapter, string difficulty, int stage)
	{
		OnPlayerWalletUpdate.OnNext(Tuple.Create(gems, coins, gold, chapter, difficulty, stage));
	}

	public void PurchaseFinish(int level, string productName, string productId, float price, string status, List<RewardData> rewards = null)
	{
		OnFinishPurchase.OnNext(Tuple.Create(level, productName, productId, price, status, rewards));
	}

	public void NextSubspaceGachaPool(string eventId, int step, bool drawAll = false)
	{
		OnSubspaceNextGachaPool.OnNext(Tuple.Create(eventId, step, drawAll));
	}

	public void UseGemOnFeature(string feature, double gems) { Log("UseGemOnFeature", feature, gems); }
	public void ShopPurchase(string shop, string itemId, double amount, double cost) { Log("ShopPurchase", shop, itemId, amount, cost); }
	public void SummonPet(string source, string petId) { Log("SummonPet", source, petId); }
	public void StartBattle(object battle) { Log("StartBattle", battle); }
	public void BattleStart(object battle) { Log("BattleStart", battle); }
	public void CompleteBattle(object battle) { Log("CompleteBattle", battle); }
	public void GetMissionReward(object mission) { Log("GetMissionReward", mission); }
	public void MissionTabView(QuestSetting.QuestType tab) { Log("MissionTabView", tab); }
	public void GuildAltarDevote(int donateType, double gold) { Log("GuildAltarDevote", donateType, gold); }
	public void GuildBuildingUp(string buildingId, Dictionary<string, int> items) { Log("GuildBuildingUp", buildingId, items.Count); }
}
