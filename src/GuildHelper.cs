/*
 * Static checks on the current player's guild state. JoinedGuild needs guild data with a non-empty
 * GuildId. The invite and control checks return true only for Leader or CoLeader while the player
 * is in a guild.
 */
using UnityEngine;

public class GuildHelper
{
    public static bool JoinedGuild
    {
        get
        {
            var player = MainGameController.RunningGame.playerInfo;
            return player.guildData != null && !string.IsNullOrEmpty(player.guildData.GuildId);
        }
    }

    public static bool CanInviteMember(GuildMemberData.GuildPos Position)
    {
        if (JoinedGuild)
        {
            return Position == GuildMemberData.GuildPos.Leader || Position == GuildMemberData.GuildPos.CoLeader;
        }
        return false;
    }

    /// <summary>
    /// A null member gives false, as does not being in a guild.
    /// </summary>
    public static bool CanInviteMember(GuildMemberData mData)
    {
        if (JoinedGuild && mData != null)
        {
            return mData.Position == GuildMemberData.GuildPos.Leader || mData.Position == GuildMemberData.GuildPos.CoLeader;
        }
        return false;
    }

    public static bool HasGuildControl(GuildMemberData.GuildPos Position)
    {
        if (JoinedGuild)
        {
            return Position == GuildMemberData.GuildPos.Leader || Position == GuildMemberData.GuildPos.CoLeader;
        }
        return false;
    }
}
