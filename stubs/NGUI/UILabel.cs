// Stand-in for the NGUI library: UILabel, a text widget (text, font settings, effect, overflow); text size is estimated, not rendered
using System.Collections;
using UnityEngine;

public class UILabel : UIWidget
{
	public enum Effect { None, Outline }

	public enum Overflow { ShrinkContent, ResizeFreely, ResizeHeight }

	[SerializeField] string mText = "";

	public Font trueTypeFont;
	public int fontSize = 16;
	public int spacingY;
	public NGUIText.Alignment alignment = NGUIText.Alignment.Automatic;
	public Effect effectStyle = Effect.None;
	public Overflow overflowMethod = Overflow.ShrinkContent;
	public bool applyGradient;
	public Color gradientTop = Color.white;
	public Color gradientBottom = new Color(0.7f, 0.7f, 0.7f);

	Coroutine mCounting;

	public string text
	{
		get { return mText; }
		set
		{
			mText = value ?? "";
			if (overflowMethod == Overflow.ResizeFreely || overflowMethod == Overflow.ResizeHeight)
			{
				Vector2 size = printedSize;
				if (overflowMethod == Overflow.ResizeFreely) width = Mathf.CeilToInt(size.x);
				height = Mathf.CeilToInt(size.y);
			}
		}
	}

	/// <summary>The size the text takes, estimated at half the font size a character, wrapped at the width unless the label grows freely.</summary>
	public Vector2 printedSize
	{
		get
		{
			string plain = NGUIText.StripSymbols(mText);
			float charWidth = fontSize * 0.5f;
			int maxChars = overflowMethod == Overflow.ResizeFreely ? int.MaxValue : Mathf.Max(1, Mathf.FloorToInt(width / charWidth));
			int lines = 0, longest = 0;
			foreach (string line in plain.Split('\n'))
			{
				int len = line.Length;
				lines += len <= maxChars ? 1 : (len + maxChars - 1) / maxChars;
				longest = Mathf.Max(longest, Mathf.Min(len, maxChars));
			}
			return new Vector2(longest * charWidth, lines * fontSize + (lines - 1) * spacingY);
		}
	}

	/// <summary>Shows the localized text of a key, formatted with the arguments if any are given.</summary>
	public void Set(string key, params object[] args)
	{
		text = args != null && args.Length > 0 ? NGUIGameLink.LocalizeFormat(key, args) : NGUIGameLink.Localize(key);
	}

	/// <summary>Counts the shown number from one value to another over the duration, then calls back.</summary>
	public void NumberTo(int from, int to, float duration, EventDelegate.Callback onFinished)
	{
		if (mCounting != null) StopCoroutine(mCounting);
		if (!gameObject.activeInHierarchy || duration <= 0f)
		{
			text = to.ToString();
			if (onFinished != null) onFinished();
			return;
		}
		mCounting = StartCoroutine(CountTo(from, to, duration, onFinished));
	}

	IEnumerator CountTo(int from, int to, float duration, EventDelegate.Callback onFinished)
	{
		float elapsed = 0f;
		while (elapsed < duration)
		{
			text = Mathf.RoundToInt(Mathf.Lerp(from, to, elapsed / duration)).ToString();
			yield return null;
			elapsed += Time.deltaTime;
		}
		text = to.ToString();
		mCounting = null;
		if (onFinished != null) onFinished();
	}

	/// <summary>Sizes a label that grows with its text to the text.</summary>
	public void MakePixelPerfect()
	{
		Vector2 size = printedSize;
		if (overflowMethod == Overflow.ResizeFreely) width = Mathf.CeilToInt(size.x);
		if (overflowMethod == Overflow.ResizeFreely || overflowMethod == Overflow.ResizeHeight) height = Mathf.CeilToInt(size.y);
	}

	/// <summary>Dynamic fonts are not rendered, so there are no glyphs to rebuild.</summary>
	public static void RebuildTTF() { }
}
