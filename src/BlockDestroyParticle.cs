/*
 * Bursts a destroyed block into 20 dots of its particle colour that fly outward, change scale and
 * fade out, then removes them and itself once all have finished.
 */
using UnityEngine;
using System.Collections.Generic;

public class BlockDestroyParticle : MonoBehaviour
{
	public GameObject _imgPrefab;
	
	private List<ParticleDot> _particles = new List<ParticleDot>();
	
	public void generate (Block _b)
	{
		if (_b)
		{
			transform.localPosition = new Vector3(_b.transform.localPosition.x, _b.transform.localPosition.y,0);
			transform.localScale = new Vector3(1,1,1);
			
			Color col=_b._particleColor;
			
			for (int i=0;i<20;i++)
			{
				GameObject _dot = (GameObject)GameObject.Instantiate(_imgPrefab);
				_dot.transform.parent = transform.parent;
				_dot.transform.localPosition = transform.localPosition;
				_dot.transform.localScale = Vector3.one;
				
				// Angle 0 to 6.13 radians, nearly a full turn; the integer Range overloads give
				// radius 30 to 59 and end scale 0 to 29.
				float rd = UnityEngine.Random.Range(0,614)/100f;
				float rScale = UnityEngine.Random.Range(30,60);
				float rx = Mathf.Sin( rd ) * rScale;
				float ry = Mathf.Cos( rd ) * rScale;
				float rsc = UnityEngine.Random.Range(0,30);
				
				ParticleDot dot = _dot.GetComponent<ParticleDot>();
				dot._moveTo = new Vector2( rx+transform.localPosition.x, ry+transform.localPosition.y );
				dot._colorTo = new Color(col.r,col.g,col.b,0);
				dot._scaleTo = new Vector2(rsc,rsc);
				dot.setColor(new Color(col.r,col.g,col.b,1f));
				dot.play();
				_particles.Add(dot);
			}
		}
	}
	
	/// <summary>
	/// Waits while any dot's _die is false. With no dots, as when generate got a null block, the
	/// first frame destroys this object.
	/// </summary>
	void Update()
	{
		foreach (ParticleDot p in _particles)
		{
			if (p._die == false)
			{
				return;
			}
		}
		foreach (ParticleDot p in _particles)
		{
			GameObject.Destroy (p.gameObject);
		}
		GameObject.Destroy(gameObject);
	}
}
