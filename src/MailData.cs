/*
 * Builds a mail entry from a server JSON node. Title and content are formatted through
 * localization with the node's "param" strings. Setters exist only for the flags and the expiry
 * time. NewMailCheck combines the flags to decide whether the mail still counts as new.
 */
using SimpleJSON;
using System.Collections.Generic;

public class MailData
{
    public enum MailType
    {
        System = 0,
        Reward = 1,
        Compensation = 2,
        Shop = 3,
        Topping = 4
    }

    protected int m_MailID;

    protected int m_SettingID;

    protected GameSystem m_SystemID;

    protected string m_Title;

    protected string m_Content;

    protected bool m_IsNew;

    protected int m_MailType;

    protected int m_ExpiryTime;

    protected int m_CreateTime;

    protected bool m_Claimed;

    protected bool m_HasAttachment;

    protected bool m_Deleted;

    protected bool m_Read;

    public int MailID
    {
        get
        {
            return this.m_MailID;
        }
    }

    public string Content
    {
        get
        {
            return this.m_Content;
        }
    }

    public string Title
    {
        get
        {
            return this.m_Title;
        }
    }

    public int Mailtype
    {
        get
        {
            return this.m_MailType;
        }
    }

    public GameSystem SenderID
    {
        get
        {
            return this.m_SystemID;
        }
    }

    public int ExpiryTime
    {
        get
        {
            return this.m_ExpiryTime;
        }
        set
        {
            this.m_ExpiryTime = value;
        }
    }

    public int CreateTime
    {
        get
        {
            return this.m_CreateTime;
        }
    }

    public bool NewMail
    {
        get
        {
            return this.m_IsNew;
        }
        set
        {
            this.m_IsNew = value;
        }
    }

    public bool Claimed
    {
        get
        {
            return this.m_Claimed;
        }
        set
        {
            this.m_Claimed = value;
        }
    }

    public bool Deleted
    {
        get
        {
            return this.m_Deleted;
        }
        set
        {
            this.m_Deleted = value;
        }
    }

    public bool HasAttachment
    {
        get
        {
            return this.m_HasAttachment;
        }
    }

    public bool Read
    {
        get
        {
            return this.m_Read;
        }
        set
        {
            this.m_Read = value;
        }
    }

    /// <summary>
    /// With a null node every field keeps its default: zero ids and times, null strings and false
    /// flags.
    /// </summary>
    public MailData(JSONNode mailDataNode = null)
    {
        if (mailDataNode != null)
        {
            List<string> list = new List<string>();
            // One param list fills placeholders in both title and content; with no "param" node,
            // both are formatted with an empty array.
            if (mailDataNode["param"] != null)
            {
                foreach (JSONNode current in mailDataNode["param"].AsArray)
                {
                    list.Add(current.Value);
                }
            }
            this.m_MailID = mailDataNode["mail_id"].AsInt;
            this.m_SettingID = mailDataNode["setting_id"].AsInt;
            // The number is cast to GameSystem as it is.
            this.m_SystemID = (GameSystem)mailDataNode["system"].AsInt;
            this.m_Title = Localization.Format(mailDataNode["title"].Value, list.ToArray());
            this.m_Content = Localization.Format(mailDataNode["content"].Value, list.ToArray());
            this.m_MailType = mailDataNode["mail_type"].AsInt;
            // Integer flags read as true for any nonzero value, e.g. "claimed": 2 counts as
            // claimed.
            this.m_IsNew = (mailDataNode["new_mail"].AsInt != 0);
            this.m_ExpiryTime = mailDataNode["expiry_time"].AsInt;
            this.m_CreateTime = mailDataNode["create_time"].AsInt;
            this.m_Claimed = (mailDataNode["claimed"].AsInt != 0);
            this.m_Deleted = (mailDataNode["deleted"].AsInt != 0);
            this.m_HasAttachment = (mailDataNode["has_attachment"].AsInt != 0);
            this.m_Read = (mailDataNode["is_read"].AsInt != 0);
        }
    }

    /// <summary>
    /// A new, unread mail with an unclaimed attachment gives true, and the same mail after claiming
    /// gives false. A new mail with no attachment stays true until it is read.
    /// </summary>
    public bool NewMailCheck()
    {
        return this.m_IsNew && (!this.m_HasAttachment || !this.m_Claimed) && !this.m_Read;
    }
}
