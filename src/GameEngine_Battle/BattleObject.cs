/*
 * Describes one battle or stage: ids, localized names, the stage type and type flags, an
 * availability window, a BattleMeta and a bot list. These are parsed from JSON that may wrap the
 * data under a battle key, while the other constructors set only an id and an empty meta. Many
 * public fields, such as the coop, PVP and story ones, are left at their initial values by every
 * constructor. ToString lists the properties through TypeDescriptor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using SimpleJSON;
using GameEngine_Pet;

namespace GameEngine_Battle
{
	
	public class BattleObject
	{
		
		public BattleObject()
		{
			// Without an id, the battle takes PVPBattleId.
			this.battleId = BattleObject.PVPBattleId;
			this.meta = new BattleMeta();
		}
		
		public BattleObject(string theBattleId)
		{
			this.battleId = theBattleId;
			this.meta = new BattleMeta();
		}
		
		public BattleObject(JSONNode battleNode)
		{
			// JsonData keeps the node as passed, wrapper included, while fields are read from the
			// inner battle node when there is one.
			this.JsonData = battleNode;
			JSONNode jsonnode = battleNode;
			if (battleNode["battle"] != null)
			{
				jsonnode = battleNode["battle"];
			}
			if (jsonnode["chapter_id"] != null)
			{
				this.chapterId = jsonnode["chapter_id"].Value;
			}
			if (jsonnode["chapter_name"] != null)
			{
				// Chapter id and name keep their empty defaults when their keys are absent, while
				// the other names are localized whether or not their keys exist.
				this.chapterName = Localization.Get(jsonnode["chapter_name"].Value);
			}
			this.battleId = jsonnode["battle_id"].Value;
			this.stageId = jsonnode["stage_id"].Value;
			this.battleName = Localization.Get(jsonnode["name"].Value);
			// WaveCount comes from total_wave and is not checked against the number of waves in
			// meta.
			this.WaveCount = jsonnode["total_wave"].AsInt;
			this.BattleNumber = Localization.Get(jsonnode["battle_number"].Value);
			this.ssType = jsonnode["type"].Value;
			// Only "story" and "guild_coop" map to their own stage types; any other type, or no
			// type, becomes Coop.
			if (jsonnode["type"].Value == "story")
			{
				this.sType = StageType.Story;
			}
			else if (jsonnode["type"].Value == "guild_coop")
			{
				this.sType = StageType.GuildCoop;
			}
			else
			{
				this.sType = StageType.Coop;
			}
			// A missing meta key gives an empty BattleMeta, so Meta is not null after any
			// constructor.
			this.meta = ((jsonnode["meta"] == null) ? new BattleMeta() : new BattleMeta(jsonnode["meta"]));
			this.Enabled = jsonnode["enable"].AsBool;
			// A type other than coop and guild_coop, story for example, sets IsNormalBattle, and
			// with no type all three flags stay false.
			if (jsonnode["type"] != null)
			{
				this.IsCoopBattle = (jsonnode["type"].Value == "coop");
				this.IsGuildBoss = (jsonnode["type"].Value == "guild_coop");
				this.IsNormalBattle = (!this.IsCoopBattle && !this.IsGuildBoss);
			}
			// A zero time keeps the field's initial value.
			if (jsonnode["start_time"].AsInt != 0)
			{
				this.startTime = Utility.UnixtimeToDateTime(jsonnode["start_time"].AsInt, true);
			}
			if (jsonnode["end_time"].AsInt != 0)
			{
				this._endTime = Utility.UnixtimeToDateTime(jsonnode["end_time"].AsInt, true);
			}
			this.BattleCount = jsonnode["battle_count"].AsInt;
			// BotList stays null unless teammate_list is a non-empty array.
			if (jsonnode["teammate_list"] != null && jsonnode["teammate_list"].AsArray.Count > 0)
			{
				this.BotList = jsonnode["teammate_list"].AsArray;
			}
		}
		
		public string BattleId
		{
			get
			{
				return this.battleId;
			}
		}
		
		public string StageId
		{
			get
			{
				return this.stageId;
			}
		}
		
		public string ChapterId
		{
			get
			{
				return this.chapterId;
			}
		}
		
		public string BattleName
		{
			get
			{
				return this.battleName;
			}
			set
			{
				this.battleName = value;
			}
		}
		
		public string ChapterName
		{
			get
			{
				return this.chapterName;
			}
			set
			{
				this.chapterName = value;
			}
		}
		
		public StageType SType
		{
			get
			{
				return this.sType;
			}
		}
		
		public DateTime StartTime
		{
			get
			{
				return this.startTime;
			}
		}
		
		public DateTime EndTime
		{
			get
			{
				return this._endTime;
			}
		}
		
		public BattleMeta Meta
		{
			get
			{
				return this.meta;
			}
		}
		
		public DeathMatchGameInfo deathMatchInfo { get; set; }
		
		public List<PetRestriction> getPetRestrictions()
		{
			// Returns the meta's own list, not a copy, and a new empty list only when meta is
			// null.
			if (this.meta != null)
			{
				return this.meta.PetRestrictions;
			}
			return new List<PetRestriction>();
		}
		
		public List<string> getTeamRestriction()
		{
			// Always returns a new empty list.
			return new List<string>();
		}
		
		/// <summary>
		/// Includes every public property, such as BattleId, Meta and deathMatchInfo, as a
		/// name=value pair.
		/// </summary>
		public override string ToString()
		{
			string text = base.ToString();
			text += "{";
			foreach (object obj in TypeDescriptor.GetProperties(this))
			{
				PropertyDescriptor propertyDescriptor = (PropertyDescriptor)obj;
				string name = propertyDescriptor.Name;
				object value = propertyDescriptor.GetValue(this);
				// A null property value prints as null instead of throwing.
				text = string.Concat(new string[]
				{
					text,
					name,
					"=",
					(value != null) ? value.ToString() : "null",
					"; "
				});
			}
			return text + "}";
		}
		
		private bool Enabled;
		
		public bool isStarted;
		
		/// <summary>
		/// Public static tables keyed by strings, shared by every instance; some keys, 1-3-2 for
		/// example, appear in both tables.
		/// </summary>
		public static Dictionary<string, int> preStoryIDMapping = new Dictionary<string, int>
		{
			{
				"1-1-1",
				63
			},
			{
				"1-2-1",
				65
			},
			{
				"1-3-1",
				67
			},
			{
				"1-3-2",
				69
			},
			{
				"1-5-2",
				64
			},
			{
				"1-7-2",
				66
			},
			{
				"1-9-2",
				68
			},
			{
				"1-10-2",
				21
			},
			{
				"2-1-1",
				61
			},
			{
				"2-2-2",
				39
			},
			{
				"2-3-1",
				37
			},
			{
				"2-4-2",
				35
			},
			{
				"2-6-2",
				22
			},
			{
				"2-8-2",
				33
			},
			{
				"2-9-1",
				30
			},
			{
				"2-10-2",
				28
			}
		};
		
		
		public static Dictionary<string, int> postStoryIDMapping = new Dictionary<string, int>
		{
			{
				"1-3-2",
				70
			},
			{
				"1-3-3",
				71
			},
			{
				"1-4-2",
				73
			},
			{
				"1-5-2",
				72
			},
			{
				"1-9-2",
				24
			},
			{
				"1-10-2",
				60
			},
			{
				"2-4-2",
				16
			},
			{
				"2-6-2",
				13
			},
			{
				"2-9-2",
				9
			},
			{
				"2-10-2",
				19
			}
		};
		
		private string battleId = string.Empty;
		
		private string stageId = string.Empty;
		
		private string chapterId = string.Empty;

		public int groupId;
		
		public List<string> currentBattlePets = new List<string>();
		
		private string battleName = string.Empty;
		
		private string chapterName = string.Empty;
		
		public string ssType = string.Empty;
		
		public ChapterDifficulty difficulty;
		
		public SubspaceDifficulty subspaceDifficulty;

		public int mapPoint;

		public int reviveCount;
		
		public int reviveGems;
		
		public int failAttempts;
		
		private StageType sType;
		
		private DateTime startTime = new DateTime(2016, 1, 1, 12, 0, 0);
		
		private DateTime _endTime = new DateTime(2999, 1, 1, 12, 0, 0);
		
		public int WaveCount;
		
		public string BattleNumber;
		
		public string coopHostId = string.Empty;
		
		public List<string> coopMembers = new List<string>();
		
		public Dictionary<string, string> coopNames = new Dictionary<string, string>();
		
		/// <summary>
		/// Both coop arrays have four slots, which start as null pets and false bot flags.
		/// </summary>
		public PetSerializedData_v2[] coopPets = new PetSerializedData_v2[4];
		
		public Dictionary<string, JSONNode> coopKizuna = new Dictionary<string, JSONNode>();
		
		public Dictionary<string, JSONNode> coopGuild = new Dictionary<string, JSONNode>();
		
		public bool[] coopBot = new bool[4];
		
		private BattleMeta meta;
		
		public PlayerData playerData;
		
		/// <summary>
		/// The enemy that stands for the enemy side on the board; effects aimed at that side are placed on it.
		/// </summary>
		public Pet mainEnemy;
		
		public JSONArray BotList;
		
		public bool IsNormalBattle;
		
		public bool IsCoopBattle;
		
		public bool IsPVPBattle;
		
		public bool IsGuildBoss;
		
		public bool IsExplore;
		
		public bool IsPVPTower;
		
		public bool IsDeathMatch;

		public bool IsSubspaceBoss;

		public bool IsSubspaceStage;

		public bool coopSinglePlay;

		public string OpponentUserId = string.Empty;
		
		public bool IsSharedToFd;
		
		public bool IsSharedToGuild;
		
		public GodSerializedData coopGod;
		
		public JSONNode preStoryNode;
		
		public JSONNode preBossStory;
		
		public JSONNode postStoryNode;
		
		public JSONNode postBattleStory;
		
		public JSONNode JsonData;
		
		/// <summary>
		/// Public, static and writable, so changing it changes what the parameterless constructor
		/// assigns.
		/// </summary>
		public static string PVPBattleId = "9999";

		/// <summary>
		/// No constructor fills this list; waves parsed from meta are kept in Meta.Waves.
		/// </summary>
		public List<BattleWave> Waves = new List<BattleWave>();

		public int BattleCount;
	}
	
}
