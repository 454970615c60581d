using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Makes a battle pet icon hop while its skill is ready; whenGround runs once the icon is back on the
/// ground (at once when it is not hopping).
/// </summary>
public class PetIconBounce : MonoBehaviour
{
	public bool hasSkill = false;
	public Action whenGround;

	public float height = 12f;
	public float upTime = 0.15f;
	public float interval = 0.6f;

	private bool bouncing = false;

	public void Bounce()
	{
		if (!bouncing)
			StartCoroutine(BounceLoop());
	}

	IEnumerator BounceLoop()
	{
		bouncing = true;
		Vector3 ground = transform.localPosition;
		do
		{
			for (float t = 0f; t < upTime * 2f; t += Time.deltaTime)
			{
				float y = height * Mathf.Sin(Mathf.PI * Mathf.Clamp01(t / (upTime * 2f)));
				transform.localPosition = new Vector3(ground.x, ground.y + y, ground.z);
				yield return null;
			}
			transform.localPosition = ground;
			Landed();
			if (hasSkill)
				yield return new WaitForSeconds(interval);
		} while (hasSkill);
		bouncing = false;
	}

	void Update()
	{
		if (!bouncing)
			Landed();
	}

	void Landed()
	{
		if (whenGround != null)
		{
			Action action = whenGround;
			whenGround = null;
			action();
		}
	}
}
