/*
 * Jitters a target transform around a rest position captured on the first shake, either once per
 * Shake(offset) call or repeatedly through KeepShake's coroutine. With no target assigned it uses
 * the GameSystem's top field animator, or else its own transform. The animator is disabled while
 * shaking; StopShake restores its enabled state, and Reset also returns the target to rest.
 */
using System.Collections;
using UnityEngine;

public class Shaker : MonoBehaviour
{
	public Transform target;

	public bool Horizontal = true;

	public bool Vertical = true;

	private Animator animator;

	private bool animatorEnable;

	private Vector3 originalPositon;

	private float last;

	private bool originalCaptured;

	public void Reset()
	{
		StopShake();
		if (target != null)
		{
			target.localPosition = originalPositon;
		}
	}

	public void Shake(float offset)
	{
		if (target == null)
		{
			GameObject gameObject = GameObject.Find("GameSystem");
			if (gameObject != null)
			{
				CoreGameSystem component = gameObject.GetComponent<CoreGameSystem>();
				if (component != null)
				{
					target = component._top_field.transform;
					animator = component._top_field;
					animatorEnable = animator.enabled;
					originalPositon = target.localPosition;
				}
			}
		}
		if (target == null)
		{
			target = base.transform;
			originalPositon = target.localPosition;
		}
		// Captured only once, so later shakes stay centred on the first rest position instead of
		// drifting with each displacement.
		if (target != null && !originalCaptured)
		{
			originalPositon = target.localPosition;
			originalCaptured = true;
		}
		if (target != null)
		{
			if (animator != null)
			{
				animator.enabled = false;
			}
			Vector3 localPosition = target.localPosition;
			float x = localPosition.x;
			float y = localPosition.y;
			if (Horizontal)
			{
				// Keeps the sign of the current local x (Sign of 0 is 1) and scales a random 0..1
				// by offset; e.g. x 2, offset 10 and random 0.5 give 5, which the flip below may
				// turn into -5.
				x = Mathf.Sign(x) * Random.value * offset;
			}
			if (Vertical)
			{
				y = Mathf.Sign(y) * Random.value * offset;
			}
			if (Horizontal && Vertical)
			{
				if (Random.Range(0, 2) == 0)
				{
					x *= -1f;
				}
				else
				{
					y *= -1f;
				}
			}
			else if (Horizontal)
			{
				x *= -1f;
			}
			else if (Vertical)
			{
				y *= -1f;
			}
			target.localPosition = new Vector3(x, y, localPosition.z) + originalPositon;
		}
	}

	public void KeepShake(float frequently, float offset)
	{
		StopShake();
		StartCoroutine(Shake(frequently, offset));
	}

	public void StopShake()
	{
		if (animator != null)
		{
			animator.enabled = animatorEnable;
		}
		StopAllCoroutines();
	}

	public IEnumerator Shake(float frequently, float offset)
	{
		WaitForSeconds time = new WaitForSeconds(frequently);
		while (true)
		{
			Shake(offset);
			yield return time;
		}
	}
}
