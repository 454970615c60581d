using UnityEngine;

/// <summary>
/// Removes the object once the particle system and all its particles have finished; nothing happens
/// if there is no ParticleSystem on the object.
/// </summary>
public class ParticleSystemAutoDestroy : MonoBehaviour {

	ParticleSystem ps;

	// Use this for initialization
	public void Start () {
		ps = GetComponent<ParticleSystem>();
	}

	// Update is called once per frame
	public void Update () {
		if(ps && !ps.IsAlive())
	    {
			 Object.Destroy(this.gameObject);
	    }
	}
}
