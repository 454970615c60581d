using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tracks the special missions of a normal battle while it is played. Each missionN is the state
/// of the battle mission whose id is N; the ones read with "&=" start met and are lost, the ones
/// read with "|=" start unmet and are won. Only the ids named by the system config's battle
/// mission setting (AddNeed) can be completed.
/// </summary>
public class MissionNormal : MonoBehaviour
{
	public bool mission1 = true;
	public bool mission2 = true;
	public bool mission3;
	public bool mission4;
	public bool mission5 = true;
	public bool mission6 = true;
	public bool mission7;
	public bool mission8;
	public bool mission9;
	public bool mission10;
	public bool mission11;
	public bool mission12;
	public bool mission13;
	public bool mission14;
	public bool mission15;
	public bool mission16;
	public bool mission17;
	public bool mission18;
	public bool mission45;
	public bool mission46;
	public bool mission47;
	public bool mission48;
	public bool mission49 = true;
	public bool mission50 = true;
	public bool mission51 = true;

	public bool hasUsePetSkill;
	public bool hasUseGodSkill;

	public int countPetRed;
	public int countPetBlue;
	public int countPetGreen;
	public int countPetYellow;
	public int countPetDark;

	private HashSet<string> _needs = new HashSet<string>();

	public void AddNeed(string missionId)
	{
		_needs.Add(missionId);
	}

	/// <summary>
	/// Whether the mission with this id is met; false for ids not tracked.
	/// </summary>
	public bool IsComplete(string missionId)
	{
		if (!_needs.Contains(missionId))
		{
			return false;
		}
		System.Reflection.FieldInfo field = GetType().GetField("mission" + missionId);
		return field != null && (bool)field.GetValue(this);
	}
}
