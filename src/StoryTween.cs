using System.Collections;
using UnityEngine;

/// <summary>
/// An effect of the story player: a prefab that carries a story element (backdrop, actor, message)
/// and runs over delay + duration, forward or backward. Subclasses turn the progress t (0 to 1,
/// shaped by curve) into their change in Lerp.
/// </summary>
public class StoryTween : MonoBehaviour
{
	public enum Target
	{
		Unknown,
		Background,
		Actor,
		MsgBox,
		Message,
	}

	public Target target = Target.Unknown;
	/// <summary>
	/// A backdrop transition (played by ChangeBG) rather than an effect ridden by an element.
	/// </summary>
	public bool isTransition;
	/// <summary>
	/// Plays backward when the story moves to its next step.
	/// </summary>
	public bool backIfNext;
	public float delay;
	public float duration = 0.3f;
	public AnimationCurve curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

	protected StoryElement owner;

	private float m_LerpValue;
	private bool m_Forward = true;
	private Coroutine m_Running;

	/// <summary>
	/// Progress of the current run, 0 at its start and 1 at its end.
	/// </summary>
	public float LerpValue
	{
		get { return m_LerpValue; }
	}

	public virtual void SetBackground(StoryBackground background)
	{
		owner = background;
	}

	public virtual void SetActor(StoryActor actor)
	{
		owner = actor;
	}

	public virtual void SetMessage(StoryMessage message)
	{
		owner = message;
	}

	public void PlayForward()
	{
		Play(true);
	}

	public void PlayBackward()
	{
		Play(false);
	}

	private void Play(bool forward)
	{
		if (m_Running != null)
		{
			StopCoroutine(m_Running);
		}
		m_Forward = forward;
		m_LerpValue = 0f;
		m_Running = StartCoroutine(Run());
	}

	private IEnumerator Run()
	{
		if (delay > 0f)
		{
			yield return new WaitForSeconds(delay);
		}
		StartTween(m_Forward);
		float start = Time.time;
		while (duration > 0f && Time.time - start < duration)
		{
			Step(Mathf.Clamp01((Time.time - start) / duration));
			yield return null;
		}
		Step(1f);
		m_Running = null;
		EndTween(m_Forward);
	}

	private void Step(float progress)
	{
		m_LerpValue = progress;
		float t = curve.Evaluate(m_Forward ? progress : 1f - progress);
		Lerp(t);
	}

	/// <summary>
	/// Jumps to the end of the current run.
	/// </summary>
	public void QuickFinish()
	{
		if (m_Running != null)
		{
			StopCoroutine(m_Running);
			m_Running = null;
			Step(1f);
			EndTween(m_Forward);
		}
	}

	protected virtual void StartTween(bool forward)
	{
	}

	protected virtual void EndTween(bool forward)
	{
	}

	protected virtual void Lerp(float t)
	{
	}
}
