/*
 * Chooses which basic colour and which special block drops next, keeping the four colours and
 * three special kinds near even, and decides whether a heal should drop. NextBase and NextSpecial
 * either replay sequences PreDraw built in advance, indexed by the drop counters, or draw against
 * cumulative bounds, which Aggregate skews toward rarer types when Config.balanceBlocks is set.
 * Either way, matching drop buffs may then swap the result, and the per-type tally and counter go
 * up. ShouldHeal reads those counters.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using GameEngine_Pet.Skill;

public class BlockBalancer : MonoBehaviour {
    [HideInInspector]
    public float pcent;

    public CoreGameSystem core;
    public RandomTable rand;
    /// <summary>
    /// Drop counts so far; each picks the next pre-drawn entry and also feeds the heal target.
    /// </summary>
    public int dropBase;
    public int dropSpecial;
    public int dropHeal;
    [Range(0, 20)]
    public float healChance = 0.7f;
    public float healExtraChance = 0f;
    public int[] weights = new int[4];    //各塊數量
    public int[] special = new int[3];
    List<int> preBasic = new List<int>();
    List<int> preSpecial = new List<int>();

    void Reset() {
        weights = new int[4];
        special = new int[3];
    }

    /// <summary>
    /// Returns the first bucket whose cumulative bound exceeds the random value taken modulo the
    /// last bound, so w must ascend and end above zero.
    /// </summary>
    private int NextIdx(int[] w, int n) {
        int r = rand.Next(RandomTable.RT_KEY_PUSHBLOCK, n) % w[w.Length - 1];
        for (int i = 0; i < w.Length; ++i) {
            if (r < w[i])
                return i;
        }
        return 0;
    }

    /// <summary>
    /// Each list is filled only while empty, so a second call keeps the sequences already drawn.
    /// Special example: drawSpecial 1024 starts at {1024, 2048, 3072}; drawing 1 gives {1024, 2047,
    /// 3071}, so bucket 1 narrows to 1023 while bucket 0 keeps its width.
    /// </summary>
    public void PreDraw(int drawBasic = 8192, int drawSpecial = 1024) {
        if (preBasic.Count <= 0) {
            int k = 0;
            // Cumulative weights with equal shares; each draw lowers its own bound and every later
            // bound by one, shrinking that bucket and pulling later draws toward types not yet drawn.
            int[] w = new int[] { drawBasic, drawBasic * 2, drawBasic * 3, drawBasic * 4 };
            for (int i = 0; i < drawBasic; i++) {
                k = NextIdx(w, i);
                for (int j = k; j < w.Length; j++)
                    w[j]--;
                preBasic.Add(k);
            }
        }
        if (preSpecial.Count <= 0) {
            int k = 0;
            int[] w = new int[] { drawSpecial, drawSpecial * 2, drawSpecial * 3 };
            for (int i = 0; i < drawSpecial; i++) {
                k = NextIdx(w, i);
                for (int j = k; j < w.Length; j++)
                    w[j]--;
                preSpecial.Add(k);
            }
        }

    }

    internal int NextBase(List<BuffDropBlocks> buffs = null) {
        int t = 0;

        if (preBasic.Count > 0) {
            // Replays the pre-drawn list by drop count, wrapping once dropBase passes its length.
            t = dropBase % preBasic.Count;
            t = preBasic[t];
        } else {
            int[] w = Config.balanceBlocks ? Aggregate(dropBase, weights) : new int[] { 1, 2, 3, 4 };
            int ring = rand.Next(RandomTable.RT_KEY_PUSHBLOCK, dropBase) % w[3];
            for (t = 0; t < 4; ++t) {
                if (ring < w[t])
                    break;
            }
        }
        // Only the first Basic buff that targets t and returns 0 to 3 changes the drop.
        if (buffs != null && buffs.Count > 0) {
            foreach (var buff in buffs) {
                if (buff != null && buff is BuffDropBlocks.Basic && buff.IsTarget(t)) {
                    int to = buff.ChangeDrop(t);
                    if (to >= 0 && to < 4) {
                        t = to;
                        break;
                    }
                }
            }
        }


        // Tally and counter move after the buff step, so the recorded type is the one returned and
        // the next call reads the next pre-drawn entry.
        ++weights[t];
        ++dropBase;
        return t;
    }

    internal int NextSpecial(List<BuffDropBlocks> buffs = null) {
        int t = 0;

        if (preSpecial.Count > 0) {
            t = dropSpecial % preSpecial.Count;
            t = preSpecial[t];
        } else {
            int[] w = Config.balanceBlocks ? Aggregate(dropSpecial, special) : new int[] { 1, 2, 3 };
            int rnd = rand.Next(RandomTable.RT_KEY_PUSHBLOCK, dropSpecial) % w[2];
            for (int i = 0; i < 3; ++i) {
                if (rnd < w[i]) {
                    t = i;
                    break;
                }
            }
        }
        if (buffs != null && buffs.Count > 0) {
            foreach (var buff in buffs) {
                if (buff != null && buff is BuffDropBlocks.Special && buff.IsTarget(t)) {
                    // As in NextBase, a buff result outside 0 to 2 is ignored and the next buff is tried.
                    int to = buff.ChangeDrop(t);
                    if (to >= 0 && to < 3) {
                        t = to;
                        break;
                    }
                }
            }
        }

        ++special[t];
        ++dropSpecial;
        switch (t) {
            case 0:
                return (int)(BlockType.MATCHED_1LINE);
            case 1:
                return (int)(BlockType.MATCHED_BOMB1);
            case 2:
                return (int)(BlockType.MATCHED_THUNDER1);
        }
        return (int)(BlockType.MATCHED_1LINE);
    }
    /// <summary>
    /// 建議率
    /// </summary>
    internal bool ShouldHeal() {
        if (healChance.CompareTo(0f) > 0) {
            int total = dropBase + dropSpecial;

            pcent = healChance;
            pcent /= 100.0f;
            int n = Mathf.FloorToInt((100.0f / healChance));
            float r = (float)total / (float)n * 2.0f;
            // The target rises while heals lag the expected count r. With healChance 0.7, 300
            // drops and 2 heals: n is 142, r ≈ 4.23, pcent ≈ 0.007 + 2.23 * 0.007 ≈ 0.0226, and 2
            // / 300 ≈ 0.0067 is below it, so a heal is due.
            pcent += (r - dropHeal) * (healChance / 100.0f);

            //額外增加
            if (healExtraChance.CompareTo(1f) > 0) {
                pcent *= healExtraChance;
            }

            //全額外機率
            foreach (var buff in core.GetAllBuffs<BuffDropHeal.Extra>(true, true, true, true, true, true)) {
                pcent += (float)buff.percent / 100f;
            }
            // Force buffs replace the rate after the extras are added; with several, the last
            // listed wins.
            foreach (var buff in core.GetAllBuffs<BuffDropHeal.Force>(true, true, true, true, true, true)) {
                pcent = (float)buff.percent / 100f;
            }

            // Zero drops returns false before the division below.
            if (total <= 0 || pcent.CompareTo(0f) <= 0) {
                return false;
            }

            return ((float)dropHeal / (float)total).CompareTo(pcent) < 0;
        }
        return false;
    }

    /// <summary>
    /// Type i gets a bucket width of dropped − weights[i] + 1, so types drawn less get more room.
    /// Example: dropped 10 and weights {4, 3, 2, 1} give widths 7, 8, 9, 10 and bounds {7, 15, 24,
    /// 34}.
    /// </summary>
    int[] Aggregate(int dropped, int[] weights) {
        int sum = 0;
        var other = new int[weights.Length];
        for (int i = 0; i < weights.Length; ++i) {
            other[i] = dropped - weights[i];
            sum += other[i] + 1;
            other[i] = sum;
        }
        return other;
    }
}
