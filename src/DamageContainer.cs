/*
 * Carries one hit's damage with its crit and block flags and their multipliers; Empty gives
 * all-zero values with both flags false.
 */
using UnityEngine;

public struct DamageContainer
{
    public float damage;
    public float damage2Display; // 只用于负数伤害显示 - 
    public bool isCrit;
    public float criticalMultiplier;
    public bool isBlock;
    public float blockMultiplier;

    /// <summary>
    /// damage2Display is 0 when the caller leaves it out.
    /// </summary>
    public DamageContainer(float damage, bool isCrit, float criticalMultiplier, bool isBlock, float blockMultiplier, float damage2Display = 0.0f)
    {
        this.damage = damage;
        this.isCrit = isCrit;
        this.isBlock = isBlock;
        this.criticalMultiplier = criticalMultiplier;
        this.blockMultiplier = blockMultiplier;
        this.damage2Display = damage2Display;
    }

    public static DamageContainer Empty()
    {
        return new DamageContainer(0, false, 0, false, 0, 0);
    }
}
