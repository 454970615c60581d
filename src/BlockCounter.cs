/*
 * Tallies blocks by type, one CountSet per period. Record adds a block to current, which Create
 * and Next keep as the last entry in records. Next starts a fresh set so earlier periods keep
 * their counts, and SumLast adds up the newest sets. Create builds the counter on a new child
 * object and puts its first set into records.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BlockCounter : MonoBehaviour {
    /// <summary>
    /// Set only by Next(true), to records.Count after the new set is appended, which is one past
    /// that set's index.
    /// </summary>
    public int periodIndex;
    public List<CountSet> records = new List<CountSet>();
    public CountSet current = new CountSet();

    internal static BlockCounter Create(string name, Transform transform) {
        var go = new GameObject(name);
        go.transform.parent = transform;
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Vector3.one;
        var counter = go.AddComponent<BlockCounter>();
        // The first set sits at index 0 of records, which both SumLast overloads skip.
        counter.records.Add(counter.current);
        return counter;
    }

    [Serializable]
    public class CountSet {
        public int total = 0;
        public int r = 0;
        public int b = 0;
        public int g = 0;
        public int y = 0;
        public int line = 0;
        public int line1 = 0;
        public int line2 = 0;
        public int line3 = 0;
        public int bomb = 0;
        public int bomb1 = 0;
        public int bomb2 = 0;
        public int bomb3 = 0;
        public int thunder = 0;
        public int thunder1 = 0;
        public int thunder2 = 0;
        public int thunder3 = 0;
        public int heal = 0;
        public int heal1 = 0;
        public int heal2 = 0;
        public int heal3 = 0;

        internal void Clear() {
            total = r = b = g = y = line = line1 = line2 = line3 = bomb = bomb1 = bomb2 = bomb3 = thunder = thunder1 = thunder2 = thunder3 = heal = heal1 = heal2 = heal3 = 0;
        }

        /// <summary>
        /// Subtracts every field, total included, so Substract after Add with the same set restores
        /// the original counts.
        /// </summary>
        internal void Substract(CountSet other) {
            r -= other.r;
            b -= other.b;
            g -= other.g;
            y -= other.y;

            line -= other.line;
            line1 -= other.line1;
            line2 -= other.line2;
            line3 -= other.line3;
            bomb -= other.bomb;
            bomb1 -= other.bomb1;
            bomb2 -= other.bomb2;
            bomb3 -= other.bomb3;
            thunder -= other.thunder;
            thunder1 -= other.thunder1;
            thunder2 -= other.thunder2;
            thunder3 -= other.thunder3;
            heal -= other.heal;
            heal1 -= other.heal1;
            heal2 -= other.heal2;
            heal3 -= other.heal3;

            total -= other.total;
        }

        internal void Add(CountSet other) {
            r += other.r;
            b += other.b;
            g += other.g;
            y += other.y;

            line += other.line;
            line1 += other.line1;
            line2 += other.line2;
            line3 += other.line3;
            bomb += other.bomb;
            bomb1 += other.bomb1;
            bomb2 += other.bomb2;
            bomb3 += other.bomb3;
            thunder += other.thunder;
            thunder1 += other.thunder1;
            thunder2 += other.thunder2;
            thunder3 += other.thunder3;
            heal += other.heal;
            heal1 += other.heal1;
            heal2 += other.heal2;
            heal3 += other.heal3;

            total += other.total;
        }

        /// <summary>
        /// Each special raises both its kind and its level, so line equals line1 + line2 + line3
        /// when only this method adds to them. Total goes up for every block, even a type the
        /// switch does not list, so total can exceed the sum of the colour and kind counts.
        /// </summary>
        internal void Add(Block block) {
            switch ((BlockType)(block._type)) {
                case BlockType.COLOR_RED:
                    ++r;
                    break;
                case BlockType.COLOR_BLUE:
                    ++b;
                    break;
                case BlockType.COLOR_GREEN:
                    ++g;
                    break;
                case BlockType.COLOR_YELLOW:
                    ++y;
                    break;
                case BlockType.MATCHED_1LINE:
                    ++line; ++line1;
                    break;
                case BlockType.MATCHED_2LINES:
                    ++line; ++line2;
                    break;
                case BlockType.MATCHED_3LINES:
                    ++line; ++line3;
                    break;
                case BlockType.MATCHED_BOMB1:
                    ++bomb; ++bomb1;
                    break;
                case BlockType.MATCHED_BOMB2:
                    ++bomb; ++bomb2;
                    break;
                case BlockType.MATCHED_BOMB3:
                    ++bomb; ++bomb3;
                    break;
                case BlockType.MATCHED_HEAL1:
                    ++heal; ++heal1;
                    break;
                case BlockType.MATCHED_HEAL2:
                    ++heal; ++heal2;
                    break;
                case BlockType.MATCHED_HEAL3:
                    ++heal; ++heal3;
                    break;
                case BlockType.MATCHED_THUNDER1:
                    ++thunder; ++thunder1;
                    break;
                case BlockType.MATCHED_THUNDER2:
                    ++thunder; ++thunder2;
                    break;
                case BlockType.MATCHED_THUNDER3:
                    ++thunder; ++thunder3;
                    break;
            }
            ++total;
        }

        /// <summary>
        /// Colour counts in red, blue, green, yellow order.
        /// </summary>
        internal IEnumerable<int> YieldBasic() {
            yield return r;
            yield return b;
            yield return g;
            yield return y;
        }

        /// <summary>
        /// Kind totals without level splits; the first three follow the line, bomb, thunder order
        /// of BlockBalancer.NextSpecial's index, with heal last.
        /// </summary>
        internal IEnumerable<int> YieldSpecial() {
            yield return line;
            yield return bomb;
            yield return thunder;
            yield return heal;
        }

        /// <summary>
        /// Equal only when all 21 counters match; anything that is not a CountSet, null included,
        /// compares unequal.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj is CountSet) {
                var other = obj as CountSet;

                bool flag = true;
                flag &= (r == other.r);
                flag &= (b == other.b);
                flag &= (g == other.g);
                flag &= (y == other.y);
                flag &= (line == other.line);
                flag &= (line1 == other.line1);
                flag &= (line2 == other.line2);
                flag &= (line3 == other.line3);
                flag &= (bomb == other.bomb);
                flag &= (bomb1 == other.bomb1);
                flag &= (bomb2 == other.bomb2);
                flag &= (bomb3 == other.bomb3);
                flag &= (thunder == other.thunder);
                flag &= (thunder1 == other.thunder1);
                flag &= (thunder2 == other.thunder2);
                flag &= (thunder3 == other.thunder3);
                flag &= (heal == other.heal);
                flag &= (heal1 == other.heal1);
                flag &= (heal2 == other.heal2);
                flag &= (heal3 == other.heal3);
                flag &= (total == other.total);

                return flag;
            }
            return false;
        }
    }

    internal void Record(Block block) {
        current.Add(block);
    }

    /// <summary>
    /// Replaces current rather than clearing it, so the set already in records keeps its counts.
    /// </summary>
    internal void Next(bool nextPeriod = false) {
        current = new CountSet();
        records.Add(current);

        if (nextPeriod) {
            periodIndex = records.Count;
        }
    }

    /// <summary>
    /// Merges only the other counter's current period into this one's current period; its history
    /// is untouched.
    /// </summary>
    internal void Add(BlockCounter other) {
        current.Add(other.current);
    }

    /// <summary>
    /// Walks back from the newest set, summing at most n sets and stopping before index 0. Example:
    /// with five sets and n 3, indexes 4, 3 and 2 are summed; with n 10, only 4 down to 1.
    /// </summary>
    internal CountSet SumLast(int n) {
        var sum = new CountSet();
        for (var i = records.Count - 1; i > 0 && n > 0; --i, --n) {
            sum.Add(records[i]);
        }
        return sum;
    }

    /// <summary>
    /// Same walk, summing one chosen number per set, such as s =&gt; s.heal.
    /// </summary>
    internal int SumLast(int n, Func<CountSet, int> fn) {
        var sum = 0;
        for (var i = records.Count - 1; i > 0 && n > 0; --i, --n) {
            sum += fn(records[i]);
        }
        return sum;
    }
}
