/*
 * Gives a base ability bonus that grows with elapsed time. Setup snapshots the current move, round
 * and wave counters. CalcVU then measures how many everyU units have passed since that snapshot
 * and turns the distance into an integer multiplier on the base ability value. GetDescription puts
 * the per-unit phrase before the base description, and WriteFull saves the snapshots and step
 * settings.
 */
namespace GameEngine_Pet.Skill
{
  /// <summary>
  /// cơ bản 002
  /// </summary>
  public class Buff2 : BuffAbility
  {
    /// <summary>
    /// Snapshots of the move, round and wave counters. Setup replaces these starting values, so
    /// they only matter before it runs.
    /// </summary>
    public SecretInt FromMove = (SecretInt)0;
    public SecretInt FromRound = (SecretInt)1;
    public SecretInt FromWave = (SecretInt)1;
    public SecretInt everyV = (SecretInt)1;
    public SecretInt startV = (SecretInt)0;
    public SkillConditionUnit startU = SkillConditionUnit.Round;
    public SkillConditionUnit everyU = SkillConditionUnit.Round;

    public Buff2() : base()
    {
    }

    public override void Setup(CoreGameSystem core, Pet pet, bool passive)
    {
      base.Setup(core, pet, passive);
      isPositive = true;
      isNegative = false;
      this.affectId = 9;
      this.defaultIcon = "s1";
      this.dontRemove = passive;
      FromMove.Value = this.core.Mode.moveRound;
      FromRound.Value = this.core.Mode.round;
      FromWave.Value = this.core.Mode.wave;
    }

    /// <summary>
    /// Example with everyU Round: set up in round 2, now round 4, startV 0 and everyV 2 give def 2
    /// and mul (2+1-0)/2 = 1 by integer division, so the base value counts once. A unit outside the
    /// three cases leaves def at 0.
    /// </summary>
    public override float CalcVU(float v, int u, float factor)
    {
      int mul = 1;
      int def = 0;

      switch (everyU)
      {
        case SkillConditionUnit.Move: def = core.Mode.moveRound - FromMove; break;
        case SkillConditionUnit.Round: def = core.Mode.round - FromRound; break;
        case SkillConditionUnit.Wave: def = core.Mode.wave - FromWave; break;
      }

      mul = (def + 1 - startV) / everyV;
      // A startV larger than the elapsed units makes mul zero or negative, which gives no bonus
      // instead of a negative one.
      if (mul <= 0)
      {
        return 0;
      }

      return base.CalcVU(v, u, factor) * mul;

    }

    public override string GetDescription()
    {
      switch (everyU)
      {
        case SkillConditionUnit.Move:
          return Localization.Format("buff_after_move", everyV) + base.GetDescription();
        case SkillConditionUnit.Round:
          return Localization.Format("buff_after_round", everyV) + base.GetDescription();
        case SkillConditionUnit.Wave:
          return Localization.Format("buff_after_wave", everyV) + base.GetDescription();
        default:
          return base.GetDescription();
      }
    }

    public override void WriteFull(BattleBuffWriter writer)
    {
      base.WriteFull(writer);
      writer["move"] = new SimpleJSON.JSONData(FromMove.Value);
      writer["round"] = new SimpleJSON.JSONData(FromRound.Value);
      writer["wave"] = new SimpleJSON.JSONData(FromWave.Value);
      writer["startV"] = new SimpleJSON.JSONData(startV.Value);
      writer["everyV"] = new SimpleJSON.JSONData(everyV.Value);
      writer["startU"] = new SimpleJSON.JSONData((int)startU);
      writer["everyU"] = new SimpleJSON.JSONData((int)everyU);
    }
  }
}
