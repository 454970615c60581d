/*
 * Builds one enemy wave from JSON: enemy pets, optional god pets and rewards, and a boss flag from
 * the setting object. IsAllDead checks the enemies' current HP.
 */
using System;
using System.Collections.Generic;
using GameEngine_Pet;
using SimpleJSON;

namespace GameEngine_Battle
{
	
	public class BattleWave
	{
		
		public BattleWave()
		{
		}
		
		public BattleWave(JSONNode waveNode, bool pvp = false)
		{
			foreach (JSONNode jsonnode in waveNode["pets"].AsArray)
			{
				PetSerializedData_v2 enemy = new PetSerializedData_v2(jsonnode);
				this.Enemies.Add(enemy);
			}
			// Non-PVP enemies are ordered by standPositionIndex, while PVP keeps the JSON order.
			if (!pvp)
			{
				this.Enemies.Sort((PetSerializedData_v2 x, PetSerializedData_v2 y) => x.standPositionIndex.CompareTo(y.standPositionIndex));
			}
			if (waveNode["pet_gods"] != null)
			{
				foreach (JSONNode jsonnode2 in waveNode["pet_gods"].AsArray)
				{
					GodSerializedData item = new GodSerializedData(jsonnode2);
					this.GodPets.Add(item);
				}
			}
			if (waveNode["rewards"] != null)
			{
				foreach (JSONNode node in waveNode["rewards"].AsArray)
				{
					this.Rewards.Add(new RewardData(node));
				}
			}
			// isBossWave stays false when setting has no is_boss_wave key.
			if (waveNode["setting"]["is_boss_wave"] != null)
			{
				this.isBossWave = waveNode["setting"]["is_boss_wave"].AsBool;
			}
		}
		
		public bool isBossWave;

		public List<PetSerializedData_v2> Enemies = new List<PetSerializedData_v2>();
		
		public List<GodSerializedData> GodPets = new List<GodSerializedData>();
		
		public List<RewardData> Rewards = new List<RewardData>();
		
		internal bool IsAllDead()
		{
			// Starts true and ANDs in each enemy's HP test, so an empty wave counts as all dead.
			bool flag = true;
			foreach (PetSerializedData_v2 enemy in this.Enemies)
			{
				flag &= ((int)enemy.CurrentHP <= 0);
			}
			return flag;
		}
	}
	
}
