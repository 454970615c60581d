using UnityEngine;
using GameEngine_Pet;

/// <summary>
/// Same as Destropyable Block
/// </summary>
public class DeathBlock : EnemyBlock
{
}
