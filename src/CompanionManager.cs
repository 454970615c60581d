/*
 * Keeps companion data in one lazily created shared instance: preset tables (settings, levels,
 * skills, skill values, training, animations, stories) and per-user records keyed by companion id.
 * Server actions (unlock, train, gift, skill level-up, energy purchase) each build a Hashtable,
 * post it through APIRequest.APICall, merge the returned "companion" node into UserCompanions on
 * success, and report through a Subject handed back as an IObservable<bool>. The unlock checks
 * walk a companion's animation settings episode by episode and open a dialog for the first locked
 * animation whose criteria are all met. Skill effects are summed into BattleAbility buckets keyed
 * by color or clan name, and GetCompanionBonus picks the buckets that match a pet's first color
 * and first clan.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using SimpleJSON;
using GameEngine_Pet;
using System;

/// <summary>
/// Default animation values, held in public static fields rather than constants, so GetDefaultSpeed
/// returns whatever they hold at call time.
/// </summary>
public static class CompanionAniDefaultSetting
{
	public static float NormalSpeed = 1f;
	public static float ClickSpeed = 3.5f;
	public static float MaxSpeed = 2f;
	public static float FinishSpeed = 1f;
	
	/// <summary>
	/// Extension method mapping a speed state to its default, for example Click gives 3.5; any
	/// state not listed in the switch falls back to NormalSpeed.
	/// </summary>
	public static float GetDefaultSpeed( this CompanionAnimationSpeed speedState)
	{
		switch (speedState) {
			case CompanionAnimationSpeed.Click:
				return ClickSpeed;
			case CompanionAnimationSpeed.Normal:
				return NormalSpeed;
			case CompanionAnimationSpeed.Max:
				return MaxSpeed;
			case CompanionAnimationSpeed.Finish:
				return FinishSpeed;
		}

		return NormalSpeed;
	}

	/// <summary>
	/// Scale gets (1,1,1) and every other transform kind gets (0,0,0).
	/// </summary>
	public static Vector3 GetDefaultTransform( this CompanionAnimationTransform transform)
	{
		return transform == CompanionAnimationTransform.Scale ? new Vector3 (1, 1, 1) : new Vector3 (0, 0, 0);
	}

}

/// <summary>
/// Concrete, non-generic subclass of SerializableDictionary marked Serializable, mapping each speed
/// state to a float speed.
/// </summary>
[System.Serializable]
public class CompanionAniSpeedDictionary : SerializableDictionary<CompanionAnimationSpeed, float>
{
}

/// <summary>
/// Two-level lookup from animation name to a speed table, then from speed state to speed.
/// </summary>
[System.Serializable]
public class CompanionAniNameDictionary: SerializableDictionary< CompanionAnimationName, CompanionAniSpeedDictionary>
{
}

/// <summary>
/// Two-level lookup from animation name to a transform table, then from transform kind to a
/// Vector3.
/// </summary>
[System.Serializable]
public class CompanionAniNameTransformDictionary: SerializableDictionary< CompanionAnimationName, CompanionAniTransformDictionary>
{
}

/// <summary>
/// Maps each transform kind to the vector used for it.
/// </summary>
[System.Serializable]
public class CompanionAniTransformDictionary : SerializableDictionary<CompanionAnimationTransform, Vector3>
{ 
}

/// <summary>
/// Plain class, not a component; all code reaches it through Instance, and its public tables are
/// filled from outside.
/// </summary>
public class CompanionManager 
{

	/// <summary>
	/// Backing field for Instance, created on first access; the null check takes no lock.
	/// </summary>
	private static CompanionManager _instance;
	//data from preset
	public Dictionary<string, CompanionSetting> CompanionSettings = new Dictionary<string, CompanionSetting>();
	/// <summary>
	/// Keyed by companion id; each value lists that companion's level settings.
	/// </summary>
	public Dictionary<string, List<CompanionLevelSetting>> CompanionLevelSettings = new Dictionary<string, List<CompanionLevelSetting>>();
	/// <summary>
	/// Keyed by companion id; GetAllSkillEffect searches each list by skillId.
	/// </summary>
	public Dictionary<string, List<CompanionSkillSetting>> CompanionSkillSettings = new Dictionary<string, List<CompanionSkillSetting>>();
	/// <summary>
	/// GetAllSkillEffect indexes the innermost level by the user's current skill level, so that
	/// level must be present.
	/// </summary>
	public Dictionary<string, Dictionary<string, Dictionary<int,CompanionSkillValueSetting>>> CompanionSkillValueSetting = new Dictionary<string, Dictionary<string, Dictionary<int, CompanionSkillValueSetting>>> (); // key(companion_id)=>key(skill_id)=>key(skill_level)=>skillValueSetting
	public Dictionary<string, Dictionary<string, CompanionTrainingSetting>> CompanionTrainSetting = new Dictionary<string, Dictionary<string, CompanionTrainingSetting>>(); //key(companion_id)=>key(sub_training_id)=>trainSettings
	/// <summary>
	/// CheckAnimationUnlockAndShowPopUp walks every inner list, in the order the dictionary yields
	/// them.
	/// </summary>
	public Dictionary<string, Dictionary<int,List<CompanionAnimationSetting>>> CompanionAnimationSetting = new Dictionary<string, Dictionary<int, List<CompanionAnimationSetting>>>(); //key( companion_id ) => key(ep_id | 0 for home page) => [animationSettings], (episodeSubId = -1 for home page)
	public Dictionary<string, Dictionary<string,List<CompanionStorySetting>>> CompanionStorySetting = new Dictionary<string, Dictionary<string, List<CompanionStorySetting>>>(); //key( companion_id ) => key(stage_id) =>[storySettings]
    //data from user
    public Dictionary<string, UserCompanionRecord> UserCompanions = new Dictionary<string, UserCompanionRecord>();

	/// <summary>
	/// Creates the instance on first read, so the tables start empty until something fills them.
	/// </summary>
	public static CompanionManager Instance{
		get{
			if(_instance == null){
				_instance = new CompanionManager();
			}
			return _instance;
		}
	}

    /// <summary>
    /// Throws when the id is absent instead of returning null, so callers must only ask for loaded
    /// companions.
    /// </summary>
    public CompanionSetting GetSetting(string companionId)
    {
        if (CompanionSettings.ContainsKey(companionId))
        {
            return CompanionSettings[companionId];
        }
        else
        {
            throw new System.Exception();
        }
    }


    /// <summary>
    /// Statuses live in record.animationStatus.Value as ints, keyed by episode id and then by the
    /// sub id as a string; a missing entry counts as Locked. The first locked animation whose
    /// criteria are all complete opens the play dialog and returns true, so a call shows at most
    /// one popup. Both indexers below need record.id to be present in their tables.
    /// </summary>
    public static bool CheckAnimationUnlockAndShowPopUp(UserCompanionRecord record)
	{
		var setting = CompanionManager.Instance.CompanionSettings [record.id];
        var eachEpisodeAnimationSetting = CompanionManager.Instance.CompanionAnimationSetting [record.id];
        foreach (var eachEpSetting in eachEpisodeAnimationSetting.Values)
        {
            foreach (var eachAnimSetting in eachEpSetting)
            {
                var animSetting = eachAnimSetting;

                // Starts as Locked so an animation with no stored status is still checked against
                // its criteria.
                global::CompanionAnimationSetting.AnimationStatus animStatus = global::CompanionAnimationSetting.AnimationStatus.Locked;
                int episodeId = animSetting.episodeId;
                // The record's inner map uses string keys for sub ids, while the episode key stays
                // an int.
                string episodeSubIdInRecord = animSetting.episodeSubId.ToString();
                if (record.animationStatus.Value.ContainsKey(animSetting.episodeId) && record.animationStatus.Value[animSetting.episodeId].ContainsKey(episodeSubIdInRecord))
                {
                    animStatus = (global::CompanionAnimationSetting.AnimationStatus)record.animationStatus.Value[episodeId][episodeSubIdInRecord];
                }

                if (animStatus == global::CompanionAnimationSetting.AnimationStatus.Locked)
                {
                    var critearia = CompanionSettingHelper.GetCriteria(animSetting);
                    // TrueForAll returns true on an empty list, so an animation with no criteria
                    // counts as ready.
                    if(critearia.TrueForAll(c => c.IsCompleted()))
                    {
                        // Returning here stops the walk, leaving any other ready animations for a
                        // later call.
                        EpisodeMainPage.PopPlayAnimationDialog(record.id, animSetting);
                        return true;
                    }
                }
            }
        }
		return false;
	}

    /// <summary>
    /// Checks the given companion first, then every user companion, and stops at the first popup. A
    /// given companion that yields nothing is checked again in the loop with the same result.
    /// </summary>
    public static bool CheckAnyAnimationUnlockAndShowPopup(string companionId = null)
    {
        // No popups before the tutorial reaches the TalkWithKinako step.
        if (TutorialManager.CurrentTutorial.CurrentTutorialStep() < TutorialStepID.TalkWithKinako)
        {
            return false;
        }

        // A null or unknown id skips straight to the full scan.
        if (companionId != null && CompanionManager.Instance.UserCompanions.ContainsKey(companionId))
        {
            var record = CompanionManager.Instance.UserCompanions[companionId];
            if (CheckAnimationUnlockAndShowPopUp(record))
            {
                return true;
            }
        }

       
        foreach (UserCompanionRecord record in CompanionManager.Instance.UserCompanions.Values)
        {
            // Skips records with no preset setting, since CheckAnimationUnlockAndShowPopUp indexes
            // the settings by record.id.
            if (!CompanionManager.Instance.CompanionSettings.ContainsKey(record.id))
            {
                continue;
            }

            if (CheckAnimationUnlockAndShowPopUp(record))
            {
                return true;
            }
        }

        return false;

    }

    /// <summary>
    /// Merges the "companion_list" object: records already present are updated in place, so
    /// references held elsewhere stay valid, and new ids get fresh records. Companions missing from
    /// the payload are left unchanged.
    /// </summary>
    public void UpdateUserCompanions(JSONNode data)
    {
        JSONNode companions = data["companion_list"];
        foreach (KeyValuePair<string, JSONNode> pair in companions.JSONDict)
        {
            string companionId = pair.Key;

            if (UserCompanions.ContainsKey(companionId))
            {
                UserCompanions[companionId].Update(pair.Value);
            }
            else
            {
                UserCompanions[companionId] = new UserCompanionRecord(pair.Value);
            }
        }
    }

    /// <summary>
    /// Returns the criteria of the first setting whose episodeSubId matches. It returns null when
    /// the companion, the episode or the sub id is not found, so callers must handle null.
    /// </summary>
    public List<CompanionCriteriaSetting> GetAnimationCriteria(string id, int episodeId, int subEpisodeId)
     {
        if(CompanionAnimationSetting.ContainsKey(id) && CompanionAnimationSetting[id].ContainsKey(episodeId)) {
            List<CompanionAnimationSetting> companionAnimationList = CompanionAnimationSetting[id][episodeId];
            foreach (CompanionAnimationSetting setting in companionAnimationList) {
                if (setting.episodeSubId == subEpisodeId) {
                    return CompanionSettingHelper.GetCriteria(setting);
                }
            }
        }
        return null;
    }

    /// <summary>
    /// True only when the stored status equals Unlocked; no record, no episode entry, no sub-id
    /// entry or any other status value all give false.
    /// </summary>
    public bool IsAnimationUnlocked(string id, int episodeId, int subEpisodeId)
    {
        UserCompanionRecord companionRecord;
        if (UserCompanions.TryGetValue(id, out companionRecord))
        {
            if (companionRecord.animationStatus.Value.ContainsKey(episodeId) && companionRecord.animationStatus.Value[episodeId].ContainsKey(subEpisodeId.ToString()) && companionRecord.animationStatus.Value[episodeId][subEpisodeId.ToString()] == (int)global::CompanionAnimationSetting.AnimationStatus.Unlocked)
            {
                return true;
            } else
            {
                return false;
            }
        } else
        {
            return false;
        }
    }

    /// <summary>
    /// A Subject does not replay, so emitting before the caller subscribes would be lost; the
    /// already-unlocked path therefore defers its true by a 0.5 second timer instead of sending the
    /// request again.
    /// </summary>
    public IObservable<bool> UnlockEpisodeAnimation(string id, int episodeId, int subEpisodeId)
    {
        Subject<bool> promise = new Subject<bool>();
        if (IsAnimationUnlocked(id, episodeId, subEpisodeId))
        {
            Observable.Timer(TimeSpan.FromSeconds(0.5f)).Subscribe(r =>
            {
                Debug.Log("already unlocked");
                promise.OnNext(true);
                promise.OnCompleted();
            });

            return promise.AsObservable();
        }

        // The server receives the companion id, the episode id and the sub id under these keys.
        Hashtable param = new Hashtable();
        param.Add("c_id", id);
        param.Add("ep_id", episodeId);
        param.Add("ep_sub_id", subEpisodeId);

        APIRequest.APICall(APIPath.UnlockEpisodeAnimation, NetworkHandler.HTTP_METHOD_POST, param, (JSONNode response) =>
        {
            // Merges the returned companion so that IsAnimationUnlocked sees the new status
            // afterwards.
            if (UserCompanions.ContainsKey(id))
            {
                UserCompanions[id].Update(response["companion"]);
            }
            else
            {
                UserCompanions[id] = new UserCompanionRecord(response["companion"]);
            }

            if (CompanionAnimationSetting.ContainsKey(id))
            {
                if (CompanionAnimationSetting[id].ContainsKey(episodeId))
                {
                    List<CompanionAnimationSetting> companionAnimationList = CompanionAnimationSetting[id][episodeId];
                    foreach (CompanionAnimationSetting setting in companionAnimationList)
                    {
                        if (setting.episodeSubId == subEpisodeId)
                        {
                            break;
                        }
                    }
                }
            }
            // Success emits a single true and completes; a failed request reaches subscribers as
            // OnError. Both cases arrive after the call returns, with a 10 second timeout passed
            // to APICall.
            promise.OnNext(true);
            promise.OnCompleted();
        }, () =>
        { 
            promise.OnError(new Exception("Fail to unlock episode animation"));
            promise.OnCompleted(); 
        }, timeout: 10f);

        return promise.AsObservable();
    }

    /// <summary>
    /// Posts the unlock for one companion id and, on success, merges the returned companion into
    /// UserCompanions the same way UpdateUserCompanions does.
    /// </summary>
    public IObservable<bool> UnlockCompanion(string id)
    {
        Subject<bool> promise = new Subject<bool>();
        Hashtable param = new Hashtable();
        param.Add("c_id", id);

        APIRequest.APICall(APIPath.UnlockCompanion, NetworkHandler.HTTP_METHOD_POST, param, (JSONNode response) =>
        {
            try
            {
                if (UserCompanions.ContainsKey(id))
                {
                    UserCompanions[id].Update(response["companion"]);
                }
                else
                {
                    UserCompanions[id] = new UserCompanionRecord(response["companion"]);
                }
            }
            catch
            { 
                promise.OnNext(true);
                promise.OnCompleted(); 
            }
            promise.OnNext(true);
            promise.OnCompleted();
        }, () =>
         {
             promise.OnError(new Exception("Fail to unlock companion")); 
             promise.OnCompleted();



         }, timeout: 10f);

        return promise.AsObservable();
    }

    /// <summary>
    /// Sends slot, item id, cost and count to the server as given, without checking them here; on
    /// success the returned companion replaces the local state through Update or a new record.
    /// </summary>
    public IObservable<bool> TrainCompanion(string companionId, int itemSlot, string itemId, int cost, int count)
    {
        Subject<bool> promise = new Subject<bool>();
        Hashtable param = new Hashtable();
        param.Add("c_id", companionId);
        param.Add("t_id", itemSlot);
        param.Add("item_id", itemId);
        param.Add("item_cost", cost);
        param.Add("count", count);
        APIRequest.APICall(APIPath.TrainCompanion, NetworkHandler.HTTP_METHOD_POST, param, (JSONNode response) =>
        {

            if (UserCompanions.ContainsKey(companionId))
            {
                UserCompanions[companionId].Update(response["companion"]);
            }
            else
            {
                UserCompanions[companionId] = new UserCompanionRecord(response["companion"]);
            }
            promise.OnNext(true);
            promise.OnCompleted();

        }, () =>
        {
            promise.OnError(new Exception("Fail to train companion")); promise.OnCompleted();
        }, timeout: 10f);

        return promise.AsObservable();
    }

    /// <summary>
    /// Passes no timeout argument, so whatever default APICall has applies here.
    /// </summary>
    public IObservable<bool> SentGift(string companionId, string itemId, int count)
    {
        Subject<bool> promise = new Subject<bool>();
        Hashtable param = new Hashtable();
        param.Add("c_id", companionId);
        param.Add("item_id", itemId);
        param.Add("count", count);

        APIRequest.APICall(APIPath.SendCompanionGift, NetworkHandler.HTTP_METHOD_POST, param, (JSONNode response) =>
        {
            if (UserCompanions.ContainsKey(companionId))
            {
                UserCompanions[companionId].Update(response["companion"]);
            }
            else
            {
                UserCompanions[companionId] = new UserCompanionRecord(response["companion"]);
            }

            promise.OnNext(true);
            promise.OnCompleted();

        }, () =>
        {
            promise.OnError(new Exception("Fail to Send companion gift")); 
            promise.OnCompleted();
        });

        return promise.AsObservable();
    }

    /// <summary>
    /// The gem price comes from the cost table indexed by how many purchases were already made,
    /// clamped to the last entry. For example, with a 3-entry table and count 5, the index is
    /// min(2, 5) = 2; with count 0 it is entry 0. The table needs at least one entry.
    /// </summary>
    public IObservable<bool> PurchaseTrainPoint()
    {
        Subject<bool> promise = new Subject<bool>();
        int count = MainGameController.RunningGame.playerInfo.companionEnergyPurchaseCount.Value;
        int index = Mathf.Min( ServerSettingManager.Instance.companionEnergyResetCost.Length -1 ,count);
        int price = ServerSettingManager.Instance.companionEnergyResetCost[index];
        
        Hashtable param = new Hashtable();
        param[ "count"] = count;
        param[ "gem_cost"] = price;

        APIRequest.APICall(APIPath.PurchaseTrainEnergy, NetworkHandler.HTTP_METHOD_POST, param, (JSONNode response) =>
        {
            promise.OnNext(true);

            // Logs the gem spend under the "Companion_TrainPoint" feature name with the price sent
            // to the server.
            UserActivityStream.Instance.UseGemOnFeature( "Companion_TrainPoint",price);
        });

        return promise.AsObservable();
    }

	/// <summary>
	/// Posts gold and skill-point costs with the target level; on success the returned companion
	/// replaces the local skill levels.
	/// </summary>
	public IObservable<bool> LevelUpSkill(string companionId, string skillId, int gold, int skillPoint, int targetLevel)
	{
		Subject<bool> promise = new Subject<bool>();
		Hashtable param = new Hashtable();
		param.Add("c_id", companionId);
		param.Add("skill_id", skillId);
		param.Add("gold_cost", gold);
		param.Add("skill_point_cost", skillPoint);
		param.Add("target_level", targetLevel);

		APIRequest.APICall(APIPath.CompanionLevelUpSkill, NetworkHandler.HTTP_METHOD_POST, param, (JSONNode response) =>
        {

            if (UserCompanions.ContainsKey(companionId))
            {
                UserCompanions[companionId].Update(response["companion"]);
            }
            else
            {
                UserCompanions[companionId] = new UserCompanionRecord(response["companion"]);
            }
            promise.OnNext(true);
            promise.OnCompleted();

        }, () =>
        { 
            promise.OnCompleted();
        });

        return promise.AsObservable();
    }

    /// <summary>
    /// Builds a fresh BattleAbility with one stat raised by effectValue: Atk types raise atk, HP
    /// types raise hpMax, and RHP types raise rhp. For example, GreenHP with 50 gives hpMax 50.
    /// Color and clan are ignored here; ToEffectDictKey decides the bucket. Types not listed return
    /// an unchanged BattleAbility.
    /// </summary>
    public BattleAbility GetAbility(CompanionSkillEffectType effectType, int effectValue)
    {
      
        BattleAbility s = new BattleAbility();
     
        switch (effectType)
        {
            case CompanionSkillEffectType.BlueAtk:
            case CompanionSkillEffectType.RedAtk:
            case CompanionSkillEffectType.GreenAtk:
            case CompanionSkillEffectType.YelloAtk:
            case CompanionSkillEffectType.ArtAtk:
            case CompanionSkillEffectType.PEAtk:
            case CompanionSkillEffectType.LiteratureAtk:
            case CompanionSkillEffectType.ScienceAtk:
                s.atk += effectValue;
                break;

            case CompanionSkillEffectType.BlueHP:
            case CompanionSkillEffectType.RedHP:
            case CompanionSkillEffectType.GreenHP:
            case CompanionSkillEffectType.YellowHP:
            case CompanionSkillEffectType.ArtHP:
            case CompanionSkillEffectType.PEHP:
            case CompanionSkillEffectType.LiteratureHP:
            case CompanionSkillEffectType.ScienceHP:
                s.hpMax += effectValue;
                break;

            case CompanionSkillEffectType.BlueRHP:
            case CompanionSkillEffectType.RedRHP:
            case CompanionSkillEffectType.GreenRHP:
            case CompanionSkillEffectType.YelloRHP:
            case CompanionSkillEffectType.ArtRHP:
            case CompanionSkillEffectType.PERHP:
            case CompanionSkillEffectType.LiteratureRHP:
            case CompanionSkillEffectType.ScienceRHP:
                s.rhp += effectValue;
                break;
        }

        return s;
    }

    /// <summary>
    /// Input maps companion id to skill id to level. Nine buckets are prepared: five colors,
    /// including COLOR_DARK, and four clans. No effect type maps to COLOR_DARK, so that bucket
    /// stays at its starting value. For example, a companion's skill at level 3 of type RedAtk with
    /// effectValue 20 adds 20 to effect["COLOR_RED"].atk.
    /// </summary>
    public Dictionary<string, BattleAbility> GetAllSkillEffect(Dictionary<string, Dictionary<string, int>> userCompanionWithSkillLevelMap)
    {
        Dictionary<string, BattleAbility> effect = new Dictionary<string, BattleAbility>();
        effect[BlockType.COLOR_RED.ToString()] = new BattleAbility();
        effect[BlockType.COLOR_BLUE.ToString()] = new BattleAbility();
        effect[BlockType.COLOR_GREEN.ToString()] = new BattleAbility();
        effect[BlockType.COLOR_YELLOW.ToString()] = new BattleAbility();
        effect[BlockType.COLOR_DARK.ToString()] = new BattleAbility();
        effect[PetClanEnum.PetClan1.ToString()] = new BattleAbility();
        effect[PetClanEnum.PetClan2.ToString()] = new BattleAbility();
        effect[PetClanEnum.PetClan3.ToString()] = new BattleAbility();
        effect[PetClanEnum.PetClan4.ToString()] = new BattleAbility();

        

            foreach (KeyValuePair<string, Dictionary<string, int>> pair in userCompanionWithSkillLevelMap)
            {
                foreach (KeyValuePair<string, int> set in pair.Value)
                {
                    // Companions without skill settings, or skills without a value table,
                    // contribute nothing.
                    if (CompanionSkillSettings.ContainsKey(pair.Key))
                    {
                        if (CompanionSkillValueSetting.ContainsKey(pair.Key) && CompanionSkillValueSetting[pair.Key].ContainsKey(set.Key))
                        {
                            // First throws if the companion's skill list has no entry with this
                            // skillId.
                            var skillSetting = CompanionSkillSettings[pair.Key].First(sk => sk.skillId == set.Key);
                            var skillValueSettingOfLevel= CompanionSkillValueSetting[pair.Key][set.Key][set.Value];

                            string effectKey = ToEffectDictKey(skillSetting.effectType);
                            // Accumulates with BattleAbility's + operator, so several skills on
                            // one color or clan add together.
                            effect[effectKey] = effect[effectKey] + GetAbility(skillSetting.effectType, skillValueSettingOfLevel.effectValue);
                        
                        }
                    }
                
                }
            }
        
        return effect;

    }

    /// <summary>
    /// Color effect types map to BlockType names; Art, PE, Literature and Science map to PetClan1
    /// to PetClan4 in that order.
    /// </summary>
    string ToEffectDictKey(CompanionSkillEffectType effectType)
    {
        switch (effectType)
        {
            case CompanionSkillEffectType.BlueAtk:
            case CompanionSkillEffectType.BlueHP:
            case CompanionSkillEffectType.BlueRHP:
                return(BlockType.COLOR_BLUE.ToString());

            case CompanionSkillEffectType.RedAtk:
            case CompanionSkillEffectType.RedHP:
            case CompanionSkillEffectType.RedRHP:
                return (BlockType.COLOR_RED.ToString());

            case CompanionSkillEffectType.GreenAtk:
            case CompanionSkillEffectType.GreenHP:
            case CompanionSkillEffectType.GreenRHP:
                return (BlockType.COLOR_GREEN.ToString());

            case CompanionSkillEffectType.YelloAtk:
            case CompanionSkillEffectType.YellowHP:
            case CompanionSkillEffectType.YelloRHP:
                return (BlockType.COLOR_YELLOW.ToString());

            case CompanionSkillEffectType.ArtAtk:
            case CompanionSkillEffectType.ArtHP:
            case CompanionSkillEffectType.ArtRHP:
                return (PetClanEnum.PetClan1.ToString());

            case CompanionSkillEffectType.PEAtk:
            case CompanionSkillEffectType.PEHP:
            case CompanionSkillEffectType.PERHP:
                return (PetClanEnum.PetClan2.ToString());

            case CompanionSkillEffectType.LiteratureAtk:
            case CompanionSkillEffectType.LiteratureHP:
            case CompanionSkillEffectType.LiteratureRHP:
                return (PetClanEnum.PetClan3.ToString());

            case CompanionSkillEffectType.ScienceAtk:
            case CompanionSkillEffectType.ScienceHP:
            case CompanionSkillEffectType.ScienceRHP:
                return (PetClanEnum.PetClan4.ToString());

            default:
                return "null";
            
        }
    }

    /// <summary>
    /// Uses only the first entries of the pet's PropertyList and ClanList, so both lists must be
    /// non-empty. For example, a pet whose color ID casts to COLOR_BLUE and whose clan is PetClan2
    /// gets effect["COLOR_BLUE"] + effect["PetClan2"].
    /// </summary>
    public BattleAbility GetCompanionBonus(GameEngine_Pet.PetSerializedData_v2 pet, Dictionary<string, BattleAbility> effect)
    {
        BattleAbility ab = new BattleAbility();
        string colorKey;

        // The property ID is cast straight to BlockType, so its numbering must match that enum for
        // the key to line up with the buckets.
        colorKey = ((BlockType)pet.PropertyList[0].ID).ToString(); //	pet's color attribute

        string clanKey = ((PetClanEnum)pet.ClanList[0].ID).ToString(); //pet's clan type

        // A bucket missing from the effect table adds nothing instead of throwing.
        if (effect.ContainsKey(colorKey))
        {
            ab += effect[colorKey];
        }

        if (effect.ContainsKey(clanKey))
        {
            ab += effect[clanKey];
        }

        return ab;
    }
}
