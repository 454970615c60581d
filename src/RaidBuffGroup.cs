/*
 * Icon for a group of raid buffs that share one group id. It counts down to the earliest buff end
 * and hides itself once every buff has expired.
 */
using UnityEngine;
using System.Collections.Generic;

public class RaidBuffGroup : RaidUIIcon
{
	public int groupId;
	public string groupName = string.Empty;
	public Dictionary<string,RaidBuff> buffs = new Dictionary<string,RaidBuff>();

	public int Count
	{
		get
		{
			return buffs.Count;
		}
	}

	/// <summary>
	/// Holds the server time of the earliest remaining buff end. The start value of 0 forces a scan
	/// on the first Refresh, and the buffs are scanned again only after this time passes.
	/// </summary>
	public long nextEnd = 0;

	public override bool Refresh()
	{
		if(base.Refresh() && Count > 0)
		{
			tex.LoadTex ("/guildskill/" + GuildRaidSkillSetting.GetIconFile (groupId.ToString()));

			var toRemove = new List<string>();
            long now = GameTime.Instance.ServerUnixForCountDown;
			if(nextEnd <= now)
			{
				nextEnd = long.MaxValue;
				foreach(var kv in buffs)
				{
					var end = kv.Value.endTime;
					
					if(end <= now)
					{
						toRemove.Add(kv.Key);
					}
					else if(end < nextEnd)
					{
						nextEnd = kv.Value.endTime;
					}
				}
				
				// Expired keys are removed after the loop because a dictionary cannot change while
				// it is being enumerated.
				foreach(var key in toRemove)
				{
					buffs.Remove(key);
				}
			}
			
			if(buffs.Count == 0)
			{
				this.gameObject.SetActive(false);
				ui.RefreshBuffs();
			}
			else if(nextEnd > now)
			{
				var left = System.TimeSpan.FromSeconds(nextEnd - now);
				// Shows total minutes and seconds, so 3725 seconds reads "62:05".
				timer.text = string.Format("{0:00}:{1:00}",(int)left.TotalMinutes,left.Seconds);
			}
			return true;
		}
		return false;
	}

	public void OnClick_Detail()
	{
        ui.uiBuffs.ShowBoostDetail(buffs);
    }
}
