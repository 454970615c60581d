/*
 * Parses one PVP battle history entry from JSON into read-only values. The opponent's team, name
 * and level go into a fresh PlayerData. The entry also records the user's ELO score, points
 * earned, win flag, replay data, battle log id and battle time. With a null node, everything keeps
 * its default, including a null PData.
 */
using System;
using System.Globalization;
using GameEngine_Pet;
using SimpleJSON;

public class PvPRecord
{
	private PlayerData _playerData;
	private float _pointsEarned;		
	private bool _isWin;	
	private double _eloScore;
	private string _pvpKey;
	private string _battleLogId;
	private DateTime _battleTime;

    public PvPRecord(JSONNode node)
	{
        if(node != null)
        {
            _playerData = new PlayerData(null);
            if(node["opponent_team"] != null)
            {
                this._playerData.SetPetList (node["opponent_team"]["pets"].AsArray);
                this._playerData.SetGodPetList(node["opponent_team"]["pet_gods"].AsArray);
            }

			if(node["user_elo_score"] != null)
			{
				this._eloScore = node["user_elo_score"].AsDouble;
			}

            if (node["opponent_user_detail"] != null)
            {
                _playerData.PlayerName = (string)node["opponent_user_detail"]["display_name"];
                _playerData.Level = node["opponent_user_detail"]["lv"].AsInt;
            }

            _pointsEarned = node["score_earned"].AsFloat;
            // Any non-zero is_win counts as a win.
            _isWin = node["is_win"].AsInt == 0 ? false : true;

			// Replay data is kept only when pvp_data is present, is not the literal text "null"
			// and contains the seed key. It is stored as the JSON text of the whole pvp_data node.
			if (node["pvp_data"] != null && node["pvp_data"].Value != null && node["pvp_data"].Value != "null")
			{
				if (node["pvp_data"][BattleMode_PVP.SeedKey] != null)
					_pvpKey = node["pvp_data"].ToString();
			}

			// The time must match this exact pattern under the invariant culture, or ParseExact
			// throws. The result is marked UTC without shifting its clock value, and a missing
			// battle_time leaves the default DateTime.
			string timeFormat = "yyyy-MM-dd HH:mm:ss";
			if(node["battle_time"] != null)
			{
				//==== UTC converse =====
				_battleTime = DateTime.SpecifyKind(
					DateTime.ParseExact(node["battle_time"].Value, timeFormat, CultureInfo.InvariantCulture), 
					DateTimeKind.Utc);
			}

			_battleLogId = (string)node["battle_log_id"];
        }
    }

	public PlayerData PData {
		get
		{
			return _playerData;
		}
	}
	public float PointsEarned {
		get
		{
			return _pointsEarned;
		}
	}
	public string PvPKey {
		get
		{
			return _pvpKey;
		}
	}
	public string BattleLogId {
		get
		{
			return _battleLogId;
		}
	}

	public double EloScore {
		get
		{
			return _eloScore;
		}
	}



	public bool IsWin {
		get {
			return _isWin;
		}
	}

	public DateTime BattleTime {
		get
		{
			return _battleTime;
		}
	}
}
