using UnityEngine;

/// <summary>
/// Prefabs of the battle scene that the modes and the drop widgets make copies of.
/// </summary>
public class BattlePrefabs : MonoBehaviour
{
	public GameObject blockDestroy;
	public GameObject attackParticle;
	public GameObject gameExplain;
	public GameObject coins;
	public GameObject chest;
	public GameObject guideFinger;
	public GameObject guideTap;
}
