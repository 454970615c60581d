using System.Collections;
using UnityEngine;

/// <summary>
/// A navigation bar part that slides between a hidden position posA and a shown position posB
/// (world positions, set by the subclass before it calls Visible).
/// </summary>
public class NavTween : MonoBehaviour
{
	public Vector3 posA;
	public Vector3 posB;
	public float duration = 0.25f;

	protected bool m_IsShown;
	private float m_Lerp;
	private Coroutine m_Moving;

	public bool isShown
	{
		get { return m_IsShown; }
	}

	/// <summary>
	/// Where the part is between hidden (0) and shown (1).
	/// </summary>
	public float InLerp()
	{
		return m_Lerp;
	}

	protected virtual void ApplyPosition(Vector3 position)
	{
		transform.position = position;
	}

	protected void SetLerp(float lerp)
	{
		m_Lerp = lerp;
		ApplyPosition(Vector3.LerpUnclamped(posA, posB, lerp));
	}

	public virtual void Visible(bool show = true, bool withTween = true)
	{
		if (m_Moving != null)
		{
			StopCoroutine(m_Moving);
			m_Moving = null;
		}
		if (withTween && gameObject.activeInHierarchy)
		{
			m_Moving = StartCoroutine(show ? MoveIn() : MoveOut());
		}
		else
		{
			m_IsShown = show;
			SetLerp(show ? 1f : 0f);
		}
	}

	public virtual IEnumerator MoveIn()
	{
		m_IsShown = true;
		yield return StartCoroutine(Slide(1f));
	}

	public virtual IEnumerator MoveOut()
	{
		m_IsShown = false;
		yield return StartCoroutine(Slide(0f));
	}

	private IEnumerator Slide(float to)
	{
		float from = m_Lerp;
		float time = duration * Mathf.Abs(to - from);
		float elapsed = 0f;
		while (elapsed < time)
		{
			SetLerp(Mathf.Lerp(from, to, elapsed / time));
			yield return null;
			elapsed += Time.deltaTime;
		}
		SetLerp(to);
		m_Moving = null;
	}
}
