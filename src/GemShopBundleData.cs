/*
 * Holds one shop bundle's id, name, price, message, type and hot flag, all set once by the
 * constructor and exposed only through getters. The constructor does not set RewardList or
 * IsFirstBuy, so they start as an empty list and false.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GemShopBundleData
{
    private BundleType type;
    public BundleType Type
    {
        get
        {
            return this.type;
        }
    }

    /// <summary>
    /// The getter hands out this same list instance, so callers can add rewards to it directly.
    /// </summary>
    private List<RewardData> m_RewardList = new List<RewardData>();
    public List<RewardData> RewardList
    {
        get
        {
            return this.m_RewardList;
        }
    }

    private bool m_IsHotItem;
    public bool IsHotItem
    {
        get
        {
            return this.m_IsHotItem;
        }
    }

    private int m_ID;
    public int ID
    {
        get
        {
            return m_ID;
        }
    }

    private string m_Name;
    public string Name
    {
        get
        {
            return m_Name;
        }
    }

    private float m_Price;
    public float Price
    {
        get
        {
            return m_Price;
        }
    }

    private string m_Message;
    public string Message
    {
        get
        {
            return m_Message;
        }
    }

    private bool m_IsFirstBuy;
    public bool IsFirstBuy
    {
        get
        {
            return this.m_IsFirstBuy;
        }
    }

    /// <summary>
    /// The parameters share the field names, so each assignment reaches its field only through
    /// this; without it the parameter would be assigned to itself and the field would keep its
    /// default.
    /// </summary>
    public GemShopBundleData(int m_ID, string m_Name, float m_Price, string m_Message, BundleType type, bool m_IsHotItem)
    {
        this.m_ID = m_ID;
        this.m_Name = m_Name;
        this.m_Price = m_Price;
        this.m_Message = m_Message;
        this.type = type;
        this.m_IsHotItem = m_IsHotItem;
    }

    public enum BundleType
    {
        Gem,
        LoginGem,
        Packge
    }
}
