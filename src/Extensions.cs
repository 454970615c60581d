/*
 * General extension helpers. They reset transforms and render order, offer list and dictionary
 * accessors that return a caller-supplied default instead of throwing, provide lazy filters and
 * casts, eager mapping, add and insert that skip duplicates, and bounded removal. They also find
 * children by a name path whether or not the children are active, and flatten SimpleJSON nodes.
 * Dictionary accessors that work by position, or by first and last, follow the dictionary's
 * enumeration order, and the iterator helpers run only when enumerated.
 */
using Newtonsoft.Json;
using SimpleJSON;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static partial class Extensions
{
    /// <summary>
    /// Keys of an event setting node from the server.
    /// </summary>
    public const string DATA_KEY_ID = "id";
    public const string DATA_KEY_EVENT_ID = "event_id";
    public const string DATA_KEY_BANNER_URL = "banner_path";
    public const string DATA_KEY_MAIN_IMAGE = "main_image";
    public const string DATA_KEY_BANNER_IMAGE = "banner_image";
    public const string DATA_KEY_TIMESLOT_DETAIL = "timeslot_detail";
    public const string DATA_KEY_TIMESLOT_TYPE = "timeslot_type";

    /// <summary>
    /// Position,rotation 與 localScale 恢復預設值
    /// </summary>
    public static void Reset(this Transform trans)
    {
        trans.localPosition = Vector3.zero;
        trans.localScale = Vector3.one;
        trans.localRotation = Quaternion.identity;
    }

    public static T GetOrAddComponent<T>(this GameObject obj) where T : Component
    {
        // Delegates to NGUI, which returns the existing component of type T or adds one.
        return NGUITools.AddMissingComponent<T>(obj);
    }

    public static void ResetRenderOrder(this GameObject obj, int order, bool withChildren = true)
    {
        Utility.ResetRenderOrder(obj, order, withChildren);
    }

    public static void Set(this List<EventDelegate> list, EventDelegate.Callback callback)
    {
        EventDelegate.Set(list, callback);
    }

    #region list隔絕使用
    /// <summary>
    /// Builds a new list from each item's own Clone result, so changes to the returned list leave
    /// the original list untouched. How deep each item copy goes depends on that item's Clone.
    /// </summary>
    public static IList<T> Clone<T>(this IList<T> listToClone) where T : ICloneable
    {
        return listToClone.Select(item => (T)item.Clone()).ToList();
    }
    #endregion

    #region Support None Null Way
    /// <summary>
    /// 不另外做判斷，使用方式：list.At(index)
    /// </summary>
    public static T At<T>(this List<T> list, int index, T defaultValue = default(T))
    {
        // An index at or past Count returns defaultValue.
        if (list.Count > index)
        {
            return list[index];
        }
        else
        {
            return defaultValue;
        }
    }

    /// <summary>
    /// Returns the value at a position in enumeration order. Each pass stores the current value and
    /// decrements index, stopping once it goes negative. Example: index 2 stores the first, second
    /// and third values and returns the third. An index at or past Count returns defaultValue.
    /// </summary>
    public static TValue At<TKey, TValue>(this Dictionary<TKey, TValue> dict, int index, TValue defaultValue = default(TValue))
    {
        TValue rst = defaultValue;
        if (dict.Count > index)
        {
            foreach (var pair in dict)
            {
                rst = pair.Value;
                if (--index < 0)
                {
                    break;
                }
            }
        }
        return rst;
    }

    /// <summary>
    /// 不另外做判斷，使用方式：list.First()
    /// </summary>
    public static T First<T>(this List<T> list, T defaultValue = default(T))
    {
        if (list.Count > 0)
        {
            return list[0];
        }
        else
        {
            return defaultValue;
        }
    }

    /// <summary>
    /// Returns the key of the first enumerated pair, or defaultValue for an empty dictionary.
    /// </summary>
    public static TKey FirstKey<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey defaultValue = default(TKey))
    {
        if (dict.Count > 0)
        {
            foreach (var pair in dict)
            {
                return pair.Key;
            }
        }
        return defaultValue;
    }

    public static TValue FirstValue<TKey, TValue>(this Dictionary<TKey, TValue> dict, TValue defaultValue = default(TValue))
    {
        if (dict.Count > 0)
        {
            foreach (var pair in dict)
            {
                return pair.Value;
            }
        }
        return defaultValue;
    }

    /// <summary>
    /// 不另外做判斷，使用方式：list.Last()
    /// </summary>
    public static T Last<T>(this List<T> list, T defaultValue = default(T))
    {
        if (list.Count > 0)
        {
            return list[list.Count - 1];
        }
        else
        {
            return defaultValue;
        }
    }

    /// <summary>
    /// Walks every pair and keeps the last one seen, so it costs a full pass.
    /// </summary>
    public static TKey LastKey<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey defaultValue = default(TKey))
    {
        TKey rst = defaultValue;
        if (dict.Count > 0)
        {
            foreach (var pair in dict)
            {
                rst = pair.Key;
            }
        }
        return rst;
    }

    public static TValue LastValue<TKey, TValue>(this Dictionary<TKey, TValue> dict, TValue defaultValue = default(TValue))
    {
        TValue rst = defaultValue;
        if (dict.Count > 0)
        {
            foreach (var pair in dict)
            {
                rst = pair.Value;
            }
        }
        return rst;
    }

    /// <summary>
    /// 尋找匹配的Key
    /// </summary>
    public static TKey FindKey<TKey, TValue>(this Dictionary<TKey, TValue> dict, Func<KeyValuePair<TKey, TValue>, bool> predicate, TKey defaultValue = default(TKey))
    {
        // Stops at the first pair in enumeration order that satisfies predicate. A stored key
        // equal to defaultValue cannot be told apart from no match.
        TKey rst = defaultValue;
        if (dict.Count > 0)
        {
            foreach (var pair in dict)
            {
                if (predicate(pair))
                {
                    return pair.Key;
                }
            }
        }
        return rst;
    }

    /// <summary>
    /// 尋找匹配的Value
    /// </summary>
    public static TValue FindValue<TKey, TValue>(this Dictionary<TKey, TValue> dict, Func<KeyValuePair<TKey, TValue>, bool> predicate, TValue defaultValue = default(TValue))
    {
        // Same walk as FindKey, but returns the matched value.
        TValue rst = defaultValue;
        if (dict.Count > 0)
        {
            foreach (var pair in dict)
            {
                if (predicate(pair))
                {
                    return pair.Value;
                }
            }
        }
        return rst;
    }
    #endregion

    /// <summary>
    /// 轉換成T2清單
    /// </summary>
    public static IEnumerable<T2> Select<T1, T2>(this List<T1> list)
        where T1 : class
        where T2 : class, T1
    {
        // The as cast gives null for an item that is not a T2 instead of skipping it, so the
        // output has as many entries as the list. Nothing runs until the result is enumerated.
        foreach (T1 item in list)
        {
            yield return item as T2;
        }
        yield break;
    }

    /// <summary>
    /// 是否存在滿足條件的成員
    /// </summary>
    public static bool Any<T>(this List<T> list, Func<T, bool> fn)
    {
        foreach (var item in list)
        {
            if (fn(item))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// 滿足條件的成員
    /// </summary>
    public static IEnumerable<T> Where<T>(this List<T> list, Func<T, bool> fn)
    {
        foreach (var item in list)
        {
            if (fn(item))
            {
                yield return item;
            }
        }
        yield break;
    }

    /// <summary>
    /// 滿足條件的成員 (key)
    /// </summary>
    public static IEnumerable<K> Where<K, T>(this Dictionary<K, T> dict, Func<K, T, bool> fn)
    {
        // Yields only the keys of the pairs that pass, not their values.
        foreach (var item in dict)
        {
            if (fn(item.Key, item.Value))
            {
                yield return item.Key;
            }
        }
        yield break;
    }

    /// <summary>
    /// 將T1清單轉成T2
    /// </summary>
    public static List<T2> As<T1, T2>(this List<T1> list)
    {
        var rst = new List<T2>();
        for (int i = 0; i < list.Count; i++)
        {
            // Example: the strings "1" and "2" convert to the ints 1 and 2. A value
            // Convert.ChangeType cannot convert throws, and no list is returned.
            rst.Add((T2)Convert.ChangeType(list[i], typeof(T2)));
        }
        return rst;
    }


    /// <summary>
    /// 合併清單
    /// </summary>
    public static IEnumerable<T> ForEach<T>(params IEnumerable<T>[] all)
    {
        // Not an extension method. It chains the sequences in argument order, lazily.
        foreach (var item in all)
        {
            foreach (var rst in item)
            {
                yield return rst;
            }
        }
        yield break;
    }

    /// <summary>
    /// 直到滿足條件，返回型態T的成員
    /// </summary>
    public static T Until<T>(this List<T> list, Func<T, bool> fn)
    {
        // Returns the first match, or default(T) when nothing matches.
        foreach (var item in list)
        {
            if (fn(item))
            {
                return item;
            }
        }
        return default(T);
    }

    /// <summary>
    /// 依序執行刷新函式，返回型態T2的清單
    /// </summary>
    public static List<T2> ListChildren<T1, T2>(this List<T1> list, Func<T1, T2> fn)
    {
        var rst = new List<T2>();
        foreach (var item in list)
        {
            // Runs fn on every item at once, in list order, unlike the deferred filters above.
            rst.Add(fn(item));
        }
        return rst;
    }

    public static List<JSONNode> GetNodes(this JSONNode node)
    {
        var rst = new List<JSONNode>();
        try
        {
            // Arrays give their elements and objects give their values in key order. When neither
            // view is available the list stays empty. An exception is logged and the items
            // collected so far are returned.
            if (node.AsArray != null)
            {
                foreach (JSONNode child in node.AsArray)
                {
                    rst.Add(child);
                }
            }
            else if (node.AsObject != null)
            {
                foreach (string key in node.Keys)
                {
                    rst.Add(node[key]);
                }
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.Message);
        }
        return rst;
    }

    public static T Random<T>(this List<T> list)
    {
        if (list.Count > 0)
        {
            // Random.Range with ints excludes the upper bound, so any index from 0 to Count - 1
            // can be chosen.
            var key = UnityEngine.Random.Range(0, list.Count);
            return list[key];
        }
        return default(T);
    }

    public static TValue Random<TKey, TValue>(this Dictionary<TKey, TValue> dict)
    {
        if (dict.Count > 0)
        {
            var index = UnityEngine.Random.Range(0, dict.Count);
            // Picks a position, then reads it through At in enumeration order.
            return dict.At(index, default(TValue));
        }
        return default(TValue);
    }

    /// <summary>
    /// 排除空成員
    /// </summary>
    public static IEnumerable<T> ExceptNull<T>(this List<T> list) where T : class
    {
        foreach (var item in list)
        {
            if (item != null)
            {
                yield return item;
            }
        }
        yield break;
    }

    /// <summary>
    /// 增加成員(包含條件判斷)
    /// </summary>
    public static void AddRange<T>(this List<T> list, IEnumerable<T> collection, Func<T, bool> condition)
    {
        // A null collection or condition adds nothing rather than throwing.
        if (collection == null || condition == null)
        {
            return;
        }
        foreach (var item in collection)
        {
            if (condition(item))
            {
                list.Add(item);
            }
        }
    }

    /// <summary>
    /// 增加成員(特定範圍)
    /// </summary>
    public static void AddRange<T>(this List<T> list, IEnumerable<T> collection, int count, int start = 0)
    {
        if (collection == null)
        {
            return;
        }
        // Skips the first start items, then adds items until count of them are taken. Example: a,
        // b, c, d, e with count 2 and start 1 adds b and c. A count of zero or less adds nothing.
        int index = 0;
        foreach (var item in collection)
        {
            if (count <= 0)
            {
                break;
            }
            if (index >= start)
            {
                list.Add(item);
                count--;
            }
            index++;
        }
    }

    /// <summary>
    /// 加入唯一的成員
    /// </summary>
    public static void AddUnqiue<T>(this List<T> list, T item)
    {
        if (!list.Contains(item))
        {
            list.Add(item);
        }
    }

    /// <summary>
    /// 加入一組唯一的成員
    /// </summary>
    public static void AddUnqiue<T>(this List<T> list, IEnumerable<T> others)
    {
        // The list is checked after each addition, so a duplicate inside others is added only
        // once.
        foreach (var item in others)
        {
            if (!list.Contains(item))
            {
                list.Add(item);
            }
        }
    }

    /// <summary>
    /// 插入唯一的成員
    /// </summary>
    public static void InsertUnqiue<T>(this List<T> list, int index, T item)
    {
        // When the item is already present nothing is inserted and no item moves.
        if (!list.Contains(item))
        {
            list.Insert(index, item);
        }
    }

    /// <summary>
    /// 插入一組唯一的成員
    /// </summary>
    public static void InsertUnqiue<T>(this List<T> list, int index, IEnumerable<T> others)
    {
        // Example: list x, y with index 1 and others a, x, b becomes x, a, b, y, because x is
        // already present.
        foreach (var item in others)
        {
            // index only moves when an item is actually inserted, so kept items stay contiguous in
            // input order; a duplicate is skipped without using a slot.
            if (!list.Contains(item))
            {
                list.Insert(index++, item);
            }
        }
    }

    /// <summary>
    /// 指定的重複次數加入成員
    /// </summary>
    public static void AddRepeat<T>(this List<T> list, T item, int times)
    {
        // A times of zero or less adds nothing.
        for (var i = 0; i < times; ++i)
        {
            list.Add(item);
        }
    }


    /// <summary>
    /// 移除指定的成員(最多指定數量)
    /// </summary>
    public static int Remove<T>(this List<T> list, T target, int howMany)
    {
        var removed = 0;
        var index = 0;
        // index advances only on a miss, because RemoveAt shifts the next item into the same slot.
        // Example: 1, 2, 1, 1 with target 1 and howMany 2 leaves 2, 1 and returns 2.
        while (index < list.Count && removed < howMany)
        {
            if (list[index].Equals(target))
            {
                list.RemoveAt(index);
                ++removed;
            }
            else
            {
                ++index;
            }
        }
        return removed;
    }

    /// <summary>
    /// 指定多個目標移除成員
    /// </summary>
    public static int Remove<T>(this List<T> list, IEnumerable<T> targets)
    {
        var removed = 0;
        var index = 0;
        while (index < list.Count)
        {
            // Removes every occurrence of any target. targets is searched again for each element,
            // so a lazy sequence is enumerated again each time.
            if (targets.Contains(list[index]))
            {
                list.RemoveAt(index);
                ++removed;
            }
            else
            {
                ++index;
            }
        }
        return removed;
    }

    /// <summary>
    /// 移除超出指定數量的成員
    /// </summary>
    public static void RemoveExcess<T>(this List<T> list, int keep)
    {
        // Keeps the first keep items. Example: five items with keep 3 drop the items at indexes 3
        // and 4.
        if (list.Count <= keep)
        {
            return;
        }
        list.RemoveRange(keep, list.Count - keep);
    }

    /// <summary>
    /// 返回指定的數量
    /// </summary>
    public static List<T> GetRange<T>(this List<T> list, int howmany)
    {
        // Returns a new list of at most howmany leading items, or an empty list when howmany is
        // zero or less. The source list is unchanged.
        return list.Take(howmany).ToList();
    }

    #region 尋找隱藏的物件
    /// <summary>
    /// Follows name one level at a time, taking the first direct child with exactly that name;
    /// GetChild also returns inactive children. A missing segment returns null, and an empty path
    /// returns trans itself.
    /// </summary>
    public static Transform FindHiddenChild(this Transform trans, params string[] name)
    {
        Transform parent = trans;
        foreach (string child in name)
        {
            bool find = false;
            for (int i = 0; i < parent.childCount; i++)
            {
                Transform next = parent.GetChild(i);
                if (next != null && next.name.Equals(child))
                {
                    parent = next;
                    find = true;
                    break;
                }
            }

            if (!find)
            {
                return null;
            }
        }
        return parent;
    }

    public static T FindHiddenComponent<T>(this Transform trans, params string[] name) where T : Component
    {
        var component = trans.FindHiddenChild(name);
        if (component != null)
        {
            // Can still be null when the child exists but has no component of type T.
            return component.GetComponent<T>();
        }
        return null;
    }
    #endregion

    #region Others
    /// <summary>
    /// 一次壓入多個成員
    /// </summary>
    public static void Enqueue<T>(this Queue<T> queue, params T[] items)
    {
        // Items are enqueued in argument order, so the first argument is dequeued first.
        foreach (var item in items)
        {
            queue.Enqueue(item);
        }
    }
    #endregion
}
