/*
 * Keeps the current battle and the teammate list in static state shared by all callers.
 * PrepareBattle stores a battle and optional restore info, StartBattle marks that battle started
 * and hands the restore info to the running game's restore page action, and EndCurrentBattle drops
 * the battle. FindStory loads story JSON files from persistent storage.
 */
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

namespace GameEngine_Battle
{
	
	public class BattleManager
	{
		public BattleManager()
		{
		}
		
		public static void PrepareBattle(BattleObject battleObject, Hashtable restoreInfo = null) {
			currentBattle = battleObject;
			_restoreInfo = restoreInfo;
		}
		
		public static void StartBattle()
		{
			// Does nothing unless a battle was prepared and not ended since.
			if (currentBattle != null)
			{
				currentBattle.isStarted = true;
				MainGameController.RunningGame.RestorePageAction.PageId = RestorePageId.None;
				MainGameController.RunningGame.RestorePageAction.Info = _restoreInfo;
			}
		}
		
		public static BattleObject GetCurrentBattle()
		{
			return currentBattle;
		}
		
		public static void EndCurrentBattle()
		{
			currentBattle = null;
		}
		
		public static void setTeammates(JSONNode teamatesNode)
		{
			teamates.Clear();
			foreach (JSONNode teammate in teamatesNode.AsArray)
			{
				// The list is cleared first, so each call replaces the previous teammates, and a
				// missing user_id registers a teammate under an empty string.
				TeamateData teamateData = PlayerDataManager.Manager.AddPlayer((teammate["user_id"] != null) ? teammate["user_id"].Value : string.Empty, teammate);
				teamates.Add(teamateData);
			}
		}
		
		public static List<TeamateData> AvailableTeammates()
		{
			// Returns the shared list itself, so a caller's changes show up in later reads.
			return teamates;
		}
		
		public static JSONNode FindStory(int storyId)
		{
			if (storyId > 0)
			{
				string path = string.Format("{0}/Assets/story/{1}.json", UnityEngine.Application.persistentDataPath, storyId);
				System.IO.FileInfo fileInfo = new System.IO.FileInfo(path);
				// Returns null for an id of zero or below and for a missing or empty file.
				if (fileInfo.Exists && fileInfo.Length > 0L)
				{
					string dataToParse = System.IO.File.ReadAllText(path);
					return JSON.Parse(dataToParse);
				}
			}
			return null;
		}
		
		private static BattleObject currentBattle = null;
		
		internal static string Json = string.Empty;
		
		private static List<TeamateData> teamates = new List<TeamateData>();
		
		private static Hashtable _restoreInfo = null;

		/// <summary>
		/// Rule set of a death match game; below 5 a game is won by HP, from 5 on by damage dealt.
		/// </summary>
		public enum DeathMatchType
		{
			SludgeMatch = 4,
		}
	}
	
}
