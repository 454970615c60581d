using UnityEngine;

/// <summary>
/// The board is 7 columns by 5 rows.
/// </summary>
public class ECoreGame
{
    public static readonly int GAME_TILE_COLUMN = 7;
    public static readonly int GAME_TILE_ROW = 5;
    public static readonly float DARK_PET_DAMAGE_FACTOR = 0.33f;
}

public class ECoreGameComp
{
    public static readonly string ANI_NAME_KEY_PLAY = "Play";
    public static readonly string ANI_NAME_KEY_IDLE = "Idle";
    public static readonly string ANI_NAME_KEY_DESTROY = "Destroy";
    public static readonly string ANI_NAME_KEY_SKILLCAST = "SkillCast";
    public static readonly string ANI_NAME_KEY_ENTRY = "Entry";
    public static readonly float TWEEN_POSITION_DURATION_NORMAL = 0.85f;

    /// <summary>
    /// Resources path of the particle played where a block is destroyed.
    /// </summary>
    public static readonly string BLOCK_DESTROY_PARTICLE = "Prefabs/PuzzleGame/particle/NGUI Pro/BlockDestroyParticle";

    /// <summary>
    /// Group Name of pet grid on the left side.
    /// </summary>
    public static readonly string PET_ENEMY_HOLDER_NAME = "Enemy Side";
    
    /// <summary>
    /// Group Name of pet grid on the right side.
    /// </summary>
	public static readonly string PET_HOLDER_NAME = "Player Side";

    /// <summary>
    /// AC_PlayerHP's Time
    /// </summary>
    public static readonly float PLAYER_HP_BAR_ANI_DURATION = 0.3f;

    public static readonly float PET_SCALE_DEFAULT = 0.85f;
    public static readonly int PET_ICON_SIZE_DEFAULT = 85;

    /// <summary>
    /// X offset of the pet card holder while it sits off screen.
    /// </summary>
    public static readonly int PET_HOLDER_ORI_LOCATION = 400; // The Pet Card holder off screen Position X;
    /// <summary>
    /// The player pet grid starts at x -910 and tweens in from x -270; the y and z of both
    /// positions match.
    /// </summary>
    public static readonly Vector3 PLAYER_PET_GRID_ORI_LOCATION = new Vector3(-910, 16, -50);
    public static readonly Vector3 PLAYER_PET_GRID_TWEEN_START_POS = new Vector3(-270, 16, -50);
    public static readonly float PLAYER_PET_GRID_CHILD_X_POS = 88;
    /// <summary>
    /// The grid starts nearly transparent, not at zero alpha.
    /// </summary>
    public static readonly float PLAYER_PET_GRID_ALPHA = 0.01f;
    /// <summary>
    /// Seconds before the enemies start moving in.
    /// </summary>
    public static readonly float ENEMY_MOVE_IN_DELAY =  2f;
}
