/*
 * Holds a player's ID and display name, taken from the user_id and display_name fields of a JSON
 * node. Constructing with no node leaves both fields unset.
 */
using UnityEngine;

public class PlayerBasicInfo
{
    public string PlayerName;
    protected string userID;
    public System.DateTime lastFdRequestTime;

    public PlayerBasicInfo(SimpleJSON.JSONNode dataNode = null)
    {
        SetBasicInfo(dataNode);
    }

    public string UserID
    {
        get
        {
            return userID;
        }

        // The ID can be set only once: a value is taken while the ID is null or empty, and any
        // later value is ignored and traced as a warning. SetBasicInfo writes the field directly
        // and skips this check.
        set
        {
            if (userID == null || userID.Equals(string.Empty))
            {
                userID = value;
            }
            else
            {
                Utility.Trace("[Warning]");
            }
        }
    }

    public void SetBasicInfo(SimpleJSON.JSONNode dataNode)
    {
        if (dataNode != null)
        {
            userID = dataNode["user_id"].Value;
            PlayerName = dataNode["display_name"].Value;
        }
    }
}
