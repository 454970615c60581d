/*
 * Decides how a move from one block type to another scales damage, with separate factors for
 * normal and PvP play.
 */
using System.Linq;


public static class BlockFactor {
    /// <summary>
    /// The four colours form the cycle red → green → yellow → blue → red, and a step forward on it
    /// raises damage.
    /// </summary>
    public static bool IsDamageUp(BlockType from, BlockType to) {
        if (from == to)
            return false;
        //非特殊效果中，能量有色循環上升
        if (from == BlockType.COLOR_RED && to == BlockType.COLOR_GREEN)
            return true;
        else if (from == BlockType.COLOR_BLUE && to == BlockType.COLOR_RED)
            return true;
        else if (from == BlockType.COLOR_GREEN && to == BlockType.COLOR_YELLOW)
            return true;
        else if (from == BlockType.COLOR_YELLOW && to == BlockType.COLOR_BLUE)
            return true;


        return false;
    }

    /// <summary>
    /// A step backward on that cycle lowers damage, and so does dark toward any of the four
    /// colours. No pair is both up and down, so the order of the checks in the factor methods does
    /// not change their result.
    /// </summary>
    public static bool IsDamageDown(BlockType from, BlockType to) {
        if (from == to)
            return false;
        //非特殊效果中，靠近有色能量降低
        if (from == BlockType.COLOR_RED && to == BlockType.COLOR_BLUE)
            return true;
        else if (from == BlockType.COLOR_BLUE && to == BlockType.COLOR_YELLOW)
            return true;
        else if (from == BlockType.COLOR_GREEN && to == BlockType.COLOR_RED)
            return true;
        else if (from == BlockType.COLOR_YELLOW && to == BlockType.COLOR_GREEN)
            return true;
        else if (from == BlockType.COLOR_DARK) {
            if (to == BlockType.COLOR_RED || to == BlockType.COLOR_BLUE || to == BlockType.COLOR_GREEN || to == BlockType.COLOR_YELLOW)
                return true;
        }
        return false;
    }

    /// <summary>
    /// The same type, or any pair outside these rules, gives 1.
    /// </summary>
    public static float DamageFactor(BlockType from, BlockType to) {
        if (IsDamageUp(from, to))
            return Config.DamageFactorInc;
        else if (IsDamageDown(from, to))
            return Config.DamageFactorDec;
        else
            return 1.0f;
    }

    public static float PVPDamageFactor(BlockType from, BlockType to) {
        if (IsDamageUp(from, to))
            return Config.PVPDamageFactorInc;
        else if (IsDamageDown(from, to))
            return Config.PVPDamageFactorDec;
        else
            return 1.0f;
    }
}
