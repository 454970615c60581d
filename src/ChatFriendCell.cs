/*
 * Fills one row of the friend list with a shortened name, the leader pet icon, a same-guild
 * marker, a pinned marker and an unread marker taken from the friend chat channel. A click
 * forwards the friend to the callback given in Setup, clears the unread marker and shows the
 * selection arrow.
 */
using UnityEngine;
using System;

public class ChatFriendCell : MonoBehaviour
{
    public TeamateData          friendData;
    public UILabel              nameLabel;
    public PetIconController_v2 petIcon;
    public UISprite             guildIcon;
    public UISprite             chatTopIcon;
    public GameObject           newMessageIcon;

    private Action<TeamateData> _onClick;
    public  GameObject selectedArrow;

    public void Setup(TeamateData friendData, Action<TeamateData> onClick)
    {
        this.friendData = friendData;
        _onClick = onClick;

        // nameLabel
        string charName = "";
        int num = 0;
        foreach (var item in friendData.PlayerName)
        {
            num += Config.HowManyBytes(item);

            // Characters are added while the running HowManyBytes total stays under 19 and fewer
            // than 14 are kept; the first character past either limit is dropped and "..."
            // appended instead. Counting 1 per character, a 15-character name gives 14 characters
            // plus "...", while a 14-character name stays whole.
            if(num < 19 && charName.Length < 14)
            {
                charName += item;
            }
            else
            {
                charName += "...";
                break;
            }
        }
        nameLabel.text = charName;
		petIcon.setupIcon(friendData.LeaderPetData, PetIconController_v2.Mode.Normal, false, true);
        guildIcon.gameObject.SetActive(
            friendData.GuildId != string.Empty && MainGameController.RunningGame.playerInfo.GuildId == friendData.GuildId
        );
        
        // topIcon
        chatTopIcon.gameObject.SetActive(friendData.chatSortTop);

        ChatSocket.ChatChannel.Friend channel = ChatSocket.Instance.SwitchChannel (ChatSocket.ChatType.FriendChat) as ChatSocket.ChatChannel.Friend;
        newMessageIcon.SetActive(channel.HadNewMessage(friendData.UserID));
    }

    public void Update()
    {
    }
    
    public void OnClick()
    {
        if(_onClick != null)
        {
            _onClick(friendData);
        }

        // The unread marker is cleared after the callback runs, whatever the callback does.
        newMessageIcon.SetActive(false);

        if(selectedArrow != null)
        {
            selectedArrow.SetActive(true);
        }
    }
}
