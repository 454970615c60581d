/*
 * DateTime checks for the minimum and maximum sentinel values, and for expiry against the game's
 * server UTC clock.
 */
using UnityEngine;
using System;
public static partial class Extensions
{
    /// <summary>
    /// 判斷是否為預設或無資料
    /// </summary>
    public static bool IsNullOrMin(this DateTime time)
    {
        return DateTime.MinValue == time || 0 == time.Ticks;
    }

    /// <summary>
    /// 判斷是否為固定最大值
    /// </summary>
    public static bool IsNullOrMax(this DateTime time)
    {
        return DateTime.MaxValue == time || long.MaxValue == time.Ticks;
    }

    /// <summary>
    /// 判斷是否過期
    /// </summary>
    public static bool IsExpire(this DateTime time)
    {
        // DateTime comparison ignores Kind, so callers should pass a UTC value.
        return GameTime.Instance.ServerTimeUTC > time;
    }
}
