/*
 * Static formulas for a pet's attack damage and for the share of a god's stats added to the team,
 * tuned by Config values.
 */
using LitJson;

public class BattleFormula
{
    #region 寵物攻擊力
    // 計算寵物攻擊力
    public static float CalculatePetDamage(float destroyedRune, float petAttack, int combo, float comboDamageMultipleWithExtra)
    {
        float damage = petAttack;

        // Up to three destroyed runes scale damage down linearly, and above three each extra rune
        // adds Config.blockDamageOver3. Example: 2 runes give 2/3 of petAttack; 5 runes give
        // petAttack × (1 + 2 × blockDamageOver3).
        if (destroyedRune <= 3)
        {
            damage *= destroyedRune / 3;
        }
        else
        {
            damage *= 1 + (destroyedRune - 3) * Config.blockDamageOver3;
        }

        // Each combo past the first adds comboDamageMultipleWithExtra; combo 3 multiplies by 1 + 2
        // × that value.
        if (combo > 1)
        {
            damage *= 1 + (combo - 1) * comboDamageMultipleWithExtra;
        }

        return damage;
    }
    #endregion

    public static void CalculateAddPetGodAbility(float godHpMax, float godAtk, float godRhp, float godInTeamPercent, bool isPVP, out float addedGodHp, out float addedGodAtk, out float addedGodRhp)
    {
        // Each output is the stat times godInTeamPercent when its Config switch is on, otherwise
        // 0.
        float percent = godInTeamPercent;

        addedGodHp = 0;
        addedGodAtk = 0;
        addedGodRhp = 0;

        if (Config.godHPInTeam)
        {
            addedGodHp += godHpMax * percent;// godHpMax 是   神成長後的 HP
        }

        if (Config.godATKInTeam)
        {
            addedGodAtk += godAtk * percent;// godAtk 是   神成長後的 ATK
        }

        if (Config.godRecoverInTeam)
        {
            addedGodRhp += godRhp * percent;// godRhp 是   神成長後的 Recovery HP
        }

        if (isPVP)
        {
            godHpMax *= Config.pvpHpMultiple;
            godAtk *= Config.pvpAtkMultiple;
            godRhp *= Config.pvpRhpMultiple;
        }

    }
}
