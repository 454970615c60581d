/*
 * Shows a text bubble that pops in, holds, then fades out. saySomthing sets font size and draw
 * depth, stops any running coroutine and tween components, and starts showMessageAnimation: it
 * scales from v0 past v1 to full size, waits, then calls hiddenBubble. hiddenBubble decrements
 * MessagerControllerPanel.depthcount and runs the fade, which collapses the scale back to v0.
 */
using UnityEngine;
using System.Collections;

public class ChatBubble : MonoBehaviour
{
    public UIWidget widget;
    public UILabel message;
    public UISprite bubble;

	private readonly Vector3 v0 = new Vector3(0, 0, 1);
	private readonly Vector3 v1 = new Vector3(0.8f, 1.2f, 1);
	/// <summary>
	/// The cached waits are reused on every call; two match the scale-in and fade durations, and
	/// the other is the hold after the last scale.
	/// </summary>
	private readonly WaitForSeconds w015 = new WaitForSeconds(0.15f);
	private readonly WaitForSeconds w305 = new WaitForSeconds(3.05f);
	private readonly WaitForSeconds w050 = new WaitForSeconds(0.5f);

	private void Awake()
	{
		transform.localScale = v0;
		widget.alpha = 1;
	}

    public void saySomthing(string msg, int size = 22, int depth = 0)
    {
        message.fontSize = size;
		// Depths are spaced by ten per level and the label sits one above the bubble, e.g. depth 2
		// gives bubble 20 and label 21.
		int newDepth = depth * 10;
        bubble.depth = message.depth = newDepth;
        message.depth++;

        StopAllCoroutines();
        foreach (UITweener t in gameObject.GetComponents<UITweener>())
        {
            t.enabled = false;
        }

        StartCoroutine(showMessageAnimation(msg));
    }

    protected virtual IEnumerator showMessageAnimation(string msg)
    {
		widget.alpha = 1;
		message.text = msg;
		transform.localScale = v0;
		
		CommonMethod.scaleTo(gameObject, v1, 0.15f, 0, UITweener.Style.Once, UITweener.Method.EaseIn);
		yield return w015;

		CommonMethod.scaleTo(gameObject, Vector3.one, 0.05f, 0, UITweener.Style.Once, UITweener.Method.EaseIn);
		yield return w305;
		hiddenBubble();
    }

    public void hiddenBubble()
    {
		MessagerControllerPanel.depthcount--;
		StopAllCoroutines();
		StartCoroutine(hiddenMessageAnimation());
    }

	protected virtual IEnumerator hiddenMessageAnimation()
	{
		CommonMethod.faldInOut(gameObject, 0, 0.5f, 0, UITweener.Style.Once, UITweener.Method.EaseIn);
		yield return w050;

		transform.localScale = v0;
	}
}
