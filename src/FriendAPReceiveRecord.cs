/*
 * AP receive record read from a JSON node, whose key is its sender_id.
 */
using UnityEngine;
using SimpleJSON;
using System;

public struct FriendAPReceiveRecord : IStructWithKey
{
    public string receiver_id;
    public string sender_id;
    public DateTime last_updatetime;

    public FriendAPReceiveRecord(JSONNode json)
    {
        receiver_id = json["receiver_id"].Value;
        sender_id = json["sender_id"].Value;
        // last_updatetime arrives as a Unix time read as a long.
        last_updatetime = Utility.UnixtimeToDateTime(json["last_updatetime"].AsLong, true);
    }

    public string GenKey()
    {
        return sender_id;
    }
}
