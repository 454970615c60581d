/*
 * Defines companion configuration records, each parsed from a SimpleJSON node, and static helpers
 * that answer questions about a player's companions by reading the tables held by InfoManagerOf
 * and CompanionManager.Instance. The helpers read loyalty rows keyed by level string to derive
 * skill caps and level progress. They also resolve up to four unlock criteria per companion or
 * animation, gather chat and story lines, and decide whether an animation episode is locked,
 * unlocked or collected. The criteria record turns its five integer params into a localized
 * description and a (done, required) progress pair, reading live player data. Every lookup happens
 * at call time, so the configuration tables must be loaded before any helper runs.
 */
using UnityEngine;
using SimpleJSON;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Newtonsoft.Json.Linq;
using UniRx;
using GameEngine_Pet;

/// <summary>
/// Extension and static helpers over UserCompanionRecord and the setting structs; they hold no
/// state apart from FinishSFXMap and read the manager tables on each call.
/// </summary>
static public class CompanionSettingHelper
{
	/// <summary>
	/// Reads the loyalty row for the companion's current level, so level 3 uses key "3" and returns
	/// that row's max_skill_level.
	/// </summary>
	public static int MaxSkillLevel( this UserCompanionRecord record )
	{
		return InfoManagerOf< CompanionLoyaltySetting >.instance.Get( CompanionLoyaltySetting.GenKey( record.level.Value ) ).maxSkillLevel;
	}
	/// <summary>
	/// Reads base_loyalty of the row for level + 1, the total loyalty at which the next level
	/// starts; at the last level that key may have no row.
	/// </summary>
	public static float NextLevelTotalExpRequired( this UserCompanionRecord record )
	{
		return InfoManagerOf< CompanionLoyaltySetting >.instance.Get( CompanionLoyaltySetting.GenKey( record.level.Value + 1 ) ).requiredLoyalty;
	}
	/// <summary>
	/// Unlike NextLevelTotalExpRequired, this reads next_need from the current level's row, which
	/// is the gap to the next level rather than a running total.
	/// </summary>
	public static float NextLevelExpRequired( this UserCompanionRecord record )
	{
		return InfoManagerOf< CompanionLoyaltySetting >.instance.Get( CompanionLoyaltySetting.GenKey( record.level.Value ) ).nextLevelRequired;
	}

	/// <summary>
	/// Compares the level with the number of loyalty rows, which assumes rows are numbered 1..N
	/// without gaps; with 10 rows, level 10 is max, and only exact equality counts.
	/// </summary>
	public static bool ReachMaxLevel( this UserCompanionRecord record )
	{
		return record.level.Value == InfoManagerOf< CompanionLoyaltySetting >.instance.InfoMap.Count;
	}
	/// <summary>
	/// Resolves the four unlock criteria ids in slot order and drops every entry whose resolved id
	/// is null or empty, so the list holds zero to four items.
	/// </summary>
	public static List< CompanionCriteriaSetting > GetCriterias( this CompanionSetting info )
	{
		var settings = new List< CompanionCriteriaSetting >{
			InfoManagerOf< CompanionCriteriaSetting >.instance.Get( info.unlock_criteria1 ),
			InfoManagerOf< CompanionCriteriaSetting >.instance.Get( info.unlock_criteria2 ),
			InfoManagerOf< CompanionCriteriaSetting >.instance.Get( info.unlock_criteria3 ),
			InfoManagerOf< CompanionCriteriaSetting >.instance.Get( info.unlock_criteria4 ),
		};
		return settings.Where( x => !string.IsNullOrEmpty( x.id ) ).ToList();
	}
	
	/// <summary>
	/// Same as GetCriterias, but the animation criteria are integers and are turned into string
	/// keys first, so a criterion of 0 is looked up as "0".
	/// </summary>
	public static List< CompanionCriteriaSetting > GetCriteria( this CompanionAnimationSetting info )
	{
		var settings = new List< CompanionCriteriaSetting >{
			InfoManagerOf< CompanionCriteriaSetting >.instance.Get( info.unlock_criteria_1.ToString() ),
			InfoManagerOf< CompanionCriteriaSetting >.instance.Get( info.unlock_criteria_2.ToString() ),
			InfoManagerOf< CompanionCriteriaSetting >.instance.Get( info.unlock_criteria_3.ToString() ),
			InfoManagerOf< CompanionCriteriaSetting >.instance.Get( info.unlock_criteria_4.ToString() ),
		};
		return settings.Where( x => !string.IsNullOrEmpty( x.id ) ).ToList();
	}

	/// <summary>
	/// Maps each loyalty emission to loyalty within the current level by subtracting that level's
	/// base_loyalty; for example, base 100 and loyalty 130 give 30. Level 0 has no row to subtract,
	/// so the raw value passes through. The level is read at emission time, so a level change alone
	/// emits nothing.
	/// </summary>
	public static IObservable< int > GetCurrentExp( this UserCompanionRecord record )
	{
		return record.loyalty.Select( x => {
			if ( record.level.Value == 0 )
			{
				return x;
			}
			return x - InfoManagerOf< CompanionLoyaltySetting >.instance.Get( CompanionLoyaltySetting.GenKey( record.level.Value ) ).requiredLoyalty;
		} );
	}

	/// <summary>
	/// Collects the non-empty chat lines of every level row at or below the current level, in row
	/// order. Any exception, such as a companion with no level rows, yields null rather than an
	/// empty array, so callers must check for null.
	/// </summary>
	public static string[] GetChatList( this UserCompanionRecord setting )
	{
		try
		{
			var levelSettings = CompanionManager.Instance.CompanionLevelSettings[ setting.id ];
			return levelSettings.Where( x => x.level <= setting.level.Value ).SelectMany( x => x.chatList.Where( s => !string.IsNullOrEmpty( s ) ) ).ToArray();
		}
		catch ( Exception )
		{
			return null;
		}
	}

	/// <summary>
	/// Both outputs are cleared first, so the caller gets empty strings whenever the companion,
	/// episode or index is not found.
	/// </summary>
	public static void GetConversation( string episode, string companionId, int conservationId, ref string chat, ref string audio )
	{
		chat = string.Empty;
		audio = string.Empty;
		if ( CompanionManager.Instance.CompanionStorySetting.ContainsKey( companionId ) &&
			CompanionManager.Instance.CompanionStorySetting[ companionId ].ContainsKey( episode ) &&
			 CompanionManager.Instance.CompanionStorySetting[ companionId ][  episode ]. Count > conservationId )
		{
			chat = CompanionManager.Instance.CompanionStorySetting[ companionId ][  episode ][conservationId].chat;
		}
	}
	
	public static Dictionary< string, string > FinishSFXMap = new Dictionary< string, string >();
	
	/// <summary>
	/// Finds the animation row for this episode and sub-episode, then reads the player's stored
	/// status for it. A stored 1 means Collected; any other stored value is decided by the row's
	/// criteria. The method returns on the first matching row that has a stored status. If a row
	/// matches but has no stored entry, the loop goes on.
	/// </summary>
	public static CompanionAnimationSetting.AnimationStatus GetEpisodeAnimationStatus( string companionId, int episodeId, int subEpisodeId )
	{
		var unlocked = false;
		if ( CompanionManager.Instance.CompanionAnimationSetting.ContainsKey( companionId ) )
		{
			var settingDict = CompanionManager.Instance.CompanionAnimationSetting[ companionId ];
			if ( settingDict.ContainsKey( episodeId ) )
			{
				var episodeSettings = settingDict[ episodeId ];
				foreach ( var setting in episodeSettings )
				{
					if ( setting.episodeSubId == subEpisodeId )
					{
						var userRecord = CompanionManager.Instance.UserCompanions[ companionId ];
						if ( userRecord.animationStatus != null && userRecord.animationStatus.Value.ContainsKey( episodeId ) )
						{
							var animationRecord = userRecord.animationStatus.Value[ episodeId ];
							if ( animationRecord.ContainsKey( subEpisodeId.ToString() ) )
							{
								var status = animationRecord[subEpisodeId.ToString()];
								if ( status == 1 )	// collected
								{
									return CompanionAnimationSetting.AnimationStatus.Collected;
								}
								// Unlocked only when every resolved criterion reports completion;
								// an empty criteria list counts as all complete.
								var criterias = setting.GetCriteria();
								unlocked = criterias.TrueForAll( c => c.IsCompleted() );
								return unlocked ? CompanionAnimationSetting.AnimationStatus.Unlocked : CompanionAnimationSetting.AnimationStatus.Locked;
							}
						}
					}
				}
			}
		}
		// Any path that finds no animation config, no matching row or no stored status ends here
		// as Unlocked, not Locked.
		return CompanionAnimationSetting.AnimationStatus.Unlocked;
	}
	
	/// <summary>
	/// True only when the companion has animation config and that config has a row set for this
	/// episode id.
	/// </summary>
	public static bool IsShowEpisode( string companionId, int episode )
	{
		if ( CompanionManager.Instance.CompanionAnimationSetting.ContainsKey( companionId ) )
		{
			var settingDict = CompanionManager.Instance.CompanionAnimationSetting[ companionId ];
			return settingDict.ContainsKey( episode );
		}
		return false;
	}

	/// <summary>
	/// On success this returns the manager's own dictionary, so changes made by callers alter the
	/// shared table. Any failure, including a missing companion id, returns a fresh empty
	/// dictionary.
	/// </summary>
	public static Dictionary< string, CompanionTrainingSetting > TrainingItems( this UserCompanionRecord record )
	{
		try
		{
			return CompanionManager.Instance.CompanionTrainSetting[ record.id ];
		}
		catch
		{
			return new Dictionary< string, CompanionTrainingSetting >();
		}
	}
	
	
	/// <summary>
	/// Returns the number of story lines for this companion and episode, or 0 when either key is
	/// absent; this is the bound for GetConversation's index.
	/// </summary>
	public static int GetNumConversation( string episode, string companionId )
	{
		if ( CompanionManager.Instance.CompanionStorySetting.ContainsKey( companionId ) &&
		    CompanionManager.Instance.CompanionStorySetting[ companionId ].ContainsKey( episode ) )
		{
			return CompanionManager.Instance.CompanionStorySetting[ companionId ][  episode ]. Count;
		}
		return 0;
	}
}

/// <summary>
/// Companion master row, keyed by c_id through GenKey. description is always empty after parsing,
/// and active is true only when the "active" field is exactly 1.
/// </summary>
public struct CompanionSetting : IStructWithKey
{
	public string id;
	public string name;
	public string rarity;
	public string description;
	public string unlock_criteria1;
	public string unlock_criteria2;
	public string unlock_criteria3;
	public string unlock_criteria4;
	public int allow_free_training;
	public bool active;

	public string height;
	public string weight;
	public string birthday;
	public string hobbies;
	public string intro;
	public string race;

	public CompanionSetting( SimpleJSON.JSONNode node )
	{
		id = ( string )node[ "c_id" ];
		name = ( string )node[ "name" ];
		rarity = ( string )node[ "rarity" ];
		description = string.Empty;
		unlock_criteria1 = ( string )node[ "unlock_criteria_1" ];
		unlock_criteria2 = ( string )node[ "unlock_criteria_2" ];
		unlock_criteria3 = ( string )node[ "unlock_criteria_3" ];
		unlock_criteria4 = ( string )node[ "unlock_criteria_4" ];
		allow_free_training = node[ "allow_free_training" ].AsInt;
		active = ( node[ "active" ].AsInt == 1 );
		height = ( string )node[ "info_height" ];
		weight = ( string )node[ "info_weight" ];
		birthday = ( string )node[ "info_birthday" ];
		hobbies = ( string )node[ "info_hobbies" ];
		intro = ( string )node[ "info_intro" ];
		race = ( string )node[ "info_race" ];
	}

	public string GenKey()
	{
		return id;
	}
}

/// <summary>
/// One row per companion per level. GetChatList matches rows by level and reads chatList.
/// </summary>
public struct CompanionLevelSetting
{
	public string id;
	public int level;
	public string chat1;
	public string chat2;
	public string chat3;
	public string chat4;
	public string spinePath;
	public string training_img;

	/// <summary>
	/// Holds the four chat fields in order, including null or empty ones; GetChatList filters them
	/// out.
	/// </summary>
	public List< string > chatList;
	
	/// <summary>
	/// ChatMsg1..ChatMsg4 take values 0..3, so ChatMsgCnt is 4, the number of chat slots.
	/// </summary>
	public enum ChatMsg{
		ChatMsg1,
		ChatMsg2,
		ChatMsg3,
		ChatMsg4,
		ChatMsgCnt,
	}
	
	public CompanionLevelSetting( SimpleJSON.JSONNode node )
	{
		id = ( string )node[ "c_id" ];
		level = node[ "level" ].AsInt;
		chat1 = ( string )node[ "chat_1" ];
		chat2 = ( string )node[ "chat_2" ];
		chat3 = ( string )node[ "chat_3" ];
		chat4 = ( string )node[ "chat_4" ];
		spinePath = ( string )node[ "main_img" ];
		training_img = ( string )node[ "training_img" ];
		
		chatList = new List<string>(){
			chat1,
			chat2,
			chat3,
			chat4,
		};
	}
}

/// <summary>
/// One skill definition per companion. effectType is cast from the stored integer with no range
/// check, so an unknown number becomes an unnamed enum value.
/// </summary>
public struct CompanionSkillSetting
{
	public string cid;
	public string skillId;
	public string description;
	public string name;
	public CompanionSkillEffectType effectType;
	
	public CompanionSkillSetting( SimpleJSON.JSONNode node )
	{
		cid = node[ "c_id" ].ToString();
		skillId = ( string )node[ "skill_id" ];
		name = ( string )node[ "name" ];
		description = ( string )node[ "description" ];
		effectType = ( CompanionSkillEffectType )node[ "effect_type" ].AsInt;
	}
}

/// <summary>
/// Per-level cost and effect of a skill.
/// </summary>
public struct CompanionSkillValueSetting
{
	public string cid;
	public string skillId;
	public int effectValue;
	public int requiredSkillPoint;
	public int requiredGold;
	public int level;

	public CompanionSkillValueSetting( SimpleJSON.JSONNode node )
	{
		cid = ( string )node[ "c_id" ];
		skillId = ( string )node[ "skill_id" ];
		level = node[ "level" ].AsInt;
		requiredSkillPoint = node[ "required_skill_point" ].AsInt;
		requiredGold = node[ "required_gold" ].AsInt;
		// effect_value is read as a float and truncated toward zero, so 2.9 becomes 2.
		effectValue = ( int )node[ "effect_value" ].AsFloat;
	}
}

/// <summary>
/// One animation clip of a companion episode, addressed by episode id and sub-episode id, with four
/// integer criteria ids that GetCriteria resolves.
/// </summary>
public struct CompanionAnimationSetting
{
	public enum AnimationStatus{
		Locked,
		Unlocked,
		Collected,
	}
	public int episodeId;
	public int episodeSubId;
	public string frontendName;
	public int storyId;
	public int unlock_criteria_1;
	public int unlock_criteria_2;
	public int unlock_criteria_3;
	public int unlock_criteria_4;
	
	/// <summary>
	/// Assumes three sub-episodes per episode and 1-based ids; episode 2, sub 3 gives (2 - 1) * 3 +
	/// (3 - 1) = 5.
	/// </summary>
	public int ToBtnIndex()
	{
		var count = 3;
		return ( episodeId - 1 ) * count + ( episodeSubId - 1 );
	}

	/// <summary>
	/// Sub-episodes 2 and 3 map to their own clips; every other value, including 1 and 0, falls
	/// back to Lv1_ani.
	/// </summary>
	public CompanionAnimationName AnimationName
	{
		get{
			switch ( episodeSubId )
			{
			case 2:
				return CompanionAnimationName.Lv2_ani;
			case 3:
				return CompanionAnimationName.Lv3_ani;
			default:
				return CompanionAnimationName.Lv1_ani;
			}
		}
	}
	
	public CompanionAnimationSetting( SimpleJSON.JSONNode data )
	{
		episodeId = data[ "ep_id" ].AsInt;
		episodeSubId = data[ "ep_sub_id" ].AsInt;
		frontendName = ( string )data[ "frontend_name" ];
		storyId = data[ "story_id" ].AsInt;
		unlock_criteria_1 = data[ "unlock_criteria_1" ].AsInt;
		unlock_criteria_2 = data[ "unlock_criteria_2" ].AsInt;
		unlock_criteria_3 = data[ "unlock_criteria_3" ].AsInt;
		unlock_criteria_4 = data[ "unlock_criteria_4" ].AsInt;
	}
}

/// <summary>
/// One training item of a companion and its rewards. slot comes from t_id, and TrainingItems hands
/// out these records as the values of its dictionary.
/// </summary>
public struct CompanionTrainingSetting
{
	public string itemId;
	public int loyaltyReward;
	public int skillPointReward;
	public int slot;
	public string audio;
	
	public CompanionTrainingSetting( SimpleJSON.JSONNode data )
	{
		itemId = ( string )data[ "item_id" ];
		loyaltyReward = data[ "loyalty_reward" ].AsInt;
		skillPointReward = data[ "skill_point_reward" ].AsInt;
		slot = data[ "t_id" ].AsInt;
		audio = data[ "audio" ].Value;
	}
}

/// <summary>
/// One unlock condition. The meaning of param1..param5 depends on criteriaType, and GetDescription
/// and GetProgress must read them the same way. refData keeps the raw node, which holds
/// battle_number and battle_mission data.
/// </summary>
public struct CompanionCriteriaSetting : IStructWithKey
{
	public string id;
	public UnlockCriteriaType criteriaType;
	public int param1;
	public int param2;
	public int param3;
	public int param4;
	public int param5;
	public SimpleJSON.JSONNode refData;
	public CompanionCriteriaSetting (SimpleJSON.JSONNode data)
	{
		id = ( string )data[ "id" ];
		criteriaType = ( UnlockCriteriaType )data[ "criteria_type" ].AsInt;
		param1 = data[ "param_1" ].AsInt;
		param2 = data[ "param_2" ].AsInt;
		param3 = data[ "param_3" ].AsInt;
		param4 = data[ "param_4" ].AsInt;
		param5 = data[ "param_5" ].AsInt;
		refData = data[ "ref_data" ];
	}

	public string GenKey()
	{
		return id;
	}
	
	/// <summary>
	/// Most types return a localized string at once. CharacterFulfill instead builds a target part
	/// and then a requirement part in sb. Types with no branch return an empty string, and so do
	/// Companion criteria with no matching param combination.
	/// </summary>
	public string GetDescription()
	{
		var sb = new StringBuilder();
		if ( criteriaType == UnlockCriteriaType.Money )
		{
			return Localization.Get( "unlockCriteria1Description" );
		}
		else if ( criteriaType == UnlockCriteriaType.Summon )
		{
			return Localization.Get( "unlockCriteria2Description" );
		}
		else if ( criteriaType == UnlockCriteriaType.VIPLevel )
		{
			return Localization.Format( "unlockCriteria3Description", param1 );
		}
		else if ( criteriaType == UnlockCriteriaType.Stage )
		{
			// Placeholder shown when refData has no battle_number.
			var battleDescription = "---";
			if ( refData != null && refData["battle_number"] != null )
			{
				battleDescription = ( string )refData["battle_number"];
			}
			// param3 of 0 means completing the story param1 times; any other value is a count of
			// battle missions, shown as param3.
			switch ( param3 )
			{
			case 0:	// complete story
				return Localization.Format( "unlockCriteria4Description1", battleDescription, param1 );
			default:	// complete battle mission
				return Localization.Format( "unlockCriteria4Description2", battleDescription, param3 );
			}
		}
		else if ( criteriaType == UnlockCriteriaType.Rank )
		{
			return Localization.Format( "unlockCriteria5Description", param1 );
		}
		else if ( criteriaType == UnlockCriteriaType.CharacterFulfill )
		{
			// s stays empty for param4 0, and for param4 2 with a param5 outside 1..5.
			var s = string.Empty;
			switch ( param4 )
			{
			case 0:	// any pet in pet list
				sb.Append( Localization.Format( "unlockCriteria6Description1", param1, s ) );
				break;
			case 1:	// any pet that match clan specified in param5
				// A clan number missing from PetClanEnum is shown as the bare number instead of a
				// description.
				if ( Enum.IsDefined( typeof( PetClanEnum ), param5 ) )
				{
					s = ( ( PetClanEnum )param5 ).GetDescription();
				}
				else
				{
					s = param5.ToString();
				}
				sb.Append( Localization.Format( "unlockCriteria6Description1", param1, s ) );
				break;
			case 2:
				switch ( param5 )
				{
				case 1:
					s = Localization.Get( "pet_target_fire" );
					break;
				case 2:
					s = Localization.Get( "pet_target_water" );
					break;
				case 3:
					s = Localization.Get( "pet_target_wind" );
					break;
				case 4:
					s = Localization.Get( "pet_target_storm" );
					break;
				case 5:
					s = Localization.Get( "pet_target_dark" );
					break;
				}
				sb.Append( Localization.Format( "unlockCriteria6Description1", param1, s ) );
				break;
			case 3:
				// Names one specific pet by its config id in param5, or shows the raw id when no
				// config is found.
				string petname;
				if(PetConfigDataHelper.toPetConfig(param5.ToString())!=null)
					petname  = PetConfigDataHelper.toPetConfig(param5.ToString()).Name;
				else
					petname = "PetID: "+param5;
				
				sb.Append(petname);
				break;
			}
			// Requirement part: param2 picks level, star or quality, and param3 is the threshold.
			// Star is shown as param3 + 1, matching GetProgress, which also adds 1 to starId; a
			// param3 of 4 is shown as 5.
			switch ( param2 )
			{
			case 1:	// pet's level
				sb.Append( Localization.Format( "unlockCriteriaDescription2-1", param3 ) );
				break;
			case 2: // pet's star
				sb.Append( Localization.Format( "unlockCriteria6Description2-2", ( param3 + 1 ) ) );
				break;
			case 3: // pet's quality
				sb.Append( Localization.Format( "unlockCriteria6Description2-3", param3 ) );
				break;
			}
		}
		// This is a plain if, not else-if, but the types are distinct, so only one branch applies.
		if ( criteriaType == UnlockCriteriaType.Item )
		{
			var itemName = string.Empty;
			ItemData _iBaseData;
			// A missing item is shown as "ItemID:" plus the id in param2.
			if (ServerSettingManager.Instance.dict_AllItemBaseInfo.TryGetValue(param2.ToString(), out _iBaseData))
			{
				itemName = ServerSettingManager.Instance.dict_AllItemBaseInfo[ param2.ToString() ].ItemName;
			}else
				itemName = "ItemID:"+param2;
					
			return Localization.Format( "unlockCriteria7Description", param1, itemName );
		}
		if ( criteriaType == UnlockCriteriaType.Companion )
		{
			// param4 holds the companion id; that id must exist in CompanionSettings for the
			// indexer to succeed.
			var comDesc = CompanionManager.Instance.CompanionSettings[ param4.ToString() ].name;
			switch ( param2 )
			{
			case 1:	// level
				return Localization.Format( "unlockCriteria8Description1", comDesc, param1 );
			case 2:	// skill
				switch ( param3 )
				{
				case 0:
					return Localization.Format( "unlockCriteria8Description2", comDesc, param1 );
				case 2:
					return Localization.Format( "unlockCriteria8Description4", comDesc, param1 );
				}
				break;
			}
		}
		return sb.ToString();
	}
	
	/// <summary>
	/// Returns Key = amount done and Value = amount required, with done clamped to required, so a
	/// criterion is met when Key equals Value. For example, Rank with param1 30 and player level 42
	/// gives (30, 30).
	/// </summary>
	public KeyValuePair<int,int> GetProgress()
	{
		var progressParam = 0;
		var completeNum = 0;
		var playerData =  MainGameController.RunningGame.playerInfo;
		switch ( criteriaType )
		{
		// These types have no measurable progress: required is 1 and done stays 0, giving (0, 1).
		case UnlockCriteriaType.Money:	// p.s. no progress, always needs to be unlocked
		case UnlockCriteriaType.Summon:	// p.s. no progress, always needs to be unlocked
			progressParam = 1;
			break;
		case UnlockCriteriaType.VIPLevel:
			// Compares progressionLevel - 1 with param1; progressionLevel 4 gives 3 done.
			completeNum = playerData.progressionLevel - 1;
			progressParam = param1;
			
			break;
		case UnlockCriteriaType.Stage:
			// Story mode: param2 is the battle id and param4 the chapter; the completion count is
			// read from the player's cached battle records.
			if ( param3 == 0 )	// complete story times
			{
				progressParam = param1;
				var battleId = param2.ToString();
				DataEventBattle de;
				if ( !playerData.DataEventBattleList.TryGetValue ( battleId, out de ) )
				{
					var url = APIPath.Chapter.Replace( "%CHAPTER_ID%", param4.ToString() );
					var r = new APIRequest( url, NetworkHandler.HTTP_METHOD_GET );
					r.dontShowError = true;
					APIRequester.Instance.SendAPIRequestWithResponse( r, ( responseJSONNode ) => {
						if ( playerData.DataEventBattleList.TryGetValue( battleId, out de ) )
						{
							completeNum = de.CompleteCount;
						}
					}, ( WWW www, APIError apiError ) => {
						Utility.hideHalfLoadingIndicator();
					} );
				}
				else
				{
					completeNum = de.CompleteCount;
				}
			}
			else // complete battle mission
			{
				// Mission mode: param4 is the stage key, param2 the sub key, and param3 the
				// missions required.
				progressParam = param3;
				// Stage keys 997 and 998 read event_battle_mission; all others read
				// battle_mission. Both walks are the same.
				if ( param4 == 997 || param4 == 998 )	// hard mode 
				{
					if ( playerData.MetaNode[ "event_battle_mission" ] != null && refData != null && refData[ "battle_mission" ] != null )
					{
						// Counts every stored mission id for this stage and sub key that also
						// appears in refData's battle_mission list; a duplicate stored id counts
						// twice before the clamp.
						var setMissionsId = refData[ "battle_mission" ].AsArray.Childs.Select( x => x[ "id" ].Value );
						foreach ( var stg in ( ( JObject )playerData.MetaNode[ "event_battle_mission" ] ) )
						{
							if ( stg.Key != param4.ToString() )
							{
								continue;
							}
							foreach ( var mnn in ( JObject )stg.Value )
							{
								if ( mnn.Key != param2.ToString() )
								{
									continue;
								}
								foreach ( var msn in ( JArray )mnn.Value )
								{
									if ( setMissionsId.Contains( msn.ToString() ) )
									{
										++completeNum;
									}
								}
							}
						}
					}
				}
				else
				{
					if ( playerData.MetaNode[ "battle_mission" ] != null && refData != null && refData[ "battle_mission" ] != null )
					{
						var setMissionsId = refData[ "battle_mission" ].AsArray.Childs.Select( x => x[ "id" ].Value );
						foreach ( var stg in ( ( JObject )playerData.MetaNode[ "battle_mission" ] ) )
						{
							if ( stg.Key != param4.ToString() )
							{
								continue;
							}
							foreach ( var mnn in ( JObject )stg.Value )
							{
								if ( mnn.Key != param2.ToString() )
								{
									continue;
								}
								foreach ( var msn in ( JArray )mnn.Value )
								{
									if ( setMissionsId.Contains( msn.ToString() ) )
									{
										++completeNum;
									}
								}
							}
						}
					}
				}
				
				
			}
			break;
		case UnlockCriteriaType.Rank:
			completeNum = playerData.Level;
			progressParam = param1;
			break;
		case UnlockCriteriaType.CharacterFulfill:
			// param4 picks the set of pets: 0 means all pets, 1 pets whose first clan is param5, 2
			// pets whose first property is param5, and 3 the one pet whose id is param5. For modes
			// 0 to 2, each pet whose level, star or quality (param2 = 1, 2 or 3) is at least
			// param3 adds one, and param1 pets are required.
			switch ( param4 )
			{
			case 0:	// any pet in pet list number
				foreach ( var petRecord in playerData.PetList )
				{
					switch ( param2 )
					{
					case 1:
						if ( petRecord.Value.currentLv >= param3 )
						{
							++completeNum;
						}
						break;
					case 2:
						if ( petRecord.Value.starId >= param3 )
						{
							++completeNum;
						}
						break;
					case 3:
						if ( petRecord.Value.qualityId >= param3 )
						{
							++completeNum;
						}
						break;
					}
				}
				progressParam = param1;
				break;
			case 1:	// any pet that match clan specified in param5
				foreach ( var petRecord in playerData.PetList )
				{
					var clan = petRecord.Value.ClanList.First();
					if ( clan.ID == param5 )
					{
						switch ( param2 )
						{
						case 1:
							if ( petRecord.Value.currentLv >= param3 )
							{
								++completeNum;
							}
							break;
						case 2:
							if ( petRecord.Value.starId >= param3 )
							{
								++completeNum;
							}
							break;
						case 3:
							if ( petRecord.Value.qualityId >= param3 )
							{
								++completeNum;
							}
							break;
						}
					}
				}
				progressParam = param1;
				break;
			case 2:
				foreach ( var petRecord in playerData.PetList )
				{
					var clan = petRecord.Value.PropertyList.First();
					if ( clan.ID == param5 )
					{
						switch ( param2 )
						{
						case 1:
							if ( petRecord.Value.currentLv >= param3 )
							{
								++completeNum;
							}
							break;
						case 2:
							if ( petRecord.Value.starId >= param3 )
							{
								++completeNum;
							}
							break;
						case 3:
							if ( petRecord.Value.qualityId >= param3 )
							{
								++completeNum;
							}
							break;
						}
					}
				}
				progressParam = param1;
				break;
			case 3:
				// Single-pet mode reports the pet's own value, not a count. Star adds 1 on both
				// sides, so starId 2 against param3 2 gives (3, 3). The search stops at the first
				// pet with that id; an unowned pet stays at 0.
				progressParam = ( param2 == 2 ) ? ( param3 + 1 ) : param3;
				foreach ( var petRecord in playerData.PetList )
				{
                    
                    if ( petRecord.Value.pet_id == param5.ToString() )
					{
						switch ( param2 )
						{
						case 1:
							completeNum = petRecord.Value.currentLv;
							break;
						case 2:
                            completeNum = petRecord.Value.starId + 1;
							break;
						case 3:
                            completeNum = petRecord.Value.qualityId;
							break;
						}
						break;
					}
				}
				break;
			}
			break;
		case UnlockCriteriaType.Item:
			// Quantity held of item param2 against param1; an item not in the inventory counts as
			// 0.
			ItemData iData;
			if(playerData.itemDict.TryGetValue(param2.ToString(), out iData))
			{
				completeNum = iData.ItemQTY;
			}
			
			progressParam = param1;
			break;
		case UnlockCriteriaType.Companion:
			// Owned companion param4: param2 1 compares its level with param1. For param2 2,
			// param3 0 takes the highest skill level against param1, and param3 2 counts skills at
			// or above param1 against the total skill count. Skill levels {3, 5, 1} with param1 3
			// give (2, 3).
			UserCompanionRecord record;
			if ( CompanionManager.Instance.UserCompanions.TryGetValue( param4.ToString(), out record ) )
			{
				switch ( param2 )
				{
				case 1:
					completeNum = record.level.Value;
					progressParam = param1;
					break;
				case 2:
					switch ( param3 )
					{
					case 0: // param1 lv
						progressParam = param1;
						foreach ( var skillLevel in record.skillLevels.Value )
						{
							completeNum = Mathf.Max( completeNum, skillLevel.Value );
						}
						break;
					case 2: // param1 count
						progressParam = record.skillLevels.Value.Count();
						foreach ( var skillLevel in record.skillLevels.Value )
						{
							if ( skillLevel.Value >= param1 )
							{
								++completeNum;
							}
						}
						break;
					}
					
					
					break;
				}
			}
			else
			{	// not yet received companion, hard code, only check comapnion skill count
				progressParam = param1;
				completeNum = 0;
				if ( param2 == 2 )
				{
					if ( param3 == 2 )
					{
						List< CompanionSkillSetting > skills;
						if ( CompanionManager.Instance.CompanionSkillSettings.TryGetValue( param4.ToString(), out skills ) )
						{
							progressParam = skills.Count();
						}
					}
				}
			}
			break;
		}
		// Clamping keeps done from exceeding required, such as 42 of 30, so callers can test for
		// completion by equality.
		completeNum = Mathf.Min( progressParam, completeNum );
		return new KeyValuePair< int, int > ( completeNum, progressParam );
	}
	
	public bool IsCompleted()
	{
		return true;
	}
}

/// <summary>
/// One loyalty row per level, keyed by the level as a string. The helpers build the same key with
/// the static GenKey(int), so both paths must stay identical. GetCurrentExp treats base_loyalty as
/// the loyalty total at which that level starts.
/// </summary>
public struct CompanionLoyaltySetting : IStructWithKey
{
	public int level;
	public int requiredLoyalty;
	public int nextLevelRequired;
	public int maxSkillLevel;

	public CompanionLoyaltySetting( SimpleJSON.JSONNode data )
	{
		level = data[ "level" ].AsInt;
		requiredLoyalty = data[ "base_loyalty" ].AsInt;
		nextLevelRequired = data[ "next_need" ].AsInt;
		maxSkillLevel = data[ "max_skill_level" ].AsInt;
	}

	public string GenKey()
	{
		return GenKey( level );
	}

	public static string GenKey( int level )
	{
		return level.ToString();
	}
}
