/*
 * Shows one raid buff's icon and its remaining time as minutes:seconds, updated through the
 * per-second Refresh call from RaidUIIcon.
 */
using UnityEngine;
using System;

public class RaidBuffIcon : RaidUIIcon
{
	public RaidBuff buff;

    public void Set(RaidBuff buff)
    {
        this.buff = buff;
        tex.LoadTex("/guildskill/" + GuildRaidSkillSetting.GetIconFile(buff.id));
    }

    public override bool Refresh()
    {
        if (base.Refresh())
        {
            // Time left is the buff's end time minus server time, clamped at zero so an expired
            // buff shows 00:00.
            TimeSpan ts = TimeSpan.FromSeconds(buff.endTime - GameTime.Instance.ServerUnixForCountDown);
            if (ts.CompareTo(TimeSpan.Zero) <= 0)
            {
                ts = TimeSpan.Zero;
            }

            // Uses total minutes, not the minutes part, so 125 seconds shows "02:05" and 90
            // minutes shows "90:00".
            timer.text = string.Format("{0:00}:{1:00}", (int)ts.TotalMinutes, ts.Seconds);
            return true;
        }

        return false;
    }
}
