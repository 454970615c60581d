using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The scene's bot teams, offered beside friends when choosing a helper.
/// </summary>
public class BotManager : MonoBehaviour
{
	public static BotManager Instance { get; private set; }

	public List<BotTeamInfoData> BotTeamList = new List<BotTeamInfoData>();

	void Awake()
	{
		Instance = this;
	}

	void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}
}
