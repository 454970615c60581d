/*
 * Changes the colour of newly dropping runes. ChangeDrop takes a drop index and, when IsTarget
 * matches it against changeFrom, returns the index of changeTo's colour; otherwise it returns the
 * index unchanged. Basic and Special only supply rune names for the description. Chance adds a
 * roll gated by percent and spreads the converted drop over the other colours.
 */
using UnityEngine;
using SimpleJSON;

namespace GameEngine_Pet.Skill
{
  //寶珠轉化效果
  public class BuffDropBlocks : StatusLimit
  {
    public int changeFrom;
    public int changeTo;

    public BuffDropBlocks()
      : base()
    {
    }

    public virtual bool IsTarget(int i)
    {
      // Drop indices are one below rune numbers, so index 0 is compared as rune 1. Both sides go
      // through SC_RuneSR before the comparison.
      return core.SC_RuneSR(i + 1) == core.SC_RuneSR(changeFrom);
    }

    public virtual int ChangeDrop(int i)
    {
      if (IsTarget(i))
      {
        // A changeTo colour outside these four falls through, and the drop keeps its original
        // index.
        switch (core.SC_RuneSR(changeTo))
        {
          case BlockType.COLOR_RED:
            return 0;
          case BlockType.COLOR_BLUE:
            return 1;
          case BlockType.COLOR_GREEN:
            return 2;
          case BlockType.COLOR_YELLOW:
            return 3;
        }
      }
      return i;
    }

    public override void WriteFull(BattleBuffWriter writer)
    {
      base.WriteFull(writer);
      writer["f"] = new JSONData(changeFrom);
      writer["t"] = new JSONData(changeTo);
    }

    public class Basic : BuffDropBlocks
    {
      public Basic() : base()
      {
      }

      public string RuneName(int i)
      {
        switch (i)
        {
          default: return string.Empty;
          case 1: return Localization.Get("rune_fire");
          case 2: return Localization.Get("rune_water");
          case 3: return Localization.Get("rune_wind");
          case 4: return Localization.Get("rune_storm");
        }
      }

      public override string GetDescription()
      {
        return Localization.Format("buff_drop_change", this.RuneName(changeFrom), this.RuneName(changeTo));
      }
    }

    public class Special : BuffDropBlocks
    {
      public Special() : base()
      {
      }

      public string RuneName(int i)
      {
        switch (i)
        {
          default: return string.Empty;
          case 0: return Localization.Get("rune_line");
          case 1: return Localization.Get("rune_bomb");
          case 2: return Localization.Get("rune_magic");
        }
      }

      public override string GetDescription()
      {
        return Localization.Format("buff_drop_change", this.RuneName(changeFrom), this.RuneName(changeTo));
      }
    }

    public class Chance : BuffDropBlocks.Basic
    {
      public SecretFloat percent = (SecretFloat)100f;
      public Chance() : base()
      {
      }

      public override int ChangeDrop(int i)
      {
        // The roll comes from the round and move totals, not a random source, so the same state
        // always gives the same result. For round total 2 and move total 5 it is (426 + 85 + 3) %
        // 100 = 14, which passes with the default percent of 100.
        float _tempCharge = ((int)core.Mode.roundTotal * 213 + (int)core.Mode.moveTotal * 17 +3) % 100;
        if (IsTarget(i) && _tempCharge<(float)percent)
        {
          var src = (int)core.SC_RuneSR(changeFrom);
          var dst = (int)core.SC_RuneSR(changeTo);

          var isValid = src >= 1 && src <= 4 && dst >= 1 && dst <= 4;

          if (isValid)
          {
            int percentR;
            int percentG;
            int percentB;
            int percentC;
            // The source colour gets weight 0, the destination 50 and each remaining colour 25, so
            // a pair of different colours sums to 100. If both map to the same colour the weights
            // sum to 75, and rolls from 75 to 99 fall through to the unchanged drop.
            if (src == 1) percentR = 0; else if (dst == 1) percentR = 50; else percentR = 25;
            if (src == 2) percentG = 0; else if (dst == 2) percentG = 50; else percentG = 25;
            if (src == 3) percentB = 0; else if (dst == 3) percentB = 50; else percentB = 25;
            if (src == 4) percentC = 0; else if (dst == 4) percentC = 50; else percentC = 25;

            int splitColor = (((int)core.Mode.roundTotal * 273 + (int)core.Mode.moveTotal * 37 +17) % 100);

            // Turns the weights into cumulative bounds. For source 1 and destination 2 they become
            // 0, 50, 75 and 100, and a split roll of 48 (round total 2, move total 5) returns
            // index 1.
            percentG += percentR; percentB += percentG; percentC += percentB;
            if (splitColor < percentR)
            {

              return 0;
            }
            else if (splitColor < percentG)
            {
              return 1;
            }
            else if (splitColor < percentB)
            {
              return 2;
            }
            else if (splitColor < percentC)
            {
              return 3;
            }
          }
        }

        return i;
      }

      public override string GetDescription()
      {
        return Localization.Format("buff_drop_chance", Block.GetRuneNameA(changeFrom), Block.GetRuneNameB(changeTo), this.percent.ToString());
      }

      public override void WriteFull(BattleBuffWriter writer)
      {
        base.WriteFull(writer);
        writer["pc"] = new JSONData(percent.Value.ToString("0.0##"));
      }
    }
  }
}
